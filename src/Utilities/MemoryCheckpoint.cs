/*
 * Immutable record pairing a label with a memory usage figure; the debugger shows it by its Text.
 */
using System.Diagnostics;

namespace NORROVIO.ScoreCenter.Utilities
{
    [DebuggerDisplay("{Text}")]
    public class MemoryCheckpoint
    {
        internal MemoryCheckpoint(string text, long memoryUsage)
        {
            Text = text;
            MemoryUsage = memoryUsage;
        }

        public string Text { get; private set; }
        public long MemoryUsage { get; private set; }
    }
}
