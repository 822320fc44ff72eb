/*
 * Sends the activation code, serialized under the JSON key "code", as the body of a POST to the
 * agent activation endpoint and returns the parsed response.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

namespace RalviDor.Core
{
    public class BrandAmbModel
    {
        [JsonProperty("code")]
        public string ActivationCode { get; set; }

        public async Task<BaseResponse> ActivateAgentAsync()
        {
            var rRequest = new AitRequest("/brand_ambassador/activate_agent", Method.POST);
            rRequest.AddBody(this);
            return await rRequest.newAutologInIfNeedAndExecuteAsync<BaseResponse>();
        }
    }
}
