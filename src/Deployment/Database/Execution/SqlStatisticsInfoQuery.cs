/*
 * Reads the current database's two automatic statistics flags from sys.databases in one query and
 * returns them as a SqlStatisticsInfo.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace TrackIt.Deployment.Database.Execution
{
    /// <summary>
    /// The automatic statistics settings of the connection's database.
    /// </summary>
    public sealed class SqlStatisticsInfoQuery : MetadataQuery<SqlStatisticsInfo>
    {
        private const string QueryText =
            "SELECT is_auto_create_stats_on, is_auto_update_stats_on FROM sys.databases WHERE name = DB_NAME()";

        public override SqlStatisticsInfo Execute(DbConnection connection)
        {
            // The query has no parameters, so an empty dictionary is passed.
            using (DbCommand command = SystemDeployment.CreateCommand(connection, QueryText, new Dictionary<string, object>()))
            using (DbDataReader reader = command.ExecuteReader())
            {
                reader.Read();
                // The flags come back as bit values, which Convert.ToBoolean turns into true or
                // false.
                return new SqlStatisticsInfo(Convert.ToBoolean(reader[0]), Convert.ToBoolean(reader[1]));
            }
        }
    }
}
