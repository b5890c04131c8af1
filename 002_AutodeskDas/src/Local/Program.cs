/*
 * Starts the local service by building a web host, whose Startup registers the job controller and
 * the WebSocket endpoint, and then running the host and the job controller side by side. Main
 * waits until either of the two tasks ends, and the job controller's Cleanup runs on the way out.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Autodesk.Das.Local
{
    public class Program
    {
        public static void Main(string[] args)
        {
            IHost host = CreateHostBuilder(args).Build();
            IJobController jobController = host.Services.GetRequiredService<IJobController>();
            try
            {
                // Registered before either task starts, so that an unhandled exception on any
                // thread still triggers job cleanup.
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                {
                    jobController.Cleanup();
                };

                // WaitAny returns as soon as either the web host or the controller loop completes
                // or faults, so whichever stops first ends Main.
                Task.WaitAny(
                    host.RunAsync(),
                    jobController.RunAsync()
                );
            }
            finally
            {
                jobController.Cleanup();
            }
        }

        private static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureHostConfiguration(config => config.AddEnvironmentVariables())
                .UseContentRoot(AppContext.BaseDirectory)
                .ConfigureAppConfiguration(configBuilder =>
                {
                    configBuilder.AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
                })
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                    webBuilder.ConfigureLogging((context, builder) =>
                    {
                        builder.ClearProviders();
                        builder.AddConsole();
                    });
                });
    }
}
