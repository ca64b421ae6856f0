/*
 * Wraps a WebRequest with a priority, a timeout, a completion callback and a body to send, for a
 * queue that issues it. The public constructors accept either a WebRequest or a Uri and fill in
 * the 15000 ms default timeout. They chain into the private constructor, which applies the method,
 * the headers and the read-stream buffering setting to the request. IsActive becomes true once a
 * response or a request stream is begun. Cancel always sets IsCanceled but aborts the request only
 * when it is active. BeginGetResponse turns a WebException on a canceled request into a null
 * result.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;

namespace NORROVIO.ScoreCenter.Services
{
    public class QueueRequest
    {
        /// <summary>
        /// Given in milliseconds, so requests wait 15 seconds by default.
        /// </summary>
        public static readonly int DefaultTimeout = 15000;


        public QueueRequest(WebRequest request, QueuePriority priority, Action<QueueResponse> callback, string method, Dictionary<string, string> headers, string requestBody, bool allowReadStreamBuffering)
            : this(request, priority, DefaultTimeout, callback, method, headers, requestBody, allowReadStreamBuffering)
        {
        }

        public QueueRequest(Uri uri, QueuePriority priority, Action<QueueResponse> callback, string method, Dictionary<string, string> headers, string requestBody, bool allowReadStreamBuffering)
            : this(uri, priority, DefaultTimeout, callback, method, headers, requestBody, allowReadStreamBuffering)
        {
        }

        private QueueRequest(Uri uri, QueuePriority priority, int timeout, Action<QueueResponse> callback, string method, Dictionary<string, string> headers, string requestBody, bool allowReadStreamBuffering)
            : this(WebRequest.Create(uri), priority, timeout, callback, method, headers, requestBody, allowReadStreamBuffering)
        {

        }

        private QueueRequest(WebRequest request, QueuePriority priority, int timeout, Action<QueueResponse> callback, string method, Dictionary<string, string> headers, string requestBody, bool allowReadStreamBuffering)
        {
            this.IsCanceled = false;
            this.IsActive = false;
            this.Request = request;
            this.Priority = priority;
            this.Timeout = timeout;
            this.OnRequestCompleted = callback;
            // The method is set on the request directly, and RequestBody is only stored for the
            // code that writes the stream.
            this.Request.Method = method;
            this.Headers = headers;
            if (headers != null)
            {
                foreach (string key in headers.Keys)
                {
                    // Each header is copied onto the request, replacing any existing value for the
                    // same key. A null dictionary adds none.
                    this.Request.Headers[key] = headers[key];
                }
            }
            this.RequestBody = requestBody;
            ((HttpWebRequest)Request).AllowReadStreamBuffering = allowReadStreamBuffering;
        }


        public QueuePriority Priority { get; private set; }

        public WebRequest Request { get; private set; }

        public Action<QueueResponse> OnRequestCompleted { get; private set; }

        /// <summary>
        /// Number of miliseconds to wait until giving up on an operation
        /// Default is 15,000ms (15 seconds)
        /// </summary>
        public int Timeout { get; private set; }

        public bool IsCanceled { get; private set; }

        public bool IsActive { get; private set; }

        public Dictionary<string, string> Headers { get; private set; }

        public string RequestBody { get; private set; }

        internal void Cancel()
        {
            // After the first call, further calls do nothing.
            if (!this.IsCanceled)
            {
                this.IsCanceled = true;
                // A request that has not begun is only flagged, and nothing is aborted.
                if (this.IsActive && this.Request != null)
                {
                    Request.Abort();
                }
            }
        }

        internal IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            try
            {
                // The request is marked active before it starts, so a Cancel that arrives
                // afterwards aborts it.
                this.IsActive = true;
                return Request.BeginGetResponse(callback, state);
            }
            catch (System.Net.WebException)
            {
                // An abort can surface here as a WebException. For a canceled request, callers get
                // null instead and must check for it.
                if (this.IsCanceled)
                {
                    return null;
                }
                throw;
            }
        }

        internal IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
        {
            // Unlike BeginGetResponse, any exception from this call reaches the caller.
            this.IsActive = true;
            return Request.BeginGetRequestStream(callback, state);
        }

        internal Stream EndGetRequestStream(IAsyncResult result)
        {
            // Must receive the IAsyncResult that BeginGetRequestStream returned for this same
            // request.
            return Request.EndGetRequestStream(result);
        }
    }
}
