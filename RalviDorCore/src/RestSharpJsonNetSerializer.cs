/*
 * Converts request bodies into JSON text for RestSharp through a Json.NET serializer, either one
 * built with default settings or one passed in. Serialize runs that serializer into a
 * JsonTextWriter over a StringWriter and returns the collected text, so each call yields one
 * string.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp.Serializers;

namespace RalviDor.Core
{
    public class RestSharpJsonNetSerializer : ISerializer
    {
        private readonly JsonSerializer _serializer;

        public string DateFormat { get; set; }
        public string RootElement { get; set; }
        public string Namespace { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// The default serializer writes nulls and default values out explicitly and ignores
        /// unknown members.
        /// </summary>
        public RestSharpJsonNetSerializer()
        {
            ContentType = "application/json";

            _serializer = new JsonSerializer
            {
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Include,
                DefaultValueHandling = DefaultValueHandling.Include
            };
        }

        /// <summary>
        /// The given serializer is used with its own settings unchanged. None of the default
        /// settings from the other constructor are applied.
        /// </summary>
        public RestSharpJsonNetSerializer(JsonSerializer serializer)
        {
            ContentType = "application/json";
            _serializer = serializer;
        }

        public string Serialize(object obj)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var jsonTextWriter = new JsonTextWriter(stringWriter))
                {
                    // Indented output only makes the request body larger. It does not change the
                    // JSON meaning.
                    jsonTextWriter.Formatting = Formatting.Indented;
                    // JSON requires double quotes around names and strings, so single-quoted
                    // output would be rejected by strict parsers.
                    jsonTextWriter.QuoteChar = '"';

                    _serializer.Serialize(jsonTextWriter, obj);

                    return stringWriter.ToString();
                }
            }
        }
    }
}
