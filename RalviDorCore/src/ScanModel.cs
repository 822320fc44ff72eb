/*
 * Wraps server calls for scan history: the ids of earlier scans, fetched page by page, the details
 * for a set of ids, and the modules enabled for a channel. Each call builds an AitRequest and
 * passes the decoded response to a callback. GetPreviousScansAsync is the exception: it returns
 * the response as an awaitable task.
 */
using System;
using System.Collections.Generic;
using RestSharp;

namespace RalviDor.Core
{
	public class ScanModel
	{
		public static void PreviousIds(Action<ScanIdResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			// Zero means there is no starting point, so the overload below sends no "before"
			// parameter.
			PreviousIds (0, successCallback, errorCallback);
		}

		public static void PreviousIds(Int64 lastId, Action<ScanIdResponse> successCallback, 
			Action<BaseResponse> errorCallback)
		{
			AitRequest request = new AitRequest ("/authenticate/history", Method.GET);
			// Only a nonzero lastId is sent; for example, 1200 goes out as before=1200.
			if (lastId != 0)
				request.AddParameter("before", lastId);
            request.AutologInIfNeedAndExecuteAsync<ScanIdResponse>(successCallback, errorCallback);
		}

		public static void PreviousScans(Int64[] ids, Action<ScanRespose> successCallback, 
			Action<BaseResponse> errorCallback)
		{
			AitRequest request = new AitRequest ("/authenticate/info", Method.GET);
			// The ids are joined with commas, so {5, 7, 9} is sent as scan_ids=5,7,9.
			request.AddParameter("scan_ids", String.Join (",", ids));
            request.AutologInIfNeedAndExecuteAsync<ScanRespose>(successCallback, errorCallback);
		}

        public async static System.Threading.Tasks.Task<ScanRespose> GetPreviousScansAsync(Int64[] ids)
        {
            AitRequest request = new AitRequest("/authenticate/info", Method.GET);
            request.AddParameter("scan_ids", String.Join(",", ids));
            // Same request as PreviousScans, but the result is awaited and returned instead of
            // being passed to callbacks.
            return await request.newAutologInIfNeedAndExecuteAsync<ScanRespose>();
        }

        public static void EnabledModules(Int32 channelId, Action<ModulesResponse> successCallback, 
            Action<BaseResponse> errorCallback)
        {
            AitRequest request = new AitRequest ("/authenticate/channelinfo", Method.GET);
            request.AddParameter("id", channelId);
            request.AutologInIfNeedAndExecuteAsync<ModulesResponse>(successCallback, errorCallback);
        }
    }

	public class ScanIdResponse : BaseResponse
	{
		[Newtonsoft.Json.JsonProperty ("scans_ids")]
		public Int64[] ScanIds { get; set; }
	}

	public class ScanRespose : BaseResponse
	{
		[Newtonsoft.Json.JsonProperty ("scans")]
		public List<Scan> Scans { get; set; }
	}
}
