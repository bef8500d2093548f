/*
 * Server-side object exposed through remoting, through which client interceptors reach the local
 * SystemHealth implementation. SystemHealthServer registers it as a SingleCall well-known type, so
 * the runtime builds a new instance for every call. The constructor refuses to run while the
 * static IsEnabled flag is off. Each service method gets a SystemHealth instance from
 * SystemHealthFactory with the caller's credentials, makes the call and disposes the instance.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Services;
using System.Security.Permissions;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;

namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    /// <summary>
    /// Implements the ISystemHealthSecureDelegator interface.
    /// A wrapper which simply passes calls through to the underlying service implementation instance which lives behind the remoting boundary.
    /// </summary>
    sealed class SystemHealthRemoteProxy : MarshalByRefObject, ISystemHealthSecureDelegator, IDisposable
    {
        /// <summary>
        /// Shared by all instances in the process. SystemHealthServer sets it to true before
        /// registering the type and to false in Stop.
        /// </summary>
        private static bool _isEnabled = false;
        public static bool IsEnabled
        {
            get
            {
                return SystemHealthRemoteProxy._isEnabled;
            }
            set
            {
                SystemHealthRemoteProxy._isEnabled = value;
            }
        }

        private InstanceInformation _instanceInfo;

        /// <summary>
        /// Host and port come from this process's configuration, so they describe the server-side
        /// endpoint.
        /// </summary>
        private RemotingHelper _remotingHelper;
        private RemotingHelper RemotingHelper
        {
            get
            {
                if (_remotingHelper == null)
                {
                    _remotingHelper = new RemotingHelper();
                }
                return _remotingHelper;
            }
        }

        public string Host
        {
            get
            {
                return this.RemotingHelper.RemotingHost;
            }
            set
            {
                this.RemotingHelper.RemotingHost = value;
            }
        }
        public int Port
        {
            get
            {
                return this.RemotingHelper.RemotingPort;
            }
            set
            {
                this.RemotingHelper.RemotingPort = value;
            }
        }

        public SystemHealthRemoteProxy()
        {
            // The SocketException, with the port as its error code, travels back to the client,
            // where SystemHealthRemote reports that the service could not be contacted.
            if (!SystemHealthRemoteProxy.IsEnabled)
            {
                throw new SocketException(this.RemotingHelper.RemotingPort);
            }
        }

        // Begin wrapper methods
        // -----------------------------------------------------------------------------------------
        public InstanceInformation GetInstanceInformation()
        {
            // Cached per instance. Under SingleCall activation each call gets a new instance, so
            // the cache lasts only for that call.
            if (_instanceInfo == null)
            {
                InstanceInformation sysHealthInstanceInfo = SystemHealthFactory.GetInstanceInformation();
                // Combines this process's remoting endpoint (local URI, machine name, port, name)
                // with the implementation class and version reported by the factory.
                _instanceInfo = new InstanceInformation("N/A",
                                                        "SystemHealth",
                                                        "Service",
                                                        this.RemotingHelper.GetLocalURI(),
                                                        Environment.MachineName,
                                                        this.RemotingHelper.RemotingPort.ToString(),
                                                        this.RemotingHelper.RemotingRegistrationName,
                                                        sysHealthInstanceInfo.ImplementationClassName,
                                                        ComponentInstanceType.Remote.ToString(),
                                                        sysHealthInstanceInfo.ImplementationAssemblyVersion);
            }
            return _instanceInfo;
        }        
        public bool IsRunning
        {
            get
            {
                // Uses an instance obtained without credentials, unlike the other service methods.
                using (SystemHealth instance = SystemHealthFactory.GetInstance())
                {
                    return instance.IsRunning;
                }
            }
        }

        public void MonitorSystemHealth(SecurityCredentials credentials)
        {
            // The using block disposes the instance even when the call throws, and the exception
            // goes back to the remote caller.
            using (SystemHealth instance = SystemHealthFactory.GetInstance(credentials))
            {
                instance.MonitorSystemHealth();
            }
        }

        public string GetHealthItemSupportArticleUrl(SecurityCredentials credentials, string healthItemName)
        {
            string supportArticleUrl;
            using (SystemHealth instance = SystemHealthFactory.GetInstance(credentials))
            {
                supportArticleUrl = instance.GetHealthItemSupportArticleUrl(healthItemName);
            }
            return supportArticleUrl;
        }

        public void EnableHealthItem(SecurityCredentials credentials, DBSession dbSession, int healthItemId)
        {
            using (SystemHealth instance = SystemHealthFactory.GetInstance(credentials))
            {
                instance.EnableHealthItem(dbSession, healthItemId);
            }
        }
        public void DisableHealthItem(SecurityCredentials credentials, DBSession dbSession, int healthItemId)
        {
            using (SystemHealth instance = SystemHealthFactory.GetInstance(credentials))
            {
                instance.DisableHealthItem(dbSession, healthItemId);
            }
        }


        // Begin IDisposable implementation methods
        // -----------------------------------------------------------------------------------------
        public void Dispose()
        {
            OnDispose();
        }

        // IComponentLifecycleHandler
        public void OnInit(object initData)
        {
        }
        public void OnReinit(object initData)
        {
        }
        public void OnRegister()
        {
        }
        /// <summary>
        /// Clears the cached data, so the next access to RemotingHelper builds a new helper from
        /// configuration.
        /// </summary>
        public void OnDispose()
        {
            _instanceInfo = null;
            _remotingHelper = null;
        }
        public void OnRelease()
        {

        }




    }
}
