/*
 * Server record of a barcode scan: id, barcode, raw result JSON, timestamp, optional channel, and
 * whether it has been answered.
 */
using System;
using Newtonsoft.Json;

namespace RalviDor.Core
{
	public class Scan
	{

		[JsonProperty("id")]
		public long ScanId { get; set; }
		
		[JsonProperty("barcode")]
		public string Barcode { get; set; }
		
		[JsonProperty("json_result")]
		public string JsonContent { get; set; }
		
		[JsonProperty("ts")]
		public DateTime ScanDate { get; set; }
		
		[JsonProperty("channel")]
		public int? ChannelId { get; set; }

		[JsonProperty("is_answered")]
		public bool IsAnswered { get; set; }
	}
}
