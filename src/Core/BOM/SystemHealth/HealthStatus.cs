/*
 * An evaluated health status, made of its type, a localized description and optional details.
 * These stay LocalizedString objects until HealthItem.SetStatus renders them.
 */
namespace TrackIt.Core.BOM.SystemHealth
{
    public sealed class HealthStatus
    {
        public HealthStatus(HealthStatusType type, LocalizedString description, LocalizedString details)
        {
            Type = type;
            Description = description;
            Details = details;
        }

        public HealthStatusType Type { get; private set; }
        public LocalizedString Description { get; private set; }

        /// <summary>
        /// May be null.
        /// </summary>
        public LocalizedString Details { get; private set; }
    }
}
