/*
 * Runs the product-download services end to end against a local HTTP listener that serves files
 * from an "update-server" folder beside the test binaries. The constructor builds the product and
 * download services from a service collection and routes their progress, completion and
 * checksum-failure events into fields. It then starts the listener on the scheme, host and port of
 * the first configured product URL and serves requests in the background. Each test fetches a
 * manifest, downloads its source into a temp folder and checks the bytes, the progress and the
 * events. Dispose stops the listener and deletes that folder.
 */
using System.ComponentModel;
using System.Net;
using CalraDex.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MivoRo.Services.Implementations;
using MivoRo.Services.Interfaces;
using Xunit;

namespace CalraDex.Tests
{
    // Serves the update server's stand-in (stubs/update-server) on the address that the shipped product manifest
    // names, and joins the services as App.ConfigureServices does.
    public class DownloadJobTests : IDisposable
    {
        /// <summary>
        /// Request paths map directly onto files below this folder, so the served layout must
        /// mirror the URL paths in the manifests.
        /// </summary>
        private static readonly string _serverRoot = Path.Combine(AppContext.BaseDirectory, "update-server");
        private readonly string _serverUrl;
        private readonly HttpListener _listener = new();
        private readonly IProductService _productService;
        private readonly IDownloadService _downloadService;
        /// <summary>
        /// Each test instance gets its own temp folder, which Dispose removes with everything
        /// downloaded into it.
        /// </summary>
        private readonly string _downloadsDirectory = Directory.CreateTempSubdirectory("CalraDex Files").FullName;
        /// <summary>
        /// The event handlers write into this list and the two fields below, and tests read them
        /// after awaiting DownloadAsync.
        /// </summary>
        private readonly List<AsyncCompletedEventArgs> _completed = new();
        private bool _checksumFailed;
        private double _progress;

        public DownloadJobTests()
        {
            var services = new ServiceCollection();
            services.AddHttpClient("CalraDexHttpClient");
            services.AddSingleton<IHttpService, HttpService>();
            services.AddSingleton<IProductService, ProductService>();
            services.AddSingleton<IDownloadService, DownloadService>();
            var provider = services.BuildServiceProvider();
            _productService = provider.GetRequiredService<IProductService>();
            _downloadService = provider.GetRequiredService<IDownloadService>();
            _downloadService.ProgressChanged += (_, e) => _progress = e.ProgressPercentage;
            _downloadService.DownloadCompleted += (_, e) => _completed.Add(e);
            _downloadService.ChecksumFailedEvent += (_, _) => _checksumFailed = true;

            _serverUrl = new Uri(ConfigurationUtils.GetProductMetadata().First().Url).GetLeftPart(UriPartial.Authority) + "/";
            _listener.Prefixes.Add(_serverUrl);
            _listener.Start();
            // The task is discarded, so the serving loop runs alongside the tests until the
            // listener stops.
            _ = ServeAsync();
        }

        [Fact]
        public async Task InstallAndDownloadOnly_DownloadEachShippedProductAndCheckItsChecksum()
        {
            var products = ConfigurationUtils.GetProductMetadata().ToList();
            // Pins the shipped metadata to exactly these two products, in this order.
            Assert.Equal(new[] { "Daltator Administrator", "Daltator Guardian" }, products.Select(p => p.Name));

            foreach (var product in products)
            {
                var productData = await _productService.GetCurrentProduct(product.Url);
                var fileName = Path.GetFileName(productData.Source)!;
                var downloadPath = Path.Join(_downloadsDirectory, fileName);
                // Resets the event state for each product, so a previous product's events cannot
                // satisfy this product's asserts.
                _progress = 0;
                _completed.Clear();

                await _downloadService.DownloadAsync(productData.Source!, downloadPath, productData.Checksum);

                // The downloaded file must match the served file byte for byte.
                Assert.Equal(File.ReadAllBytes(Path.Combine(_serverRoot, fileName)), File.ReadAllBytes(downloadPath));
                Assert.Equal(100, _progress);
                // Exactly one completion event must arrive for this download, and it must carry no
                // error.
                Assert.Null(Assert.Single(_completed).Error);
            }
            Assert.False(_checksumFailed);
        }

        [Fact]
        public async Task ChecksumMismatch_RaisesChecksumFailedAndNotCompleted()
        {
            var productData = await _productService.GetCurrentProduct(ConfigurationUtils.GetProductMetadata().First().Url);

            // The local file name only sets the destination, and the bytes still come from the
            // manifest's source URL.
            await _downloadService.DownloadAsync(productData.Source!, Path.Join(_downloadsDirectory, "setup.cmd"), new string('0', 64));

            Assert.True(_checksumFailed);
            Assert.Empty(_completed);
        }

        [Fact]
        public async Task MissingManifestOrFile_FailsTheDownload()
        {
            // No file matches this path, so ServeAsync answers 404 and the product service
            // surfaces that as an HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => _productService.GetCurrentProduct(_serverUrl + "Missing.manifest.json"));

            await Assert.ThrowsAsync<HttpRequestException>(() =>
                _downloadService.DownloadAsync(_serverUrl + "MissingSetup.cmd", Path.Join(_downloadsDirectory, "MissingSetup.cmd")));
            // A failed download still raises DownloadCompleted exactly once, carrying the
            // exception in Error.
            Assert.IsType<HttpRequestException>(Assert.Single(_completed).Error);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                // The leading slash is trimmed because Path.Combine would treat "/x" as rooted and
                // drop the server root.
                var path = Path.Combine(_serverRoot, context.Request.Url!.AbsolutePath.TrimStart('/'));
                if (File.Exists(path))
                {
                    var content = await File.ReadAllBytesAsync(path);
                    context.Response.ContentLength64 = content.Length;
                    await context.Response.OutputStream.WriteAsync(content);
                }
                else
                {
                    // A missing file gets a 404 with an empty body.
                    context.Response.StatusCode = 404;
                }
                // Closing sends the response, and the loop then waits for the next request.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            Directory.Delete(_downloadsDirectory, true);
        }
    }
}
