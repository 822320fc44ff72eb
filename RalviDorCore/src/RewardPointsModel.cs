/*
 * Reads the pending and accepted reward point counts from the service, either through callbacks or
 * as an awaitable task; both paths send the same GET request.
 */
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace RalviDor.Core
{
	public class RewardPointsModel : BaseResponse
	{
		[JsonProperty ("points")]
		public Points PointsCount { get; set; }

		public static void GetPoints(Action<RewardPointsModel> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest ("/reward/points", RestSharp.Method.GET);
			request.AutologInIfNeedAndExecuteAsync<RewardPointsModel> (successCallback, errorCallback);
		} 

		public static async Task<RewardPointsModel> GetPointsAsync()
		{
			var request = new AitRequest ("/reward/points", RestSharp.Method.GET);
			// There is no error callback on this path, so the awaited result is the only outcome
			// the caller sees.
			return await request.newAutologInIfNeedAndExecuteAsync<RewardPointsModel> ();
		} 

		public class Points
		{
			[JsonProperty ("pending")]
			public int Pending { get; set; }

			[JsonProperty ("accepted")]
			public int Accepted { get; set; }
		}
	}
}
