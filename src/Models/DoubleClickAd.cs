using System.Xml.Serialization;

namespace NORROVIO.ScoreCenter.Models
{
    /// <summary>
    /// The DART mobile ad response: a banner image and the address a tap opens.
    /// </summary>
    [XmlRoot("ad")]
    public class DoubleClickAd
    {
        [XmlElement("image")]
        public DoubleClickAdImage Image { get; set; }

        [XmlElement("clickThroughUrl")]
        public string ClickThroughUrl { get; set; }
    }

    public class DoubleClickAdImage
    {
        [XmlElement("url")]
        public string Url { get; set; }
    }
}
