/*
 * Extension methods on a Uri's OriginalString, taken as written: one returns the last path segment
 * before any query, the other a hex SHA-1 digest of the text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace NORROVIO.ScoreCenter.Common.Extensions
{
    public static class UriExtensions
    {
        public static string GetFilename(this Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            string[] split = uri.OriginalString.Split('?');
            string[] path = split[0].Split('/');
            return path[path.Length - 1];
        }

        public static string GetHash(this Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            byte[] bytes = Encoding.Unicode.GetBytes(uri.OriginalString);
            SHA1 sha = new SHA1Managed();
            byte[] hash = sha.ComputeHash(bytes);
            // The 20 hash bytes become 40 uppercase hex characters once BitConverter's dashes are
            // removed.
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }
    }
}
