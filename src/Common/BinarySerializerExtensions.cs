/*
 * Helpers that write and read a compact binary format on BinaryWriter and BinaryReader, so each
 * Read method must be called in the same order as its Write counterpart. Collections and
 * dictionaries are written as an Int32 count followed by their entries, and a null collection is
 * written as a count of 0. Single objects and Uris are preceded by a Boolean presence flag, so
 * null survives the round trip. For collections it does not: a null list or dictionary is always
 * read back as an empty one.
 */
namespace NORROVIO.ScoreCenter.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Extension methods that can be used to quickly read and write
    /// compact binary files, used for binary serialization.
    /// </summary>
    public static class BinarySerializerExtensions
    {
        /// <summary>
        /// Items must be non-null, because each item writes itself. Every item must also be
        /// readable by ReadList&lt;T&gt; through a parameterless constructor followed by Read.
        /// </summary>
        public static void WriteList<T>(this System.IO.BinaryWriter writer, List<T> list) where T : IBinarySerializable
        {
            if (list != null)
            {
                writer.Write(list.Count);
                foreach (T item in list)
                {
                    item.Write(writer);
                }
            }
            else 
            {
                writer.Write(0);
            }
        }

        /// <summary>
        /// Unlike WriteSafeString, each string goes straight to BinaryWriter.Write(string), which
        /// throws ArgumentNullException for a null item.
        /// </summary>
        public static void WriteList(this System.IO.BinaryWriter writer, List<string> list)
        {
            if (list != null)
            {
                writer.Write(list.Count);
                foreach (string item in list)
                {
                    writer.Write(item);
                }
            }
            else 
            {
                writer.Write(0);
            }
        }

        /// <summary>
        /// Each pair goes through the KeyValuePair overload below, so a null value is stored as an
        /// empty string. ReadStringDictionary rebuilds the entries with Add.
        /// </summary>
        public static void WriteStringDictionary(this BinaryWriter writer, Dictionary<string, string> dictionary) 
        {
            if (dictionary != null) 
            {
                writer.Write(dictionary.Count);
                foreach(var item in dictionary) 
                {
                    // BinaryWriter has no instance overload taking a KeyValuePair, so this binds
                    // to the Write(KeyValuePair) extension in this class.
                    writer.Write(item);
                }
            }
            else 
            {
                writer.Write(0);
            }
        }

        /// <summary>
        /// The flag written here is what ReadGeneric checks: true means the object's own fields
        /// follow, and false means nothing follows.
        /// </summary>
        public static void Write<T>(this System.IO.BinaryWriter writer, T value) where T : IBinarySerializable
        {
            if (value != null)
            {
                writer.Write(true);
                value.Write(writer);
            }
            else 
            {
                writer.Write(false);
            }
        }

        public static void Write(this System.IO.BinaryWriter writer, DateTime value) 
        {
            // Only the tick count is stored, so ReadDateTime returns a DateTime whose Kind is
            // Unspecified, whatever Kind was written.
            writer.Write(value.Ticks);
        }

        // If this isn't set, i.e. is null, then BinaryWriter will throw an ArgumentNullException when we
        // attempt to serialize the object. If we write it out as a string then this case will be dealt
        // with when we next read the object - it will appear as an empty string rather than causing an exception.
        public static void WriteSafeString(this System.IO.BinaryWriter writer, string value)
        {
            writer.Write(value ?? string.Empty);
        }

        public static void Write(this System.IO.BinaryWriter writer, Uri uri)
        {
            if (uri != null)
            {
                writer.Write(true);
                // ReadUri rebuilds this from the string, absolute or relative.
                writer.Write(uri.OriginalString);
            }
            else
            {
                writer.Write(false);
            }
        }

        public static void Write(this BinaryWriter writer, KeyValuePair<string, string> kvp) 
        {
            writer.WriteSafeString(kvp.Key);
            writer.WriteSafeString(kvp.Value);
        }

        /// <summary>
        /// T must be the same type that was written. Its Read method has to consume exactly the
        /// fields its Write method produced, or every later read in the stream is misaligned.
        /// </summary>
        public static T ReadGeneric<T>(this BinaryReader reader) where T : IBinarySerializable, new()
        {
            if (reader.ReadBoolean()) 
            {
                var value = new T();
                value.Read(reader);
                return value;
            }
            // A false flag means null was written, and default(T) is null for the reference types
            // used here.
            return default(T);
        }

        public static List<string> ReadList(this System.IO.BinaryReader reader)
        {
            int count = reader.ReadInt32();
            // Any count of 0 or less gives an empty list, so a list written as null comes back
            // empty.
            if (count > 0)
            {
                List<string> list = new List<string>();
                for (int i = 0; i < count; i++)
                {
                    list.Add(reader.ReadString());
                }
                return list;
            }
            else 
            {
                return new List<string>();
            }
        }

        public static List<T> ReadList<T>(this System.IO.BinaryReader reader) where T : IBinarySerializable, new()
        {
            int count = reader.ReadInt32();
            if (count > 0)
            {
                List<T> list = new List<T>();
                for (int i = 0; i < count; i++)
                {
                    var item = new T();
                    item.Read(reader);
                    list.Add(item);
                }
                return list;
            }
            else 
            {
                return new List<T>();
            }
        }

        public static Dictionary<string, string> ReadStringDictionary(this BinaryReader reader) 
        {
            int count = reader.ReadInt32();
            if (count > 0) 
            {
                var dictionary = new Dictionary<string, string>();
                for (int i = 0; i < count; i++) 
                {
                    var kvp = reader.ReadKeyValuePair();
                    // Add throws on a repeated key, so the stream must hold unique keys. Keys
                    // written from a Dictionary already meet that.
                    dictionary.Add(kvp.Key, kvp.Value);
                }
                return dictionary;
            }
            else 
            {
                return new Dictionary<string, string>();
            }
        }

        public static DateTime ReadDateTime(this BinaryReader reader) 
        {
            long ticks = reader.ReadInt64();
            return new DateTime(ticks);
        }

        public static Uri ReadUri(this System.IO.BinaryReader reader)
        {
            if (reader.ReadBoolean()) 
            {
                string uri = reader.ReadString();
                return new Uri(uri, UriKind.RelativeOrAbsolute);
            }
            return null;
        }

        public static KeyValuePair<string, string> ReadKeyValuePair(this BinaryReader reader) 
        {
            // C# evaluates arguments left to right, so the key is read before the value, matching
            // the order in Write(KeyValuePair).
            return new KeyValuePair<string, string>(reader.ReadString(), reader.ReadString());
        }
    }
}
