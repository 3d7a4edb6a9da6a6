/*
 * Exception that carries an HTTP status code and also writes that code and the message into its
 * Message text.
 */
using System.Net;

namespace TALDEVAN.Framework
{
    public class ServerException : System.Exception
    {
        public HttpStatusCode Status { get; }

        public ServerException(string message, HttpStatusCode status)
            : base($"Http error code {status} \n Message: {message}")
        {
            Status = status;
        }
    }
}
