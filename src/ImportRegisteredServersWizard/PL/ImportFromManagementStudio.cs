/*
 * Reads server registrations exported by SQL Server Management Studio into the wizard's node tree,
 * with one entry point per file format. Deserialize2005 finds the database engine branch, and
 * parseNode walks it recursively, mirroring groups as ServerGroupNode children and servers as
 * ServerNode leaves. Deserialize2008 queries the namespaced format and adds every database engine
 * server directly under the root, so groups are not kept. Both fill each ServerNode's
 * ConnectionParams with caption, server, authentication mode, login and database; passwords are
 * not read.
 */
using System.Xml;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL
{
    internal sealed class ImportFromManagementStudio
    {

        public static void Deserialize2005(string FilePath, BaseNode RootNode)
        {
            var xml = new XmlDocument();
            // With no resolver, the loader does not fetch external DTDs or entities that the file
            // references.
            xml.XmlResolver = null;
            xml.Load(FilePath);
            var sqlServers = xml.GetElementsByTagName("ServerType");

            XmlNode nodeMainSqlServer = null;
            // Every ServerType element is checked, and a later match replaces an earlier one, so
            // with several matching elements the last one in document order is parsed.
            for (int i = 0; i < sqlServers.Count; i++)
            {
                var node = sqlServers.Item(i);
                if (node.Attributes["id"] != null)
                {
                    // Find the main SQL Server banch
                    if (node.Attributes["id"].Value == "8c91a03d-f9b4-46c0-a305-b5dcc79ff907")
                    {
                        nodeMainSqlServer = node;
                    }
                }
            }

            // A file without the SQL Server engine branch adds nothing.
            if (nodeMainSqlServer != null)
                parseNode(nodeMainSqlServer, RootNode);
        }

        /// <summary>
        /// Only direct children named "server" or "group", compared case-insensitively, are
        /// handled; any other child is skipped. A group is added to its parent before recursion, so
        /// its contents end up beneath it in document order.
        /// </summary>
        private static void parseNode(XmlNode ParentXmlNode, BaseNode ParentNode)
        {
            foreach (XmlNode node in ParentXmlNode.ChildNodes)
			{
				if (node.Name.Equals("server", System.StringComparison.CurrentCultureIgnoreCase))
				{
                    // Each server and group element must carry a name attribute, which is read
                    // without a null check.
                    XmlAttribute nameAttr = node.Attributes["name"];

                    ServerNode serverNode = new ServerNode();
                    serverNode.Text = nameAttr.Value;

                    if (node.Attributes["description"] != null)
                    {
                        serverNode.ConnectionParams.Description = node.Attributes["description"].Value;
                    }

                    // When ConnectionInformation is present, it must contain ServerName,
                    // AuthenticationType and UserName children, because each one is dereferenced
                    // directly.
                    XmlNode xmlNodeConnectionInformation = node.SelectSingleNode("ConnectionInformation");
                    if (xmlNodeConnectionInformation != null)
                    {
                        serverNode.ConnectionParams.Caption = nameAttr.Value;
                        serverNode.ConnectionParams.Server = xmlNodeConnectionInformation.SelectSingleNode("ServerName").InnerText;
                        // Only the text "0" selects Windows authentication. Any other value sets
                        // SQL authentication, with the UserName text as the login.
                        serverNode.ConnectionParams.NTAuth =
                            xmlNodeConnectionInformation.SelectSingleNode("AuthenticationType").InnerText ==
                            "0";
                        serverNode.ConnectionParams.Login =
                            xmlNodeConnectionInformation.SelectSingleNode("UserName").InnerText;
                    }

                    // AdvancedOptions is looked up only inside ConnectionInformation; without it
                    // the database stays empty.
                    XmlNode advOptionsNode = xmlNodeConnectionInformation == null ? null : xmlNodeConnectionInformation.SelectSingleNode("AdvancedOptions");
                    if (advOptionsNode != null)
                    {

                        XmlNode xmlNodeDataBase = advOptionsNode.SelectSingleNode("DATABASE");
                        if (xmlNodeDataBase != null)
                        {
                            serverNode.ConnectionParams.Database = xmlNodeDataBase.InnerText;
                        }

                    }
                    ParentNode.AddChild(serverNode);
				}
				else if (node.Name.Equals("group", System.StringComparison.CurrentCultureIgnoreCase))
				{
					XmlAttribute nameAttr = node.Attributes["name"];
					ServerGroupNode groupNode = new ServerGroupNode(nameAttr.Value);
					ParentNode.AddChild(groupNode);
					parseNode(node, groupNode);
				}
			}
        }




        public static void Deserialize2008(string FilePath, BaseNode RootNode)
        {
            var xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.Load(FilePath);
            var nsmgr = new XmlNamespaceManager(xml.NameTable);
            nsmgr.AddNamespace("sfc",
                                "http://schemas.microsoft.com/sqlserver/sfc/serialization/2007/08");
            nsmgr.AddNamespace("a",
                                "http://schemas.serviceml.org/smlif/2007/02");
            nsmgr.AddNamespace("RegisteredServers",
                               "http://schemas.microsoft.com/sqlserver/RegisteredServers/2007/08");




            // The // axis finds RegisteredServer elements at any depth, so servers inside groups
            // are found too, but all of them are added to RootNode.
            var nodes = xml.SelectNodes("//RegisteredServers:RegisteredServer", nsmgr);
            foreach (XmlNode node in nodes)
            {
                var serverTypeNode = node.SelectSingleNode("RegisteredServers:ServerType", nsmgr);
                if (serverTypeNode != null)
                {
                    // Only the "DatabaseEngine" server type is imported; entries of other types
                    // and entries with no ServerType are skipped.
                    if ((serverTypeNode.InnerText == "DatabaseEngine"))
                    {
                        // Name, ServerName and ConnectionStringWithEncryptedPassword are required;
                        // if one is missing, reading its InnerText throws on null.
                        var nameNode = node.SelectSingleNode("RegisteredServers:Name", nsmgr);
                        var serverNameNode = node.SelectSingleNode("RegisteredServers:ServerName", nsmgr);
                        var connectionString = node.SelectSingleNode("RegisteredServers:ConnectionStringWithEncryptedPassword", nsmgr);

                        var serverNode = new ServerNode(nameNode.InnerText);
                        serverNode.ConnectionParams.Caption = nameNode.InnerText;
                        serverNode.ConnectionParams.Server = serverNameNode.InnerText;
                        
                        var serverConnectionString = connectionString.InnerText;
                        // Only pieces with exactly one '=' are used, so a value that itself
                        // contains '=' is skipped. Keys are trimmed but matched case-sensitively.
                        // Example: "data source=srv;uid=sa;database=Sales" gives Login "sa",
                        // NTAuth false and Database "Sales", while "data source" matches no key.
                        var items = serverConnectionString.Split(';');
                        foreach (var connectionPair in items)
                        {
                            var pair = connectionPair.Split('=');
                            if (pair.Length == 2)
                            {
                                var key = pair[0].Trim();
                                // Pairs are applied in order, so "trusted_connection=true;uid=sa"
                                // ends with NTAuth false, while "uid=sa;trusted_connection=true"
                                // ends with it true. Without either key, NTAuth keeps its default
                                // of true.
                                if (key == "trusted_connection" && pair[1].Trim() == "true")
                                {
                                    serverNode.ConnectionParams.NTAuth = true;
                                }
                                else if (key == "uid")
                                {
                                    serverNode.ConnectionParams.Login = pair[1];
                                    serverNode.ConnectionParams.NTAuth = false;
                                }
                                else if (key == "database")
                                {
                                    serverNode.ConnectionParams.Database = pair[1];
                                }
                            }
                        }


                        RootNode.AddChild(serverNode);

                    }
                }


            }
        }
    }
}
