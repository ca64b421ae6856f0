/*
 * Application service that wraps one shared WebRequestQueue and tracks queued requests by integer
 * id so they can be cancelled. StartService publishes the instance through Current and builds the
 * queue from MaxConcurrentConnections and MaxResponseBytes. Those setters therefore reject changes
 * once a queue exists. Every queuing overload ends in the eight-argument QueueRequest, which
 * assigns an id, records the request in queueRequestList and enqueues it. The request's callback
 * removes that entry before calling the caller's callback, and syncLock guards both the id counter
 * and the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Browser;
using System.Windows;

namespace NORROVIO.ScoreCenter.Services
{
    public class WebRequestService : IApplicationService
    {
        #region Static members

        private static WebRequestService instance;
        private static WebRequestQueue queueInstance;

        public static WebRequestService Current
        {
            get { return instance; }
        }

        public static WebRequestQueue Queue
        {
            get { return queueInstance; }
        }

        #endregion

        #region Properties

        public int MaxResponseBytes
        {
            get { return (int)maxResponseBytes; }
            set
            {
                // Queue is non-null only between StartService and StopService. The limit must
                // therefore be set before the service starts, though after StopService it can be
                // changed again.
                if (Queue != null)
                    throw new InvalidOperationException("MaxResponseBytes can only be set at initialization");

                maxResponseBytes = value;
            }
        }

        public int MaxConcurrentConnections
        {
            get { return maxConnections; }
            set
            {
                if (Queue != null)
                    throw new InvalidOperationException("MaxConcurrentConnections can only be set at initialization");

                maxConnections = value;
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Maps each outstanding request id to its request. Entries leave on completion or on
        /// cancellation.
        /// </summary>
        private Dictionary<int, QueueRequest> queueRequestList = new Dictionary<int, QueueRequest>();
        private object syncLock = new object();
        /// <summary>
        /// Holds the next id to hand out. Ids start at 0 and rise by one for each request.
        /// </summary>
        private int lastRequestId;
        private long maxResponseBytes = WebRequestQueue.DefaultMaxResponseBytes;
        private int maxConnections = WebRequestQueue.PhoneMaxConnections;

        #endregion

        public static Uri AddTicksToUri(Uri requestUri)
        {
            string uri = requestUri.ToString();
            uri += (uri.Contains("?") ? "&" : "?") + "ticks=" + DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture);
            return new Uri(uri);
        }

        public void StartService(ApplicationServiceContext context)
        {
            instance = this;
            // The queue takes the limits set so far. MaxResponseBytes is copied onto it after
            // construction.
            queueInstance = new WebRequestQueue(new DefaultQueueScheduler(), MaxConcurrentConnections) {MaxResponseBytes = MaxResponseBytes};
        }

        public void StopService()
        {
            // Only the queue is torn down; Current still refers to this instance.
            queueInstance.Dispose();
            queueInstance = null;
        }

        public int QueueHighPriorityRequest(Uri requestUri, bool addTicks, Action<QueueResponse> callback)
        {
            return QueueRequest(requestUri, QueuePriority.High, addTicks, null, false, callback);
        }

        public int QueueNormalPriorityRequest(Uri requestUri, bool addTicks, Action<QueueResponse> callback)
        {
            return QueueRequest(requestUri, QueuePriority.Normal, addTicks, null, false, callback);
        }

        public int QueueLowPriorityRequest(Uri requestUri, bool addTicks, Action<QueueResponse> callback)
        {
            return QueueRequest(requestUri, QueuePriority.Low, addTicks, null, false, callback);
        }

        /// <summary>
        /// Overloads without an addTicks argument, including these header-taking ones, add ticks by
        /// default. Only the addTicks overloads can turn that off.
        /// </summary>
        public int QueueHighPriorityRequest(Uri requestUri, Dictionary<string, string> headers, Action<QueueResponse> callback)
        {
            return QueueRequest(requestUri, QueuePriority.High, true, headers, false, callback);
        }

        public int QueueNormalPriorityRequest(Uri requestUri, Dictionary<string, string> headers, Action<QueueResponse> callback)
        {
            return QueueRequest(requestUri, QueuePriority.Normal, true, headers, false, callback);
        }

        public int QueueLowPriorityRequest(Uri requestUri, Dictionary<string, string> headers, Action<QueueResponse> callback)
        {
            return QueueRequest(requestUri, QueuePriority.Low, true, headers, false, callback);
        }

        public int QueueHighPriorityRequest(Uri requestUri, Action<QueueResponse> callback)
        {
            return QueueRequest(requestUri, QueuePriority.High, true, null, false, callback);
        }

        public int QueueNormalPriorityRequest(Uri requestUri, Action<QueueResponse> callback)
        {
            return QueueRequest(requestUri, QueuePriority.Normal, true, null, false, callback);
        }

        public int QueueLowPriorityRequest(Uri requestUri, Action<QueueResponse> callback)
        {
            return QueueRequest(requestUri, QueuePriority.Low, true, null, false, callback);
        }

        /// <summary>
        /// The form overloads encode the dictionary into a body string and pass it on to the string
        /// POST overloads.
        /// </summary>
        public int QueueHighPriorityPostRequest(Uri requestUri, Dictionary<string, string> headers, Dictionary<string, string> formParameters, Action<QueueResponse> callback)
        {
            return QueueHighPriorityPostRequest(requestUri, headers, FormEncodeData(formParameters), callback);
        }

        public int QueueNormalPriorityPostRequest(Uri requestUri, Dictionary<string, string> headers, Dictionary<string, string> formParameters, Action<QueueResponse> callback)
        {
            return QueueNormalPriorityPostRequest(requestUri, headers, FormEncodeData(formParameters), callback);
        }

        public int QueueLowPriorityPostRequest(Uri requestUri, Dictionary<string, string> headers, Dictionary<string, string> formParameters, Action<QueueResponse> callback)
        {
            return QueueLowPriorityPostRequest(requestUri, headers, FormEncodeData(formParameters), callback);
        }

        public int QueueHighPriorityPostRequest(Uri requestUri, Dictionary<string, string> headers, string requestBody, Action<QueueResponse> callback)
        {
            return QueuePostRequest(requestUri, QueuePriority.High, headers, requestBody, callback);
        }

        public int QueueNormalPriorityPostRequest(Uri requestUri, Dictionary<string, string> headers, string requestBody, Action<QueueResponse> callback)
        {
            return QueuePostRequest(requestUri, QueuePriority.Normal, headers, requestBody, callback);
        }

        public int QueueLowPriorityPostRequest(Uri requestUri, Dictionary<string, string> headers, string requestBody, Action<QueueResponse> callback)
        {
            return QueuePostRequest(requestUri, QueuePriority.Low, headers, requestBody, callback);
        }

        public int QueuePostRequest(Uri requestUri, QueuePriority priority, Dictionary<string, string> headers, string requestBody, Action<QueueResponse> callback)
        {
            // POST requests always get ticks and never use read-stream buffering.
            return QueueRequest(requestUri, priority, true, "POST", headers, requestBody, false, callback);
        }

        public int QueueRequest(Uri requestUri, QueuePriority priority, bool addTicks, Dictionary<string, string> headers, bool allowReadStreamBuffering, Action<QueueResponse> callback)
        {
            return QueueRequest(requestUri, priority, addTicks, "GET", headers, null, allowReadStreamBuffering, callback);
        }

        public int QueueRequest(Uri requestUri, QueuePriority priority, bool addTicks, string method, Dictionary<string, string> headers, string requestBody, bool allowReadStreamBuffering, Action<QueueResponse> callback)
        {
            QueueRequest request = null;

            // The tick parameter is added before the lock is taken, so the stored request carries
            // the final URI.
            var ticksAddedUri = addTicks ? AddTicksToUri(requestUri) : requestUri;
            int requestId;
            lock (syncLock)
            {
                // create a local copy in a new variable scope in order to only refer to external variables
                requestId = lastRequestId++;
                request = new QueueRequest(
                    ticksAddedUri,
                    priority,
                    response =>
                    {
                        lock (syncLock)
                        {
                            // Removing the entry first means a later CancelRequest or
                            // CancelAllRequests no longer finds the finished request.
                            queueRequestList.Remove(requestId);
                        }

                        callback(response);
                    },
                    method,
                    headers,
                    requestBody,
                    allowReadStreamBuffering);

                // The request is recorded before Enqueue, so its completion callback always finds
                // an entry to remove.
                queueRequestList.Add(requestId, request);
            }

            Queue.Enqueue(request);
            // The returned id is the handle to pass to CancelRequest.
            return requestId;
        }

        public void CancelRequest(int requestId)
        {            
            QueueRequest request = null;
            lock (syncLock)
            {
                // An unknown id, including one whose request already completed or was cancelled,
                // returns without effect.
                if (!queueRequestList.TryGetValue(requestId, out request))
                    return;
            }

            // The request was looked up under the lock but is cancelled outside it; it is removed
            // under the lock again.
            Queue.Cancel(request);
            lock (syncLock)
                queueRequestList.Remove(requestId);
        }

        public void CancelAllRequests()
        {
            lock (syncLock)
            {
                // Unlike CancelRequest, each Cancel here runs while the lock is held. The
                // dictionary is then emptied in one step.
                foreach (var request in queueRequestList.Values)
                {
                    Queue.Cancel(request);
                }

                queueRequestList.Clear();
            }
        }

        private string FormEncodeData(Dictionary<string, string> formData)
        {
            // Joins the escaped key=value pairs with &. For example, {q: "a b", n: "1"} gives
            // q=a+b&n=1, assuming the encoder writes the space as %20.
            return String.Join("&", (from pair in formData select EscapeFormValue(pair.Key) + "=" + EscapeFormValue(pair.Value)).ToArray());
        }

        private string EscapeFormValue(String value)
        {            
            // Any %20 from the encoder is rewritten to +, which is how form encoding writes a
            // space.
            return HttpUtility.UrlEncode(value).Replace("%20", "+");
        }
    }
}
