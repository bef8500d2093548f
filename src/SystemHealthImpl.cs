/*
 * Implements the SystemHealth service operations against health items and holds the per-thread
 * client credentials they run under. A caller first stores credentials for the current thread with
 * SetClientCredentialsInContext, calls an operation, then removes them. MonitorSystemHealth reads
 * those credentials back and hands them to every health item manager, which it obtains with the
 * service's own component credentials. Enable and disable move a stored health item between
 * Disabled and the active statuses. They persist it and write a system log entry only when the
 * status actually changes. IsRunning, GetInstanceInformation and Dispose throw here.
 */
using System;
using System.Collections.Generic;

using TrackIt.Core.BOM.SystemHealth;
using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.Credential;
using TrackIt.Core.DAO.SystemHealth;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;
using TrackIt.Core.SystemLog;
using TrackIt.Framework.Component;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Utility.Encryption;

namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    internal sealed class SystemHealthImpl : SystemHealth, IServiceImpl
    {
        /// <summary>
        /// Set by OnInit and cleared by OnReinit; OnInit does no other work, so the flag only
        /// records that initialization ran.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Assigned by the creating wrapper and read by SystemHealthSecure.Dispose, which disposes
        /// the instance only for TransientInstance.
        /// </summary>
        private InstanceCreationStrategyType _creationStrategyType;

        public override void MonitorSystemHealth()
        {
            // Managers are obtained with the component's own credentials, while each evaluation
            // below runs under the caller's credentials from the thread context.
            List<HealthItemManager> healthItemManagers = HealthItemManagerFactory.GetAll(this.GetComponentCredentials());
            // Throws CredentialsNotInContextException unless credentials were stored for this
            // thread first, so this must run inside a set/remove pair as SystemHealthSecure does.
            SecurityCredentials clientCredentials = this.GetClientCredentialsFromContext();
            foreach (HealthItemManager healthItemManager in healthItemManagers)
            {
                healthItemManager.EvaluateStatus(clientCredentials);
            }
        }

        public override string GetHealthItemSupportArticleUrl(string healthItemName)
        {
            ValueUtility.AssertNotEmptyOrNullString("healthItemName", healthItemName);
            // List.Find returns the first descriptor whose name matches exactly, using
            // case-sensitive string equality.
            HealthItemDescriptor descriptor = ConfigurationManager.HealthItemManagerConfiguration.HealthItemDescriptors.Find(delegate(HealthItemDescriptor inputDescriptor)
                                                                                                                            {
                                                                                                                                return inputDescriptor.Name == healthItemName;
                                                                                                                            });
            return descriptor.SupportArticleUrl;
        }

        public override void EnableHealthItem(DBSession dbSession, int healthItemId)
        {
            ValueUtility.AssertNotNullObject("dbSession", dbSession);

            HealthItem healthItem = HealthItemDAO.Instance().Retrieve(dbSession, healthItemId);

            // Only a Disabled item is enabled; it becomes Unknown with the standard unknown
            // description, and any other status leaves the item untouched with nothing persisted
            // or logged.
            if (healthItem.StatusType == HealthStatusType.Disabled)
            {
                healthItem.SetStatus(new HealthStatus(HealthStatusType.Unknown, HealthItemManager.GetUnknownStatusDescription(), null));
                HealthItemDAO.Instance().Persist(dbSession, healthItem);
                // The log entry is written after Persist, so a failing Persist produces no entry;
                // the item name fills the details text.
                SystemLogHelper.Create(Context.SystemWide, EventType.SystemDataChanged, ConfigurationChangedSummaryMetadataId, ConfigurationChangedDetailsMetadataId, healthItem.Name);
            }
        }

        /// <summary>
        /// Metadata ids of the summary and details texts for the configuration-change log entries
        /// written by EnableHealthItem and DisableHealthItem.
        /// </summary>
        private const int ConfigurationChangedSummaryMetadataId = 7332;
        private const int ConfigurationChangedDetailsMetadataId = 7333;

        public override void DisableHealthItem(DBSession dbSession, int healthItemId)
        {
            ValueUtility.AssertNotNullObject("dbSession", dbSession);

            HealthItem healthItem = HealthItemDAO.Instance().Retrieve(dbSession, healthItemId);

            // Unreachable, Normal, NeedsAttention and Unknown can be disabled; an item already
            // Disabled, or in any other status, is left unchanged and nothing is logged.
            if ((healthItem.StatusType == HealthStatusType.Unreachable)
                || (healthItem.StatusType == HealthStatusType.Normal)
                || (healthItem.StatusType == HealthStatusType.NeedsAttention)
                || (healthItem.StatusType == HealthStatusType.Unknown))
            {
                healthItem.SetStatus(new HealthStatus(HealthStatusType.Disabled, HealthItemManager.GetDisabledStatusDescription(), null));
                HealthItemDAO.Instance().Persist(dbSession, healthItem);
                SystemLogHelper.Create(Context.SystemWide, EventType.SystemDataChanged, ConfigurationChangedSummaryMetadataId, ConfigurationChangedDetailsMetadataId, healthItem.Name);
            }
        }

        /// <summary>
        /// Repeated calls are harmless: the body only sets the flag, and the init data is ignored.
        /// </summary>
        public override void OnInit(object initData)
        {
            if (!_isInitialized)
            {
                _isInitialized = true;
            }
        }

        public override void OnRegister()
        {
        }

        public override void OnDispose()
        {
        }

        public override void OnRelease()
        {
        }

        public InstanceCreationStrategyType CreationStrategyType
        {
            get { return _creationStrategyType; }
            internal set { _creationStrategyType = value; }
        }

        /// <summary>
        /// Clearing the flag first lets OnInit set it again, so reinitialization follows the same
        /// path as the first initialization.
        /// </summary>
        public override void OnReinit(object initData)
        {
            Log.InfoForce(SystemHealth.ServiceLoggingCategory, "Reinitializing SystemHealth Service...");
            _isInitialized = false;
            this.OnInit(initData);
        }

        private AbstractSystemHealthObserver _observer;

        public override AbstractSystemHealthObserver Observer
        {
            get { return _observer; }
            set { _observer = value; }
        }

        public override string Host
        {
            get
            {
                // remote is not supported in this class
                return "N/A";
            }
            // The setter discards any value, so Host always reads back as "N/A".
            set {}
        }

        public override int Port
        {
            get
            {
                // remote is not supported in this class
                return -1;
            }
            // Likewise the setter discards the value and the port always reads back as -1.
            set {}
        }

        #region Security

        /// <summary>
        /// Authenticated once per instance on first use and returned from then on; nothing in this
        /// class resets it.
        /// </summary>
        private SecurityCredentials _generatedComponentCredentials;

        internal SecurityCredentials GetComponentCredentials()
        {
            if (_generatedComponentCredentials != null)
            {
                return _generatedComponentCredentials;
            }
            ComponentName componentName = this.CreateComponentName();
            using (TrackIt.Core.Security.Security security = SecurityFactory.GetInstance())
            {
                _generatedComponentCredentials = security.Authenticate(componentName);
            }
            return _generatedComponentCredentials;
        }

        // context related SecurityCredentials
        private Dictionary<int, SecurityCredentials> ThreadingContextMap = new Dictionary<int, SecurityCredentials>();
        /// <summary>
        /// Guards ThreadingContextMap, which maps a thread id to the credentials of the call
        /// running on that thread; every access to the map takes this lock.
        /// </summary>
        private object ContextMapLock = new object();

        /// <summary>
        /// Looks up the current thread's entry under the lock and throws
        /// CredentialsNotInContextException when none exists, rather than returning null for a
        /// missing entry.
        /// </summary>
        internal SecurityCredentials GetClientCredentialsFromContext()
        {
            SecurityCredentials credentials = null;

            lock (this.ContextMapLock)
            {
                int currentThreadId = SystemUtility.CurrentThreadId;
                if (ThreadingContextMap.ContainsKey(currentThreadId))
                {
                    credentials = ThreadingContextMap[currentThreadId];
                }
                else
                {
                    throw new CredentialsNotInContextException(CredentialsErrorCode.NoCredentialsInContext);
                }
                return credentials;
            }
        }

        /// <summary>
        /// Replaces any entry already held for the current thread, so a repeated call on one thread
        /// overwrites the earlier credentials.
        /// </summary>
        internal void SetClientCredentialsInContext(SecurityCredentials credentials)
        {
            lock (this.ContextMapLock)
            {
                int currentThreadId = SystemUtility.CurrentThreadId;
                if (ThreadingContextMap.ContainsKey(currentThreadId))
                {
                    ThreadingContextMap.Remove(currentThreadId);
                }
                ThreadingContextMap[currentThreadId] = credentials;
            }
        }

        /// <summary>
        /// Removes the current thread's entry if present; calling it without a prior set does
        /// nothing.
        /// </summary>
        internal void RemoveClientCredentialsFromContext()
        {
            lock (this.ContextMapLock)
            {
                int currentThreadId = SystemUtility.CurrentThreadId;
                if (ThreadingContextMap.ContainsKey(currentThreadId))
                {
                    ThreadingContextMap.Remove(currentThreadId);
                }
            }
        }

        /// <summary>
        /// The fixed name "SystemHealth" and a password derived from it by ComponentEncryption
        /// identify this service when authenticating.
        /// </summary>
        private ComponentName CreateComponentName()
        {
            string componentNameString = "SystemHealth";
            string componentPassword = ComponentEncryption.CreateComponentPassword(componentNameString);
            ComponentName componentName = new ComponentName(componentNameString, componentPassword);
            return componentName;
        }

        #endregion Security

        // ********* Methods that do not need to be run in context *************** 
        #region Context Excluded Methods

        public override InstanceInformation GetInstanceInformation()
        {
            // This method does not apply to this implemented code.
            throw new NotSupportedException("Method should be accessed in Local implementation.");
        }

        /// <summary>
        /// Throws NotSupportedException; SystemHealthLocal answers IsRunning itself, as it does
        /// GetInstanceInformation and Dispose.
        /// </summary>
        public override bool IsRunning
        {
            get
            {
                // This method does not apply to this implemented code.
                throw new NotSupportedException("Method should be accessed in Local implementation.");
            }
        }

        public override void Dispose()
        {
            // This method does not apply to this implemented code.
            throw new NotSupportedException("Method should be accessed in Local implementation.");
        }

        #endregion
   }
}
