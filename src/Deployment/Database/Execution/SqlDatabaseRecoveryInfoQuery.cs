/*
 * Runs one query on the open connection for the current database. It reads the recovery model and
 * the time since the newest full backup and the newest log backup, and returns them as a
 * SqlDatabaseRecoveryInfo.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.SqlServer.Management.Smo;

namespace TrackIt.Deployment.Database.Execution
{
    /// <summary>
    /// Recovery model of the connection's database and the ages of its newest full and
    /// transaction log backups, from msdb's backup history.
    /// </summary>
    public sealed class SqlDatabaseRecoveryInfoQuery : MetadataQuery<SqlDatabaseRecoveryInfo>
    {
        private const string QueryText =
            "SELECT d.recovery_model,\n" +
            " (SELECT MAX(b.backup_finish_date) FROM msdb.dbo.backupset AS b WHERE b.database_name = d.name AND b.type = @FullBackupType) AS LastFullBackup,\n" +
            " (SELECT MAX(b.backup_finish_date) FROM msdb.dbo.backupset AS b WHERE b.database_name = d.name AND b.type = @LogBackupType) AS LastLogBackup\n" +
            "FROM sys.databases AS d WHERE d.name = DB_NAME()";

        public override SqlDatabaseRecoveryInfo Execute(DbConnection connection)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // These are the backupset type codes for full database backups and log backups, passed
            // as parameters rather than written into the text.
            parameters.Add("@FullBackupType", "D");
            parameters.Add("@LogBackupType", "L");
            using (DbCommand command = SystemDeployment.CreateCommand(connection, QueryText, parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                reader.Read();
                // The number in recovery_model is cast straight to the SMO RecoveryModel enum.
                return new SqlDatabaseRecoveryInfo((RecoveryModel)Convert.ToInt32(reader[0]), TimeSince(reader[1]), TimeSince(reader[2]));
            }
        }

        private static TimeSpan TimeSince(object backupFinishDate)
        {
            // A database with no backup of a given type gets NULL from MAX, which is read as
            // DBNull, so its age becomes TimeSpan.MaxValue. A backup that finished three and a
            // half hours ago gives 03:30:00, measured against this machine's local clock.
            return (backupFinishDate is DateTime) ? DateTime.Now - (DateTime)backupFinishDate : TimeSpan.MaxValue;
        }
    }
}
