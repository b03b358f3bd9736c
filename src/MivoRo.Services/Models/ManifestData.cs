/*
 * Top-level manifest shape that GetCurrentProduct deserializes; that method reads only
 * Plugins.Product.
 */
namespace MivoRo.Models
{
    public class ManifestData
    {
        public string? Version { get; set; }
        public string? Source { get; set; }
        public int? Interval { get; set; }
        public PluginData? Plugins { get; set; }
    }
}
