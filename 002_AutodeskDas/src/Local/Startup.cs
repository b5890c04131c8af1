/*
 * Wires the ASP.NET Core pipeline. It binds JobControllerOptions to the root configuration and
 * RateLimitsOptions to the RateLimits section, registers the job controller, child process manager
 * and engine runner as singletons, and routes requests through the WebSocket middleware.
 */
using Das.Local.PAL;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.Das.Local
{
    internal class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.Configure<JobControllerOptions>(Configuration);
            services.Configure<RateLimitsOptions>(Configuration.GetSection("RateLimits"));
            services.AddSingleton<IJobController, JobController>();
            // Only Windows gets a working child process manager; every other platform gets the
            // no-op one.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                services.AddSingleton<IChildProcessManager, global::Das.Local.PAL.Win.ChildProcessManager>();
            }
            else
            {
                services.AddSingleton<IChildProcessManager, NopChildProcessManager>();
            }
            services.AddSingleton<IRunCommand, EngineRunner>();
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // WebSocket support is added before the middleware so that it can accept upgrade
            // requests.
            app.UseWebSockets();
            app.UseMiddleware<WebSocketMiddleware>();
        }
    }
}
