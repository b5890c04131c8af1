/*
 * Handles requests to the root path. WebSocket upgrades are accepted and passed to the job
 * controller, plain HTTP requests to that path get a 400 status, and all other paths go on to the
 * next middleware.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Autodesk.Das.Local
{
    internal class WebSocketMiddleware
    {
        private readonly RequestDelegate next;
        private ILogger<WebSocketMiddleware> logger;
        private IJobController jobProcessor;

        public WebSocketMiddleware(
            RequestDelegate next, 
            ILogger<WebSocketMiddleware> logger, 
            IJobController jobProcessor)
        {
            this.jobProcessor = jobProcessor;
            this.next = next;
            this.logger = logger;
        }

        public async Task Invoke(HttpContext context)
        {
            if (context.Request.Path == "/")
            {
                if (context.WebSockets.IsWebSocketRequest)
                {
                    // Awaiting the controller keeps the request, and with it the socket, open
                    // until processing for this client ends.
                    await jobProcessor.ProcessClientAsync(new JsonWebSocket(await context.WebSockets.AcceptWebSocketAsync()));
                }
                else
                {
                    context.Response.StatusCode = 400;
                }
            }
            else
            {
                await next.Invoke(context);
            }
        }
    }
}
