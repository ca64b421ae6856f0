/*
 * Contract for types that save and load their state through binary writers and readers.
 */
using System.IO;

namespace NORROVIO.ScoreCenter.Common
{
    public interface IBinarySerializable
    {
        void Write(BinaryWriter writer);
        void Read(BinaryReader reader);
    }
}
