/*
 * Describes a downloadable product, with its location, target path, checksum and nested release
 * data.
 */
namespace MivoRo.Models
{
    public class ProductData
    {
        public string? Version { get; set; }
        public string? PathInSource { get; set; }
        public string? TargetPath { get; set; }
        public string? Source { get; set; }
        public string? Checksum { get; set; }
        public DataInfo? Data { get; set; }
    }

    /// <summary>
    /// Has the same two properties as AdditionalData, as a separate type reached through
    /// ProductData.Data.
    /// </summary>
    public class DataInfo
    {
        public string? WhatsNew { get; set; }
        public List<Prerequisite>? Prerequisites { get; set; }
    }
}
