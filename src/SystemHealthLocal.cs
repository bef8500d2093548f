using System;

using TrackIt.Core.BOM.SystemHealth;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    /// <summary>
    /// System Health Local class is responsible for creating an instance of
    /// the System Health service in the client process (runs locally)
    /// The Local instance is responsible for creating and maintaining
    /// an instance of the implementation class.
    /// </summary>
    public sealed class SystemHealthLocal : SystemHealth
    {
        /// <summary>
        /// Static state is shared by every SystemHealthLocal in the app domain: the strategy is
        /// resolved once per process, not once per instance.
        /// </summary>
        private static object ObjectLock = new Object();
        private static string ImplementationClassName;
        private bool _disposed;
        private SecurityCredentials _credentials = null;

        // Static Variable used to store information about the instance in use for
        // remoting purposes
        private static InstanceInformation InstanceInfo = null;

        private SystemHealthInterceptor _interceptor;
        private RemotingHelper _remotingHelper;
        private AbstractSystemHealthObserver _observer;
        private RemotingHelper RemotingHelper
        {
            get
            {
                // NOTE:
                // lazy initialization as this value should not be accessed
                // when this service is local.
                if (_remotingHelper == null)
                {
                    _remotingHelper = new RemotingHelper();
                }
                return _remotingHelper;
            }
        }

        public override AbstractSystemHealthObserver Observer
        {
            get { return _observer; }
            set { _observer = value; }
        }

        public override string Host
        {
            get { return System.Environment.MachineName; }
            set { }
        }

        public override int Port
        {
            get { return this.RemotingHelper.RemotingPort; }
            set { this.RemotingHelper.RemotingPort = value; }
        }

        /// <summary>
        /// Cached statically after the first call, so every instance reports the first instance's
        /// port and URI even if Port is changed later.
        /// </summary>
        public override InstanceInformation GetInstanceInformation()
        {
            // This method should only apply to remote instances.  Class has not been designed for the remote scenario.
            // Provide an implementation with LocalURI being set as N/A
            if (InstanceInfo == null)
            {
                InstanceInfo = new InstanceInformation("N/A",
                                                        "SystemHealth",
                                                        "Service",
                                                        this.RemotingHelper.GetLocalURI(),
                                                        System.Environment.MachineName,
                                                        this.RemotingHelper.RemotingPort.ToString(),
                                                        this.RemotingHelper.RemotingRegistrationName,
                                                        ImplementationClassName,
                                                        ComponentInstanceType.RemotingInstance.ToString(),
                                                        this.ImplementationAssemblyVersion);
            }
            return InstanceInfo;
        }

        private string _implementationAssemblyVersion;
        private string ImplementationAssemblyVersion
        {
            get
            {
                if (_implementationAssemblyVersion == null)
                {
                    _implementationAssemblyVersion = SystemUtility.GetAssemblyVersionAsString(this);
                }
                return _implementationAssemblyVersion;
            }
        }

        public override bool IsRunning
        {
            get
            {
                return true;
            }
        }

        public SystemHealthLocal()
        {
        }

        ~SystemHealthLocal()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Each public call follows the same order: observer pre-hook, interceptor, then observer
        /// post-hook. BaseException passes through unchanged; any other exception is wrapped in
        /// SystemHealthException. Calls before OnInit fail because _interceptor is still null.
        /// </summary>
        public override void MonitorSystemHealth()
        {
            try
            {
                Stopwatch logStopwatch = Log.TraceIn(SystemHealth.ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreMonitorSystemHealth();
                }

                _interceptor.MonitorSystemHealth(); // Call corresponding business logic method

                if (Observer != null)
                {
                    Observer.PostMonitorSystemHealth();
                }

                Log.TraceOut(SystemHealth.ServiceLoggingCategory, logStopwatch);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SystemHealthException(e);
            }
        }

        public override string GetHealthItemSupportArticleUrl(string healthItemName)
        {
            string result;
            try
            {
                Stopwatch logStopwatch = Log.TraceIn(SystemHealth.ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreGetHealthItemSupportArticleUrl(healthItemName);
                }

                result = _interceptor.GetHealthItemSupportArticleUrl(healthItemName);

                if (Observer != null)
                {
                    Observer.PostGetHealthItemSupportArticleUrl(healthItemName);
                }

                Log.TraceOut(SystemHealth.ServiceLoggingCategory, logStopwatch);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SystemHealthException(e);
            }
            return result;
        }

        public override void EnableHealthItem(DBSession dbSession, int healthItemId)
        {
            try
            {
                Stopwatch logStopwatch = Log.TraceIn(SystemHealth.ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreEnableHealthItem(dbSession, healthItemId);
                }

                _interceptor.EnableHealthItem(dbSession, healthItemId);

                if (Observer != null)
                {
                    Observer.PostEnableHealthItem(dbSession, healthItemId);
                }

                Log.TraceOut(SystemHealth.ServiceLoggingCategory, logStopwatch);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SystemHealthException(e);
            }
        }

        public override void DisableHealthItem(DBSession dbSession, int healthItemId)
        {
            try
            {
                Stopwatch logStopwatch = Log.TraceIn(SystemHealth.ServiceLoggingCategory);

                if (Observer != null)
                {
                    Observer.PreDisableHealthItem(dbSession, healthItemId);
                }

                _interceptor.DisableHealthItem(dbSession, healthItemId);

                if (Observer != null)
                {
                    Observer.PostDisableHealthItem(dbSession, healthItemId);
                }

                Log.TraceOut(SystemHealth.ServiceLoggingCategory, logStopwatch);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SystemHealthException(e);
            }
        }

        /// <summary>
        /// Also reached from the finalizer with false, which skips the remoting helper because
        /// other managed objects may already be finalized.
        /// </summary>
        public override void Dispose()
        {
            this.Dispose(true);

            // Use SupressFinalize in case a subclass of this type implements a finalizer.
            // SuppressFinalize requests that the system not call the finalizer for the specified object.
            // Objects that support the finalize method require SuppressFinalize to be called when the
            // object implements the Dispose method.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposeManagedResources)
        {
            if (!_disposed)
            {
                // NOTE: if we are disposing the managed resources, then we are calling dispose explicutly
                // as opposed to exiting the app domain. Also, the remoting helper will not be null
                // even though is defined.
                if (disposeManagedResources == true && _remotingHelper != null)
                {
                    this._remotingHelper.Dispose();
                    this._remotingHelper = null;
                }
                // call the cleanup code
                this.OnDispose();

                // indicate that the instance has been disposed.
                _disposed = true;
            }
        }

        /// <summary>
        /// Double-checked lock so that only one thread resolves the strategy class from
        /// configuration. The strategy type name is built from the enum name plus
        /// "InstanceCreationStrategy", for example "SingletonInstanceCreationStrategy".
        /// </summary>
        private SystemHealthImpl GetImplementationInstance()
        {
            SystemHealthImpl impl = null;
            // CreationStrategyType, read here for every instance, decides whether
            // SystemHealthSecure.Dispose tears the instance down.
            InstanceCreationStrategyType creationType = ConfigurationManager.DeploymentSpec.InstanceCreationStrategy;

            if (IsCreationStrategyInitialized == false)
            {
                lock (ObjectLock)
                {
                    if (IsCreationStrategyInitialized == false)
                    {
                        // Get access on how the class needs to be created
                        ImplementationClassName = ConfigurationManager.DeploymentSpec.ImplementationClass;

                        // Get Creation Strategy
                        ConfigurationSection section = RampComponentConfiguration.GetComponentFrameworkConfigurationSection();
                        string strategyClassName = section.GetParameter(Enum.GetName(typeof(InstanceCreationStrategyType), creationType) + "InstanceCreationStrategy").GetAttribute("Class").Value;
                        Type instanceStrategyType = Type.GetType(strategyClassName);

                        CreationStrategy = (IInstanceCreationStrategy)Activator.CreateInstance(instanceStrategyType);
                        Log.Debug(SystemHealth.ServiceLoggingCategory, "Using " + CreationStrategy + " to obtain instance of SystemHealthImpl");
                    }

                    if (CreationStrategy == null)
                    {
                        throw new SystemHealthException(ErrorCode.ComponentInitializationError, "SystemHealth Strategy");
                    }

                    // At this point, the Singleton Instance should be properly initialized.  It will duplicate initialization, if it happens.
                    // The else clause will instantiate a Singleton instance for the first time.
                    if (CreationStrategy is SingletonInstanceCreationStrategy)
                    {
                        impl = (SystemHealthImpl)CreationStrategy.GetInstance(ImplementationClassName);
                        impl.OnInit(_credentials);
                    }
                    // Once we get passed this point.  We will not need to go through this block of code again.  Therefore, IsCreationStrategyInitialized is set to true.
                    IsCreationStrategyInitialized = true;
                }
            }

            // For cases where a Singleton Instance is not yet instantiated the strategy would pick it up here for the first time.
            // For the case of a transient instance and always create, the instances would always go through this path and not the above path.
            if (impl == null)
            {
                impl = (SystemHealthImpl)CreationStrategy.GetInstance(ImplementationClassName);
                if (CreationStrategy is AlwaysCreateInstanceCreationStrategy)
                {
                    impl.OnInit(_credentials);
                }
            }

            impl.CreationStrategyType = creationType;
            return impl;
        }

        private static bool IsCreationStrategyInitialized = false;

        private static IInstanceCreationStrategy CreationStrategy = null;

        private void InitializeInterceptorInstance()
        {
            // Get the instance of implementation instance based on strategy class
            SystemHealthImpl impl = this.GetImplementationInstance();

            // The interceptor must have its secure delegator before any business call, since every
            // public method routes through it.
            SystemHealthSecure secure = new SystemHealthSecure(impl);
            _interceptor = InterceptorHelper.GetInterceptorInstance();
            _interceptor.OnInit(_credentials);
            _interceptor.SecureDelegator = secure;
        }

        /// <summary>
        /// initData must be SecurityCredentials or null; any other type throws InvalidCastException
        /// and is wrapped as an initialization error.
        /// </summary>
        public override void OnInit(object initData)
        {
            this._credentials = (SecurityCredentials)initData;
            try
            {
                // Initializes _interceptor's Delegator field
                this.InitializeInterceptorInstance();
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SystemHealthException(e, ErrorCode.ComponentInitializationError, "SystemHealthLocal");
            }
        }

        /// <summary>
        /// Only a singleton is re-initialized; before the strategy is resolved, or with another
        /// strategy, this does nothing.
        /// </summary>
        public override void OnReinit(object initData)
        {
            if (IsCreationStrategyInitialized == true)
            {
                if (CreationStrategy is SingletonInstanceCreationStrategy)
                {
                    lock (ObjectLock)
                    {
                        SystemHealthImpl impl = (SystemHealthImpl)CreationStrategy.GetInstance(ImplementationClassName);
                        impl.OnReinit(this._credentials);
                    }
                }
            }
        }

        public override void OnRegister()
        {
            try
            {
                lock (ObjectLock)
                {
                    _interceptor.OnRegister();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SystemHealthException(e);
            }
        }

        /// <summary>
        /// The interceptor and observer are cleared in finally even if disposal throws, so this
        /// instance cannot be used afterwards. The warning flag is static and is re-armed only by a
        /// successful dispose, which limits repeated warnings across instances.
        /// </summary>
        public override void OnDispose()
        {
            try
            {
                lock (ObjectLock)
                {
                    if (_interceptor != null)
                    {
                        _interceptor.OnDispose();
                    }
                    _logOnDisposeError = true;
                }
            }
            catch (Exception exception)
            {
                if (_logOnDisposeError == true)
                {
                    Log.Warn(SystemHealth.ServiceLoggingCategory, "Problems disposing Local Wrapper. Details: " + exception.Message);
                    _logOnDisposeError = false; // To avoid GC errors
                }
            }
            finally
            {
                _interceptor = null;
                Observer = null;
            }
        }

        /// <summary>
        /// Unlike OnDispose, this keeps the interceptor and observer, so the instance stays usable
        /// after release.
        /// </summary>
        public override void OnRelease()
        {
            try
            {
                lock (ObjectLock)
                {
                    if (_interceptor != null)
                    {
                        _interceptor.OnRelease();
                    }
                    _logOnReleaseError = true;
                }
            }
            catch (Exception exception)
            {
                if (_logOnReleaseError == true)
                {
                    Log.Warn(SystemHealth.ServiceLoggingCategory, "Problems releasing Local Wrapper. Details: " + exception.Message);
                    _logOnReleaseError = false; // To avoid GC errors
                }
            }
        }

        private static bool _logOnDisposeError = true;
        private static bool _logOnReleaseError = true;
    }
}
