using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;

namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    /// <summary>
    /// This class decorates the implementation object of the SystemHealth with a wrapper 
    /// and then presents the resulting object as the object for a remote call.
    /// This class with an instance of the implementation class as a member variable.
    /// The SystemHealthImpl object is treated like SystemHealthLocal as privod in Decorator pattern
    /// </summary>
    internal sealed class SystemHealthSecure : ISystemHealthSecureDelegator
    {
        private SystemHealthImpl impl;

        internal SystemHealthSecure(SystemHealthImpl impl)
        {
            this.impl = impl;
        }

        /// <summary>
        /// Every entry point sets the caller's credentials for this thread, calls the
        /// implementation, and always removes the entry in finally. Without the removal, a pooled
        /// thread would keep the previous caller's credentials.
        /// </summary>
        public void MonitorSystemHealth(SecurityCredentials credentials)
        {
            try
            {
                // Add client credentials into the threading context map
                impl.SetClientCredentialsInContext(credentials);
                // Call corresponding implementation
                impl.MonitorSystemHealth();
            }
            finally
            {
                // Remove client credentials from the threading context map
                impl.RemoveClientCredentialsFromContext();
            }
        }

        public string GetHealthItemSupportArticleUrl(SecurityCredentials credentials, string healthItemName)
        {
            string healthItemSupportArticleUrl = null;
            try
            {
                impl.SetClientCredentialsInContext(credentials);
                healthItemSupportArticleUrl = impl.GetHealthItemSupportArticleUrl(healthItemName);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
            return healthItemSupportArticleUrl;
        }

        public void EnableHealthItem(SecurityCredentials credentials, DBSession dbSession, int healthItemId)
        {
            try
            {
                impl.SetClientCredentialsInContext(credentials);
                impl.EnableHealthItem(dbSession, healthItemId);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        public void DisableHealthItem(SecurityCredentials credentials, DBSession dbSession, int healthItemId)
        {
            try
            {
                impl.SetClientCredentialsInContext(credentials);
                impl.DisableHealthItem(dbSession, healthItemId);
            }
            finally
            {
                impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Only transient implementations are disposed here; singleton and other shared instances
        /// outlive this wrapper and must not be torn down per caller. A second call is harmless
        /// because impl is nulled.
        /// </summary>
        public void Dispose()
        {
            if (impl != null)
            {
                if (impl.CreationStrategyType == InstanceCreationStrategyType.TransientInstance)
                    impl.OnDispose();
                impl = null;
            }
        }

        /// <summary>
        /// These calls pass straight through and throw NotSupportedException from the
        /// implementation; they also fail with NullReferenceException after Dispose.
        /// </summary>
        public InstanceInformation GetInstanceInformation()
        {
            return impl.GetInstanceInformation();
        }

        public bool IsRunning
        {
            get { return impl.IsRunning; }
        }

        #region IService members

        public string Host
        {
            get { return impl.Host; }
            set { impl.Host = value; }
        }

        public int Port
        {
            get { return impl.Port; }
            set { impl.Port = value; }
        }

        /// <summary>
        ///
        /// <para>
        ///
        /// Executes the code to initialize the service.
        ///
        /// </para>
        ///
        /// </summary>
        /// <param name="initData">
        /// <para>
        /// An object containing the data to be processed in the initialization.
        /// </para>
        /// </param>
        public void OnInit(object initData)
        {
        }

        /// <summary>
        ///
        /// <para>
        ///
        /// Executes the code to reinitialize the service.
        ///
        /// </para>
        ///
        /// </summary>
        /// <param name="initData">
        /// <para>
        /// An object containing the data to be processed in the initialization.
        /// </para>
        /// </param>
        public void OnReinit(object initData)
        {
            // Implementation is null in Server if Service is started locally.
            if (impl != null)
            {
                impl.OnReinit(initData);
            }
        }

        /// <summary>
        ///
        /// <para>
        ///
        /// Executes the code to register the service.
        ///
        /// </para>
        ///
        /// </summary>
        public void OnRegister()
        {
            // Implementation is null in Server if Service is started locally.
            if (impl != null)
            {
                impl.OnRegister();
            }
        }

        /// <summary>
        ///
        /// <para>
        ///
        /// Executes the code to dispose the service.
        ///
        /// </para>
        ///
        /// </summary>
        public void OnDispose()
        {
            this.Dispose();
        }

        /// <summary>
        ///
        /// <para>
        ///
        /// Executes the code to release the service.
        ///
        /// </para>
        ///
        /// </summary>
        public void OnRelease()
        {
            // Implementation is null in Server if Service is started locally.
            if (impl != null)
            {
                impl.OnRelease();
            }
        }

        #endregion IService members
    }
}
