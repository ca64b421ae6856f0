/*
 * Holds persisted user state and reads and writes it as binary: the last card, the last tab and
 * filter for each key, two timestamps, a tip string and a help-splash flag. Write emits a version
 * double followed by the fields in a fixed order, and Read must consume them in that same order.
 * Read rejects any stream whose leading version is not exactly 1.0, so adding, removing or
 * reordering a field requires changing Version.
 */
using System;
using System.IO;
using System.Collections.Generic;
using NORROVIO.ScoreCenter.Common;

namespace NORROVIO.ScoreCenter.Models
{
	public class AppSettings : IBinarySerializable
	{
		const double Version = 1.0d;

		public AppSettings()
		{
			// Both timestamps start at DateTime.MinValue, so any real time compares as later.
			this.LastCurrentChicletCacheVersion = DateTime.MinValue;
			this.LastCurrentShellFeed = DateTime.MinValue;
			// Dictionaries start empty, so callers can index or add without checking for null.
			this.LastTab = new Dictionary<string, string>();
			this.LastFilter = new Dictionary<string, string>();
		}

		public string LastCard { get; set; }
		public DateTime LastCurrentChicletCacheVersion { get; set; }
		public DateTime LastCurrentShellFeed { get; set; }
		public Dictionary<string, string> LastTab { get; set; }
		public Dictionary<string, string> LastFilter { get; set; }
		public string DidYouKnow { get; set; }
		public bool HasShownHelpSplash { get; set; }

		public void Write(BinaryWriter writer)
		{
			// The version has to come first because Read checks it before touching any field.
			writer.Write(Version);
			writer.WriteSafeString(this.LastCard);
			writer.Write(this.LastCurrentChicletCacheVersion);
			writer.Write(this.LastCurrentShellFeed);
			writer.WriteStringDictionary(this.LastTab);
			writer.WriteStringDictionary(this.LastFilter);
			writer.WriteSafeString(this.DidYouKnow);
			writer.Write(this.HasShownHelpSplash);
		}

		public void Read(BinaryReader reader)
		{
			double version = reader.ReadDouble();
			// The doubles are compared exactly. A mismatch throws before any property is
			// overwritten.
			if (Version != version)
			{
				throw new Exception("Cannot read AppSettings. Version numbers do not match.");
			}
			this.LastCard = reader.ReadString();
			this.LastCurrentChicletCacheVersion = reader.ReadDateTime();
			this.LastCurrentShellFeed = reader.ReadDateTime();
			this.LastTab = reader.ReadStringDictionary();
			this.LastFilter = reader.ReadStringDictionary();
			this.DidYouKnow = reader.ReadString();
			this.HasShownHelpSplash = reader.ReadBoolean();

		}
	}
}
