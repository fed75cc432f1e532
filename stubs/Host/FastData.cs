// Stand-in for the host's in-memory result table (Quest.FastData): FastTable, IFastTable, IFastRow.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;

namespace Quest.FastData
{
	public interface IFastRow
	{
		object this[int index] { get; set; }
		object this[string columnName] { get; set; }
	}

	public interface IFastTable : IEnumerable<IFastRow>
	{
		FastColumnCollection Columns { get; }
		IReadOnlyList<IFastRow> Rows { get; }
	}

	public sealed class FastColumn
	{
		public FastColumn(string name, Type dataType)
		{
			Name = name;
			DataType = dataType;
		}

		public string Name { get; private set; }
		public Type DataType { get; private set; }
	}

	public sealed class FastColumnCollection : List<FastColumn>
	{
		public int IndexOf(string name)
		{
			return FindIndex(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>Rows of typed values: each value is stored as its column's CLR type, SqlTypes unwrapped, NULL as DBNull.</summary>
	public class FastTable : IFastTable
	{
		private readonly List<IFastRow> rows = new List<IFastRow>();

		private FastTable()
		{
			Columns = new FastColumnCollection();
		}

		public FastTable(IDataReader reader) : this()
		{
			for (int i = 0; i < reader.FieldCount; i++)
				Columns.Add(new FastColumn(reader.GetName(i), reader.GetFieldType(i)));
			while (reader.Read())
			{
				object[] values = new object[reader.FieldCount];
				reader.GetValues(values);
				AddRowAccepted(values);
			}
		}

		public FastColumnCollection Columns { get; private set; }

		public IReadOnlyList<IFastRow> Rows
		{
			get { return rows; }
		}

		public void AddRowAccepted(object[] values)
		{
			FastRow row = new FastRow(this);
			for (int i = 0; i < Columns.Count; i++)
				row[i] = values[i];
			rows.Add(row);
		}

		public FastTable Copy()
		{
			FastTable copy = new FastTable();
			copy.Columns.AddRange(Columns);
			foreach (FastRow row in rows)
				copy.AddRowAccepted(row.Values);
			return copy;
		}

		private object ToColumnType(int index, object value)
		{
			INullable nullable = value as INullable;
			if (value == null || value is DBNull || (nullable != null && nullable.IsNull))
				return DBNull.Value;
			if (nullable != null)
				value = value.GetType().GetProperty("Value").GetValue(value, null);
			Type type = Columns[index].DataType;
			return type == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		public IEnumerator<IFastRow> GetEnumerator()
		{
			return rows.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private sealed class FastRow : IFastRow
		{
			private readonly FastTable table;

			public FastRow(FastTable table)
			{
				this.table = table;
				Values = new object[table.Columns.Count];
			}

			public object[] Values { get; private set; }

			public object this[int index]
			{
				get { return Values[index]; }
				set { Values[index] = table.ToColumnType(index, value); }
			}

			public object this[string columnName]
			{
				get { return this[Find(columnName)]; }
				set { this[Find(columnName)] = value; }
			}

			private int Find(string columnName)
			{
				int index = table.Columns.IndexOf(columnName);
				if (index < 0)
					throw new ArgumentException("No column '" + columnName + "'.");
				return index;
			}
		}
	}

	public static class FastTableExtensions
	{
		public static IEnumerable<IFastRow> AsEnumerable(this IFastTable table)
		{
			return table;
		}
	}
}
