/*
 * Maps the shell feed's JSON keys onto typed sections, and stores and reloads those sections
 * through a binary reader and writer. Write starts with a version number and then writes each
 * section in a fixed order. Read checks that version first and then reads the sections back in the
 * same order. Assets nests four asset dictionaries, which are handled the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NORROVIO.ScoreCenter.Common;
using Newtonsoft.Json;

namespace NORROVIO.ScoreCenter.Models
{
    [JsonObject]
    public class ShellFeed : IBinarySerializable
    {
        /// <summary>
        /// This is the format stamp written first by Write. Read compares it with an exact double
        /// comparison, so any data written under a different value is rejected with an exception
        /// rather than misread.
        /// </summary>
        const double Version = 1.0;

        [JsonProperty(PropertyName = "assetsURLs")]
        public Assets Assets { get; set; }

        [JsonProperty(PropertyName = "cacheBundles")]
        public CacheBundles CacheBundles { get; set; }

        [JsonProperty(PropertyName = "feeds")]
        public Feeds Feeds { get; set; }

        [JsonProperty(PropertyName = "myTeams")]
        public List<MyTeam> MyTeams { get; set; }

        [JsonProperty(PropertyName = "omniture")]
        public Omniture Omniture { get; set; }

        [JsonProperty(PropertyName = "screen")]
        public Screen Screen { get; set; }

        public void Write(BinaryWriter writer)
        {
            // The order of these writes is the binary layout. Read must consume the values in
            // exactly this sequence, so adding, removing or reordering a section means changing
            // both methods and the Version value together.
            writer.Write(Version);
            writer.Write(Assets);
            writer.Write(CacheBundles);
            writer.Write(Feeds);
            writer.WriteList(MyTeams);
            writer.Write(Omniture);
            writer.Write(Screen);
        }

        public void Read(BinaryReader reader)
        {
            // version
            if (Version != reader.ReadDouble()) throw new Exception("Cannot read shell feed. Version numbers do not match.");

            // Each read here pairs position for position with a write in Write. MyTeams is read
            // with ReadList because it was written with WriteList, and the other sections go
            // through ReadGeneric.
            Assets = reader.ReadGeneric<Assets>();
            CacheBundles = reader.ReadGeneric<CacheBundles>();
            Feeds = reader.ReadGeneric<Feeds>();
            MyTeams = reader.ReadList<MyTeam>();
            Omniture = reader.ReadGeneric<Omniture>();
            Screen = reader.ReadGeneric<Screen>();
        }
    }

    /// <summary>
    /// Groups the four asset dictionaries named by the shell feed's assetsURLs object.
    /// </summary>
    [JsonObject]
    public class Assets : IBinarySerializable
    {
        [JsonProperty(PropertyName = "defaultAssetDictionary")]
        public AssetDictionary DefaultAssets { get; set; }

        [JsonProperty(PropertyName = "eventsAssetDictionary")]
        public AssetDictionary EventsAssets { get; set; }

        [JsonProperty(PropertyName = "flagsAssetDictionary")]
        public AssetDictionary FlagsAssets { get; set; }

        [JsonProperty(PropertyName = "soccerAssetDictionary")]
        public AssetDictionary SoccerAssets { get; set; }

        /// <summary>
        /// Writes the four dictionaries in a fixed order, with no version prefix of their own. The
        /// enclosing ShellFeed version therefore covers this layout as well.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(DefaultAssets);
            writer.Write(EventsAssets);
            writer.Write(FlagsAssets);
            writer.Write(SoccerAssets);
        }

        public void Read(BinaryReader reader)
        {
            // Reads the dictionaries back in the same order Write wrote them. Swapping any two
            // lines would silently load one dictionary into another's property.
            DefaultAssets = reader.ReadGeneric<AssetDictionary>();
            EventsAssets = reader.ReadGeneric<AssetDictionary>();
            FlagsAssets = reader.ReadGeneric<AssetDictionary>();
            SoccerAssets = reader.ReadGeneric<AssetDictionary>();
        }
    }
}
