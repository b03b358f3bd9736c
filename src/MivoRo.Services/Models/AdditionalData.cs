/*
 * Holds release-notes text and a list of prerequisites as nullable, settable properties.
 */
namespace MivoRo.Models
{
    public class AdditionalData
    {
        public string? WhatsNew { get; set; }
        public List<Prerequisite>? Prerequisites { get; set; }
    }
}
