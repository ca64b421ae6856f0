using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;

namespace NORROVIO.ScoreCenter.Services
{
    /// <summary>
    /// Keeps one FIFO queue per priority and always serves High before Normal before Low. Cancelled
    /// requests stay in their queue and are skipped or purged later.
    /// </summary>
    public class DefaultQueueScheduler : IQueueScheduler
    {
        private object syncRoot = new object();

        /// <summary>
        /// The order of this array sets the dequeue order, and TryDequeue indexes it by queue
        /// number, so it must list exactly the keys of the queues dictionary.
        /// </summary>
        private static readonly QueuePriority[] QueuePriorities = new[] { QueuePriority.High, QueuePriority.Normal, QueuePriority.Low };

        private Dictionary<QueuePriority, Queue<QueueRequest>> queues = new Dictionary<QueuePriority, Queue<QueueRequest>>();

        public DefaultQueueScheduler()
        {
            foreach (var priority in QueuePriorities)
            {
                queues.Add(priority, new Queue<QueueRequest>());
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (this.syncRoot)
                {
                    // Make sure heads aren't canceled
                    PurgeCanceledItemsFromQueueHeads();

                    // Cancelled heads were purged above, but a cancelled item behind a live one
                    // still counts, so this can report non-empty when everything left is
                    // cancelled.
                    return queues.Aggregate(true, (result, keyValuePair) => result && keyValuePair.Value.Count == 0);
                }
            }
        }

        public void Enqueue(QueueRequest request)
        {
            Queue<QueueRequest> q;

            lock (this.syncRoot)
            {
                if (queues.TryGetValue(request.Priority, out q))
                {
                    q.Enqueue(request);

                    return;
                }
            }

            // Thrown outside the lock for a priority with no queue; the request is then not
            // enqueued.
            throw new InvalidOperationException(
                String.Format(CultureInfo.InvariantCulture, "Invalid queue priority: {0}", request.Priority));
        }

        public bool TryDequeue(out QueueRequest request)
        {
            lock (this.syncRoot)
            {
                request = null;
                QueueRequest result = null;

                for (int i = 0; i < queues.Count; i++)
                {
                    var q = queues[QueuePriorities[i]];

                    while (q.Count != 0)
                    {
                        // Cancelled items are discarded as they are met, so a failed call can
                        // still empty the queues.
                        result = q.Dequeue();

                        if (!result.IsCanceled)
                        {
                            request = result;
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public void Cancel(QueueRequest request)
        {
            // Only flags the request; it is removed later by TryDequeue or by the head purge.
            // Not under the lock: aborting an active request can complete it on this thread, and
            // the completion takes the queue's lock, which the queue holds while it asks here.
            request.Cancel();
        }

        public bool TryChangePriority(ref QueueRequest request, QueuePriority newPriority)
        {
            QueueRequest newRequest = null;
            Queue<QueueRequest> queue;
            var oldRequest = request;

            // Returns true without checking whether the request is still queued, active or
            // cancelled.
            if (newPriority == oldRequest.Priority)
            {
                // nothing to do
                return true;
            }

            lock (this.syncRoot)
            {
                // exit if the request is already active or is already canceled-- too late too change now
                if (oldRequest.IsActive || oldRequest.IsCanceled)
                {
                    return false;
                }

                var oldPriority = oldRequest.Priority;

                // we need to recreate the request because there is an issue
                // with reposting an HttpWebRequest that has already been sent
                if (queues.TryGetValue(oldPriority, out queue))
                {
                    // Compares by reference; only the exact instance still in the old queue
                    // counts.
                    var existingOldQueueItem = queue.FirstOrDefault(req => req == oldRequest);
                    if (existingOldQueueItem == null)
                    {
                        // already removed
                        return false;
                    }

                    // cancel the old request; this will put it in a "zombie" in the
                    // old queue until PurgeCanceledItemsFromQueueHeads is called
                    oldRequest.Cancel();

                    if (queues.TryGetValue(newPriority, out queue))
                    {
                        // set up the request
                        HttpWebRequest httpWebRequest = (HttpWebRequest)oldRequest.Request;
                        // A new request is built from the old one's settings instead of re-queuing
                        // it. It goes to the back of the new priority's queue, and the caller's
                        // reference is replaced with it.
                        newRequest = new QueueRequest(
                                    oldRequest.Request,
                                    newPriority,
                                    oldRequest.OnRequestCompleted,
                                    httpWebRequest.Method,
                                    oldRequest.Headers,
                                    oldRequest.RequestBody,
                                    httpWebRequest.AllowReadStreamBuffering);

                        // add it to the new queue, return true
                        queue.Enqueue(newRequest);
                        request = newRequest;

                        // Removes the cancelled original if it sat at the head of its old queue.
                        PurgeCanceledItemsFromQueueHeads();

                        return true;
                    }
                }
            }

            // Reached when either priority has no queue; the original may already have been
            // cancelled by then.
            return false;
        }

        private void PurgeCanceledItemsFromQueueHeads()
        {
            // Clean out heads of queue if they were canceled behind our backs
            foreach (var queue in this.queues.Values)
            {
                // Stops at the first live item, so cancelled items behind it remain.
                while (queue.Count > 0 && queue.Peek().IsCanceled)
                {
                    queue.Dequeue();
                }
            }
        }
    }
}
