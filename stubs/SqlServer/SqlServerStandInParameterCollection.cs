// Part of the SQL Server stand-in, used because SQL Server cannot run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// The parameters of a stand-in command, kept in a list; names are matched case-insensitively.
    /// </summary>
    public sealed class SqlServerStandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public override int Count => items.Count;

        public override object SyncRoot => ((ICollection)items).SyncRoot;

        public override bool IsFixedSize => false;

        public override bool IsReadOnly => false;

        public override bool IsSynchronized => false;

        /// <summary>
        /// There is no check for a null parameter or one already in a collection, while
        /// SqlParameterCollection throws for both. A null added here later breaks name lookups.
        /// </summary>
        public override int Add(object value)
        {
            items.Add((DbParameter)value);
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values)
            {
                Add(value);
            }
        }

        public override void Clear() => items.Clear();

        public override bool Contains(object value) => items.Contains(value as DbParameter);

        public override bool Contains(string value) => IndexOf(value) >= 0;

        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);

        public override IEnumerator GetEnumerator() => items.GetEnumerator();

        public override int IndexOf(object value) => items.IndexOf(value as DbParameter);

        public override int IndexOf(string parameterName) =>
            items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));

        public override void Insert(int index, object value) => items.Insert(index, (DbParameter)value);

        public override void Remove(object value) => items.Remove(value as DbParameter);

        public override void RemoveAt(int index) => items.RemoveAt(index);

        public override void RemoveAt(string parameterName) => items.RemoveAt(CheckedIndexOf(parameterName));

        protected override DbParameter GetParameter(int index) => items[index];

        protected override DbParameter GetParameter(string parameterName) => items[CheckedIndexOf(parameterName)];

        protected override void SetParameter(int index, DbParameter value) => items[index] = value;

        protected override void SetParameter(string parameterName, DbParameter value) => items[CheckedIndexOf(parameterName)] = value;

        private int CheckedIndexOf(string parameterName)
        {
            int index = IndexOf(parameterName);
            if (index < 0)
            {
                throw new IndexOutOfRangeException("No parameter named " + parameterName + ".");
            }

            return index;
        }
    }
}
