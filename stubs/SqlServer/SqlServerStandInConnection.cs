// Part of the SQL Server stand-in, used because SQL Server cannot run here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// A connection to a stand-in database: a DataSet kept as XML with its schema.
    /// Connection string: "Data Source=&lt;file&gt;;Initial Catalog=&lt;database name&gt;";
    /// a relative file is resolved against the application's base directory.
    /// </summary>
    public sealed class SqlServerStandInConnection : DbConnection
    {
        private static readonly Dictionary<string, object> FileLocks = new Dictionary<string, object>();

        private string connectionString = string.Empty;
        private string dataSource = string.Empty;
        private string database = string.Empty;
        private ConnectionState state = ConnectionState.Closed;

        public override string ConnectionString
        {
            get
            {
                return connectionString;
            }

            set
            {
                if (state != ConnectionState.Closed)
                {
                    throw new InvalidOperationException("The connection string cannot be changed while the connection is open.");
                }

                // Only Data Source and Initial Catalog are read, and any other keyword is accepted
                // silently, while SqlConnection rejects keywords it does not support.
                var builder = new DbConnectionStringBuilder { ConnectionString = value ?? string.Empty };
                object source;
                object catalog;
                dataSource = builder.TryGetValue("Data Source", out source) ? Convert.ToString(source) : string.Empty;
                database = builder.TryGetValue("Initial Catalog", out catalog) ? Convert.ToString(catalog) : string.Empty;
                connectionString = value ?? string.Empty;
            }
        }

        public override string Database => database;

        public override string DataSource => dataSource;

        /// <summary>
        /// A fixed text here, while SqlConnection reports the server's version number.
        /// </summary>
        public override string ServerVersion => "SQL Server stand-in";

        public override ConnectionState State => state;

        protected override DbProviderFactory DbProviderFactory => SqlServerStandInFactory.Instance;

        public override void Open()
        {
            if (state == ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is already open.");
            }

            string path = FullPath();
            lock (LockFor(path))
            {
                Load(path);
            }

            state = ConnectionState.Open;
        }

        public override void Close() => state = ConnectionState.Closed;

        public override void ChangeDatabase(string databaseName)
        {
            // Always throws here, while SqlConnection switches to the named database.
            throw new NotSupportedException("The SQL Server stand-in does not change databases.");
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // Always throws here, while SqlConnection starts a transaction.
            throw new NotSupportedException("The SQL Server stand-in does not support transactions.");
        }

        protected override DbCommand CreateDbCommand() => new SqlServerStandInCommand { Connection = this };

        /// <summary>
        /// Runs one statement under the file's lock: re-loads the file, runs, writes it back after a change.
        /// Returns a DataTable for a query or the number of rows affected.
        /// </summary>
        internal object Execute(string commandText, DbParameterCollection parameters)
        {
            if (state != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }

            string path = FullPath();
            lock (LockFor(path))
            {
                DataSet dataSet = Load(path);
                object result = SqlServerStandInEngine.Execute(dataSet, database, commandText, parameters);
                if (result is int && (int)result > 0)
                {
                    dataSet.WriteXml(path, XmlWriteMode.WriteSchema);
                }

                return result;
            }
        }

        private static DataSet Load(string path)
        {
            var dataSet = new DataSet();
            dataSet.ReadXml(path, XmlReadMode.ReadSchema);
            return dataSet;
        }

        private static object LockFor(string path)
        {
            lock (FileLocks)
            {
                object fileLock;
                if (!FileLocks.TryGetValue(path, out fileLock))
                {
                    fileLock = new object();
                    FileLocks.Add(path, fileLock);
                }

                return fileLock;
            }
        }

        private string FullPath()
        {
            if (dataSource.Length == 0)
            {
                throw new InvalidOperationException("The connection string names no Data Source.");
            }

            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataSource));
        }
    }
}
