/*
 * Adapts Json.NET to RestSharp's IDeserializer. AitRestClient registers it for JSON responses, and
 * AitRequest calls the string overload directly. Blank content gives default(T), which is null for
 * reference types, and never reaches Json.NET.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Deserializers;

namespace RalviDor.Core
{
    public class RestSharpJsonNetDeserializer : IDeserializer
    {
        public string DateFormat { get; set; }
        public string Namespace { get; set; }
        public string RootElement { get; set; }

        public T Deserialize<T>(IRestResponse response)
        {
            return this.Deserialize<T>(response.Content);
        }

        public T Deserialize<T>(string jsonString)
        {
            if (string.IsNullOrWhiteSpace(jsonString))
            {
                return default(T);
            }
                
            return JsonConvert.DeserializeObject<T>(jsonString);        
        }
    }
}
