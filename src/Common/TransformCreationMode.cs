/*
 * Bit flags for creating and grouping transforms, combined with bitwise OR.
 */
using System;

namespace NORROVIO.ScoreCenter.Common
{
    [Flags]
    public enum TransformCreationMode
    {
        None = 0x00,
        Create = 0x01,
        AddToGroup = 0x02,
        CombineIntoGroup = 0x04,
        IgnoreIdentityMatrix = 0x08,
        Default = Create | AddToGroup | IgnoreIdentityMatrix,
        /// <summary>
        /// Has the same bits as Default (0x01 | 0x02 | 0x08 = 0x0B), so the two compare equal.
        /// </summary>
        CreateOrAddAndIgnoreMatrix = Create | AddToGroup | IgnoreIdentityMatrix,
    }
}
