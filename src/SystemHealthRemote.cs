/*
 * Client-side SystemHealth that forwards each call to the SystemHealth service over .NET Remoting.
 * OnInit stores the caller's credentials and calls OnRegister, which builds a transparent proxy to
 * the remote URI and a SystemHealthInterceptor that uses the proxy as its secure delegator. All
 * service calls then go through that interceptor. The monitoring and health-item methods wrap each
 * call with the observer's Pre/Post hooks and optional timing, and they translate failures:
 * framework exceptions pass through, socket errors become an initialization error naming the
 * remote URI, and anything else is wrapped. Disposal releases the proxy, disposes the interceptor
 * and clears the observer.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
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
    /// SystemHealth Remote.
    /// </summary>
    public sealed class SystemHealthRemote : SystemHealth
    {
        /// <summary>
        /// Marker under which Log.Timing writes call durations.
        /// </summary>
        private static LoggingMarker TimingMarker = new LoggingMarker("Remote");

        // Synchronize creation for remote proxies
        private static object ObjectLock = new object();
        /// <summary>
        /// Keeps the dispose sequence from running twice when both Dispose and the finalizer reach
        /// it.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Set by OnInit and passed to the interceptor on both init and reinit.
        /// </summary>
        private SecurityCredentials _credentials;
        private SystemHealthInterceptor _interceptor;
        private RemotingHelper _remotingHelper;
        /// <summary>
        /// Created on first use, so Host, Port and the remote URI all read the same cached
        /// settings. Dispose drops it, after which a new helper reloads from configuration.
        /// </summary>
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

        /// <summary>
        /// Created lazily and cleared by CleanUp, so the next GetServiceRemoteProxy call builds a
        /// new proxy.
        /// </summary>
        private SystemHealthRemoteProxy _serviceRemoteProxy;
        private AbstractSystemHealthObserver _observer;
        /// <summary>
        /// Optional; when null, the Pre/Post hooks are skipped. OnDispose always resets it to null.
        /// </summary>
        public override AbstractSystemHealthObserver Observer
        {
            get
            {
                return _observer;
            }
            set
            {
                _observer = value;
            }
        }

        /// <summary>
        /// Setting Host or Port before OnInit changes the URI the proxy is built for. Once the
        /// proxy is cached, it keeps its original address.
        /// </summary>
        public override string Host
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
        public override int Port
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

        // Finalizer
        ~SystemHealthRemote()
        {
            // Passes false so the finalizer leaves the helper alone, but OnDispose still runs.
            Dispose(false);
        }


        // Start Service Methods
        // --------------------------------------------------------------------
        public override InstanceInformation GetInstanceInformation()
        {
            // Calls the interceptor directly, with no observer hooks, timing or exception
            // translation. OnInit must have run first, or _interceptor is null.
            return _interceptor.GetInstanceInformation();
        }
        public override bool IsRunning
        {
            get
            {
                return _interceptor.IsRunning;
            }
        }

        public override void MonitorSystemHealth()
        {
            try
            {
                // TraceIn may return null. When timing is enabled for the category, a stopwatch is
                // created anyway so Log.Timing has one to report.
                Stopwatch timingTimer = Log.TraceIn(ServiceLoggingCategory);
                if (Log.IsTimingLoggingEnabledForCategory(ServiceLoggingCategory))
                {
                    if (timingTimer == null)
                    {
                        timingTimer = new Stopwatch();
                    }
                }

                if (Observer != null)
                {
                    Observer.PreMonitorSystemHealth();
                }

                // The interceptor forwards to the remote proxy. The post hook runs only if this
                // call returns without throwing.
                _interceptor.MonitorSystemHealth();

                if (Observer != null)
                {
                    Observer.PostMonitorSystemHealth();
                }

                if (timingTimer != null)
                {
                    timingTimer.Stop();
                    Log.Timing(TimingMarker, ServiceLoggingCategory, timingTimer, "");
                    Log.TraceOut(ServiceLoggingCategory, timingTimer);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (SocketException)
            {
                // The remote proxy's constructor raises SocketException while the service is
                // disabled, and an unreachable endpoint raises one too, so both are reported as
                // the service being unreachable at the configured URI.
                string uri = "Could not contact SystemHealth Service at " + this.RemotingHelper.GetRemoteURI();
                throw new SystemHealthException(ErrorCode.ComponentInitializationError, uri);
            }
            catch (Exception ex)
            {
                // Other failures are wrapped, so callers see only SystemHealthException or
                // framework exceptions.
                throw new SystemHealthException(ex);
            }
        }

        public override string GetHealthItemSupportArticleUrl(string healthItemName)
        {
            string supportArticleUrl;
            try
            {
                Stopwatch timingTimer = Log.TraceIn(ServiceLoggingCategory);
                if (Log.IsTimingLoggingEnabledForCategory(ServiceLoggingCategory))
                {
                    if (timingTimer == null)
                    {
                        timingTimer = new Stopwatch();
                    }
                }

                if (Observer != null)
                {
                    Observer.PreGetHealthItemSupportArticleUrl(healthItemName);
                }

                // Same flow as MonitorSystemHealth; the URL is returned only when nothing was
                // thrown.
                supportArticleUrl = _interceptor.GetHealthItemSupportArticleUrl(healthItemName);

                if (Observer != null)
                {
                    Observer.PostGetHealthItemSupportArticleUrl(healthItemName);
                }

                if (timingTimer != null)
                {
                    timingTimer.Stop();
                    Log.Timing(TimingMarker, ServiceLoggingCategory, timingTimer, "");
                    Log.TraceOut(ServiceLoggingCategory, timingTimer);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (SocketException)
            {
                string uri = "Could not contact SystemHealth Service at " + this.RemotingHelper.GetRemoteURI();
                throw new SystemHealthException(ErrorCode.ComponentInitializationError, uri);
            }
            catch (Exception ex)
            {
                throw new SystemHealthException(ex);
            }
            return supportArticleUrl;
        }

        public override void EnableHealthItem(DBSession dbSession, int healthItemId)
        {
            try
            {
                Stopwatch timingTimer = Log.TraceIn(ServiceLoggingCategory);
                if (Log.IsTimingLoggingEnabledForCategory(ServiceLoggingCategory))
                {
                    if (timingTimer == null)
                    {
                        timingTimer = new Stopwatch();
                    }
                }


                if (Observer != null)
                {
                    Observer.PreEnableHealthItem(dbSession, healthItemId);
                }

                // The session and item id are passed unchanged to the observer hooks and to the
                // interceptor.
                _interceptor.EnableHealthItem(dbSession, healthItemId);

                if (Observer != null)
                {
                    Observer.PostEnableHealthItem(dbSession, healthItemId);
                }

                if (timingTimer != null)
                {
                    timingTimer.Stop();
                    Log.Timing(TimingMarker, ServiceLoggingCategory, timingTimer, "");
                    Log.TraceOut(ServiceLoggingCategory, timingTimer);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (SocketException)
            {
                string uri = "Could not contact SystemHealth Service at " + this.RemotingHelper.GetRemoteURI();
                throw new SystemHealthException(ErrorCode.ComponentInitializationError, uri);
            }
            catch (Exception ex)
            {
                throw new SystemHealthException(ex);
            }
        }
        public override void DisableHealthItem(DBSession dbSession, int healthItemId)
        {
            try
            {
                Stopwatch timingTimer = Log.TraceIn(ServiceLoggingCategory);
                if (Log.IsTimingLoggingEnabledForCategory(ServiceLoggingCategory))
                {
                    if (timingTimer == null)
                    {
                        timingTimer = new Stopwatch();
                    }
                }


                if (Observer != null)
                {
                    Observer.PreDisableHealthItem(dbSession, healthItemId);
                }

                // Mirrors EnableHealthItem, calling the disable hooks and method instead.
                _interceptor.DisableHealthItem(dbSession, healthItemId);

                if (Observer != null)
                {
                    Observer.PostDisableHealthItem(dbSession, healthItemId);
                }

                if (timingTimer != null)
                {
                    timingTimer.Stop();
                    Log.Timing(TimingMarker, ServiceLoggingCategory, timingTimer, "");
                    Log.TraceOut(ServiceLoggingCategory, timingTimer);
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (SocketException)
            {
                string uri = "Could not contact SystemHealth Service at " + this.RemotingHelper.GetRemoteURI();
                throw new SystemHealthException(ErrorCode.ComponentInitializationError, uri);
            }
            catch (Exception ex)
            {
                throw new SystemHealthException(ex);
            }
        }

        // Start IDisposable methods
        // --------------------------------------------------------------------
        public override void Dispose()
        {
            // Suppressing finalization after a full dispose keeps the finalizer from running
            // OnDispose a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposeManagedResources)
        {
            if (!this._disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposeManagedResources)
                {
                    // The helper is released only on explicit disposal, not from the finalizer.
                    if (_remotingHelper != null)
                    {
                        _remotingHelper.Dispose();
                        _remotingHelper = null;
                    }
                }

                // Runs on both paths, so a finalized object still disposes its interceptor.
                OnDispose();

                _disposed = true;
            }
        }


        // Start IComponentLifecycleHandler methods
        // --------------------------------------------------------------------

        public override void OnInit(object initData)
        {
            try
            {
                // initData must be SecurityCredentials. Any other type throws
                // InvalidCastException, which is wrapped as a SystemHealthException; null passes
                // the cast.
                _credentials = (SecurityCredentials)initData;
                OnRegister();
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SystemHealthException(ex);
            }
        }
        public override void OnReinit(object initData)
        {
            // Does nothing until OnRegister has created the interceptor.
            if (_interceptor != null)
            {
                // Re-initialize the interceptor which in turn, will re-initialize the 
                // service implementation instance.
                Log.Debug("Requesting component reinitialization...");
                _interceptor.OnReinit(_credentials);
            }
        }
        public override void OnRegister()
        {
            try
            {
                // Building the URI for the log reads the remoting settings, so a bad port or a
                // missing deployment spec fails here before any proxy is built.
                Log.Debug("Registering with remoting channel {0}", this.RemotingHelper.GetRemoteURI());
                InitializeInterceptorInstance();
            }
            catch (BaseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SystemHealthException(ex, ErrorCode.ComponentInitializationError, "SystemHealthRemote");
            }
        }
        private void InitializeInterceptorInstance()
        {
            // The proxy is built first, so a failure here leaves _interceptor unchanged.
            ISystemHealthSecureDelegator serviceRemoteProxy = GetServiceRemoteProxy();

            _interceptor = InterceptorHelper.GetInterceptorInstance();
            // The interceptor is initialized with the credentials before the delegator is
            // attached.
            _interceptor.OnInit(_credentials);
            _interceptor.SecureDelegator = serviceRemoteProxy;
        }


        /// <summary>
        /// Checked twice around ObjectLock, which is static and so shared by all instances.
        /// Activator.GetObject only creates a transparent proxy; nothing goes over the network
        /// until the first call.
        /// </summary>
        private SystemHealthRemoteProxy GetServiceRemoteProxy()
        {
            string remoteConnectionString;
            if (_serviceRemoteProxy == null)
            {
                lock (ObjectLock)
                {
                    if (_serviceRemoteProxy == null)
                    {
                        try
                        {
                            remoteConnectionString = this.RemotingHelper.GetRemoteURI();
                            _serviceRemoteProxy = (SystemHealthRemoteProxy)Activator.GetObject(typeof(SystemHealthRemoteProxy), remoteConnectionString);
                        }
                        catch
                        {
                            // The cached proxy is cleared before rethrowing, so a later call tries
                            // again.
                            CleanUp();
                            throw;
                        }
                    }
                }
            }
            return _serviceRemoteProxy;
        }
        /// <summary>
        /// Static, so across all instances the warning is logged once, until a successful dispose
        /// re-arms it.
        /// </summary>
        private static bool _logOnDisposeError = true;
        /// <summary>
        /// OnRelease takes the same lock again, which is allowed because the lock is re-entrant for
        /// the thread that holds it.
        /// </summary>
        public override void OnDispose()
        {
            try
            {
                lock (ObjectLock)
                {
                    // Release remote proxies
                    OnRelease();

                    if (_interceptor != null)
                    {
                        _interceptor.OnDispose();
                    }
                    _logOnDisposeError = true;
                }
            }
            catch (Exception ex)
            {
                if (_logOnDisposeError)
                {
                    Log.Warn(SystemHealth.ServiceLoggingCategory, "Problems disposing Remote Wrapper. Details: " + ex.Message);
                    _logOnDisposeError = false;
                }
            }
            finally
            {
                // Runs even if release or interceptor disposal failed, so the object never keeps a
                // half-disposed interceptor or observer.
                _interceptor = null;
                this.Observer = null;
            }
        }

        /// <summary>
        /// Only nulls the local reference; the remote object is not contacted.
        /// </summary>
        private void CleanUp()
        {
            lock (ObjectLock)
            {
                // Clean up
                this._serviceRemoteProxy = null;
            }
        }
        /// <summary>
        /// Same once-only warning scheme as _logOnDisposeError.
        /// </summary>
        private static bool _logOnReleaseError = true;
        public override void OnRelease()
        {
            try
            {
                lock (ObjectLock)
                {
                    // Release remote proxies
                    this.CleanUp();
                    _logOnReleaseError = true;
                }
            }
            catch (Exception ex)
            {
                if (_logOnReleaseError)
                {
                    Log.Warn(SystemHealth.ServiceLoggingCategory, "Could not unregister from remoting channel. Details: " + ex.Message);
                    _logOnReleaseError = false;
                }
            }
        }

    }
}
