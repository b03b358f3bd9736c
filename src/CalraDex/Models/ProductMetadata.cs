/*
 * Shape of the product manifest: a products array whose entries each carry a name and a URL.
 */
using Newtonsoft.Json;

namespace CalraDex.Models
{
    public class ProductMetadata
    {
        [JsonProperty("products")]
        public ProductMetadataItem[] Products { get; set; }
    }

    public class ProductMetadataItem
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
