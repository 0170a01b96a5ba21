/*
 * Signals that the server answered 304 to a conditional download.
 */
using System;

namespace SydaRa.Talratro.Client.Core.ServiceAccess.Exceptions
{
    [Serializable]
    public class NotModifiedAccessException : Exception
    {
        public NotModifiedAccessException(string message) : base(message)
        {
        }
    }
}
