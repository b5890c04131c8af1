/*
 * Contract for a job controller: serve a websocket client, run, and clean up.
 */
using System.Threading.Tasks;

namespace Autodesk.Das.Local
{
    internal interface IJobController
    {
        Task ProcessClientAsync(IJsonWebSocket socket);
        Task RunAsync();
        void Cleanup();
    }
}
