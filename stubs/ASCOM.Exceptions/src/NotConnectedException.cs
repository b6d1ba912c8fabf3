// Stands in for ASCOM.NotConnectedException (ASCOM.Exceptions.dll): a driver asked to do something while it is not connected.
using System;

namespace ASCOM
{
    public class NotConnectedException : DriverException
    {
        public NotConnectedException(string message) : base(message)
        {
        }
    }
}
