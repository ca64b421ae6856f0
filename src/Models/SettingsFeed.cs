/*
 * Models for a settings screen feed that Newtonsoft.Json fills from JSON. The root object wraps
 * one screen, the screen holds a list of sections, and each section holds content cells and
 * toggles. Toggles carry their own sections, so the structure nests to any depth the JSON gives.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Models
{
    [JsonObject]
    public class SettingsFeed
    {
        [JsonProperty("settingsScreenFeed")]
        public SettingsScreenFeed SettingsScreenFeed { get; set; }
    }
    public class SettingsScreenFeed
    {
        [JsonProperty("screenType")]
        public string ScreenType { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("sortURL")]
        public string SortURL { get; set; }
        [JsonProperty("baseURL")]
        public string BaseURL { get; set; }
        [JsonProperty("maxSports")]
        public int MaxSports { get; set; }
        [JsonProperty("sections")]
        public List<SectionItem> Sections { get; set; }
        [JsonProperty("omniture")]
        public Omniture Omniture { get; set; }
    }
    [JsonObject]
    public class SectionItem
    {
        [JsonProperty("header")]
        public string Header { get; set; }
        [JsonProperty("contents")]
        public List<ContentsItem> Contents { get; set; }
        [JsonProperty("toggle")]
        public List<ToggleItem> Toggle { get; set; }
    }
    /// <summary>
    /// Each toggle points back to SectionItem lists, so a toggle's sections can hold further
    /// toggles in turn.
    /// </summary>
    public class ToggleItem
    {
        [JsonProperty("text")]
        public string Text { get; set; }
        [JsonProperty("sections")]
        public List<SectionItem> Sections { get; set; }
    }
    [JsonObject]
    public class ContentsItem
    {
        /// <summary>
        /// The JSON uses short keys such as "tL1" and "cT"; these attributes map them onto the
        /// longer property names.
        /// </summary>
        [JsonProperty("tL1")]
        public string TitleLine1 { get; set; }
        [JsonProperty("tL2")]
        public string TitleLine2 { get; set; }
        [JsonProperty("cT")]
        public string CellType { get; set; }
        [JsonProperty("onSel")]
        public string OnSelected { get; set; }
        [JsonProperty("crashReport")]
        public bool CrashReport { get; set; }
        /// <summary>
        /// Parses CellType without regard to case on every read and is not cached. A null or empty
        /// string gives Unknown, and so does any text that Enum.Parse rejects, because its
        /// exception is caught here. A numeric string such as "7" still parses to that underlying
        /// value, even if no named member has it.
        /// </summary>
        public CellType CellTypeEnum
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(CellType) ? Models.CellType.Unknown : (CellType)System.Enum.Parse(typeof(CellType), CellType, true);
                }
                catch (System.Exception)
                {
                    return Models.CellType.Unknown;
                }
            }
        }
    }
}
