// Stands in for ASCOM.PropertyNotImplementedException (ASCOM.Exceptions.dll): a property the driver does not have.
using System;

namespace ASCOM
{
    public class PropertyNotImplementedException : DriverException
    {
        public PropertyNotImplementedException(string message) : base(message)
        {
        }
    }
}
