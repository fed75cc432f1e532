/*
 * Builds a server tree from the Quest Central registry key under the current user. Deserialize
 * does nothing when that key is absent. Otherwise deserialize walks it depth first: it adds a
 * ServerGroupNode for each subkey and fills it recursively, then adds a ServerNode for each value
 * name of the key.
 */
using Quest.Toad.SqlServer.NetworkUtils;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL
{
    /// <summary>
    /// Reads the servers registered in Quest Central: groups are subkeys of its registry key and
    /// servers are value names.
    /// </summary>
    internal sealed class ImportFromQuestCentral
    {
        private const string c_registeredServers = @"HKEY_CURRENT_USER\Software\Quest Software\Quest Central\SQL Server\Registered Servers";

        public static bool QuestCentralIsInstalled()
        {
            return RegistryHelper.KeyExists(c_registeredServers);
        }

        public static void Deserialize(BaseNode root)
        {
            if (QuestCentralIsInstalled())
                deserialize(c_registeredServers, root);
        }

        private static void deserialize(string key, BaseNode parent)
        {
            foreach (string group in RegistryHelper.GetSubKeyNames(key))
            {
                ServerGroupNode groupNode = new ServerGroupNode(group);
                parent.AddChild(groupNode);
                // The child key path is the parent path plus the subkey name, e.g. group Prod
                // gives "...\Registered Servers\Prod".
                deserialize(key + @"\" + group, groupNode);
            }
            foreach (string server in RegistryHelper.GetValueNames(key))
            {
                // Only the value name is used, as both caption and server name; the value's data
                // is never read.
                ServerNode serverNode = new ServerNode(server);
                serverNode.ConnectionParams.Caption = server;
                serverNode.ConnectionParams.Server = server;
                parent.AddChild(serverNode);
            }
        }
    }
}
