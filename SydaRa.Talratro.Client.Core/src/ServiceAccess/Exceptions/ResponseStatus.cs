/*
 * Holds the error code and message parsed from a service error body. Each use of Empty returns a
 * new instance with both values null.
 */
namespace SydaRa.Talratro.Client.Core.ServiceAccess.Exceptions
{
    public class ResponseStatus
    {
        public static ResponseStatus Empty
        {
            get
            {
                return new ResponseStatus();
            }
        }

        public string ErrorCode
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        } 
    }
}
