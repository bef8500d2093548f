/*
 * Holds where the product database is and opens new connections to it. The ADO.NET provider is
 * looked up by its invariant name through DbProviderFactories on each call.
 */
using System.Data.Common;
using TrackIt.Deployment.Common;

namespace TrackIt.Deployment
{
    /// <summary>
    /// Where the product database is: its type, the ADO.NET provider's invariant name and the
    /// connection string.
    /// </summary>
    public sealed class DeploymentValues
    {
        private readonly TargetDBMS _databaseType;
        private readonly string _providerInvariantName;
        private readonly string _connectionString;

        public DeploymentValues(TargetDBMS databaseType, string providerInvariantName, string connectionString)
        {
            _databaseType = databaseType;
            _providerInvariantName = providerInvariantName;
            _connectionString = connectionString;
        }

        public TargetDBMS DatabaseType
        {
            get { return _databaseType; }
        }

        /// <summary>
        /// Each call returns a new, already opened connection, which the caller owns and must
        /// dispose. An unregistered invariant name throws from DbProviderFactories.GetFactory
        /// before any connection exists.
        /// </summary>
        public DbConnection OpenConnection()
        {
            DbConnection connection = DbProviderFactories.GetFactory(_providerInvariantName).CreateConnection();
            connection.ConnectionString = _connectionString;
            connection.Open();
            return connection;
        }
    }
}
