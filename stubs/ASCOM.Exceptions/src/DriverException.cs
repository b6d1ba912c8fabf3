// Stands in for ASCOM.DriverException (ASCOM.Exceptions.dll): an error reported by a driver.
using System;

namespace ASCOM
{
    public class DriverException : Exception
    {
        public DriverException(string message) : base(message)
        {
        }
    }
}
