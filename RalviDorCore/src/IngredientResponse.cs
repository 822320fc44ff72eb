/*
 * Server response carrying one ingredient, returned by the /ingredient request.
 */
using Newtonsoft.Json;

namespace RalviDor.Core
{
    public class IngredientResponse : BaseResponse
    {
        [JsonProperty("ingredient")]
        public IngredientModel Ingredient { get; set; }
    }
}
