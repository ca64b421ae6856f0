namespace NORROVIO.ScoreCenter.Services
{
    /// <summary>
    /// Contract for a queue of requests with priorities, where dequeue and priority changes report
    /// success as a bool.
    /// </summary>
    public interface IQueueScheduler
    {
        bool IsEmpty { get; }
        void Enqueue(QueueRequest request);
        bool TryDequeue(out QueueRequest request);
        void Cancel(QueueRequest request);
        /// <summary>
        /// Passed by ref, so the caller's variable may be updated.
        /// </summary>
        bool TryChangePriority(ref QueueRequest request, QueuePriority newPriority);
    }

    public enum QueuePriority
    {
        Low,
        Normal,
        High
    }
}
