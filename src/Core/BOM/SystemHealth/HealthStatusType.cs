/*
 * The status a health item can have; HealthItemDAO stores it by name.
 */
namespace TrackIt.Core.BOM.SystemHealth
{
    public enum HealthStatusType
    {
        Unknown,
        Normal,
        NeedsAttention,
        Unreachable,
        Disabled
    }
}
