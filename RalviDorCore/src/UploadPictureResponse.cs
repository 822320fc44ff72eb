/*
 * Upload reply; a non-empty url ends the chunked upload.
 */
using Newtonsoft.Json;

namespace RalviDor.Core
{
	public class UploadPictureResponse : BaseResponse
	{
		[JsonProperty("url")]
		public string FileUrl { get; set; }
	}
}
