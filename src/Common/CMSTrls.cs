using Quest.Toad.Db;
using Quest.Toad.Trl;
using Quest.Toad.Util;

namespace Quest.Toad.SqlServer.Common
{
	/// <summary>
	/// Central management server groups of the Database Engine (server_type 0), without the
	/// built-in root groups; NodeId is filled in by the import.
	/// </summary>
	[Facility("Trl:" + SqlServerTrlParser.SCHEME_TYPE + "/" + StringsTrls.trlCMSGroups)]
	public sealed class CMSGroupsTrl : BaseSqlTrl
	{
		public CMSGroupsTrl(string trl, IConnection connection) : base(trl, connection) { }

		protected override string Sql
		{
			get
			{
				return "SELECT server_group_id AS Id, parent_id AS ParentId, CAST(0 AS int) AS NodeId, name AS Name, description AS Description " +
					"FROM msdb.dbo.sysmanagement_shared_server_groups WHERE server_type = 0 AND is_system_object = 0";
			}
		}
	}

	/// <summary>
	/// Registered servers of the Database Engine (server_type 0) with their group as ParentId.
	/// </summary>
	[Facility("Trl:" + SqlServerTrlParser.SCHEME_TYPE + "/" + StringsTrls.trlCMSConnections)]
	public sealed class CMSConnectionsTrl : BaseSqlTrl
	{
		public CMSConnectionsTrl(string trl, IConnection connection) : base(trl, connection) { }

		protected override string Sql
		{
			get
			{
				return "SELECT server_group_id AS ParentId, CAST(0 AS int) AS NodeId, name AS Name, server_name AS ServerName " +
					"FROM msdb.dbo.sysmanagement_shared_registered_servers WHERE server_type = 0";
			}
		}
	}
}
