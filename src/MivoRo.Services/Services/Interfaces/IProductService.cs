/*
 * Fetches the current product entry from a manifest URL.
 */
using MivoRo.Models;

namespace MivoRo.Services.Interfaces
{
    public interface IProductService
    {
        Task<ProductData> GetCurrentProduct(string manifestUrl);
    }
}
