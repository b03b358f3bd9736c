/*
 * Fetches the current product entry from a remote manifest. It also keeps process-wide selection
 * state (product, installer path, download-only flag) in static fields that every instance shares.
 * Each static property reads and writes under one shared lock, and each Set method assigns through
 * those properties.
 */
using MivoRo.Models;
using MivoRo.Services.Interfaces;

namespace MivoRo.Services.Implementations
{
    public class ProductService : IProductService
    {
        /// <summary>
        /// One lock guards all three fields, so every access to any of them is serialized.
        /// </summary>
        private static readonly object _lockObj = new();
        private static string _selectedProduct = "";
        private static string _installerPath = "";
        private static bool _downloadOnly = false;
        public readonly IHttpService _httpService;

        public static string SelectedProduct
        {
            get { lock (_lockObj) return _selectedProduct; }
            set { lock (_lockObj) _selectedProduct = value; }
        }

        public static string InstallerPath
        {
            get { lock (_lockObj) return _installerPath; }
            set { lock (_lockObj) _installerPath = value; }
        }

        public static bool DownloadOnly
        {
            get { lock (_lockObj) return _downloadOnly; }
            set { lock (_lockObj) _downloadOnly = value; }
        }

        public ProductService(
            IHttpService httpService)
        {
            _httpService = httpService;
        }

        public async Task<ProductData> GetCurrentProduct(string manifestUrl)
        {
            // Uses a 10-second timeout, and errors from GetAsync reach the caller.
            var manifest = await _httpService.GetAsync<ManifestData>(manifestUrl, TimeSpan.FromSeconds(10));
            // A manifest without Plugins throws a NullReferenceException here, while a missing
            // Product comes back as null.
            return manifest.Plugins!.Product!;
        }

        /// <summary>
        /// Called with no argument, this resets the selection to an empty string.
        /// </summary>
        public static void SetCurrentProduct(string product = "")
        {
            SelectedProduct = product;
        }

        public static void SetInstallerPath(string path)
        {
            InstallerPath = path;
        }

        public static void SetDownloadOnly(bool value)
        {
            DownloadOnly = value;
        }
    }
}
