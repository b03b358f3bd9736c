/*
 * Describes one prerequisite by type, name and version, all optional strings.
 */
namespace MivoRo.Models
{
    public class Prerequisite
    {
        public string? Type { get; set; }
        public string? Name { get; set; }
        public string? Version { get; set; }
    }
}
