/*
 * Describes a nutrient entry, possibly with nested sub-entries. It formats its quantity for
 * display and loads its description either from a stored copy at least as new as the entry or from
 * /nutritional-stuff.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace RalviDor.Core
{
	public class StuffModel
	{
        [JsonProperty("id")]
        public long Id { get; set; }
        
		[JsonProperty("unit")]
		public string Unit { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("value")]
		public float Value { get; set; }

		[JsonProperty("rdi")]
		public float? RDI { get; set; }

		[JsonProperty("less")]
		public bool Less { get; set; }

        [JsonProperty("ts")]
        public long TS { get; set; }

        [JsonProperty("stuff")]
        public List<StuffModel> Stuffs { get; set; }

		public string GetQuantityText(float servingCount, string lessFormat, string rdiFormat)
		{	
			// A Less entry shows its own Value, wrapped in lessFormat; other entries scale by
			// servingCount. Example: Value 2.5, Unit "g" and servingCount 2 give value 5 and text
			// "5g". With RDI 50 the percent is 5 * 100 / 50 = 10, formatted by rdiFormat and
			// appended after a space.
			var value = Less ? Value : (Value * servingCount);
			var quantity = string.Format("{0:0.##}{1}", value, Unit);

			if (Less) {
				quantity = string.Format(lessFormat, quantity);
			}

			// A missing or non-positive RDI adds no percent, which also avoids dividing by zero.
			if (RDI != null && RDI > 0) {
                var rdiValue = (value * 100) / RDI.Value;
				var rdi = string.Format(rdiFormat, rdiValue);
				quantity = string.Format("{0} {1}", quantity, rdi);
			}

			return quantity;
		} 

        public void GetDescription(System.Action<StuffResponse> successCallback, System.Action<BaseResponse> errorCallback)
		{
			StuffDescription.GetByLanguage(Id, Language)
			.ContinueWith(t =>
			{
                // Uses the same freshness rule as the ingredient lookup; on a hit, this instance's
                // Description is overwritten.
                if (t.Exception == null && t.Result != null && t.Result.TS >= TS)
                {  
					var response = new StuffResponse();
					response.Status = "ok";	
					response.Stuff = this;
					response.Stuff.Description = t.Result.Description;
					successCallback(response);
				}
				else
				{
					var request = new AitRequest("/nutritional-stuff", RestSharp.Method.GET);
					request.AddParameter("id", Id);
					request.AddParameter("language", Language);
					request.AutologInIfNeedAndExecuteAsync<StuffResponse>(successCallback, errorCallback);
                }
			});
		}

	}
}
