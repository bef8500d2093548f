// Part of the SQL Server stand-in, used because SQL Server cannot run here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// Runs the few statement shapes the project sends against the stand-in's DataSet.
    /// Returns a DataTable for a query or the number of rows affected.
    /// </summary>
    internal static class SqlServerStandInEngine
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        /// <summary>
        /// SELECT takes only * or plain column names from one table, with no joins, aliases or
        /// expressions, unlike SQL Server.
        /// </summary>
        private static readonly Regex SelectRegex = new Regex(@"^SELECT\s+(?<cols>.+?)\s+FROM\s+(?<table>[\w.]+)(\s+WHERE\s+(?<where>.+))?$", Options);
        private static readonly Regex UpdateRegex = new Regex(@"^UPDATE\s+(?<table>[\w.]+)\s+SET\s+(?<set>.+?)(\s+WHERE\s+(?<where>.+))?$", Options);
        /// <summary>
        /// VALUES may hold no parenthesis, so DB_NAME() inside an INSERT is refused here, though
        /// SQL Server accepts it.
        /// </summary>
        private static readonly Regex InsertRegex = new Regex(@"^INSERT\s+INTO\s+(?<table>[\w.]+)\s*\((?<cols>[^)]*)\)\s*VALUES\s*\((?<vals>[^)]*)\)$", Options);
        private static readonly Regex AssignRegex = new Regex(@"^(?<col>\w+)\s*=\s*(?<val>@\w+|DB_NAME\(\s*\))$", Options);
        private static readonly Regex InListRegex = new Regex(@"\bo\.name\s+IN\s*\((?<list>[^)]*)\)", Options);
        private static readonly Regex LastBackupRegex = new Regex(@"\(\s*SELECT\s+MAX\s*\(\s*b\.backup_finish_date\s*\).*?b\.type\s*=\s*(?<param>@\w+)\s*\)\s*AS\s+(?<alias>\w+)", Options);

        public static object Execute(DataSet dataSet, string catalog, string commandText, DbParameterCollection parameters)
        {
            string sql = Regex.Replace(commandText, @"\s+", " ").Trim().TrimEnd(';').Trim();
            Func<string, object> operand = text => Operand(text, catalog, parameters);
            Match match;
            // The index statistics and backup queries are recognised by text patterns and answered
            // from fixed lookups, not parsed and run as SQL Server would.
            if (sql.IndexOf("sys.dm_db_index_physical_stats", StringComparison.OrdinalIgnoreCase) >= 0
                && (match = InListRegex.Match(sql)).Success)
            {
                return IndexFragmentation(dataSet, catalog, Regex.Matches(match.Groups["list"].Value, @"@\w+").Cast<Match>().Select(m => operand(m.Value)).ToList());
            }

            if (sql.IndexOf("msdb.dbo.backupset", StringComparison.OrdinalIgnoreCase) >= 0
                && LastBackupRegex.IsMatch(sql))
            {
                return Recovery(dataSet, catalog, LastBackupRegex.Matches(sql).Cast<Match>().ToList(), operand);
            }

            if ((match = SelectRegex.Match(sql)).Success)
            {
                DataTable table = Table(dataSet, match.Groups["table"].Value);
                List<DataColumn> columns = match.Groups["cols"].Value.Trim() == "*"
                    ? table.Columns.Cast<DataColumn>().ToList()
                    : Split(match.Groups["cols"].Value).Select(name => Column(table, name)).ToList();
                var result = new DataTable(table.TableName);
                columns.ForEach(column => result.Columns.Add(column.ColumnName, column.DataType));
                Where(table, match, operand).ForEach(row => result.Rows.Add(columns.Select(column => row[column]).ToArray()));
                return result;
            }

            if ((match = UpdateRegex.Match(sql)).Success)
            {
                DataTable table = Table(dataSet, match.Groups["table"].Value);
                List<Match> assignments = Split(match.Groups["set"].Value).Select(Assignment).ToList();
                List<DataRow> rows = Where(table, match, operand);
                foreach (DataRow row in rows)
                {
                    assignments.ForEach(a => Set(row, a.Groups["col"].Value, operand(a.Groups["val"].Value)));
                }

                return rows.Count;
            }

            if ((match = InsertRegex.Match(sql)).Success)
            {
                DataTable table = Table(dataSet, match.Groups["table"].Value);
                string[] names = Split(match.Groups["cols"].Value);
                string[] values = Split(match.Groups["vals"].Value);
                if (names.Length != values.Length)
                {
                    throw new InvalidOperationException("The INSERT names " + names.Length + " columns but gives " + values.Length + " values.");
                }

                DataRow row = table.NewRow();
                for (int i = 0; i < names.Length; i++)
                {
                    Set(row, names[i], operand(values[i]));
                }

                table.Rows.Add(row);
                return 1;
            }

            throw new NotSupportedException("The SQL Server stand-in cannot run this statement: " + commandText);
        }

        /// <summary>sys.dm_db_index_physical_stats(DB_ID(), ...) joined with sys.indexes and sys.objects.</summary>
        private static DataTable IndexFragmentation(DataSet dataSet, string catalog, List<object> tableNames)
        {
            var result = new DataTable("IndexFragmentation");
            result.Columns.Add("TableName", typeof(string));
            result.Columns.Add("IndexName", typeof(string));
            result.Columns.Add("Fragmentation", typeof(double));
            result.Columns.Add("Pages", typeof(long));
            foreach (object databaseId in Databases(dataSet, catalog).Select(d => d["database_id"]).Take(1))
            {
                foreach (DataRow s in Rows(dataSet, "sys.dm_db_index_physical_stats").Where(s => Equal(s, "database_id", databaseId)))
                {
                    foreach (DataRow i in Rows(dataSet, "sys.indexes").Where(i => Equal(i, "object_id", s["object_id"]) && Equal(i, "index_id", s["index_id"]) && !i.IsNull("name")))
                    {
                        foreach (DataRow o in Rows(dataSet, "sys.objects").Where(o => Equal(o, "object_id", s["object_id"]) && tableNames.Any(name => Equal(o, "name", name))))
                        {
                            result.Rows.Add(o["name"], i["name"], s["avg_fragmentation_in_percent"], s["page_count"]);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>sys.databases rows of DB_NAME() with the latest msdb.dbo.backupset finish per backup type parameter.</summary>
        private static DataTable Recovery(DataSet dataSet, string catalog, List<Match> lastBackups, Func<string, object> operand)
        {
            var result = new DataTable("Recovery");
            result.Columns.Add("recovery_model", typeof(int));
            lastBackups.ForEach(lastBackup => result.Columns.Add(lastBackup.Groups["alias"].Value, typeof(DateTime)));
            foreach (DataRow d in Databases(dataSet, catalog))
            {
                var values = new List<object> { d["recovery_model"] };
                foreach (Match lastBackup in lastBackups)
                {
                    object type = operand(lastBackup.Groups["param"].Value);
                    List<DateTime> finished = Rows(dataSet, "msdb.dbo.backupset")
                        .Where(b => Equal(b, "database_name", d["name"]) && Equal(b, "type", type) && !b.IsNull("backup_finish_date"))
                        .Select(b => (DateTime)b["backup_finish_date"]).ToList();
                    values.Add(finished.Count > 0 ? (object)finished.Max() : DBNull.Value);
                }

                result.Rows.Add(values.ToArray());
            }

            return result;
        }

        private static List<DataRow> Databases(DataSet dataSet, string catalog) =>
            Rows(dataSet, "sys.databases").Where(d => Equal(d, "name", catalog)).ToList();

        private static List<DataRow> Where(DataTable table, Match match, Func<string, object> operand)
        {
            // WHERE takes only "column = @parameter" or "column = DB_NAME()" conditions joined by
            // AND. OR, other comparisons and literals throw NotSupportedException, unlike SQL
            // Server.
            List<Match> conditions = match.Groups["where"].Success
                ? Regex.Split(match.Groups["where"].Value, @"\s+AND\s+", Options).Select(Assignment).ToList()
                : new List<Match>();
            var columns = conditions.Select(c => Column(table, c.Groups["col"].Value).ColumnName).ToList();
            var values = conditions.Select(c => operand(c.Groups["val"].Value)).ToList();
            return table.Rows.Cast<DataRow>().Where(row => columns.Select((column, i) => Equal(row, column, values[i])).All(equal => equal)).ToList();
        }

        private static Match Assignment(string text)
        {
            Match match = AssignRegex.Match(text.Trim());
            return match.Success ? match : throw new NotSupportedException("The SQL Server stand-in expects 'column = @parameter' but got: " + text);
        }

        /// <summary>The value of '@name' from the parameters, or of DB_NAME().</summary>
        private static object Operand(string text, string catalog, DbParameterCollection parameters)
        {
            text = text.Trim();
            if (Regex.IsMatch(text, @"^DB_NAME\(\s*\)$", Options))
            {
                return catalog;
            }

            if (!Regex.IsMatch(text, @"^@\w+$") || !parameters.Contains(text))
            {
                throw new InvalidOperationException("Must declare the scalar variable \"" + text + "\".");
            }

            return parameters[text].Value;
        }

        /// <summary>A cell equals a value converted to the column's type; NULL never equals.</summary>
        private static bool Equal(DataRow row, string columnName, object value)
        {
            object cell = row[columnName];
            // Strings compare case-sensitively here, unlike SQL Server under its default
            // case-insensitive collation.
            return cell != DBNull.Value && value != null && value != DBNull.Value
                && cell.Equals(Convert.ChangeType(value, row.Table.Columns[columnName].DataType, CultureInfo.InvariantCulture));
        }

        private static void Set(DataRow row, string columnName, object value)
        {
            DataColumn column = Column(row.Table, columnName);
            row[column] = value == null || value == DBNull.Value ? DBNull.Value : Convert.ChangeType(value, column.DataType, CultureInfo.InvariantCulture);
        }

        private static IEnumerable<DataRow> Rows(DataSet dataSet, string tableName) => Table(dataSet, tableName).Rows.Cast<DataRow>();

        private static DataTable Table(DataSet dataSet, string name) =>
            dataSet.Tables[name] ?? throw new InvalidOperationException("Invalid object name '" + name + "'.");

        private static DataColumn Column(DataTable table, string name) =>
            table.Columns[name.Trim()] ?? throw new InvalidOperationException("Invalid column name '" + name.Trim() + "' in " + table.TableName + ".");

        private static string[] Split(string text) => text.Split(',').Select(s => s.Trim()).ToArray();
    }
}
