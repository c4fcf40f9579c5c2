/*
 * Exception that carries an integer status code and can wrap an inner exception.
 */
using System;

namespace Entity
{
    public class HttpRequestException : Exception
    {
        public int StatusCode { get; private set; }

        public HttpRequestException(int statusCode)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// Passes a null message to the base, so Message falls back to the framework's default
        /// text.
        /// </summary>
        public HttpRequestException(int statusCode, Exception innerException) : base(null, innerException)
        {
            StatusCode = statusCode;
        }
    }
}
