/*
 * Builds a dictionary of HTTP header values describing the app and device in the static
 * constructor, once per process. It holds a hex device identifier, app version strings, region,
 * language, UTC offset and user agent. Headers hands out that same dictionary instance, so a
 * change made by one caller is seen by every later caller. Values are captured when the class is
 * first used and are never refreshed, so a later culture or time-zone change is not reflected.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows;
using System.Globalization;
using Microsoft.Phone.Info;
using System.Windows.Media.Animation;

namespace NORROVIO.ScoreCenter.Utilities
{
    public static class RequestHelper
    {

        private static readonly Dictionary<string, string> _headers;

        static RequestHelper()
        {
            _headers = new Dictionary<string, string>();
            _headers.Add("Udid", GetDeviceUniqueID());
            _headers.Add("Application-Version", Constants.AppVersion);
            _headers.Add("Appbundle-Version", Constants.AppBundleVersion);
            _headers.Add("Application-Display-Name", "ScoreCenter");
            // The region is the last part of the culture name ("zh-Hans-CN"); a name without one
            // sends an empty locale.
            string[] culture = CultureInfo.CurrentCulture.Name.Split('-');
            _headers.Add("Device-Locale", culture.Length > 1 ? culture[culture.Length - 1] : string.Empty);
            // Language is the first part of the culture name, e.g. "zh" from "zh-Hans-CN". The
            // invariant culture's empty name gives an empty string.
            _headers.Add("Device-Language", CultureInfo.CurrentCulture.Name.Split('-')[0]);
            // The offset is taken for the current moment, e.g. UTC-05:00 gives "-18000", formatted
            // with the current culture.
            _headers.Add("Device-SecondsFromGMT", TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds.ToString());
            _headers.Add("User-Agent", Constants.UserAgent);
        }

        public static Dictionary<string, string> Headers
        {
            get { return _headers; }
        }

        /// <summary>
        /// Reads the DeviceUniqueId extended property as bytes and returns it as dashless uppercase
        /// hex, or an empty string when the property is absent.
        /// </summary>
        private static string GetDeviceUniqueID()
        {
            byte[] myDeviceID = null;
            object uniqueId;
            if (DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out uniqueId))
            {                
                myDeviceID = (byte[])uniqueId;
            }

            if (myDeviceID != null)
            {               
                string hex = BitConverter.ToString(myDeviceID);
                return hex.Replace("-", string.Empty);                
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the 32 characters starting at index 2 of the ANID value, but only when that
        /// value has at least 34 characters; otherwise it returns an empty string.
        /// </summary>
        private static string GetWindowsLiveAnonymousID()
        {
            string id = "";
            object anidProperty;            
            if (UserExtendedProperties.TryGetValue("ANID", out anidProperty)
                && anidProperty != null
                && anidProperty.ToString().Length >= 34)
            {
                id = anidProperty.ToString().Substring(2, 32);
            }

            return id;
        }
    }
}
