/*
 * Records one event in table SystemLog. Create turns the context, the event type and two localized
 * texts into named parameters, then inserts the row through a DBSession of its own, which opens
 * its connection when the command is made.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using TrackIt.Core.BOM.SystemLog;
using TrackIt.Core.DataAccess;

namespace TrackIt.Core.SystemLog
{
    public static class SystemLogHelper
    {
        private const string InsertText =
            "INSERT INTO SystemLog (EventTime, Context, EventType, Summary, Details) VALUES (@EventTime, @Context, @EventType, @Summary, @Details)";

        /// <summary>
        /// Writes a row of table SystemLog, through its own session, with the summary and details
        /// texts of the two metadata ids and the same substitutions.
        /// </summary>
        public static void Create(Context context, EventType eventType, int summaryMetadataId, int detailsMetadataId, params string[] substitutions)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@EventTime", DateTime.Now);
            parameters.Add("@Context", context.ToString());
            parameters.Add("@EventType", eventType.ToString());
            // Summary and details are read from their own metadata ids but get the same
            // substitutions array, so each placeholder is filled with the same value in both
            // texts.
            parameters.Add("@Summary", new SystemLogLocalizedString(summaryMetadataId, substitutions).ToString());
            parameters.Add("@Details", new SystemLogLocalizedString(detailsMetadataId, substitutions).ToString());
            using (DBSession dbSession = new DBSession())
            using (DbCommand command = dbSession.CreateCommand(InsertText, parameters))
            {
                // The command is disposed before the session that owns its connection, because the
                // using blocks end in reverse order.
                command.ExecuteNonQuery();
            }
        }
    }
}
