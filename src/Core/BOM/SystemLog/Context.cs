/*
 * Context of a system log entry; SystemWide is its only value.
 */
namespace TrackIt.Core.BOM.SystemLog
{
    public enum Context
    {
        SystemWide
    }
}
