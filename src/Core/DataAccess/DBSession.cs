using System;
using System.Collections.Generic;
using System.Data.Common;
using TrackIt.Deployment;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A session on the product database. It crosses the remoting boundary by value, so its
    /// connection is not serialized: it is opened on first use, from the product deployment
    /// values of the process that uses it, and closed on Dispose.
    /// </summary>
    [Serializable]
    public sealed class DBSession : IDisposable
    {
        [NonSerialized]
        private DbConnection _connection;

        private DbConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    using (TrackIt.Core.Configuration.Configuration configuration = TrackIt.Core.Configuration.ConfigurationFactory.GetInstance())
                    {
                        _connection = configuration.GetProductDeploymentValues().OpenConnection();
                    }
                }
                return _connection;
            }
        }

        public DbCommand CreateCommand(string commandText, IDictionary<string, object> parameters)
        {
            return SystemDeployment.CreateCommand(this.Connection, commandText, parameters);
        }

        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }
    }
}
