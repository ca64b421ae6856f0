/*
 * Holds a set of tracking fields that Json.NET fills from JSON, and that can also be stored and
 * restored as binary through IBinarySerializable.
 */
using System.IO;
using Newtonsoft.Json;
using NORROVIO.ScoreCenter.Common;

namespace NORROVIO.ScoreCenter.Models
{
    [JsonObject]
	public class Omniture : IBinarySerializable
	{
		[JsonProperty("pageName")]
		public string PageName { get; set; }

		[JsonProperty("hier1")]
		public string Hier1 { get; set; }

		[JsonProperty("prop1")]
		public string Prop1 { get; set; }

		[JsonProperty("prop2")]
		public string Prop2 { get; set; }

        [JsonProperty("prop29")]
        public string Prop29 { get; set; }

        [JsonProperty("prop35")]
        public string Prop35 { get; set; }

		[JsonProperty("account")]
		public string Account { get; set; }

        #region Binary Serialization

        /// <summary>
        /// Fields are written in a fixed order that Read must mirror exactly; adding, removing or
        /// reordering a property makes data stored earlier read back into the wrong fields.
        /// </summary>
        public void Write(System.IO.BinaryWriter writer)
        {
            // Read pairs each of these with a plain ReadString, so WriteSafeString must emit
            // BinaryWriter's length-prefixed string format.
            writer.WriteSafeString(PageName);
            writer.WriteSafeString(Hier1);
            writer.WriteSafeString(Prop1);
            writer.WriteSafeString(Prop2);
            writer.WriteSafeString(Prop29);
            writer.WriteSafeString(Prop35);
            writer.WriteSafeString(Account);
        }

        public void Read(System.IO.BinaryReader reader)
        {
            // Reads the seven strings in Write's order; a truncated stream makes ReadString throw
            // EndOfStreamException.
            PageName = reader.ReadString();
            Hier1 = reader.ReadString();
            Prop1 = reader.ReadString();
            Prop2 = reader.ReadString();
            Prop29 = reader.ReadString();
            Prop35 = reader.ReadString();
            Account = reader.ReadString();
        }

        #endregion
	}
}
