/*
 * Uploads a captured scan image, then reports the uploaded image's address for that scan to the
 * service and deletes the local file. UploadAndSend takes the path and scan id cached in static
 * properties and clears them; a ScannedImageUploader uploads the file, and on success posts a
 * ScannerCapturedImageModel, while on failure it removes the file directly.
 */
using System;
using Newtonsoft.Json;
using System.IO;

namespace RalviDor.Core
{
	public class ScannerCapturedImageModel
	{
		[JsonProperty("scan_id")]
		public long ScanId { get; set; }

		[JsonProperty("image_url")]
		public string ImageUrl { get; set; }

		[JsonIgnore]
		public string FilePath { get; set; }

		public static string CachedImagePath { get; set; }
		public static long? CachedScanId { get; set; }

		public static void UploadAndSend(Action<string> beforeUpload)
		{
			// Both the path and the scan id must be cached; if either is missing nothing happens.
			if (CachedImagePath == null || !CachedScanId.HasValue)
				return;

			var path = CachedImagePath;
			var scanId = CachedScanId.GetValueOrDefault ();

			// The cache is cleared before the upload starts, so a second call does nothing until a
			// new capture is stored.
			CachedImagePath = null;
			CachedScanId = null;

			if (beforeUpload != null)
				beforeUpload (path);

			var upload = new ScannedImageUploader ();
			upload.UploadAndSubmit (path, scanId);
		}

		public void Send()
		{
			var request = new AitRequest ("/authentication_image", RestSharp.Method.POST);
			request.AddBody (this);
			// One callback handles both success and error, so the local file is deleted whatever
			// the server answers.
			request.AutologInIfNeedAndExecuteAsync<BaseResponse> (SendCallback, SendCallback);
		}

		public void SendCallback(BaseResponse response)
		{
			File.Delete (FilePath);
		}

	}

	public class ScannedImageUploader
	{
		public long ScanId { get; set; }

		public string ImagePath { get; set; }

		public void UploadAndSubmit(string path, long scanId)
		{
			ImagePath = path;
			ScanId = scanId;

			UploadPictureModel.Upload(path, string.Format("{0}.jpg", Guid.NewGuid ()), OnSuccessUpload, OnErrorUpload);
		}

		public void OnSuccessUpload(UploadPictureResponse response)
		{
			var img = new ScannerCapturedImageModel { ScanId = this.ScanId, ImageUrl = response.FileUrl, FilePath = ImagePath };
			img.Send ();
		}

		public void OnErrorUpload(BaseResponse response)
		{
			File.Delete (ImagePath);
		}
	}
}
