using System;
using TrackIt.Core.DataAccess;
using TrackIt.Core.SystemHealth.ConfigurationManager;
using TrackIt.Framework.Component;

namespace TrackIt.Core.SystemHealth
{
    /// <summary>
    /// The SystemHealth component as its callers see it; SystemHealthFactory hands out a local or
    /// a remote instance.
    /// </summary>
    public abstract class SystemHealth : IDisposable
    {
        public const string ServiceLoggingCategory = "SystemHealth";

        private static readonly Lazy<SystemHealthConfigurationManager> ConfigurationManagerInstance =
            new Lazy<SystemHealthConfigurationManager>(() => new SystemHealthConfigurationManager());

        /// <summary>
        /// The component's configuration, read once per process.
        /// </summary>
        public static SystemHealthConfigurationManager ConfigurationManager
        {
            get { return ConfigurationManagerInstance.Value; }
        }

        /// <summary>
        /// Evaluates every configured health item and stores its status.
        /// </summary>
        public abstract void MonitorSystemHealth();

        public abstract string GetHealthItemSupportArticleUrl(string healthItemName);

        public abstract void EnableHealthItem(DBSession dbSession, int healthItemId);

        public abstract void DisableHealthItem(DBSession dbSession, int healthItemId);

        public abstract InstanceInformation GetInstanceInformation();

        public abstract bool IsRunning { get; }

        public abstract AbstractSystemHealthObserver Observer { get; set; }

        public abstract string Host { get; set; }

        public abstract int Port { get; set; }

        public abstract void OnInit(object initData);

        public abstract void OnReinit(object initData);

        public abstract void OnRegister();

        public abstract void OnDispose();

        public abstract void OnRelease();

        public abstract void Dispose();
    }
}
