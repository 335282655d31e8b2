using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Evleria.Galrolix.TextureGenerator.Services.WebviewCallbacks.Models
{
    public class UpdateResult
    {
        [JsonPropertyName("hasProducts")]
        public bool? HasProducts { get; set; }
        [JsonPropertyName("productsToReport")]
        public List<string> ProductsToReport { get; set; }
    }
}
