// Stands in for ASCOM.InvalidValueException (ASCOM.Exceptions.dll): a value outside what the driver accepts.
using System;

namespace ASCOM
{
    public class InvalidValueException : DriverException
    {
        public InvalidValueException(string message) : base(message)
        {
        }
    }
}
