// Part of the SQL Server stand-in, used because SQL Server cannot run here.
using System.Data.Common;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// Provider factory of the SQL Server stand-in (invariant name "TrackIt.Stubs.SqlServer").
    /// </summary>
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        /// <summary>The instance DbProviderFactories looks up.</summary>
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        private SqlServerStandInFactory()
        {
        }

        public override DbConnection CreateConnection() => new SqlServerStandInConnection();

        public override DbCommand CreateCommand() => new SqlServerStandInCommand();

        public override DbParameter CreateParameter() => new SqlServerStandInParameter();
    }
}
