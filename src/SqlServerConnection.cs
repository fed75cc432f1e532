using System.Data.Common;
using System.Data.SqlClient;

using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Util;

namespace Quest.Toad.SqlServer
{
	/// <summary>
	/// A SQL Server connection; the provider finds this class by its facility name.
	/// </summary>
	[Facility("Database:" + SqlServerProvider.SQLSERVER_TYPE + "/Connection:" + SqlServerProvider.SQLSERVER_TYPE)]
	public sealed class SqlServerConnection : Connection
	{
		private readonly SqlConnection sqlConnection;

		public SqlServerConnection(SqlServerProvider provider, SqlServerConnectMediator mediator)
			: base(provider, mediator)
		{
			sqlConnection = new SqlConnection(provider.ConnectString(mediator));
		}

		public override DbConnection DbConnection
		{
			get { return sqlConnection; }
		}
	}
}
