/*
 * Builds a query whose IN list has one parameter per requested table name, runs it on the open
 * connection and returns one SqlIndexFragmentationInfo per result row. The statistics function
 * runs in LIMITED mode over every object of the current database. The joins and the WHERE clause
 * then keep only the named indexes of the requested tables.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace TrackIt.Deployment.Database.Execution
{
    /// <summary>
    /// Fragmentation and page count of each index of the named tables in the connection's database.
    /// </summary>
    public sealed class SqlIndexFragmentationInfoQuery : MetadataQuery<ICollection<SqlIndexFragmentationInfo>>
    {
        private const string QueryText =
            "SELECT o.name AS TableName, i.name AS IndexName, s.avg_fragmentation_in_percent AS Fragmentation, s.page_count AS Pages\n" +
            "FROM sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL, NULL, 'LIMITED') AS s\n" +
            "INNER JOIN sys.indexes AS i ON i.object_id = s.object_id AND i.index_id = s.index_id\n" +
            "INNER JOIN sys.objects AS o ON o.object_id = s.object_id\n" +
            "WHERE i.name IS NOT NULL AND o.name IN ({0})";

        private readonly string[] _tableNames;

        public SqlIndexFragmentationInfoQuery(string[] tableNames)
        {
            _tableNames = tableNames;
        }

        public override ICollection<SqlIndexFragmentationInfo> Execute(DbConnection connection)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            for (int i = 0; i < _tableNames.Length; i++)
            {
                parameters.Add("@TableName" + i, _tableNames[i]);
            }
            List<SqlIndexFragmentationInfo> result = new List<SqlIndexFragmentationInfo>();
            // For the tables {"HealthItem", "Users"}, the parameters are @TableName0 and
            // @TableName1, and joining the keys gives o.name IN (@TableName0, @TableName1). The
            // names reach the server only as parameter values.
            using (DbCommand command = SystemDeployment.CreateCommand(connection, String.Format(QueryText, String.Join(", ", parameters.Keys)), parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(new SqlIndexFragmentationInfo(reader.GetString(0), reader.GetString(1), Convert.ToDouble(reader[2]), Convert.ToInt64(reader[3])));
                }
            }
            return result;
        }
    }
}
