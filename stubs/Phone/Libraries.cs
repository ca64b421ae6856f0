// Stand-ins for the libraries the phone app shipped with: System.Net.HttpUtility (hands on to
// WebUtility), System.Net.Browser (the phone's HTTP stack choice), ImageTools' GIF decoder and
// JPEG encoder (hand on to SkiaSharp), and Omniture's AppMeasurement (plain: track() logs).
using System;
using System.IO;
using SkiaSharp;

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url) { return WebUtility.UrlEncode(url); }
        public static string UrlDecode(string url) { return WebUtility.UrlDecode(url); }
        public static string HtmlEncode(string html) { return WebUtility.HtmlEncode(html); }
        public static string HtmlDecode(string html) { return WebUtility.HtmlDecode(html); }
    }
}

namespace System.Net.Browser
{
    public static class WebRequestCreator
    {
        public static IWebRequestCreate ClientHttp { get { return null; } }
        public static IWebRequestCreate BrowserHttp { get { return null; } }
    }
}

namespace ImageTools
{
    /// <summary>A decoded picture.</summary>
    public class Image
    {
        internal SKBitmap Bitmap { get; set; }
        public int PixelWidth { get { return Bitmap?.Width ?? 0; } }
        public int PixelHeight { get { return Bitmap?.Height ?? 0; } }
    }
}

namespace ImageTools.IO.Gif
{
    public class GifDecoder
    {
        /// <summary>Reads the first frame of a GIF.</summary>
        public void Decode(Image image, Stream stream)
        {
            var bitmap = SKBitmap.Decode(stream);
            if (bitmap == null) throw new InvalidDataException("Not a GIF image");
            image.Bitmap = bitmap;
        }
    }
}

namespace ImageTools.IO.Jpeg
{
    public class JpegEncoder
    {
        public int Quality { get; set; } = 90;

        public void Encode(Image image, Stream stream)
        {
            using (var data = image.Bitmap.Encode(SKEncodedImageFormat.Jpeg, Quality)) data.SaveTo(stream);
        }
    }
}

namespace com.omniture
{
    /// <summary>Omniture's measurement: track() writes the tracked values to the log.</summary>
    public class AppMeasurement
    {
        public static event Action<AppMeasurement> Tracked;
        public string pageName { get; set; }
        public string account { get; set; }
        public string hier1 { get; set; }
        public string prop1 { get; set; }
        public string prop2 { get; set; }
        public string prop29 { get; set; }
        public string prop35 { get; set; }

        public void track()
        {
            Console.Error.WriteLine("[omniture] account=" + account + " pageName=" + pageName + " hier1=" + hier1 + " prop1=" + prop1 + " prop2=" + prop2 + " prop29=" + prop29 + " prop35=" + prop35);
            Tracked?.Invoke(this);
        }
    }
}
