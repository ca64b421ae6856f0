/*
 * Result of one queued web request. It is built either as a success carrying the response stream,
 * content type and optional HTTP status, or as an error carrying the WebExceptionStatus, optional
 * status and message. HasError tells which.
 */
using System;
using System.Net;

namespace NORROVIO.ScoreCenter.Services
{
    public class QueueResponse
    {
        public Uri RequestUri { get; private set; }
        public string ErrorMessage { get; private set; }
        public System.IO.Stream ResponseStream { get; private set; }
        /// <summary>
        /// Reads the length of ResponseStream, which only the success constructor sets.
        /// </summary>
        public long ContentLength { get { return ResponseStream.Length; } }

        public WebExceptionStatus WebExceptionStatusCode { get; private set; }
        /// <summary>
        /// Null when the response was not HTTP or the failure came without a response.
        /// </summary>
        public HttpStatusCode? HttpStatusCode { get; private set; }

        public string ContentType { get; private set; }
        public bool HasError { get; private set; }


        public QueueResponse(Uri uri, System.IO.Stream stream, string contentType, HttpStatusCode? httpStatus)
        {
            RequestUri = uri;
            ResponseStream = stream;
            ContentType = contentType;
            HasError = false;
            HttpStatusCode = httpStatus;
        }


        public QueueResponse(Uri uri, WebExceptionStatus errorStatus, HttpStatusCode? httpStatus, string errorMessage)
        {
            RequestUri = uri;
            ErrorMessage = errorMessage;
            WebExceptionStatusCode = errorStatus;
            HttpStatusCode = httpStatus;
            HasError = true;
        }
    }
}
