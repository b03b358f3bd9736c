/*
 * Wraps the single product entry nested under the manifest's Plugins property.
 */
namespace MivoRo.Models
{
    public class PluginData
    {
        public ProductData? Product { get; set; }
    }
}
