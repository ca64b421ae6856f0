using System;
using System.IO;

namespace NORROVIO.ScoreCenter.Services
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Copies the whole stream with chained asynchronous reads of 1 KB, rewinds the destination
        /// and passes it to the callback. The destination must be seekable; exceptions in the
        /// callbacks are not caught. A read that fails goes to the error callback instead.
        /// </summary>
        public static void CopyToAsync(this Stream sourceStream, Stream destinationStream, Action<Stream> callback, Action<Exception> error)
        {
            byte[] buffer = new byte[1024];
            AsyncCallback innerCallback = null;
            innerCallback = readResult =>
                {
                    int bytesRead;
                    try
                    {
                        bytesRead = sourceStream.EndRead(readResult);
                    }
                    catch (Exception ex)
                    {
                        error(ex);
                        return;
                    }
                    if (bytesRead > 0)
                    {
                        destinationStream.Write(buffer, 0, bytesRead);

                        // The next read starts only after the previous write, so chunk order is
                        // kept.
                        sourceStream.BeginRead(buffer, 0, buffer.Length, innerCallback, null);
                    }
                    else
                    {
                        destinationStream.Seek(0, SeekOrigin.Begin);
                        callback(destinationStream);
                    }
                };

            sourceStream.BeginRead(buffer, 0, buffer.Length, innerCallback, null);
        }
    }
}
