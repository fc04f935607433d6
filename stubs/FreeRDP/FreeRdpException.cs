// Stand-in for FreeRDP's wrapper exception (FreeRDP.Exceptions.FreeRdpException), thrown when a
// session cannot be opened.
using System;

namespace FreeRDP.Exceptions
{
    public class FreeRdpException : Exception
    {
        public FreeRdpException(string message) : base(message)
        {
        }
    }
}
