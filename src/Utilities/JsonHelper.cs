/*
 * Reads a whole response stream into a string and deserializes it with Json.NET, either into a
 * type the caller picks or into a string-to-string dictionary. Both methods use the same lenient
 * settings. Null JSON values and unknown members are skipped, reference loops are ignored, and
 * existing objects are replaced rather than filled. Any error is marked handled and written to
 * debug output instead of being thrown. Bad input can therefore produce a partly filled result or
 * a default value rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace NORROVIO.ScoreCenter.Utilities
{
    /// <summary>
    /// A JSON deserializing utility class
    /// </summary>
    public class JsonHelper
    {
        /// <summary>
        /// Deserializes a specific JSON stream into a concrete type.
        /// </summary>
        /// <typeparam name="T">The concrete Type into which the JSON is deserialized.</typeparam>
        /// <param name="responseStream">A stream containing the JSON.</param>
        /// <returns>A deserialized object of Type typeparam[T].</returns>
        public static T DeserializeJson<T>(Stream responseStream)
        {
            string responseString;
            // Disposing the reader also disposes responseStream, so the caller cannot read the
            // stream again after this call.
            using (var reader = new StreamReader(responseStream))
                responseString = reader.ReadToEnd();

            return JsonConvert.DeserializeObject<T>(responseString, new JsonSerializerSettings
                                                                       {
                                                                           NullValueHandling = NullValueHandling.Ignore,
                                                                           MissingMemberHandling = MissingMemberHandling.Ignore,
                                                                           ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                                                                           ObjectCreationHandling = ObjectCreationHandling.Replace,
                                                                           Error = (sender2, args) =>
                                                                                       {
                                                                                           // Marking the error handled stops Json.NET from
                                                                                           // throwing and lets deserialization go on past the
                                                                                           // bad member; the logged Path shows where the error
                                                                                           // occurred.
                                                                                           args.ErrorContext.Handled = true;
                                                                                           System.Diagnostics.Debug.WriteLine(
                                                                                               string.Format("[JsonHelper:DeserializeJson] Ignoring Error - {0}: {1}",
                                                                                                             args.ErrorContext.Path, args.ErrorContext.Error));
                                                                                       }
                                                                       });
        }

        /// <summary>
        /// Expects a flat JSON object; number or boolean values come back as their text, while
        /// nested objects or arrays cannot become strings and are passed to the error handler.
        /// </summary>
        public static Dictionary<string, string> DeserializeDictionary(Stream responseStream)
        {
            string responseString;
            using (var reader = new StreamReader(responseStream))
                responseString = reader.ReadToEnd();

            // Uses the same settings as DeserializeJson; only the tag in the debug message is
            // different.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(responseString, new JsonSerializerSettings
                                                                                {
                                                                                    NullValueHandling = NullValueHandling.Ignore,
                                                                                    MissingMemberHandling = MissingMemberHandling.Ignore,
                                                                                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                                                                                    ObjectCreationHandling = ObjectCreationHandling.Replace,
                                                                                    Error = (sender2, args) =>
                                                                                                {
                                                                                                    // Handled errors here drop only the offending entry,
                                                                                                    // and the rest of the dictionary is still returned.
                                                                                                    args.ErrorContext.Handled = true;
                                                                                                    System.Diagnostics.Debug.WriteLine(
                                                                                                        string.Format("[JsonHelper:DeserializeDictionary] Ignoring Error - {0}: {1}",
                                                                                                                      args.ErrorContext.Path, args.ErrorContext.Error));
                                                                                                }
                                                                            });
        }
    }
}
