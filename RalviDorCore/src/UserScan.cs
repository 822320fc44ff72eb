/*
 * Caches scan results in a local SQLite table, keeping the server's scan response as a JSON string
 * and exposing it as a lazily decoded object. Explicit conversions move rows to and from Scan.
 * Static helpers insert rows, update them, query by id or id range, and recreate the table. Most
 * writes start an async database call without awaiting it, so they return before the row is
 * stored.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using SQLite;

namespace RalviDor.Core
{
    public class UserScan
	{
		[PrimaryKey]
        public Int64 ScanId { get; set; }
		[MaxLength (1024)]
		public String JsonContent { get; set; }
        public DateTime ScanDateUtc { get; set; }
        public AuthenticationResult AuthenticationResult { get; set; }

        public String Barcode { get; set; }
        public Int32? ChannelId { get; set; }
        public Boolean IsAnswered { get; set; }
        /// <summary>
        /// The decoded form of JsonContent, filled on the first read of Content or by its setter.
        /// </summary>
        private AuthenticateResponse mContent;

		[Ignore]
		public AuthenticateResponse Content {
			get {
				if (mContent == null) 
				{
					// An empty or whitespace JSON string gives null and caches nothing, so the
					// next read tries again.
					if (String.IsNullOrWhiteSpace (JsonContent))
						return null;
					try 
					{
						mContent = new RestSharpJsonNetDeserializer ().Deserialize<AuthenticateResponse> (JsonContent);
						// The decoded object takes this row's ScanId.
						mContent.ScanId = this.ScanId;
					} catch
					{
						// If decoding fails, one retry runs on a copy with a single literal
						// substring replaced; an exception from that retry reaches the caller.
						mContent = new RestSharpJsonNetDeserializer ().Deserialize<AuthenticateResponse> (
							JsonContent.Replace ("pi_colors:[]", "bug:{}"));
					}
				}
				return mContent;
			}
			set	{ 
				mContent = value;
				// Setting Content rewrites JsonContent so the two stay in step; assigning
				// JsonContent directly afterwards leaves the cached object stale.
				JsonContent = new RestSharpJsonNetSerializer ().Serialize (mContent);
			}
		}

        public static explicit operator Scan (UserScan source)
        {
            return new Scan()
			{
                ScanId = source.ScanId,
                Barcode = source.Barcode,
                JsonContent = source.JsonContent,
                ScanDate = source.ScanDateUtc,
				ChannelId = source.ChannelId,
                IsAnswered = source.IsAnswered
			};
		}

        public static explicit operator UserScan(Scan source)
        {
            return new UserScan()
            {
                ScanId = source.ScanId,
                Barcode = source.Barcode,
                JsonContent = source.JsonContent,
                ScanDateUtc = source.ScanDate,
                ChannelId = source.ChannelId,
                IsAnswered = source.IsAnswered
            };
        }

        /// <summary>
        /// Assigning Content in the initializer also serializes scanData into JsonContent.
        /// </summary>
        public static UserScan Create(String barcode, AuthenticateResponse scanData)
        {
            return new UserScan()
            {
                ScanId = scanData.ScanId,
                Barcode = barcode,
                Content = scanData,
                ScanDateUtc = scanData.ScanDate.ToDateTime().ToUniversalTime(),
                ChannelId = scanData.ChannelId,
                IsAnswered = scanData.IsAnswered
            };
        }

        public static void Add(String barcode, AuthenticateResponse scanData)
        {
            // Scans without a barcode are not stored.
            if (String.IsNullOrWhiteSpace(barcode))
                return;
            DataContext.Instance.DB.InsertAsync(Create(barcode, scanData));
        }

        public static void Add(UserScan scan)
        {
            DataContext.Instance.DB.InsertAsync(scan);
        }

        public static void Update(AuthenticateResponse scanData)
        {
            // GetAsync faults when no row has this ScanId, so the Exception check skips the update
            // rather than reading Result on a faulted task, which would throw.
            DataContext.Instance.DB.GetAsync<UserScan>(s => s.ScanId == scanData.ScanId).ContinueWith((t) => 
            {
                if (t.Exception == null && t.Result != null)
                {
                    // Setting Content also rewrites JsonContent, so the stored JSON is refreshed
                    // by the update.
                    t.Result.Content = scanData;
                    t.Result.IsAnswered = scanData.IsAnswered;
                    DataContext.Instance.DB.UpdateAsync(t.Result);    
                }
            });
        }

        public static void Add(List<Scan> scans)
        {
            // The true argument runs all the inserts in one transaction.
            DataContext.Instance.DB.InsertAllAsync(
                scans.ConvertAll<UserScan>((Scan input) => { return (UserScan)input; }), true);
        }

        public static async Task<List<UserScan>> GetAllAsync()
        {
            return await DataContext.Instance.DB.Table<UserScan>().ToListAsync();
        }

        public static async Task<List<UserScan>> GetBeforeAsync(Int32 id)
        {
            return await DataContext.Instance.DB.Table<UserScan>().Where(s => s.ScanId <= id).ToListAsync();
		}

        public static async Task<List<UserScan>> GetBetweenAsync(Int64 minId, Int64 maxId)
        {
            // Both bounds are inclusive and the newest id comes first, so a range of 10 to 12
            // gives 12, 11, 10 where those rows exist.
            return await DataContext.Instance.DB.Table<UserScan>().Where(s => s.ScanId >= minId && s.ScanId <= maxId).
                OrderByDescending(s => s.ScanId).ToListAsync();
        }

        public static async Task<UserScan> GetByScanIdAsync(Int64 scanId)
        {
            // GetAsync throws when no row matches, rather than returning null.
            return await DataContext.Instance.DB.GetAsync<UserScan>(s => s.ScanId == scanId);
        }
			
		/// <summary>
		/// Returns at once; the drop and the recreate run in the background and are not awaited.
		/// </summary>
		public static void DropTable()
		{
			DataContext.Instance.DB.DropTableAsync <UserScan>().ContinueWith(t => 
            {
                DataContext.Instance.DB.CreateTableAsync<UserScan>();
            });
		}
	}
}
