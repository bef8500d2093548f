/*
 * Whether the database creates and updates statistics automatically, as read from its two
 * sys.databases flags.
 */
namespace TrackIt.Deployment.Database.Execution
{
    public sealed class SqlStatisticsInfo
    {
        public SqlStatisticsInfo(bool autoCreateStatisticsEnabled, bool autoUpdateStatisticsEnabled)
        {
            AutoCreateStatisticsEnabled = autoCreateStatisticsEnabled;
            AutoUpdateStatisticsEnabled = autoUpdateStatisticsEnabled;
        }

        public bool AutoCreateStatisticsEnabled { get; private set; }
        public bool AutoUpdateStatisticsEnabled { get; private set; }
    }
}
