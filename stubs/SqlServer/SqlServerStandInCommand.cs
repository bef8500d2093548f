// Part of the SQL Server stand-in, used because SQL Server cannot run here.
using System;
using System.Data;
using System.Data.Common;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// A text command of the SQL Server stand-in; it runs only the statements SqlServerStandInEngine knows.
    /// </summary>
    public sealed class SqlServerStandInCommand : DbCommand
    {
        private readonly SqlServerStandInParameterCollection parameters = new SqlServerStandInParameterCollection();

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; } = 30;

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection { get; set; }

        protected override DbParameterCollection DbParameterCollection => parameters;

        protected override DbTransaction DbTransaction
        {
            get
            {
                return null;
            }

            set
            {
                // Any transaction is refused here, while SqlCommand accepts one from its own
                // connection.
                if (value != null)
                {
                    throw new NotSupportedException("The SQL Server stand-in does not support transactions.");
                }
            }
        }

        /// <summary>
        /// Does nothing here, while SqlCommand tries to cancel a running command.
        /// </summary>
        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        public override int ExecuteNonQuery()
        {
            object result = Run();
            return result is int ? (int)result : -1;
        }

        public override object ExecuteScalar()
        {
            var table = Run() as DataTable;
            return table != null && table.Rows.Count > 0 ? table.Rows[0][0] : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var table = Run() as DataTable ?? new DataTable();
            // Closes the connection at once, while SqlCommand closes it only when the reader is
            // closed.
            if ((behavior & CommandBehavior.CloseConnection) != 0)
            {
                DbConnection.Close();
            }

            return table.CreateDataReader();
        }

        protected override DbParameter CreateDbParameter() => new SqlServerStandInParameter();

        private object Run()
        {
            var connection = DbConnection as SqlServerStandInConnection;
            if (connection == null)
            {
                throw new InvalidOperationException("The command has no SQL Server stand-in connection.");
            }

            if (CommandType != CommandType.Text)
            {
                throw new NotSupportedException("The SQL Server stand-in runs only text commands.");
            }

            return connection.Execute(CommandText ?? string.Empty, parameters);
        }
    }
}
