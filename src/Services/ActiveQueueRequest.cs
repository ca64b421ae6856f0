using System;
using System.Threading;

namespace NORROVIO.ScoreCenter.Services
{
    /// <summary>
    /// Holds the request being processed, whether its errors are suppressed, when it is expected to
    /// finish, and the handle signalled when it completes.
    /// </summary>
    internal class ActiveQueueRequest
    {
        /// <summary>
        /// Gets / sets the current request.
        /// </summary>
        public QueueRequest QueueRequest { get; set; }

        /// <summary>
        /// Gets / sets whether to suppress errors.
        /// </summary>
        public bool SuppressErrors { get; set; }

        /// <summary>
        /// Gets / sets the date / time by which the current operation times out.
        /// </summary>
        public DateTime ExpectedEndTime { get; set; }

        /// <summary>
        /// Gets / sets the event handle for the current item.
        /// </summary>
        public EventWaitHandle ItemCompletedHandle { get; set; }
    }
}
