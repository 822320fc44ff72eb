/*
 * Caches descriptions from StuffModel in a local SQLite table. Rows are keyed by id alone and
 * looked up by id and language. Inserts, updates and the table reset are started without awaiting
 * them.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace RalviDor.Core
{
	public class StuffDescription
	{
		[PrimaryKey]
		public long Id { get; set; }

		public string Name { get; set; }

		public string Language { get; set; }

		public string Description { get; set; }

		public long TS { get; set; }

		public static StuffDescription Create(StuffModel source)
		{
			return new StuffDescription
			{
				Id = source.Id,
				Name = source.Name,
				Language = source.Language,
				Description = source.Description,
				TS = source.TS
			};
		}

		public static void Add(StuffModel source)
		{
			// InsertOrReplace overwrites any row with the same id, even one in another language.
			DataContext.Instance.DB.InsertOrReplaceAsync(StuffDescription.Create (source));
		}

		public static async Task<StuffDescription> GetByLanguage(long id, string language)
		{
			return await DataContext.Instance.DB.GetAsync<StuffDescription> (p => p.Id == id && p.Language == language);
		}

		public static async Task<List<StuffDescription>> GetAllAsync()
		{
			return await DataContext.Instance.DB.Table<StuffDescription>().ToListAsync ();
		}

		/// <summary>
		/// When the lookup for this id and language succeeds, only name, description and timestamp
		/// are updated. A failed or empty lookup falls back to Add. Everything runs after the
		/// method returns.
		/// </summary>
		public static void UpdateOrInsert(StuffModel source)
		{
			GetByLanguage (source.Id, source.Language).ContinueWith (t => {
				if (t.Exception == null && t.Result != null) {
					var item = t.Result;
					item.Name = source.Name;
					item.Description = source.Description;
					item.TS = source.TS;
					DataContext.Instance.DB.UpdateAsync (item);
				} else {
					StuffDescription.Add (source);
				}
			});
		}

		/// <summary>
		/// The table is created again only after the drop task finishes, which leaves it empty.
		/// </summary>
		public static void DropTable ()
		{
			DataContext.Instance.DB.DropTableAsync<StuffDescription> ().ContinueWith(t=>{
				DataContext.Instance.DB.CreateTableAsync<StuffDescription>();
			});
		}
	}
}
