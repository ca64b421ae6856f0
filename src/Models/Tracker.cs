/*
 * Json.NET data classes for a tracker feed, with each property bound to a lowercase JSON key by
 * JsonProperty. A TrackerFeed holds a TrackerPanel of rows, a list of row groups and a live flag.
 * Each group's header carries its headline, its colors, its header columns and its body rows.
 * TrackerColumn, a pair of text and color, is shared by panel rows, group headers and body rows.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Models
{
	public class TrackerFeed
	{
		[JsonProperty(PropertyName = "panel")]
		public TrackerPanel Panel { get; set; }

		/// <summary>
		/// The JSON key is "table", and each entry in it wraps a single header object.
		/// </summary>
		[JsonProperty(PropertyName = "table")]
		public List<TrackerRowGroup> RowGroups { get; set; }

		[JsonProperty(PropertyName = "live")]
		public bool Live { get; set; }
	}

	public class TrackerPanel
	{
		[JsonProperty(PropertyName = "color")]
		public string Color { get; set; }

		[JsonProperty(PropertyName = "backgroundColor")]
		public string BackgroundColor { get; set; }

		[JsonProperty(PropertyName = "rows")]
		public List<TrackerPanelRow> Rows { get; set; }
	}

	public class TrackerPanelRow
	{
		[JsonProperty(PropertyName = "logoUrl")]
		public string LogoUrl { get; set; }

		[JsonProperty(PropertyName = "columns")]
		public List<TrackerColumn> Columns { get; set; }

		[JsonProperty(PropertyName = "header")]
		public string Header { get; set; }
	}

	public class TrackerRowGroup
	{
		[JsonProperty(PropertyName = "header")]
		public TrackerRowHeader Header { get; set; }
	}

	public class TrackerRowHeader
	{
		[JsonProperty(PropertyName = "backgroundColor")]
		public string BackgroundColor { get; set; }

		[JsonProperty(PropertyName = "color")]
		public string Color { get; set; }

		[JsonProperty(PropertyName = "headline")]
		public string Headline { get; set; }

		[JsonProperty(PropertyName = "columns")]
		public List<TrackerColumn> Columns { get; set; }

		/// <summary>
		/// Body rows sit under the header object's "body" key rather than beside the header in the
		/// group.
		/// </summary>
		[JsonProperty(PropertyName = "body")]
		public List<TrackerRow> Rows { get; set; }
	}

	public class TrackerColumn
	{
		[JsonProperty(PropertyName = "text")]
		public string Text { get; set; }

		[JsonProperty(PropertyName = "color")]
		public string Color { get; set; }
	}

	public class TrackerRow
	{
		[JsonProperty(PropertyName = "color")]
		public string Color { get; set; }

		[JsonProperty(PropertyName = "link")]
		public string Link { get; set; }

		[JsonProperty(PropertyName = "columns")]
		public List<TrackerColumn> Columns { get; set; }
	}
}
