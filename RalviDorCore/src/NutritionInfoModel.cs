/*
 * Holds a product's nutrition data: package and serving size, energy per serving, nutrient entries
 * and ingredients.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalviDor.Core
{
	public class NutritionInfoModel
	{
		[JsonProperty("unit")]
		public string PackageUnit { get; set; }

		[JsonProperty("package_value")]
		public float PackageValue { get; set; }

		[JsonProperty("serving_size")]
		public float ServingSize { get; set; }

		[JsonProperty("serving_energy")]
		public float? CaloriesServingEnergy { get; set; }

		/// <summary>
		/// Converts kilocalories to kilojoules at 4.184 per kcal, so 100 gives 418.4; a null energy
		/// stays null.
		/// </summary>
		public float? DjServingEnergy { get { return CaloriesServingEnergy * 4.184f; } }

		[JsonProperty("stuff")]
		public List<StuffModel> Stuffs { get; set; }

		[JsonProperty("ingredients")]
		public List<IngredientModel> Ingredients { get; set; }
	}
}
