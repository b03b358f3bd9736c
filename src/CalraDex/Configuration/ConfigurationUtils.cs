/*
 * Reads the product list from a JSON file embedded in the assembly and deserializes it with
 * System.Text.Json. A missing resource, or any exception while reading or parsing, yields an empty
 * sequence instead of an error.
 */
using CalraDex.Models;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace CalraDex.Configuration
{
    internal static class ConfigurationUtils
    {
        internal static IEnumerable<ProductMetadataItem> GetProductMetadata()
        {
            try
            {
                using var stream = typeof(ConfigurationUtils).Assembly.GetManifestResourceStream(
                    "CalraDex.Resources.Other.product.manifest.json");
                if (stream == null) return Array.Empty<ProductMetadataItem>();
                using var reader = new StreamReader(stream);
                var json = reader.ReadToEnd();
                var metadata = JsonSerializer.Deserialize<ProductMetadata>(json, jsonSerializerOptions);
                return metadata?.Products;
            }
            catch
            {
                return Array.Empty<ProductMetadataItem>();
            }
        }

        /// <summary>
        /// The camelCase policy lets lowercase JSON keys such as "products", "name" and "url" bind
        /// to the PascalCase properties, since System.Text.Json matches names case-sensitively by
        /// default.
        /// </summary>
        private static readonly JsonSerializerOptions jsonSerializerOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };
    }
}
