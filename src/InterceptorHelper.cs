/*
 * Creates the SystemHealthInterceptor that SystemHealthRemote sends its calls through. The
 * interceptor type is looked up once per process from the deployment spec's InterceptorClass,
 * under a lock. Every call then builds a new instance of that type, or of SystemHealthInterceptor
 * itself when no class is configured.
 */
using System;
using TrackIt.Core.Credential;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;

namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    static class InterceptorHelper
    {
        /// <summary>
        /// Guards the one-time type lookup so that concurrent first callers resolve the configured
        /// class only once.
        /// </summary>
        static object _interceptorCreationLock = new object();
        private static Type _interceptorClassReflectedType;
        /// <summary>
        /// Set only after the lookup succeeds. A failed lookup throws before this line, so the next
        /// call tries again.
        /// </summary>
        private static bool _interceptorClassInitialized = false;

        public static SystemHealthInterceptor GetInterceptorInstance()
        {
            SystemHealthInterceptor interceptorInstance = null;
            string interceptorClass;

            if (!_interceptorClassInitialized)
            {
                lock (_interceptorCreationLock)
                {
                    // Checked again inside the lock because another thread may have finished
                    // initialization while this one waited.
                    if (!_interceptorClassInitialized)
                    {
                        try
                        {
                            interceptorClass = SystemHealth.ConfigurationManager.DeploymentSpec.InterceptorClass;

                            if (ValueUtility.IsNotEmptyOrNullString(interceptorClass))
                            {
                                // A name that does not resolve gives null rather than throwing, so
                                // the null check turns it into an initialization error that names
                                // the class.
                                _interceptorClassReflectedType = Type.GetType(interceptorClass);
                                if (_interceptorClassReflectedType == null)
                                {
                                    throw new SystemHealthException(ErrorCode.ComponentInitializationError, "Service Interceptor type: " + interceptorClass);
                                }
                            }
                        }
                        catch (BaseException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new SystemHealthException(ex, ErrorCode.ComponentInitializationError, "Service Interceptor");
                        }
                        _interceptorClassInitialized = true;
                    }
                }
            }

            if (_interceptorClassReflectedType != null)
            {
                // The configured type needs a public parameterless constructor and must derive
                // from SystemHealthInterceptor, or the creation or the cast fails here.
                interceptorInstance = (SystemHealthInterceptor)Activator.CreateInstance(_interceptorClassReflectedType);
            }
            else
            {
                interceptorInstance = new SystemHealthInterceptor();
            }

            return interceptorInstance;
        }        
    }
}
