/*
 * Carries the server's parsed ResponseStatus together with the exception that caused the failed
 * request.
 */
using System;

namespace SydaRa.Talratro.Client.Core.ServiceAccess.Exceptions
{
    [Serializable]
    public class ServiceAccessException: Exception
    {
        public ResponseStatus ResponseStatus
        {
            get; 
            private set;
        }
        
        public ServiceAccessException(string message, ResponseStatus responseStatus, Exception exception):
            base(message, exception)
        {
            this.ResponseStatus = responseStatus;
        }
    }
}
