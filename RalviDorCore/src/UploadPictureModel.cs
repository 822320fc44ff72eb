/*
 * Uploads a file to /upload as a series of POST requests of at most 100000 bytes each. Upload
 * reads the whole file into memory, and UploadChunk sends one piece. On success it recurses with
 * the remaining bytes, so chunks go strictly one after another.
 */
using System;
using System.IO;

namespace RalviDor.Core
{
	public class UploadPictureModel
	{
		private const int MaxChunkSize = 100000;

		public static void Upload(string path, string name, Action<UploadPictureResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			var fs = new FileStream(path, FileMode.Open, FileAccess.Read);
			var data = new byte[fs.Length];
			fs.Read(data, 0, data.Length);
			fs.Close();

			// Rounds up: 250000 bytes give 3 chunks of 100000, 100000 and 50000 bytes, and an
			// empty file gives 0.
			var chunks = (int)Math.Ceiling(data.Length / (double)MaxChunkSize);

			Console.WriteLine("Start uploading picture: total size {0}, chunks count {1}", data.Length, chunks);
			UploadChunk(chunks, 0, data, name, successCallback, errorCallback);
		}

		private static void UploadChunk(int chunkCount, int currentChunk, byte[] data, string name, Action<UploadPictureResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			// data holds only the bytes not yet sent, so each chunk is taken from its start.
			var chunkSize = data.Length < MaxChunkSize ? data.Length : MaxChunkSize;

			var chunk = new byte[chunkSize];
			Array.Copy(data, chunk, chunkSize);

			Console.WriteLine("Send chunk {0}, size {1}", currentChunk, chunkSize);

			var request = new AitRequest(string.Format("/upload?name={0}&chunk={1}&chunks={2}", name, currentChunk, chunkCount), RestSharp.Method.POST);
			// The header carries the maximum size even for a shorter last chunk.
			request.AddHeader("chunk_size", MaxChunkSize.ToString());
			request.AddParameter("image/jpeg", chunk, RestSharp.ParameterType.RequestBody);
			request.AutologInIfNeedAndExecuteAsync<UploadPictureResponse>(successResponse =>
			{
				// Stops early as soon as the server returns a URL. Otherwise it continues until
				// the last index, chunkCount - 1, has been sent, then reports the final response.
				if (string.IsNullOrEmpty(successResponse.FileUrl) && currentChunk < chunkCount - 1)
				{
					var restLength = data.Length - chunkSize;
					var rest = new byte[restLength];
					Array.Copy(data, chunkSize, rest, 0, restLength);
					UploadChunk(chunkCount, ++currentChunk, rest, name, successCallback, errorCallback);
				}
				else
				{
					successCallback(successResponse);
				}
			}, errorResponse =>
			{
				errorCallback(errorResponse);
			});
		}
	}
}
