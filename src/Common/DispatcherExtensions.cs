/*
 * Runs the action at once when called on the dispatcher's own thread, and otherwise queues it on
 * that dispatcher without waiting.
 */
using System.Windows.Threading;

namespace NORROVIO.ScoreCenter.Common
{
    public static class DispatcherExtensions
    {
        public static void BeginInvokeIf(this Dispatcher dispatcher, System.Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }
    }
}
