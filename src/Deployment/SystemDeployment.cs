using System;
using System.Collections.Generic;
using System.Data.Common;

namespace TrackIt.Deployment
{
    public sealed class SystemDeployment
    {
        /// <summary>
        /// Opens a connection for the deployment values, runs the query on it and closes it.
        /// </summary>
        public T QueryMetadata<T>(DeploymentValues deploymentValues, MetadataQuery<T> query)
        {
            using (DbConnection connection = deploymentValues.OpenConnection())
            {
                return query.Execute(connection);
            }
        }

        /// <summary>
        /// A command on the connection with each value passed as a parameter (null as DBNull).
        /// </summary>
        public static DbCommand CreateCommand(DbConnection connection, string commandText, IDictionary<string, object> parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = commandText;
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                DbParameter dbParameter = command.CreateParameter();
                dbParameter.ParameterName = parameter.Key;
                dbParameter.Value = parameter.Value ?? DBNull.Value;
                command.Parameters.Add(dbParameter);
            }
            return command;
        }
    }
}
