/*
 * Records the HTTP status code and response body of a failed web request; the body is also
 * appended, after a CRLF, to a fixed message.
 */
using System;
using System.Net;

namespace MisaZo.Exceptions
{
    public class WebRequestException : Exception
    {
        public WebRequestException(HttpStatusCode httpStatusCode, string responseText, Exception innerException) : base("Exception occurred while performing a web request.\r\nResponse: " + responseText, innerException)
        {
            HttpStatusCode = httpStatusCode;
            ResponseText = responseText;
        }

        public HttpStatusCode HttpStatusCode { get; }
        public string ResponseText { get; }
    }
}
