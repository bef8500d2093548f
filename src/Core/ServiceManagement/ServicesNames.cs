/*
 * Name constants for services, here the system health monitor's name.
 */
namespace TrackIt.Core.ServiceManagement
{
    public static class ServicesNames
    {
        public const string SystemHealthMonitor = "SystemHealthMonitor";
    }
}
