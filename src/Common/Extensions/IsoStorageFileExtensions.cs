/*
 * Static extension helpers over an isolated storage store: they save and load IBinarySerializable
 * objects, save and load raw streams under a directory, and delete a directory's files. Every
 * public method catches and discards any exception. Callers therefore see failure only as a
 * fallback object, a null stream or a file that was not written. Saves and reads pair up by the
 * same filename, or the same directory plus filename.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace NORROVIO.ScoreCenter.Common.Extensions
{
    public static class IsoStorageFileExtensions
    {
        public static void WriteToIsoStorage(this IsolatedStorageFile userFile, string filename, IBinarySerializable obj)
        {
            try
            {
                // FileMode.Create truncates an existing file, so each write replaces the earlier
                // contents rather than appending to them.
                using (IsolatedStorageFileStream fileStream = userFile.OpenFile(filename, FileMode.Create, FileAccess.Write))
                using (BinaryWriter writer = new BinaryWriter(fileStream))
                {
                    writer.Write(obj);
                }
            }
            catch (Exception) { }
        }

        public static T ReadFromIsoStorage<T>(this IsolatedStorageFile userFile, string filename) where T : IBinarySerializable, new()
        {
            try
            {
                if (userFile.FileExists(filename))
                {
                    using (IsolatedStorageFileStream fileStream = userFile.OpenFile(filename, FileMode.Open, FileAccess.Read))
                    using (BinaryReader reader = new BinaryReader(fileStream))
                    {
                        return reader.ReadGeneric<T>();
                    }
                }
            }
            catch (Exception) { }
            // This line is reached when the file is missing or reading threw. For a value type,
            // default(T) is non-null and is returned. For a reference type, default is null, so a
            // fresh new T() is returned instead and this fallback never yields null.
            return default(T) != null ? default(T) : new T();
        }

        public static void SaveStream(this IsolatedStorageFile userFile, string directory, string filename, Stream imageStream)
        {
            try
            {
                if (!userFile.DirectoryExists(directory))
                {
                    userFile.CreateDirectory(directory);
                }

                // CreateFile overwrites any existing file of that name. The copy starts at the
                // source stream's current position, not necessarily at its beginning.
                using (IsolatedStorageFileStream fileStream = userFile.CreateFile(Path.Combine(directory, filename)))
                {
                    CopyStream(imageStream, fileStream);
                }
            }
            catch (Exception) { }
        }

        public static Stream ReadStream(this IsolatedStorageFile userFile, string directory, string filename)
        {
            try
            {
                if (userFile.FileExists(Path.Combine(directory, filename)))
                {
                    using (IsolatedStorageFileStream readStream = userFile.OpenFile(Path.Combine(directory, filename), FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // The contents are copied into memory so the file handle closes at the end
                        // of the using block while the caller keeps readable data. The rewind
                        // makes reading start at byte 0. Null comes back when the file is absent
                        // or anything fails.
                        MemoryStream memoryStream = new MemoryStream();
                        CopyStream(readStream, memoryStream);
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        return memoryStream;
                    }
                }
            }
            catch (Exception) { }

            return null;
        }

        private static void CopyStream(Stream source, Stream destination)
        {
            byte[] buffer = new byte[32768];

            while (true)
            {
                // The loop runs until Read reports no bytes. For example, a 70000-byte source is
                // read as 32768, 32768 and 4464 bytes, and then a read of 0 ends the copy.
                var read = source.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                    return;
                destination.Write(buffer, 0, read);
            }
        }

        public static void PurgeDirectory(this IsolatedStorageFile userFile, string directory)
        {
            try
            {
                if (userFile.DirectoryExists(directory))
                {
                    // The names come back without the directory, so each one is combined with it
                    // again before deletion. Only files are removed; subdirectories and the
                    // directory itself remain.
                    String[] files = userFile.GetFileNames(Path.Combine(directory, "*"));
                    foreach (string file in files)
                    {
                        userFile.DeleteFile(Path.Combine(directory, file));
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
