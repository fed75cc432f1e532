// Stand-in for the host's TRL (typed resource locator) classes: ITrl, TrlParser, TrlScheme, BaseSqlTrl (Quest.Toad.Trl).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Quest.FastData;
using Quest.Toad.Db;
using Quest.Toad.Util;

namespace Quest.Toad.Trl
{
	public interface ITrl
	{
		string Trl { get; }
	}

	/// <summary>scheme://base/Type: BaseTrl is everything before the first '/' after "://".</summary>
	public class TrlParser : ITrl
	{
		private string baseTrl;

		public TrlParser()
		{
		}

		public TrlParser(string trl)
		{
			Trl = trl;
		}

		public TrlParser(ITrl trl) : this(trl.Trl)
		{
		}

		public virtual string BaseTrl
		{
			get { return baseTrl; }
			set { baseTrl = value; }
		}

		public string Type { get; set; }

		public string Trl
		{
			get { return string.IsNullOrEmpty(Type) ? BaseTrl : BaseTrl + "/" + Type; }
			set
			{
				int scheme = value.IndexOf("://", StringComparison.Ordinal);
				int slash = value.IndexOf('/', scheme < 0 ? 0 : scheme + 3);
				Type = slash < 0 ? null : value.Substring(slash + 1);
				BaseTrl = slash < 0 ? value : value.Substring(0, slash);
			}
		}

		public override string ToString()
		{
			return Trl;
		}

		/// <summary>Keeps letters, digits, '-' and inner '.'; other UTF-8 bytes become _hh, so the
		/// result is a valid URI host or user part.</summary>
		public static string Encode(string text)
		{
			StringBuilder sb = new StringBuilder();
			if (text != null)
				foreach (byte b in Encoding.UTF8.GetBytes(text))
				{
					bool keep = b < 128 && (char.IsLetterOrDigit((char)b) || b == '-' || (b == '.' && sb.Length > 0));
					sb.Append(keep ? ((char)b).ToString() : "_" + b.ToString("x2"));
				}
			return sb.ToString();
		}

		public static string Decode(string text)
		{
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '_' && i + 2 < text.Length)
				{
					bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
					i += 2;
				}
				else
					bytes.AddRange(Encoding.UTF8.GetBytes(text.Substring(i, 1)));
			}
			return Encoding.UTF8.GetString(bytes.ToArray());
		}
	}

	public static class TrlScheme
	{
		/// <summary>Builds the TRL class registered as facility "Trl:scheme/Type" with (trl, connection).</summary>
		public static ITrl CreateTrl(string trl, IConnection connection)
		{
			TrlParser parser = new TrlParser(trl);
			int i = trl.IndexOf("://", StringComparison.Ordinal);
			string scheme = i < 0 ? string.Empty : trl.Substring(0, i);
			Type type = FacilityFactory.GetFacility("Trl:" + scheme + "/" + parser.Type).ImplementationType;
			return (ITrl)Activator.CreateInstance(type, trl, connection);
		}
	}

	/// <summary>A TRL whose table is the result of the subclass's SQL on the connection.</summary>
	public abstract class BaseSqlTrl : ITrl
	{
		private FastTable table;

		protected BaseSqlTrl(string trl, IConnection connection)
		{
			Trl = trl;
			Connection = connection;
		}

		public string Trl { get; private set; }
		public IConnection Connection { get; private set; }
		protected abstract string Sql { get; }

		public FastTable FastTable
		{
			get
			{
				if (table == null)
					using (DbCommand command = Connection.DbConnection.CreateCommand())
					{
						command.CommandText = Sql;
						using (DbDataReader reader = command.ExecuteReader())
							table = new FastTable(reader);
					}
				return table;
			}
		}
	}
}
