/*
 * Evaluates one configured health item and stores the result in its HealthItem row. A subclass
 * supplies the check, its healthy and unhealthy descriptions, whether it is supported and an
 * optional name id. EvaluateStatus loads the row and skips it when it is disabled or unsupported.
 * Otherwise it calls EvaluateStatusCore, turns a thrown exception into an Unreachable status, and
 * persists the row through the same DBSession. GetProperty reads the item's configured properties
 * for subclasses.
 */
using System;
using System.Globalization;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.SystemHealth;
using TrackIt.Core.Credential;
using TrackIt.Core.DAO.SystemHealth;
using TrackIt.Core.DataAccess;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Core.SystemHealth.SystemHealthImpl
{
    /// <summary>
    /// Evaluates one configured health item and stores its status in its HealthItem row.
    /// </summary>
    public abstract class HealthItemManager
    {
        /// <summary>
        /// Metadata ids of the fixed status descriptions; the unreachable text takes the exception
        /// message as its single substitution.
        /// </summary>
        private const int UnknownStatusDescriptionMetadataId = 7319;
        private const int DisabledStatusDescriptionMetadataId = 7320;
        private const int UnreachableStatusDescriptionMetadataId = 7321;

        /// <summary>
        /// Set once at construction; gives the row id, the configured name and the properties.
        /// </summary>
        private readonly HealthItemDescriptor _descriptor;

        protected HealthItemManager(HealthItemDescriptor descriptor)
        {
            _descriptor = descriptor;
        }

        /// <summary>
        /// Metadata id of the item's localized name; null to use the configured name.
        /// </summary>
        protected abstract int? NameUIFieldId { get; }

        protected abstract HealthStatus EvaluateStatusCore(DBSession dbSession);

        protected abstract LocalizedStringWithNoSubstitutions GetHealthyStatusDescription();

        protected abstract LocalizedStringWithNoSubstitutions GetUnhealthyStatusDescription();

        protected abstract bool IsSupported();

        public string Name
        {
            get { return this.NameUIFieldId.HasValue ? new LocalizedStringWithNoSubstitutions(this.NameUIFieldId.Value).ToString() : _descriptor.Name; }
        }

        public HealthItemProperties Properties
        {
            get { return _descriptor.Properties; }
        }

        public static LocalizedStringWithNoSubstitutions GetUnknownStatusDescription()
        {
            return new LocalizedStringWithNoSubstitutions(UnknownStatusDescriptionMetadataId);
        }

        public static LocalizedStringWithNoSubstitutions GetDisabledStatusDescription()
        {
            return new LocalizedStringWithNoSubstitutions(DisabledStatusDescriptionMetadataId);
        }

        /// <summary>
        /// The property's value converted to T (TimeSpan as "d.hh:mm:ss"), or the default where the
        /// property is not set.
        /// </summary>
        protected T GetProperty<T>(string key, T defaultValue)
        {
            string value;
            // Only an absent key gives the default. A present key is always converted, so a value
            // that cannot be parsed throws instead of falling back.
            if (!this.Properties.TryGetValue(key, out value))
            {
                return defaultValue;
            }
            // TimeSpan needs its own parse because it does not implement IConvertible, so
            // Convert.ChangeType cannot produce it from a string. For example, "0.01:30:00" gives
            // 90 minutes, read the same under any culture.
            if (typeof(T) == typeof(TimeSpan))
            {
                return (T)(object)TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        protected HealthStatus BuildHealthyStatus(LocalizedString details)
        {
            return new HealthStatus(HealthStatusType.Normal, this.GetHealthyStatusDescription(), details);
        }

        protected HealthStatus BuildUnhealthyStatus(LocalizedString details)
        {
            return new HealthStatus(HealthStatusType.NeedsAttention, this.GetUnhealthyStatusDescription(), details);
        }

        /// <summary>
        /// A Disabled item, or one that is not supported here, is left as it is. Else the result of
        /// the evaluation is stored, or Unreachable where the evaluation throws.
        /// </summary>
        public void EvaluateStatus(SecurityCredentials credentials)
        {
            using (DBSession dbSession = new DBSession())
            {
                HealthItem healthItem = HealthItemDAO.Instance().Retrieve(dbSession, _descriptor.Id);
                // The stored status is checked first, so a Disabled item keeps it; with the
                // short-circuit, IsSupported is asked only for items that are not disabled, and
                // the early return still disposes the session.
                if (healthItem.StatusType == HealthStatusType.Disabled || !this.IsSupported())
                {
                    return;
                }

                HealthStatus healthStatus;
                // Only the evaluation is guarded, so one failing item still gets a stored status;
                // exceptions from Retrieve or Persist reach the caller.
                try
                {
                    healthStatus = this.EvaluateStatusCore(dbSession);
                }
                catch (Exception ex)
                {
                    Log.Warn(SystemHealth.ServiceLoggingCategory, String.Format("Could not evaluate {0}: {1}", _descriptor.Name, ex.Message));
                    healthStatus = new HealthStatus(HealthStatusType.Unreachable, new LocalizedString(UnreachableStatusDescriptionMetadataId, new string[] { ex.Message }), null);
                }
                healthItem.SetStatus(healthStatus);
                // Persist uses the session that Retrieve used, so both run on the one connection
                // it opened.
                HealthItemDAO.Instance().Persist(dbSession, healthItem);
            }
        }
    }
}
