/*
 * Holds the app's shared constants: resource key names for brushes and the progress bar style,
 * storage and asset names, endpoint addresses, and the sport abbreviations that share one logo
 * path. The static constructor fills AppVersion from the executing assembly's identity the first
 * time the class is used. AppBundleVersion is fixed at "0.0".
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NORROVIO.ScoreCenter
{
    public static class Constants
    {
        public const string ExternalUri = "app://external/";
        public const string UserAgent = "IEMobile/7.0";
        public const string ImageToken = "%@";
        public const string TvNORROVIO = "NORROVIO";
        public const string TvABC = "ABC";
        public const string TvESP2 = "ESP2";
        public const string TvNORROVIO3 = "NORROVIO3";
        public const string TvESPU = "ESPU";
        public const string SportNCAA = "ncaa";
        public const int NoChicletSpecified = -1;

        public const string PerformanceProgressBarStyle = "PerformanceProgressBar";
        public const string ForegroundBrush = "NORROVIOForegroundBrush";
        public const string BackgroundBrush = "NORROVIOBackgroundBrush";
        public const string CardBrush = "CardBrush";
        public const string SubHeaderBrush = "SubHeaderBrush";
        public const string HeaderBrush = "HeaderBrush";
        public const string HighlightBrush = "HighlightBrush";
        public const string SubtleHighlightBrush = "SubtleHighlightBrush";

        public const string IsoStorageFileName = "shell.feed";
        public const string AdContentCode = "MOB81";
        public const string ImageDir = "Images";

        public const string ScheduledTileUrl = "http://tiles.example/TestScheduleTile.png";
        public const string ShellFeedUri = "http://m.scores.example/mobile/apps/sc/shellv2?version=2.0.0";
        public const string StartupCheckUri = "http://m.scores.example/mobile/apps/sc/startupCheckURL";

        /// <summary>
        /// NewsFeedItem.TeamLogoUrl replaces any abbreviation in this list with SportNCAA.
        /// List.Contains is exact and case-sensitive, so "NCF" would not match "ncf".
        /// </summary>
        public static List<string> NCAASports = new List<string>()
        {
            "ncw", "ncb", "ncf", "msoccer",
            "wsoccer", "wvolleyball", "mhockey", "whockey",
            "mbaseball", "wsoftball", "mlax", "wlax", "wfieldhockey",
            "mwaterpolo", "mvolleyball", "wwaterpolo"
        };

        public static string AppVersion;
        public static string AppBundleVersion;

        static Constants()
        {
            string version = Assembly.GetExecutingAssembly().FullName.Split(',')[1].Trim();
            AppVersion = version.Split('=')[1];
            AppBundleVersion = "0.0";
        }
    }
}
