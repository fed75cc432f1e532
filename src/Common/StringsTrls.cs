/*
 * Holds string keys that name CMS groups and CMS connections.
 */
namespace Quest.Toad.SqlServer.Common 
{
    public static class StringsTrls 
    {
        public const string trlCMSGroups = "CMSGROUPS";
        public const string trlCMSConnections = "CMSCONNECTIONS";
    }
}
