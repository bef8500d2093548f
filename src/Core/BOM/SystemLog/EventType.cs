/*
 * Kind of a system log event; SystemDataChanged is its only value.
 */
namespace TrackIt.Core.BOM.SystemLog
{
    public enum EventType
    {
        SystemDataChanged
    }
}
