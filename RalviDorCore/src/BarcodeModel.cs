/*
 * One barcode from JSON: its databar code and its name.
 */
using Newtonsoft.Json;

namespace RalviDor.Core
{
	public class BarcodeModel
	{
		[JsonProperty("databar")]
		public string Databar { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}
}
