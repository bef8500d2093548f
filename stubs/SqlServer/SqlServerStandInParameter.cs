// Part of the SQL Server stand-in, used because SQL Server cannot run here.
using System.Data;
using System.Data.Common;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// A parameter of the SQL Server stand-in; its name carries the '@' prefix.
    /// </summary>
    public sealed class SqlServerStandInParameter : DbParameter
    {
        public override DbType DbType { get; set; } = DbType.String;

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; }

        public override int Size { get; set; }

        public override string SourceColumn { get; set; }

        public override bool SourceColumnNullMapping { get; set; }

        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        public override object Value { get; set; }

        public override void ResetDbType() => DbType = DbType.String;
    }
}
