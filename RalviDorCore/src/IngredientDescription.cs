/*
 * Caches ingredient descriptions from IngredientModel in a local SQLite table. Rows are keyed by
 * id alone but looked up by id together with language. Writes are started and not awaited.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using System.Collections.Generic;

namespace RalviDor.Core
{
	public class IngredientDescription
	{
		[PrimaryKey]
		public long Id { get; set; }

		public string Name { get; set; }

		public string Language { get; set; }

		public string Description { get; set; }

		public long TS { get; set; }

		public static IngredientDescription Create(IngredientModel source)
		{
			return new IngredientDescription
			{
				Id = source.Id,
				Name = source.Name,
				Language = source.Language,
				Description = source.Description,
				TS = source.TS
			};
		}

		/// <summary>
		/// InsertOrReplace replaces any row with the same id, whatever its language.
		/// </summary>
		public static void Add(IngredientModel source)
		{
			DataContext.Instance.DB.InsertOrReplaceAsync(IngredientDescription.Create (source));
		}

		public static async Task<IngredientDescription> GetByLanguage(long id, string language)
		{
			return await DataContext.Instance.DB.GetAsync<IngredientDescription> (p => p.Id == id && p.Language == language);
		}

		public static async Task<List<IngredientDescription>> GetAllAsync()
		{
			return await DataContext.Instance.DB.Table<IngredientDescription>().ToListAsync ();
		}

		/// <summary>
		/// Copies name, description and timestamp onto the row found for this id and language. If
		/// the lookup fails or finds nothing, it falls back to Add. The write happens after the
		/// method returns.
		/// </summary>
		public static void UpdateOrInsert(IngredientModel source)
		{
			GetByLanguage (source.Id, source.Language).ContinueWith (t => {
				if (t.Exception == null && t.Result != null) {
					var item = t.Result;
					item.Name = source.Name;
					item.Description = source.Description;
					item.TS = source.TS;
					DataContext.Instance.DB.UpdateAsync (item);
				} else {
					IngredientDescription.Add (source);
				}
			});
		}

		/// <summary>
		/// Empties the table by recreating it. Creation is chained after the drop so that it runs
		/// only once the drop has finished.
		/// </summary>
		public static void DropTable ()
		{
			DataContext.Instance.DB.DropTableAsync<IngredientDescription> ().ContinueWith(t=>{
				DataContext.Instance.DB.CreateTableAsync<IngredientDescription>();
			});
		}
	}
}
