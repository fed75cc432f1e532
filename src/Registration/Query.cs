namespace Quest.Toad.SqlServer.Registration
{
    /// <summary>
    /// Database lists for SqlServerDbSearchForm. Each returns, in order: name, owner name,
    /// has-access bit, is-system bit, is-federation-member bit.
    /// </summary>
    internal static class Query
    {
        /// <summary>SQL Server 2000.</summary>
        public const string DatabaseList2k =
            "SELECT name, SUSER_SNAME(sid) AS owner, CAST(ISNULL(HAS_DBACCESS(name), 0) AS bit) AS has_access, " +
            "CAST(CASE WHEN dbid <= 4 THEN 1 ELSE 0 END AS bit) AS is_system, CAST(0 AS bit) AS is_federation_member " +
            "FROM master.dbo.sysdatabases ORDER BY name";

        /// <summary>SQL Server 2005 and later.</summary>
        public const string DatabaseList2005 =
            "SELECT name, SUSER_SNAME(owner_sid) AS owner, CAST(ISNULL(HAS_DBACCESS(name), 0) AS bit) AS has_access, " +
            "CAST(CASE WHEN database_id <= 4 THEN 1 ELSE 0 END AS bit) AS is_system, CAST(0 AS bit) AS is_federation_member " +
            "FROM sys.databases ORDER BY name";

        /// <summary>SQL Azure, whose sys.databases marks federation members.</summary>
        public const string AzureDatabaseList1_0 =
            "SELECT name, SUSER_SNAME(owner_sid) AS owner, CAST(ISNULL(HAS_DBACCESS(name), 0) AS bit) AS has_access, " +
            "CAST(CASE WHEN name = 'master' THEN 1 ELSE 0 END AS bit) AS is_system, is_federation_member " +
            "FROM sys.databases ORDER BY name";
    }
}
