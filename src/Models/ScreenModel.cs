/*
 * Describes screen layout and configuration data that arrives as JSON, with each JsonProperty name
 * mapping a camelCase key onto a property. Through IBinarySerializable the same objects can also
 * be stored and reloaded in a compact binary form. A Screen holds Cards, and each Card nests an
 * AdSlot, a NativeView, a PopupCommon and a Title. A NativeView nests a NativeViewGroup of filters
 * and a list of Tabs, and CacheBundles groups one ApplicationCacheBundle with two Bundles. Each
 * Write emits its fields and hands nested objects and lists to the writer's generic helpers, and
 * the matching Read must consume the same fields, types and order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using NORROVIO.ScoreCenter.Common;

namespace NORROVIO.ScoreCenter.Models
{
    /// <summary>
    /// Keeps a base address string and a pattern string and round-trips them as two strings.
    /// </summary>
    [JsonObject]
    public class AssetDictionary : IBinarySerializable
    {
        [JsonProperty(PropertyName = "baseURL")]
		public string BaseURL
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "pattern")]
		public string Pattern
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.BaseURL);
            writer.WriteSafeString(this.Pattern);
        }

        /// <summary>
        /// BinaryReader.ReadString reads a length-prefixed string, so WriteSafeString must emit
        /// that same encoding for each pair to round-trip.
        /// </summary>
        public void Read(BinaryReader reader)
        {
            this.BaseURL = reader.ReadString();
            this.Pattern = reader.ReadString();
        }

        #endregion
    }

	/// <summary>
	/// Root of the card layout: a position value plus the ordered list of cards.
	/// </summary>
	[JsonObject]
    public class Screen : IBinarySerializable
    {
        [JsonProperty(PropertyName = "cardPosition")]
		public int CardPosition
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "cards")]
		public List<Card> Cards
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        public void Write(BinaryWriter writer)
        {
		    // BinaryWriter.Write(int) emits four bytes, which Read takes back with ReadInt32
		    // before the card list. Changing CardPosition to another numeric type would pick a
		    // different overload and misalign the stream.
		    writer.Write(this.CardPosition);
            writer.WriteList<Card>(this.Cards);
        }

        public void Read(BinaryReader reader)
        {
            this.CardPosition = reader.ReadInt32();
            this.Cards = reader.ReadList<Card>();
        }

        #endregion
    }
	
	/// <summary>
	/// A Card nests four optional sections plus its own background color and link. The key
	/// cardBackgroundColor also appears on NativeView at a deeper level, and each copy is read and
	/// written independently.
	/// </summary>
	[JsonObject]
    public class Card : IBinarySerializable
    {
        [JsonProperty(PropertyName = "adSlot")]
		public AdSlot AdSlot
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "nativeView")]
		public NativeView NativeView
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "popupCommon")]
		public PopupCommon PopupCommon
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "title")]
		public Title Title
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "cardBackgroundColor")]
		public string CardBackgroundColor
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "url")]
		public Uri Url
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        public void Write(BinaryWriter writer)
        {
            // Nested objects go out in the fixed order AdSlot, NativeView, PopupCommon, Title,
            // each through the generic Write helper, followed by the background color and the Url.
            // Read uses ReadGeneric for the four nested objects and ReadUri for the link, in the
            // same sequence.
            writer.Write<AdSlot>(this.AdSlot);
			writer.Write<NativeView>(this.NativeView);
			writer.Write<PopupCommon>(this.PopupCommon);
			writer.Write<Title>(this.Title);
            writer.WriteSafeString(this.CardBackgroundColor);
            writer.Write(this.Url);
        }

        public void Read(BinaryReader reader)
        {
		    // Each ReadGeneric call consumes exactly what the matching Write call produced.
		    // Inserting a new field anywhere but in the same spot on both sides would shift every
		    // later value.
		    this.AdSlot = reader.ReadGeneric<AdSlot>();
			this.NativeView = reader.ReadGeneric<NativeView>();
			this.PopupCommon = reader.ReadGeneric<PopupCommon>();
			this.Title = reader.ReadGeneric<Title>();
            this.CardBackgroundColor = reader.ReadString();
            this.Url = reader.ReadUri();
        }

        #endregion
    }
	
	[JsonObject]
    public class PopupCommon : IBinarySerializable
    {
        [JsonProperty(PropertyName = "backgroundColor")]
		public string BackgroundColor
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "host")]
		public string Host
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "sport")]
		public string Sport
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "urlMask")]
		public string UrlMask
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        /// <summary>
        /// The four strings go out in declaration order, and Read restores them with four
        /// ReadString calls in the same order.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.BackgroundColor);
            writer.WriteSafeString(this.Host);
            writer.WriteSafeString(this.Sport);
            writer.WriteSafeString(this.UrlMask);
        }

        public void Read(BinaryReader reader)
        {
            this.BackgroundColor = reader.ReadString();
            this.Host = reader.ReadString();
            this.Sport = reader.ReadString();
            this.UrlMask = reader.ReadString();
        }

        #endregion
    }
	
	/// <summary>
	/// Settings for an ad slot: host, relative path, site code and key name, a refresh rate, an
	/// insertion type and a cache switch stored as text.
	/// </summary>
	[JsonObject]
    public class AdSlot : IBinarySerializable
    {
        [JsonProperty(PropertyName = "adHost")]
		public string AdHost
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "cacheEnabled")]
		public string CacheEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Anything except the exact, case-sensitive text "no" counts as enabled, including "No",
        /// "false" or an empty string. Equals is called on CacheEnabled itself, so the property
        /// must hold a value before this is read.
        /// </summary>
        public bool IsCacheEnabled
        {
            get
            {
                return !CacheEnabled.Equals("no");
            }
        }

        [JsonProperty(PropertyName = "insertionType")]
		public string InsertionType
        {
            get;
            set;
        }

        /// <summary>
        /// The JSON key "adRefreshRate" maps to this differently named integer.
        /// </summary>
        [JsonProperty(PropertyName = "adRefreshRate")]
		public int RefreshRate
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "relativePath")]
		public string RelativePath
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "siteCode")]
		public string SiteCode
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "doubleClickKeyName")]
		public string DoubleClickKeyName
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        /// <summary>
        /// RefreshRate is the only integer and sits between strings, so Read must call ReadInt32 at
        /// exactly that position. Moving it one step would make ReadString treat its four bytes as
        /// a length prefix and corrupt every field after it.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.AdHost);
            writer.WriteSafeString(this.CacheEnabled);
            writer.WriteSafeString(this.InsertionType);
            writer.Write(this.RefreshRate);
            writer.WriteSafeString(this.RelativePath);
            writer.WriteSafeString(this.SiteCode);
            writer.WriteSafeString(this.DoubleClickKeyName);
        }

        public void Read(BinaryReader reader)
        {
            this.AdHost = reader.ReadString();
            this.CacheEnabled = reader.ReadString();
            this.InsertionType = reader.ReadString();
            this.RefreshRate = reader.ReadInt32();
            this.RelativePath = reader.ReadString();
            this.SiteCode = reader.ReadString();
            this.DoubleClickKeyName = reader.ReadString();
        }

        #endregion
    }
	
	/// <summary>
	/// A league and sport pair written and read as two strings.
	/// </summary>
	[JsonObject]
    public class Title : IBinarySerializable
    {
        [JsonProperty(PropertyName = "league")]
		public string League
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "sport")]
		public string Sport
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.League);
            writer.WriteSafeString(this.Sport);
        }

        public void Read(BinaryReader reader)
        {
            this.League = reader.ReadString();
            this.Sport = reader.ReadString();
        }

        #endregion
    }
	
	[JsonObject]
    public class NativeView : IBinarySerializable
    {
        [JsonProperty(PropertyName = "cardBackgroundColor")]
		public string CardBackgroundColor
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "cardId")]
		public string CardId
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as the raw integer. The JSON and the binary stream both carry this number, and
        /// ChicletTypeEnum offers it as the enum.
        /// </summary>
        [JsonProperty(PropertyName = "chicletType")]
		public int ChicletType
        {
            get;
            set;
        }

		/// <summary>
		/// The plain cast does no range check, so a number with no named ChicletType member still
		/// passes through as that numeric value instead of failing.
		/// </summary>
		public ChicletType ChicletTypeEnum
        {
            get
            {
                return (ChicletType) this.ChicletType;
            }
        }

        /// <summary>
        /// Holds a single NativeViewGroup object, despite the plural name: the filter list and a
        /// settings address.
        /// </summary>
        [JsonProperty(PropertyName = "groups")]
		public NativeViewGroup Groups
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "headerColor")]
		public string HeaderColor
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "highlightColor")]
		public string HighlightColor
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "id")]
		public string Id
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "sportAbbrev")]
		public string SportAbbreviation
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "subheaderColor")]
		public string SubheaderColor
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "tabs")]
		public List<Tab> Tabs
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        /// <summary>
        /// Ten values go out in the order the properties are declared, skipping the computed
        /// ChicletTypeEnum: strings through WriteSafeString, the chiclet number as a four-byte int,
        /// Groups through the nested-object helper and Tabs as a list. Read mirrors each step.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.CardBackgroundColor);
            writer.WriteSafeString(this.CardId);
            writer.Write(this.ChicletType);
            writer.Write<NativeViewGroup>(this.Groups);
            writer.WriteSafeString(this.HeaderColor);
            writer.WriteSafeString(this.HighlightColor);
            writer.WriteSafeString(this.Id);
            writer.WriteSafeString(this.SportAbbreviation);
            writer.WriteSafeString(this.SubheaderColor);
            writer.WriteList<Tab>(this.Tabs);
        }

        public void Read(BinaryReader reader)
        {
            this.CardBackgroundColor = reader.ReadString();
            this.CardId = reader.ReadString();
            // Reading the int here, between CardId and Groups, matches its place in Write. Any
            // other position would hand string bytes to ReadInt32.
            this.ChicletType = reader.ReadInt32();
            this.Groups = reader.ReadGeneric<NativeViewGroup>();
            this.HeaderColor = reader.ReadString();
            this.HighlightColor = reader.ReadString();
            this.Id = reader.ReadString();
            this.SportAbbreviation = reader.ReadString();
            this.SubheaderColor = reader.ReadString();
            this.Tabs = reader.ReadList<Tab>();
        }

        #endregion
    }
	
	[JsonObject]
    public class NativeViewGroup : IBinarySerializable
    {
        [JsonProperty(PropertyName = "filters")]
		public List<NativeViewGroupFilter> Filters
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "settingURL")]
		public Uri SettingUrl
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        /// <summary>
        /// The filter list comes before SettingUrl, and Read restores them with ReadList and then
        /// ReadUri in that order.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteList<NativeViewGroupFilter>(this.Filters);
            writer.Write(this.SettingUrl);
        }

        public void Read(BinaryReader reader)
        {
            this.Filters = reader.ReadList<NativeViewGroupFilter>();
            this.SettingUrl = reader.ReadUri();
        }

        #endregion
    }
	
	[JsonObject]
    public class NativeViewGroupFilter : IBinarySerializable
    {
        [JsonProperty(PropertyName = "id")]
		public string Id
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "name")]
		public string Name
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.Id);
            writer.WriteSafeString(this.Name);
        }

        public void Read(BinaryReader reader)
        {
            this.Id = reader.ReadString();
            this.Name = reader.ReadString();
        }

        #endregion
    }
	
	[JsonObject]
    public class Tab : IBinarySerializable
    {
        /// <summary>
        /// Like ChicletTypeEnum, this casts the stored int to TabType each time it is read, without
        /// checking that the value is a defined member.
        /// </summary>
        public TabType TabType
        {
            get
            {
                return (TabType) this.Type;
            }
        }

        [JsonProperty(PropertyName = "refreshURL")]
		public Uri RefreshUrl
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "title")]
		public string Title
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "type")]
		public int Type
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "url")]
		public Uri Url
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        /// <summary>
        /// RefreshUrl goes first and Url last, with Title and the int Type between them. Read has
        /// to follow the same ReadUri, ReadString, ReadInt32, ReadUri sequence.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
			writer.Write(this.RefreshUrl);
            writer.WriteSafeString(this.Title);
            writer.Write(this.Type);
            writer.Write(this.Url);
        }

        public void Read(BinaryReader reader)
        {
			this.RefreshUrl = reader.ReadUri();
            this.Title = reader.ReadString();
            this.Type = reader.ReadInt32();
            this.Url = reader.ReadUri();
        }

        #endregion
    }
	
	/// <summary>
	/// A set of seven feed and destination addresses taken from the JSON.
	/// </summary>
	[JsonObject]
    public class Feeds : IBinarySerializable
    {
        [JsonProperty(PropertyName = "baselineFeed")]
		public Uri BaselineFeed
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "bottomLineLogoDestination")]
        public Uri BottomLineLogoDestination
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "dykURL")]
		public Uri DykURL
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "favoritesModifiedURL")]
		public Uri FavoritesModifiedUrl
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "settingsUserPreferences")]
		public Uri SettingsUserPreferences
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "singleGameFeed")]
		public Uri SingleGameFeed
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "loginFeed")]
		public Uri LoginFeed
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        /// <summary>
        /// All seven addresses use the Uri overload of Write and come back through ReadUri in the
        /// identical sequence. Because every field has the same type, a reordering would not fail
        /// outright but would silently swap addresses between properties.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.BaselineFeed);
            writer.Write(this.BottomLineLogoDestination);
            writer.Write(this.DykURL);
            writer.Write(this.FavoritesModifiedUrl);
            writer.Write(this.SettingsUserPreferences);
            writer.Write(this.SingleGameFeed);
            writer.Write(this.LoginFeed);
        }

        public void Read(BinaryReader reader)
        {
            this.BaselineFeed = reader.ReadUri();
            this.BottomLineLogoDestination = reader.ReadUri();
            this.DykURL = reader.ReadUri();
            this.FavoritesModifiedUrl = reader.ReadUri();
            this.SettingsUserPreferences = reader.ReadUri();
            this.SingleGameFeed = reader.ReadUri();
            this.LoginFeed = reader.ReadUri();
        }

        #endregion
    }
	
	[JsonObject]
    public class MyTeam : IBinarySerializable
    {
        [JsonProperty(PropertyName = "linkURL")]
		public Uri LinkUrl
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "logo")]
		public string Logo
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "sportAbbrev")]
		public string SportAbbreviation
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "teamId")]
		public int TeamId
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "teamName")]
		public string TeamName
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        /// <summary>
        /// TeamId is the only integer among the Uri and string fields. It is written after
        /// SportAbbreviation and before TeamName, and Read must call ReadInt32 at that same point.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.LinkUrl);
            writer.WriteSafeString(this.Logo);
            writer.WriteSafeString(this.SportAbbreviation);
            writer.Write(this.TeamId);
            writer.WriteSafeString(this.TeamName);
        }

        public void Read(BinaryReader reader)
        {
            this.LinkUrl = reader.ReadUri();
            this.Logo = reader.ReadString();
            this.SportAbbreviation = reader.ReadString();
            this.TeamId = reader.ReadInt32();
            this.TeamName = reader.ReadString();
        }

        #endregion
    }
	
	[JsonObject]
    public class CacheBundles : IBinarySerializable
    {
        /// <summary>
        /// The JSON keys "application", "js" and "css" map onto these differently named properties.
        /// </summary>
        [JsonProperty(PropertyName = "application")]
		public ApplicationCacheBundle ApplicationCacheBundle
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "js")]
		public Bundle JsBundle
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "css")]
		public Bundle CssBundle
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        public void Write(BinaryWriter writer)
        {
            writer.Write<ApplicationCacheBundle>(this.ApplicationCacheBundle);
            // Binary order is JsBundle first, then CssBundle, and Read restores them in the same
            // order.
            writer.Write<Bundle>(this.JsBundle);
            writer.Write<Bundle>(this.CssBundle);
        }

        public void Read(BinaryReader reader)
        {
            this.ApplicationCacheBundle = reader.ReadGeneric<ApplicationCacheBundle>();
            // JsBundle and CssBundle share the Bundle type, so reading them in swapped order would
            // raise no error and would simply exchange the two.
            this.JsBundle = reader.ReadGeneric<Bundle>();
            this.CssBundle = reader.ReadGeneric<Bundle>();
        }

        #endregion
    }

    [JsonObject]
    public class ApplicationCacheBundle : IBinarySerializable
    {
        [JsonProperty(PropertyName = "backgroundImage")]
        public String BackgroundImage
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "overlayImage")]
        public string OverlayImage
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        /// <summary>
        /// Both image names are plain strings, restored by two ReadString calls in the same order.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.WriteSafeString(this.BackgroundImage);
            writer.WriteSafeString(this.OverlayImage);
        }

        public void Read(BinaryReader reader)
        {
            this.BackgroundImage = reader.ReadString();
            this.OverlayImage = reader.ReadString();
        }

        #endregion
    }

    [JsonObject]
    public class Bundle : IBinarySerializable
    {
        [JsonProperty(PropertyName = "bundleDate")]
        public DateTime BundleDate
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "bundlePath")]
        public String BundlePath
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "bundleURL")]
        public Uri BundleUrl
        {
            get;
            set;
        }

        #region IBinarySerializable Members

        /// <summary>
        /// BundleDate goes through the writer's DateTime overload and returns through ReadDateTime,
        /// so those two helpers must agree on the encoding. The path string and the address follow
        /// in that order.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.BundleDate);
            writer.WriteSafeString(this.BundlePath);
            writer.Write(this.BundleUrl);
        }

        public void Read(BinaryReader reader)
        {
            this.BundleDate = reader.ReadDateTime();
            this.BundlePath = reader.ReadString();
            this.BundleUrl = reader.ReadUri();
        }

        #endregion
    }

}
