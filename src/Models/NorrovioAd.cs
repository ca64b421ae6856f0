/*
 * Describes an ad read from XML, mapped by XmlSerializer attributes onto an "ad" root and nested
 * creative, device-config and link-text types. Link and notification URLs are stored as the raw
 * element text and HTML-decoded on every read through computed properties. The goto properties
 * parse the decoded links further.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Serialization;

namespace NORROVIO.ScoreCenter.Models
{
    [XmlRoot(ElementName = "ad")]
    public class NorrovioAd
    {
        public  Creatives Creatives { get; set; }

        [XmlArrayItem(ElementName = "Config")]
        public List<DeviceConfig> DeviceConfig { get; set; }
        public string PortraitImageURL { get; set; }
        public string LandscapeImageURL { get; set; }
        public string LinkType { get; set; }
        public string LinkText { get; set; }

        [XmlElement(ElementName = "LinkURL")]
        public string EncodedLinkURL { get; set; }
        public string LinkURL { get { return HttpUtility.HtmlDecode(EncodedLinkURL); } }

        public string GotoParameter { get { return GetGotoParameter(LinkURL); } }

        public string SecondaryLinkType { get; set; }

        [XmlElement(ElementName = "SecondaryLinkURL")]
        public string EncodedSecondaryLinkURL { get; set; }
        public string SecondaryLinkURL { get { return HttpUtility.HtmlDecode(EncodedSecondaryLinkURL); } }

        public string SecondaryGotoParameter { get { return GetGotoParameter(SecondaryLinkURL); } }

        [XmlElement(ElementName = "NotificationURL")]
        public string EncodedNotificationURL { get; set; }
        public string NotificationURL { get { return HttpUtility.HtmlDecode(EncodedNotificationURL); } }
        public string AdText { get; set; }

        [XmlArrayItem(ElementName = "URL")]
        public  List<string> TrackingURLs { get; set; }

        private string GetGotoParameter(string linkUrl)
        {
            if (string.IsNullOrEmpty(linkUrl))
            {
                return null;
            }

            Uri url = new Uri(linkUrl);
            if (String.IsNullOrEmpty(url.Query))
            {
                return null;
            }

            string[] queryStrings = url.Query.Substring(1).Split('&');
            string gotoParameter = queryStrings.FirstOrDefault(param => param.StartsWith("goto="));
            if (gotoParameter == null)
            {
                return null;
            }

            return gotoParameter.Split('=')[1];
        }
    }

    public class Creatives
    {
        /// <summary>
        /// Nullable with IsNullable so that a missing or nil element deserializes to null rather
        /// than false.
        /// </summary>
        [XmlElement(IsNullable=true)]
        public bool? ResizeToFit { get; set; }

        /// <summary>
        /// XmlElement on a list means Group elements repeat directly inside Creatives with no
        /// wrapper. The XmlArrayItem lists, by contrast, sit inside a wrapper element named after
        /// the property.
        /// </summary>
        [XmlElement(ElementName = "Group")]
        public List<CreativeGroup> Groups { get; set; }

        [XmlArrayItem(ElementName = "Text")]
        public List<LinkText> LinkText { get; set; }
    }

    public class CreativeGroup
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "ImageURL")]
        public List<ImageUrl> ImageURLs { get; set; }
    }

    public class ImageUrl
    {
        [XmlAttribute(AttributeName = "width")]
        public int Width { get; set; }

        [XmlText]
        public string Url { get; set; }
    }

    public class DeviceConfig
    {
        [XmlAttribute(AttributeName = "class")]
        public string Class { get; set; }

        [XmlAttribute(AttributeName = "creative")]
        public string Creative { get; set; }
    }

    public class LinkText
    {
        [XmlAttribute(AttributeName = "width")]
        public int Width { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
