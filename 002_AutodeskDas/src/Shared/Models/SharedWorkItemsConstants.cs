/*
 * Header names and one header value used to mark synthetic health-check work items and to carry an
 * instance id.
 */
namespace Autodesk.Das.Shared.Models
{
    public static class SharedWorkItemsConstants
    {
        public const string HealthCheckWorkItemHeaderName = "x-ads-das-synthetic-workitem";
        public const string SelfHealthCheckWorkItemHeaderValue = "self-health-check";
        public const string InstanceInHeaderName = "x-ads-das-instanceId";
    }
}
