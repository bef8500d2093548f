using TrackIt.Core.Credential;
using TrackIt.Core.SystemHealth.SystemHealthImpl;
using TrackIt.Framework.Component;

namespace TrackIt.Core.SystemHealth
{
    public static class SystemHealthFactory
    {
        public static SystemHealth GetInstance()
        {
            return GetInstance(null);
        }

        /// <summary>
        /// A remote instance where the deployment spec says Remote and this process does not host
        /// the service; else a local one. Either is initialised with the credentials.
        /// </summary>
        public static SystemHealth GetInstance(SecurityCredentials credentials)
        {
            SystemHealth instance;
            if (SystemHealth.ConfigurationManager.DeploymentSpec.InstanceType == ComponentInstanceType.Remote && !SystemHealthRemoteProxy.IsEnabled)
            {
                instance = new SystemHealthRemote();
            }
            else
            {
                instance = new SystemHealthLocal();
            }
            instance.OnInit(credentials);
            return instance;
        }

        public static InstanceInformation GetInstanceInformation()
        {
            using (SystemHealth instance = GetInstance())
            {
                return instance.GetInstanceInformation();
            }
        }
    }
}
