/*
 * Runs queued web requests on a dedicated thread and keeps no more than a set number in flight,
 * cancelling the one whose deadline passes. Enqueue hands a request to the scheduler and wakes the
 * thread. The thread starts requests while slots are free, then blocks on completion handles, the
 * item-added and abort events, or the soonest deadline. Response callbacks on other threads read
 * the body, report a QueueResponse through OnRequestCompleted on a thread-pool thread and free
 * their slot. activeRequests is shared across threads under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;
using NORROVIO.ScoreCenter.Common.Extensions;

namespace NORROVIO.ScoreCenter.Services
{
    /// <summary>
    /// Allows for prioritized async processing of a limited number of web requests and follows the Microsoft phone limit of 6 connections
    /// This class handles timeout of actual internet requests, processing, and response.
    /// </summary>
    public sealed class WebRequestQueue : IDisposable
    {
        #region Static Globals
        /// <summary>
        /// Initial value of MaxResponseBytes. A response whose declared length is above it becomes
        /// an error before any of its body is read.
        /// </summary>
        public static readonly int DefaultMaxResponseBytes = 3000000; //3MB

        /// <summary>
        /// Upper bound for a queue's connection count. The parameterless and one-argument
        /// constructors use it as the count.
        /// </summary>
        public static readonly int PhoneMaxConnections = 6;
        #endregion

        #region Initialization Members
        public WebRequestQueue() : this(new DefaultQueueScheduler(), PhoneMaxConnections) { }
        public WebRequestQueue(IQueueScheduler scheduler) : this(scheduler, PhoneMaxConnections) { }
        /// <summary>
        /// Accepts 1 to 6 connections: 0 or 7 throws ArgumentException, and a null scheduler throws
        /// ArgumentNullException. The processing thread starts inside this constructor, so the
        /// queue runs as soon as it is built.
        /// </summary>
        public WebRequestQueue(IQueueScheduler scheduler, int maxConnections)
        {
            if (scheduler == null)
                throw new ArgumentNullException("scheduler");
            if (maxConnections < 1 || maxConnections > PhoneMaxConnections)
                throw new ArgumentException("Max connections must be between 1 and PhoneMaxConnections", "maxConnections");
            
            allowedConcurrentConnections = maxConnections;
            this.scheduler = scheduler;
            Initialize();
        }
        #endregion

        #region Private Members
        private int allowedConcurrentConnections;
        private IQueueScheduler scheduler;
        /// <summary>
        /// Auto-reset: one Set wakes one wait and then clears. Several Enqueue calls made while the
        /// thread is busy therefore give a single wake. That is enough because the fill step keeps
        /// taking requests until the slots or the scheduler run out.
        /// </summary>
        private EventWaitHandle itemAddedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset: once Dispose sets it, it stays signalled, so the next wait returns at once
        /// and the loop exits.
        /// </summary>
        private EventWaitHandle abortProcessingEvent = new ManualResetEvent(false);
        /// <summary>
        /// Requests that have started and not yet been removed. Its Count is what is compared
        /// against allowedConcurrentConnections. The processing thread adds to it and callbacks on
        /// other threads remove from it, so each access holds syncRoot.
        /// </summary>
        private List<ActiveQueueRequest> activeRequests;
        private Thread processorThread;
        private object syncRoot = new object();

        private void Initialize()
        {
            MaxResponseBytes = DefaultMaxResponseBytes;
            activeRequests = new List<ActiveQueueRequest>(allowedConcurrentConnections);

            // A new thread is started only when none exists or the previous one has ended.
            if (processorThread == null || !processorThread.IsAlive)
            {
                processorThread = new Thread(() => ProcessQueue());
                processorThread.Start();
            }
        }
        #endregion

        #region Thread Processing
        /// <summary>
        /// Runs until abortProcessingEvent is signalled. Each pass either starts one request and
        /// loops straight back, or waits for a completion, a new item, the abort or the soonest
        /// deadline.
        /// </summary>
        private void ProcessQueue()
        {
            // Kept outside the loop and cleared after each start, so a request taken on one pass
            // is never started twice.
            ActiveQueueRequest nextItem = null;

            while(true)
            {
                #region Fill Open Request Slots
                QueueRequest nextRequest;
                lock (syncRoot)
                {
                    // At most one request is taken per pass; after starting one the loop comes round
                    // again right away, so every free slot is filled before it waits.
                    if (activeRequests.Count < allowedConcurrentConnections && !scheduler.IsEmpty && scheduler.TryDequeue(out nextRequest))
                    {
                        // The deadline is fixed when the request leaves the scheduler, not when it
                        // was queued. A request with a Timeout of 30000 ms dequeued at time T must
                        // finish by T + 30 s, however long it waited before that.
                        nextItem = new ActiveQueueRequest()
                                   	{
                                   		QueueRequest = nextRequest,
                                   		ItemCompletedHandle = new ManualResetEvent(false),
                                   		ExpectedEndTime = DateTime.UtcNow +
                                   		                  TimeSpan.FromMilliseconds(nextRequest.Timeout),
                                   	};
                        activeRequests.Add(nextItem);
                    }
                }

                // The request is counted in activeRequests before it starts, so a callback that
                // removes it always finds it there.
                if (nextItem != null)
                {
                    BeginRequest(nextItem);
                    nextItem = null; //Avoid extra update loop
                    continue;
                }
                #endregion

                #region Wait For Next Event

                //Recompute list of handles
                WaitHandle[] handles;
                // Rebuilt every pass because activeRequests changes between passes. The completion
                // handles come first and the two queue events last, so there are at most 6 + 2
                // handles.
                lock (syncRoot)
                    handles = activeRequests.Select(req => req.ItemCompletedHandle).Concat<WaitHandle>(new WaitHandle[] { itemAddedEvent,
                                                                                            abortProcessingEvent }).ToArray();

                //Compute current time and the next timeout item.  Compute time left until timeout occurs.
                DateTime now = DateTime.UtcNow;
                // The wait is the time left until the soonest deadline: with deadlines 18 s and 5
                // s away it is 5000 ms, and an overdue deadline gives 0. With no active request it
                // is -1, an unbounded wait that only Enqueue or Dispose ends.
                int waitTimeMs = 0;
                ActiveQueueRequest nextTimeout = null;
                lock (syncRoot)
                {
                    if (activeRequests.Count > 0)
                    {
                        nextTimeout = activeRequests.OrderBy(req => (int)(req.ExpectedEndTime - now).TotalMilliseconds).First();
                        waitTimeMs = (int)(nextTimeout.ExpectedEndTime - now).TotalMilliseconds;

                        //In case the request should already have timed out
                        if (waitTimeMs < 0)
                            waitTimeMs = 0;
                    }
                    else
                        waitTimeMs = -1;
                }

                // WaitAny returns the index of a signalled handle, or WaitTimeout when the soonest
                // deadline passes first. A completion or a new item needs nothing more here,
                // because the loop comes round and refills the slots.
                int completedEvent = WaitHandle.WaitAny(handles, waitTimeMs); //Wait until awakened or item timesout.
                // On timeout only the request with the soonest deadline is cancelled. It stays in
                // activeRequests until its response callback or the request-stream handler removes
                // it.
                if (completedEvent == WaitHandle.WaitTimeout && nextTimeout != null)
                    nextTimeout.QueueRequest.Cancel();
                else if (handles[completedEvent].Equals(abortProcessingEvent))
                    break;

                #endregion

            }
        }
        #endregion
        #region Interactions

        /// <summary>
        /// A request with a null or empty body goes straight to BeginGetResponse. A request with a
        /// body first writes it to the request stream and asks for the response only after that
        /// write has finished.
        /// </summary>
        private void BeginRequest(ActiveQueueRequest queueRequest)
        {
            if (String.IsNullOrEmpty(queueRequest.QueueRequest.RequestBody))
                queueRequest.QueueRequest.BeginGetResponse((result) => WebRequestCallback(queueRequest.QueueRequest.Request, queueRequest, result), null);
            else
            {
                queueRequest.QueueRequest.BeginGetRequestStream((result) =>
                                                                    {
                                                                        try
                                                                        {
                                                                            using (Stream postData = queueRequest.QueueRequest.EndGetRequestStream(result))
                                                                            {
                                                                                // The body is sent as UTF-8: a 10-character ASCII
                                                                                // body writes 10 bytes, while each non-ASCII
                                                                                // character takes two to four bytes.
                                                                                byte[] byteData = Encoding.UTF8.GetBytes(queueRequest.QueueRequest.RequestBody);
                                                                                postData.Write(byteData, 0, byteData.Length);
                                                                                postData.Close();
                                                                            }
                                                                            queueRequest.QueueRequest.BeginGetResponse(
                                                                                    (result2) => WebRequestCallback(queueRequest.QueueRequest.Request,
                                                                                                                     queueRequest, result2),
                                                                                    null);
                                                                        }
                                                                        catch (WebException ex)
                                                                        {
                                                                            // A body that can't be sent (failed, cancelled or timed
                                                                            // out) ends the request as a failed response does: the
                                                                            // error is reported and the slot is freed.
                                                                            if (!queueRequest.SuppressErrors)
                                                                                ThreadPool.QueueUserWorkItem((state) =>
                                                                                                             queueRequest.QueueRequest.OnRequestCompleted(
                                                                                                                 new QueueResponse(queueRequest.QueueRequest.Request.RequestUri, ex.Status, null, ex.ToString())));
                                                                            // Here the handle is set and the entry removed
                                                                            // directly, because no response callback was started
                                                                            // for this request.
                                                                            queueRequest.ItemCompletedHandle.Set();
                                                                            lock (syncRoot)
                                                                                activeRequests.Remove(queueRequest);
                                                                        }
                                                                    }, null);
            }
        }

        /// <summary>
        /// Ends the response, checks its declared size and starts reading the body. A WebException
        /// from any step before the body read becomes an error response unless errors are
        /// suppressed. The finally block frees the slot on every path.
        /// </summary>
        private void WebRequestCallback(WebRequest webRequest, ActiveQueueRequest activeQueueRequest, IAsyncResult asyncResult)
        {
            if (webRequest == null)
                return;

            // Becomes true only on a thread abort. That leaves the completion handle unset, but
            // the entry is still removed from activeRequests.
            bool itemIsProcessing = false;
            try
            {
                // An undeclared length is -1, which never exceeds MaxResponseBytes, so only
                // declared lengths are checked up front. For example, 4,000,000 against the
                // 3,000,000 default throws a WebException with MessageLengthLimitExceeded, and the
                // catch below reports it.
                try
                {
                    // obtain response object
                    // Not disposed here: the reads below finish after this method returns, and
                    // their callbacks dispose the stream.
                    WebResponse response = webRequest.EndGetResponse(asyncResult);
                    {
                        //Pre-check of content length helps to avoid marshalling boundaries
                        if (response.ContentLength > MaxResponseBytes)
                            throw new WebException("Response too large.",
                                                   WebExceptionStatus.MessageLengthLimitExceeded);

                        // Start reading data from response stream
                        Stream webStream = response.GetResponseStream();
                        // Kept for both the success and read-failure responses. It stays null when
                        // the response is not HTTP.
                        HttpStatusCode? status = null;
                        if (response is HttpWebResponse)
                            status = ((HttpWebResponse) response).StatusCode;
                        // A read that fails, as when the connection drops, ends the request with an
                        // error response, as a failed request does.
                        Action<Exception> readFailed = readError =>
                                                       {
                                                           webStream.Dispose();
                                                           // The failure is reported as ReceiveFailure with the
                                                           // exception text, on a thread-pool thread like the
                                                           // other completions. SuppressErrors is not consulted
                                                           // on this path.
                                                           ThreadPool.QueueUserWorkItem((state3) =>
                                                                                        activeQueueRequest.QueueRequest.OnRequestCompleted(
                                                                                            new QueueResponse(webRequest.RequestUri, WebExceptionStatus.ReceiveFailure, status, readError.ToString())));
                                                       };

                        //On the phone, HTTP has no content length so we have to copy the stream at the end
                        if (response.ContentLength == -1)
                            webStream.CopyToAsync(new MemoryStream(),
                                                  (memStream) =>
                                                  ThreadPool.QueueUserWorkItem((state2) =>
                                                                                   {
                                                                                       // Close connection
                                                                                       webStream.Dispose();
                                                                                       activeQueueRequest.QueueRequest.OnRequestCompleted
                                                                                           (new QueueResponse
                                                                                                (webRequest.RequestUri, memStream,
                                                                                                 response.ContentType, status));
                                                                                   }),
                                                  readFailed);
                        else //We can use direct async processing here as we know a length
                        {
                            // A known length allows one buffer of exactly that size. A read may
                            // return less, as when the body comes in several network chunks, so the
                            // rest is read until the buffer is full.
                            byte[] buffer = new byte[response.ContentLength];
                            // A ContentLength of 0 gives an empty buffer: the read returns 0, the
                            // loop is skipped, and an empty MemoryStream is reported as success.
                            webStream.BeginRead(buffer, 0, (int) response.ContentLength, readResult =>
                                                                                             {
                                                                                                 try
                                                                                                 {
                                                                                                     int read = webStream.EndRead(readResult);
                                                                                                     int count = read;
                                                                                                     // Stops when the buffer is full or a read returns 0.
                                                                                                     // With length 10000, a first read of 4096 and a next
                                                                                                     // read of 5904 fill it. If the stream ends after
                                                                                                     // 8000 bytes, the next read returns 0 and the check
                                                                                                     // below throws.
                                                                                                     while (count > 0 && read < buffer.Length)
                                                                                                     {
                                                                                                         count = webStream.Read(buffer, read, buffer.Length - read);
                                                                                                         read += count;
                                                                                                     }
                                                                                                     if (read < buffer.Length)
                                                                                                         throw new IOException("The response ended before its Content-Length.");
                                                                                                 }
                                                                                                 catch (Exception readError)
                                                                                                 {
                                                                                                     readFailed(readError);
                                                                                                     return;
                                                                                                 }
                                                                                                 //Create a memory stream so that the underlying stream can be closed.
                                                                                                 MemoryStream memStream =
                                                                                                     new MemoryStream(buffer);

                                                                                                 //Queue up the response callbacks in free threadpool threads.
                                                                                                 ThreadPool.QueueUserWorkItem((state) =>
                                                                                                                              {
                                                                                                                                  // Close connection
                                                                                                                                  webStream.Dispose();
                                                                                                                                  // The MemoryStream wraps the filled buffer, so the
                                                                                                                                  // network stream can be disposed before the consumer
                                                                                                                                  // reads the data.
                                                                                                                                  activeQueueRequest.QueueRequest.OnRequestCompleted
                                                                                                                                      (new QueueResponse
                                                                                                                                           (webRequest.RequestUri, memStream,
                                                                                                                                            response.ContentType, status));
                                                                                                                              });
                                                                                             }, null);
                        }
                    }
                }
                catch (WebException we)
                {
                    // Dispose sets SuppressErrors on in-flight requests, so a request cancelled
                    // during shutdown ends here without an error callback.
                    if (!activeQueueRequest.SuppressErrors)
                    {
                        //We want to pass on the http status code since that contains info on cases like 404, 500, etc.
                        HttpStatusCode? status = null;
                        // A WebException for a status such as 404 or 500 carries an
                        // HttpWebResponse, and its code is passed on. For a network failure
                        // Response is null and the status stays null.
                        if (we.Response != null && we.Response is HttpWebResponse)
                            status = ((HttpWebResponse)we.Response).StatusCode;

                        //Queue up the error response callbacks in free threadpool threads.
                        ThreadPool.QueueUserWorkItem((state) =>
                                                     activeQueueRequest.QueueRequest.OnRequestCompleted(
                                                         new QueueResponse(webRequest.RequestUri, we.Status, status, we.ToString())));
                    }
                }
                catch(ThreadAbortException)
                {
                    itemIsProcessing = true;
                    throw;
                }
            }
            finally
            {
                //This is useful in the case the main processing thread is waiting for this item to free the connection
                if(!itemIsProcessing)
                    activeQueueRequest.ItemCompletedHandle.Set();
                // This runs when the method returns, which for a started body read is before that
                // read ends. The slot can therefore be refilled while the body is still arriving.
                lock (syncRoot)
                    activeRequests.Remove(activeQueueRequest);
            }
        }
        #endregion

        #region Public Interface
        /// <summary>
        /// Compared only against a declared ContentLength. It is read in each response callback, so
        /// a change applies to responses that arrive afterwards.
        /// </summary>
        public long MaxResponseBytes { get; set; }

        /// <summary>
        /// The request reaches the scheduler before the event is set. A wake that ran first could
        /// find nothing, use up the auto-reset signal and leave the request waiting.
        /// </summary>
        public void Enqueue(QueueRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            scheduler.Enqueue(request);
            itemAddedEvent.Set();
        }

        /// <summary>
        /// Passed to the scheduler by ref, so the scheduler may hand back a different request
        /// object. Returns the scheduler's result.
        /// </summary>
        public bool TryChangePriority(ref QueueRequest request, QueuePriority newPriority)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            return scheduler.TryChangePriority(ref request, newPriority);
        }

        /// <summary>
        /// Only the scheduler is told; activeRequests is not touched here.
        /// </summary>
        public void Cancel(QueueRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            scheduler.Cancel(request);
        }

        /// <summary>
        /// Dispose this object, cancel all pending requests, and cancel the processing thread
        /// </summary>
        public void Dispose()
        {
            // Under the lock, each in-flight request is marked to suppress errors and then
            // cancelled, so its WebException ends it without an error callback.
            lock(syncRoot)
                if(activeRequests != null)
                    foreach(ActiveQueueRequest req in activeRequests)
                    {
                        req.SuppressErrors = true;
                        req.QueueRequest.Cancel();
                    }
            
            abortProcessingEvent.Set();
            // Waits up to one second for the loop to exit. The events are disposed only if it did,
            // so a thread still waiting on them never sees them disposed.
            if(processorThread.Join(1000))
            { //Thread exited normally (not aborted) so it's safe to dispose all this stuff.
                itemAddedEvent.Dispose();
                abortProcessingEvent.Dispose();
            }
        }
        #endregion
    }
}
