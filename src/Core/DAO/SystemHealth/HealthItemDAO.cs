/*
 * Loads one HealthItem row by id and writes back its status columns, using parameterized commands
 * created on the caller's DBSession. The status type is stored as the enum's name text: it is
 * written with ToString and read back with Enum.Parse. One shared instance serves all callers and
 * keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using TrackIt.Core.BOM.SystemHealth;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.DAO.SystemHealth
{
    /// <summary>
    /// Reads and stores rows of table HealthItem.
    /// </summary>
    public sealed class HealthItemDAO
    {
        private const string RetrieveText =
            "SELECT Id, Name, StatusType, StatusDescription, StatusDetails FROM HealthItem WHERE Id = @Id";

        private const string PersistText =
            "UPDATE HealthItem SET StatusType = @StatusType, StatusDescription = @StatusDescription, StatusDetails = @StatusDetails WHERE Id = @Id";

        private static readonly HealthItemDAO SingleInstance = new HealthItemDAO();

        public static HealthItemDAO Instance()
        {
            return SingleInstance;
        }

        /// <summary>
        /// Only the first row is read, and an id with no row throws InvalidOperationException. The
        /// columns read with "as string" turn a database NULL into null.
        /// </summary>
        public HealthItem Retrieve(DBSession dbSession, int id)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@Id", id);
            using (DbCommand command = dbSession.CreateCommand(RetrieveText, parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read())
                {
                    throw new InvalidOperationException("No health item with id " + id);
                }
                return new HealthItem(Convert.ToInt32(reader[0]),
                                      reader[1] as string,
                                      (HealthStatusType)Enum.Parse(typeof(HealthStatusType), (string)reader[2]),
                                      reader[3] as string,
                                      reader[4] as string);
            }
        }

        public void Persist(DBSession dbSession, HealthItem healthItem)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@StatusType", healthItem.StatusType.ToString());
            parameters.Add("@StatusDescription", healthItem.StatusDescription);
            parameters.Add("@StatusDetails", healthItem.StatusDetails);
            parameters.Add("@Id", healthItem.Id);
            // Only the three status columns change and Name is never written. An id with no row
            // updates nothing and raises no error here.
            using (DbCommand command = dbSession.CreateCommand(PersistText, parameters))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
