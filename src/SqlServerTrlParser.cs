/*
 * Converts a sqlserver TRL string to and from three parts: server instance, user and optional
 * default database. The BaseTrl getter builds the string from the same fields that its setter
 * fills by parsing a URI.
 */
using System;
using System.Text;
using System.Globalization;
using Quest.Toad.Trl;

namespace Quest.Toad.SqlServer
{
	public sealed class SqlServerTrlParser : TrlParser
	{
		#region | Constants |

		public const string SCHEME_TYPE = "sqlserver";

		#endregion

		#region | Construction |

		public SqlServerTrlParser(ITrl trl) : base(trl) { }
		public SqlServerTrlParser(string trl) : base(trl) { }
		public SqlServerTrlParser() { }

		#endregion

		#region | TrlParser implementation |

		public override string BaseTrl
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				// A default database follows the user after a colon, as the setter reads it.
				sb.AppendFormat(CultureInfo.InvariantCulture, "{0}://{1}{2}@{3}",
					SCHEME_TYPE,
					Encode(user),
					string.IsNullOrEmpty(defaultDatabase) ? string.Empty : ":" + Encode(defaultDatabase),
					Encode(serverInstance));
				return sb.ToString();
			}
			set
			{
				// Uri throws on a string that is not an absolute URI, before any field is touched.
				Uri uri = new Uri(value);

				serverInstance = Decode(uri.Host);
				string userInfo = uri.UserInfo;
				// Splits at the first colon only; without one, defaultDatabase keeps whatever
				// value it had.
				int i = userInfo.IndexOf(':');
				if (i >= 0)
				{
					user = Decode(userInfo.Substring(0, i));
					defaultDatabase = Decode(userInfo.Substring(i + 1));
				}
				else
				{
					user = Decode(userInfo);
				}
			}
		}

		#endregion

		#region | Properties |

		private string serverInstance;
		public string ServerInstance
		{
			get { return serverInstance; }
			set { serverInstance = value; }
		}

		private string defaultDatabase;
		public string DefaultDatabase
		{
			get { return defaultDatabase; }
			set { defaultDatabase = value; }
		}

		private string user;
		public string User
		{
			get { return user; }
			set { user = value; }
		}

		#endregion
	}
}
