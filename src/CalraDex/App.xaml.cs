/*
 * Sets up the application. The constructor configures the Serilog logger and registers services,
 * view models and pages in a dependency-injection container. It then builds the container and
 * exposes it through Container, so pages can pull services themselves. HTTP calls through the
 * named client pass through a retry policy wrapped around a per-attempt timeout. When WPF raises
 * Startup, the main window is resolved from the container and shown; any failure there is logged,
 * shown in a message box and ends the application.
 */
using System;
using System.Windows;
using MivoRo.Services;
using MivoRo.Services.Implementations;
using MivoRo.Services.Interfaces;
using CalraDex.Adapters;
using CalraDex.Services.Implementations;
using CalraDex.Services.Interfaces;
using CalraDex.ViewModels;
using CalraDex.Views;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Extensions.Http;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using CalraDex.Configuration;

namespace CalraDex
{
    public partial class App : Application
    {
        /// <summary>
        /// Built once in the constructor; the same provider is also published through Container.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public IServiceProvider? Container { get; private set; }

        public App()
        {
            // Configure Serilog
            Serilog.Log.Logger = LoggerConfig.CreateLogger();
            Serilog.Log.Information("Initializing CalraDex.");

            // Initialize services
            var services = new ServiceCollection();
            ConfigureServices(services);

            // Build the service provider
            this._serviceProvider = services.BuildServiceProvider();
            // Container must be set before any page is created, because page constructors read it
            // through Application.Current to build their view models.
            this.Container = this._serviceProvider; // Assign to Container

            // Hook up the Startup event
            this.Startup += new StartupEventHandler(this.OnStartup);
            Serilog.Log.Information("CalraDex service initialized.");
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            // Configure HttpClient with retry and timeout policies
            services.AddHttpClient("CalraDexHttpClient", client =>
            {
                // This limit covers the whole send through the handler pipeline, so it bounds all
                // retry attempts and backoff waits together, not a single attempt.
                client.Timeout = System.TimeSpan.FromSeconds(420); // Overall timeout
            })
            .AddPolicyHandler(GetRetryPolicy())
            .AddPolicyHandler(GetTimeoutPolicy());

            // Singletons mean every page and view model that resolves these services shares one
            // instance, and with it any event subscriptions made on it.
            services.AddSingleton<IHttpService, HttpService>();
            services.AddSingleton<IProductService, ProductService>();
            services.AddSingleton<IDownloadService, DownloadService>();
            services.AddSingleton<INavigationFrameHolder, NavigationFrameHolder>();
            services.AddSingleton<IFrameNavigation, FrameNavigationAdapter>();
            services.AddTransient<MainViewModel>(); // VMs can remain transient
            services.AddTransient<HomePageViewModel>();
            services.AddTransient<DownloadProgressPageViewModel>();
            services.AddTransient<InstallationPageViewModel>();

            services.AddTransient<MainView>(); // Views can remain transient
            services.AddTransient<HomePage>();
            services.AddTransient<DownloadProgressPage>();
            services.AddTransient<InstallationPage>();

            // The factory runs on first resolution. The registered keys are the strings that view
            // models and views pass to NavigateTo, so renaming a page means changing its key in
            // both places.
            services.AddSingleton<INavigationService>(serviceProvider =>
            {
                var navigationService = new NavigationService(serviceProvider.GetRequiredService<IFrameNavigation>());
                navigationService.RegisterView("HomePage", typeof(HomePage));
                navigationService.RegisterView("DownloadProgressPage",
                    typeof(DownloadProgressPage));
                navigationService.RegisterView("InstallationPage", typeof(InstallationPage));
                return navigationService;
            });
        }

        // Retry policy with exponential backoff
        static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
        {
            // Retries 5xx, 408 and HttpRequestException results, plus IO and socket failures.
            // TaskCanceledException is retried only when its token reports no cancellation
            // request. Waits are 2^attempt seconds (2, 4, then 8 seconds before the third retry),
            // so there are at most four attempts.
            return HttpPolicyExtensions
                .HandleTransientHttpError()
                .Or<IOException>()
                .Or<SocketException>()
                .Or<TaskCanceledException>(ex => !ex.CancellationToken.IsCancellationRequested) // Only retry if not cancellation
                .WaitAndRetryAsync(3, retryAttempt => System.TimeSpan.FromSeconds(System.Math.Pow(2, retryAttempt)));
        }

        // Timeout policy to avoid threads getting stuck
        static IAsyncPolicy<HttpResponseMessage> GetTimeoutPolicy()
        {
            // Added after the retry handler, so it sits inside it and limits each attempt
            // separately. The Pessimistic strategy abandons an attempt after 2 minutes even if the
            // underlying call ignores its cancellation token, and throws TimeoutRejectedException.
            return Policy.TimeoutAsync<HttpResponseMessage>(System.TimeSpan.FromMinutes(2), Polly.Timeout.TimeoutStrategy.Pessimistic); // 2-minute timeout
        }

        // Method to safely retrieve services from the container
        public T? GetService<T>()
        {
            // Returns default instead of throwing when the container is missing or the type is not
            // registered.
            return this.Container is null ? default : this.Container.GetService<T>();
        }

        // Startup logic
        private void OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                // GetService returns null for an unregistered type; the null-forgiving Show call
                // then throws NullReferenceException, which the catch below turns into a message
                // and a shutdown.
                var mainView = this._serviceProvider.GetService<MainView>();
                Serilog.Log.Information("Displaying Main Window.");
                mainView!.Show(); // Show the main window explicitly
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex.Message);
                MessageBox.Show($"An error occurred: {ex.Message}\n\n{ex.StackTrace}");
                this.Shutdown();
            }
        }
    }
}
