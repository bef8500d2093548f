using System;
using Microsoft.SqlServer.Management.Smo;

namespace TrackIt.Deployment.Database.Execution
{
    public sealed class SqlDatabaseRecoveryInfo
    {
        public SqlDatabaseRecoveryInfo(RecoveryModel recoveryModel, TimeSpan timeSinceLastBackup, TimeSpan timeSinceLastTransactionLogBackup)
        {
            RecoveryModel = recoveryModel;
            TimeSinceLastBackup = timeSinceLastBackup;
            TimeSinceLastTransactionLogBackup = timeSinceLastTransactionLogBackup;
        }

        public RecoveryModel RecoveryModel { get; private set; }

        /// <summary>
        /// Age of the newest full backup; TimeSpan.MaxValue where there is none.
        /// </summary>
        public TimeSpan TimeSinceLastBackup { get; private set; }

        /// <summary>
        /// Age of the newest transaction log backup; TimeSpan.MaxValue where there is none.
        /// </summary>
        public TimeSpan TimeSinceLastTransactionLogBackup { get; private set; }
    }
}
