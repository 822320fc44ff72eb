/*
 * Describes an ingredient entry from the server. Its description comes from a stored,
 * language-keyed copy when that copy is at least as new as the entry; otherwise it is fetched from
 * the /ingredient endpoint.
 */
using Newtonsoft.Json;

namespace RalviDor.Core
{
	public class IngredientModel
	{
		[JsonProperty("id")]
		public long Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("language")]
		public string Language { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("ingredient_value")]
		public string Value { get; set; }

		[JsonProperty("is_nano")]
		public bool IsNano { get; set; }

		[JsonProperty("is_allergen")]
		public bool IsAllergen { get; set; }

		[JsonProperty("ts")]
		public long TS { get; set; }

		public void GetDescription(System.Action<IngredientResponse> successCallback, System.Action<BaseResponse> errorCallback)
		{
			IngredientDescription.GetByLanguage(Id, Language)
			.ContinueWith(t =>
			{
                    // The stored copy counts as current when its TS is not older than the entry's.
                    // For example, stored 120 against entry 100 is used, while stored 100 against
                    // entry 120 sends a server request. A failed lookup also falls through to the
                    // request.
                    if (t.Exception == null && t.Result != null && t.Result.TS >= TS)
                    {  
						var response = new IngredientResponse();
						response.Status = "ok";	
						// The response wraps this same instance, so this model's own Description
						// is overwritten too.
						response.Ingredient = this;
						response.Ingredient.Description = t.Result.Description;
						successCallback(response);
					}
					else
					{
						var request = new AitRequest("/ingredient", RestSharp.Method.GET);
						request.AddParameter("id", Id);
						request.AddParameter("language", Language);
						request.AutologInIfNeedAndExecuteAsync<IngredientResponse>(successCallback, errorCallback);
                	}
			});
		}
	}
}
