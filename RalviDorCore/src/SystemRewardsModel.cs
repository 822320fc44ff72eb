/*
 * Fetches reward event rules from the service, filtered by the device's language and numeric
 * country code, and mirrors them into a local SQLite table. Stored rules are looked up by action
 * name; each rule is checked against the user's last action of that kind for a new-location
 * requirement and a repeat period, and the points of all passing rules are summed.
 * RewardEventModel is the wire form and SystemRewardEvent the stored form; ConvertEvent maps one
 * to the other field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;

namespace RalviDor.Core
{
	public class SystemRewardsModel : BaseResponse
	{
		[JsonProperty("events")]
		public List<RewardEventModel> Events { get; set; }

		[JsonIgnore]
		public bool HasEvents { get { return Events != null && Events.Any (); } }

		public static void Get(Action<SystemRewardsModel> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest ("/reward/events", RestSharp.Method.GET);
			var httpClient = HttpClientFactory.Get ();
			if (httpClient.Device != null) 
			{
				request.AddParameter ("language", httpClient.Device.Language);
				var countryIso = CountryIsoHelper.ToNumeric (httpClient.Device.CountryCode).ToString ();
				// A numeric code of 0 is left out; any other code is padded to three digits, so 40
				// is sent as 040.
				if (!string.IsNullOrEmpty (countryIso) && !string.Equals (countryIso, "0"))
				{
					request.AddParameter ("country_iso", countryIso.PadLeft (3, '0'));
				}
			}

			request.AutologInIfNeedAndExecuteAsync<SystemRewardsModel> (successCallback, errorCallback);
		}

		public static async Task<SystemRewardsModel> GetRewardsAsync()
		{
			var request = new AitRequest ("/reward/events", RestSharp.Method.GET);
			var httpClient = HttpClientFactory.Get ();
			if (httpClient.Device != null) 
			{
				request.AddParameter ("language", httpClient.Device.Language);
				var countryIso = CountryIsoHelper.ToNumeric (httpClient.Device.CountryCode).ToString ();
				// Same country filtering as Get: 0 is dropped and the rest are padded to three
				// digits.
				if (!string.IsNullOrEmpty (countryIso) && !string.Equals (countryIso, "0"))
				{
					request.AddParameter ("country_iso", countryIso.PadLeft (3, '0'));
				}
			}	

			return await request.newAutologInIfNeedAndExecuteAsync<SystemRewardsModel> ();
		}
		public static void GetAndStoreToDb()
		{
			// The continuation is not awaited, so this returns at once; if the fetch faults,
			// task.Result rethrows inside the continuation and nothing is stored.
			GetRewardsAsync ().ContinueWith (async task => 
			{
				if (task.Result != null)
				{
					await StoreToLocalDb (task.Result);
				}
			});
		}

		public static async Task StoreToLocalDb(SystemRewardsModel systemRewards)
		{
			// A response with an empty or missing event list clears the table, so the local rules
			// follow the last response that arrived.
			if (systemRewards.HasEvents) 
			{
				await SystemRewardEvent.InsertAllAsync (systemRewards.Events.ConvertAll(SystemRewardEvent.ConvertEvent));
			} 
			else 
			{
				await SystemRewardEvent.DeleteAll ();
			}
		}
	}

	public class RewardEventModel : BaseItem
	{
		[JsonProperty("points")]
		public int? Points { get; set; }

		[JsonProperty("action")]
		public string Action { get; set; }

		[JsonProperty("period")]
		public string Period { get; set; }

		[JsonProperty("is_new_location")]
		public bool? NewLocation { get; set; }

		[JsonProperty("gifts")]
		public IList<string> Gifts { get; set; }

		[JsonIgnore]
		public EventPeriodType PeriodType { get { return GetPeriodType (Period); } }

		[JsonIgnore]
		public UserActionType ActionType { get { return UserAction.GetActionType (Action); } }

		/// <summary>
		/// A new dictionary is built on every read.
		/// </summary>
		static Dictionary<EventPeriodType, string> Periods
		{
			get
			{
				return new Dictionary<EventPeriodType, string>()
				{
					{ EventPeriodType.Once, "once" },
					{ EventPeriodType.Always, "always" },
					{ EventPeriodType.Daily, "once a day" },
					{ EventPeriodType.Weekly, "once a week" },
					{ EventPeriodType.Monthly, "once a month" }
				};
			}
		}

		public static EventPeriodType GetPeriodType(string period)
		{
			if (string.IsNullOrEmpty (period))
				return EventPeriodType.None;

			// Matching is exact and case-sensitive, and First throws InvalidOperationException for
			// any text outside the five listed strings.
			return Periods.First (p => p.Value == period).Key;
		}
	}

	public class SystemRewardEvent
	{
		[PrimaryKey]
		public int Id { get; set; }
		public string Name { get; set; }
		public int? Points { get; set; }
		public string Action { get; set; }
		public string Period { get; set; }
		public bool? NewLocation { get; set; }

		public EventPeriodType PeriodType
		{
			get { return RewardEventModel.GetPeriodType (Period); }
		}

		/// <summary>
		/// Deletes every stored row; the table stays, so a lookup during a sync finds no rows
		/// rather than no table.
		/// </summary>
		public static async Task DeleteAll()
		{
			await DataContext.Instance.DB.DeleteAllAsync<SystemRewardEvent> ();
		}

		public static async Task<int> InsertAllAsync(IEnumerable<SystemRewardEvent> events)
		{
			// Existing rows are removed before the insert, so rules from an older fetch are not
			// kept alongside the new ones.
			await DeleteAll();
			return await DataContext.Instance.DB.InsertAllAsync (events);
		}

		public static Task<List<SystemRewardEvent>> GetByActionAsync(string action)
		{
			return DataContext.Instance.DB.Table<SystemRewardEvent> ().Where (e => e.Action == action).ToListAsync();
		}

		public static Task<List<SystemRewardEvent>> GetAllAsync()
		{
			return DataContext.Instance.DB.Table<SystemRewardEvent>().ToListAsync ();
		}

		public static async Task<SystemRewardEvent> GetAppropriateEventAsync(UserActionType userActionType, int lat, int lng)
		{
			return await GetAppropriateEventAsync (new UserAction{ ActionType = userActionType, Latitude = lat, Longitude = lng });
		}

		public static async Task<SystemRewardEvent> GetAppropriateEventAsync(UserAction userAction)
		{
			var rewards = await GetByActionAsync (userAction.Action);
			if (rewards != null) 
			{
				// Missing coordinates on the action count as 0.
				var rewardDetails = rewards.Where(e => e.MatchConditions(userAction.Latitude ?? 0, userAction.Longitude ?? 0));
				var earning = rewardDetails.FirstOrDefault ();
				if (earning != null) 
				{
					// The first matching rule is returned with its Points replaced by the total
					// over every matching rule; for example matches worth 5 and 10 return the
					// first rule with Points 15.
					earning.Points = rewardDetails.Sum (e => e.Points ?? 0);
					return earning;
				}
			}
			return null;
		}

		public static async Task<int> PointsForEventAsync(UserActionType userActionType, int lat, int lng)
		{
			return await PointsForEventAsync (new UserAction{ ActionType = userActionType, Latitude = lat, Longitude = lng });
		}

		public static async Task<int> PointsForEventAsync(UserAction targetAction)
		{
			var rewards = await GetByActionAsync (targetAction.Action);
			if (rewards != null) 
			{
				// Uses the same filter as GetAppropriateEventAsync but returns only the summed
				// points, which is 0 when nothing matches.
				return rewards.Where(e => e.MatchConditions(targetAction.Latitude ?? 0, targetAction.Longitude ?? 0)).Sum (e => e.Points ?? 0);
			}

			return 0;
		}

		public static SystemRewardEvent ConvertEvent(RewardEventModel rewardEvent)
		{
			if (rewardEvent == null)
				return null;

			return new SystemRewardEvent 
			{
				Id = rewardEvent.Id,
				Name = rewardEvent.Name,
				Points = rewardEvent.Points,
				Action = rewardEvent.Action,
				Period = rewardEvent.Period,
				NewLocation = rewardEvent.NewLocation
			};
		}

		public static RewardEventModel ConvertEvent(SystemRewardEvent rewardEvent)
		{
			if (rewardEvent == null)
				return null;

			return new RewardEventModel 
			{
				Id = rewardEvent.Id,
				Name = rewardEvent.Name,
				Points = rewardEvent.Points,
				Action = rewardEvent.Action,
				Period = rewardEvent.Period,
				NewLocation = rewardEvent.NewLocation
			};
		}

		/// <summary>
		/// Every rule passes when no earlier action of this kind exists. Otherwise a new-location
		/// rule needs the new point more than Accuracy kilometres from the last one, and a rule
		/// with a period needs enough time since the last action, though registration skips the
		/// period check.
		/// </summary>
		public bool MatchConditions(int latitide, int longitude)
		{
			bool result = true;
			var lastAction = UserAction.GetLastAction (Action);
			if (lastAction != null) 
			{
				if (NewLocation.GetValueOrDefault ()) 
				{
					result = IsNewLocation (lastAction.Latitude ?? 0, lastAction.Longitude ?? 0, latitide, longitude);
				}

				if (result && PeriodType != EventPeriodType.None && Action != UserAction.GetActionName (UserActionType.UserRegistration)) 
				{
					// DateUtc is converted to local time because IsOutPeriod subtracts it from
					// DateTime.Now.
					result = IsOutPeriod (PeriodType, lastAction.DateUtc.ToLocalTime ());
				}
			}

			return result;
		}

		public bool IsNewLocation(int oldLatitude, int oldLongitude, int newLatitude, int newLongitude)
		{
			return !LocationHelper.SameLocations (oldLatitude, oldLongitude, newLatitude, newLongitude);
		}

		/// <summary>
		/// Always passes and Once fails whenever an earlier action exists; the other periods need
		/// more than 1, 7 or 30 days since it, so an action 1.5 days ago passes Daily but not
		/// Weekly.
		/// </summary>
		public bool IsOutPeriod(EventPeriodType periodType, DateTime lastDate)
		{
			if (periodType == EventPeriodType.Always) 
				return true;

			if (periodType == EventPeriodType.Once)
				return false;

			var lastSpan = DateTime.Now - lastDate;
			if (periodType == EventPeriodType.Daily && lastSpan.TotalDays > 1)
				return true;

			if (periodType == EventPeriodType.Weekly && lastSpan.TotalDays > 7)
				return true;

			if (periodType == EventPeriodType.Monthly && lastSpan.TotalDays > 30)
				return true;

			return false;
		}
	}
}
