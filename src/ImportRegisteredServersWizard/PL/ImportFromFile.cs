/*
 * Builds a tree of server groups and server connections under a caller-supplied root node from an
 * XML file. Deserialize stores the path and root in static fields, then the private overload loads
 * the file and picks one of two layouts by its root element: a Hierarchy/Platform layout walked
 * recursively by DeserialHelper, or a ConnectionHierarchy/DbPlatform layout read by
 * DeserializeToadStructure and ParseToadGroups. Both layouts turn each connection element into a
 * ServerNode through ParseConnectionXMLIntoNode, which also flags connections not yet in the
 * global connection hierarchy. Because the document and root node are static, rootNode must be set
 * by Deserialize before DeserializeToadStructure is called.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;

using System.Drawing.Design;
using System.Data;

using Quest.Toad.Util;
using Quest.Toad.ConnectionManager;
using System.Xml;
using System.ComponentModel;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL
{
	internal sealed class ImportFromFile
	{
        /// <summary>
        /// Replaced by a fresh document on every load, so the initial instance is never read.
        /// </summary>
        private static XmlDocument xmlDoc = new XmlDocument();
	    /// <summary>
	    /// Target tree node that every parsing method writes into; only the public Deserialize
	    /// assigns it.
	    /// </summary>
	    private static BaseNode rootNode;
        private static string m_filePath;

        /// <summary>
        /// Entry point for the wizard; it records the path and root in shared static state and
        /// delegates, so the root passed here is what both layouts fill.
        /// </summary>
        internal static void Deserialize(string FilePath, BaseNode root)
        {
            m_filePath = FilePath;
            rootNode = root;            
            Deserialize(m_filePath);            
        }

        private static void Deserialize(string Path)
        {
            // A missing file returns silently, leaving the root's text and children unchanged.
            if ( !File.Exists(Path) )
            {
                return;
            }

          xmlDoc = new XmlDocument();            
          // With no resolver, the loader does not fetch external DTDs or entities the file refers
          // to.
          xmlDoc.XmlResolver = null;
          xmlDoc.Load(Path);
          XmlNode rootnode = xmlDoc.DocumentElement;

          // The name test ignores case; the other layout reloads the file itself and this method
          // stops here.
          if (rootnode.Name.Equals("ToadStudio", StringComparison.CurrentCultureIgnoreCase))
          {
              DeserializeToadStructure(Path);
              return;
          }

            // The root's caption comes from the AppName attribute when present, otherwise from a
            // fixed default.
            if ( rootnode.Attributes["AppName"] != null  )
            {
                rootNode.Text = rootnode.Attributes["AppName"].Value;
            }
            else
            {
                rootNode.Text = "Microsoft SQL Servers";
            }

            // SelectSingleNode with a bare name matches only a direct child element of the
            // document root.
            XmlNode xHierarchy = xmlDoc.DocumentElement.SelectSingleNode("Hierarchy");            
            if ( xHierarchy == null )
            {
                throw new ArgumentException(Global.GetString(typeof(ImportFromFile),
                    "Unknown file format."));
            }

            // An empty Hierarchy returns after the root's text is set but before its children are
            // cleared, so existing children stay.
            if ( xHierarchy.ChildNodes.Count < 1 )
            {
                return ;//empty file
            }
            
            //--------------------------
            //look for the Microsoft SQL Server platform node 
            XmlNode dbNode = null;    
            // There is no break, so when several Platform elements match, the last one is used.
            foreach (XmlNode xn in xHierarchy.ChildNodes)
            {
                if (xn.Name == "Platform"
                    && xn.Attributes["Name"].Value == "Microsoft SQL Servers")
                {
                    dbNode = xn;
                }       	            
            }
            // The root's text has already been changed when this throws, but its children have not
            // been cleared.
            if ( dbNode == null )
            {
                throw new ApplicationException(Global.GetString(typeof(ImportFromFile),
                    "Microsoft SQL Servers nodes were not found."));
            }

            //--------------------------
            //clear the subnodes of the target node
            rootNode.ClearChildren();

            //--------------------------
            //and make the recursion go down under the top parsed platform node            
            //the root already exists so we may access it via the rootNode static var.
            DeserialHelper(rootNode, dbNode);

            return;
        }

        /// <summary>
        /// Walks children in document order: servergroup becomes a ServerGroupNode named by its
        /// Name attribute and is recursed into, a servers wrapper is flattened into the current
        /// node, server becomes a ServerNode, and anything else is skipped. For example Platform
        /// &gt; ServerGroup Name="A" &gt; Servers &gt; Server yields root &gt; A &gt; one server.
        /// </summary>
        static void DeserialHelper(BaseNode node, XmlNode xmlNode)
        {
            XmlNode xnSubNode;
            BaseNode tnSubnode;
            for (int xi = 0; xi < xmlNode.ChildNodes.Count; xi++)
            {
                xnSubNode = xmlNode.ChildNodes[xi];
                tnSubnode = null;
                
                if ( xnSubNode.Name.Equals("servergroup",
                    StringComparison.CurrentCultureIgnoreCase) )
                {
                    tnSubnode = new ServerGroupNode();
                    tnSubnode.Text = xnSubNode.Attributes["Name"].Value;
                    // The group is attached before its contents are read, so an empty group still
                    // appears.
                    node.AddChild(tnSubnode);

                    if ( xnSubNode.HasChildNodes )
                    {
                       DeserialHelper(tnSubnode, xnSubNode);
                    }
                    // Skipping ahead avoids the shared AddChild at the bottom, which would add the
                    // group a second time.
                    continue;
                }
                // don't include the wrapper <servers>
                else
                {
                    // A servers wrapper adds its children to the current node instead of a node of
                    // its own; an empty wrapper adds nothing.
                    if ( xnSubNode.Name.Equals("servers", StringComparison.CurrentCultureIgnoreCase) )
                    {
                        if ( xnSubNode.HasChildNodes )
                        {
                            DeserialHelper(node, xnSubNode);
                        }
                        continue;
                    }
                    else if ( xnSubNode.Name.Equals("server", StringComparison.CurrentCultureIgnoreCase) )
                    {
                        tnSubnode = new ServerNode();
                        ParseConnectionXMLIntoNode((ServerNode)tnSubnode, xnSubNode);
                    }
                    else
                    {
                        // Unrecognised elements, comments and text nodes are ignored.
                        continue;
                    }
                }
                // Only server nodes reach this shared add.
                node.AddChild(tnSubnode);
            }
        }


        #region Deserialization of Toad structures
        
        /// <summary>
        /// Reads the second layout: connections listed directly in the platform's Connections
        /// element go straight under the root first, then the Groups tree is added after them.
        /// </summary>
        internal static void DeserializeToadStructure(string Path)
        {
            if (!File.Exists(Path))
            {
                return;
            }

            xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(Path);

            XmlNode xRoot = xmlDoc.DocumentElement;
            // The root's caption becomes the document element's name as written.
            rootNode.Text = xRoot.Name;

            XmlNode xHierarchy = xmlDoc.DocumentElement.SelectSingleNode("ConnectionHierarchy");
            XmlNode dbNode = null;
            // Only the first DbPlatform whose lowercase name attribute matches is used.
            foreach (XmlNode xn in xHierarchy.ChildNodes)
            {
                if (xn.Name == "DbPlatform"
                    && xn.Attributes["name"].Value == "SQL Server")
                {
                    dbNode = xn;
                    break;
                }
            }
            // Without a matching platform the method returns with the root's text changed and its
            // children untouched.
            if (dbNode == null)
            {
                return;
            }


            rootNode.ClearChildren();

            XmlNode xNodeConn = dbNode.SelectSingleNode("Connections");
            if (xNodeConn == null)
            {
                return;
            }
            // Only Connection elements are read; other children of Connections are skipped.
            foreach (XmlNode xn in xNodeConn.ChildNodes)
            {
                if (xn.Name != "Connection")
                {
                    continue;
                }

                ServerNode treeNode = new ServerNode();
                ParseConnectionXMLIntoNode(treeNode, xn);
                rootNode.AddChild(treeNode);
            }




            // Groups is optional; without it only the flat connection list is shown.
            XmlNode xGroups = dbNode.SelectSingleNode("Groups");            
            if (xGroups == null)
            {
                return; 
            }
            ParseToadGroups(rootNode, xGroups);

            return;
        }

        /// <summary>
        /// Rebuilds a connect mediator from the connection's full XML and searches the global
        /// hierarchy for it; when none is found and the node can move, both image indexes get the
        /// same composite image so the icon does not change on selection.
        /// </summary>
        private static void MarkNewConnections(ServerNode treeNode, XmlNode xn)
        {
            //check if is a new one thus, mark it using a different icon
            SqlServerConnectMediator mediator = (SqlServerConnectMediator)ConnectMediator.CreateInstance (xn.OuterXml);
            if (Global.ConnHierarchy.Find(mediator, true) == null && treeNode.CanMove)
            {
                treeNode.ImageIndex = Quest.Toad.Controls.CompositeImageManager.CompositeImageIndex(62, 40);
                treeNode.SelectedImageIndex = Quest.Toad.Controls.CompositeImageManager.CompositeImageIndex(62, 40);
            }
        }

        /// <summary>
        /// We've just got some connection settings (from publish) and we are about to 
        /// transform them into a node to be presented in Toad.
        /// </summary>
        /// <param name="treeNode"></param>
        /// <param name="xn"></param>
        private static void ParseConnectionXMLIntoNode(ServerNode treeNode, XmlNode xn)
        {
            // Host is required here; every other child element is optional and, when missing,
            // leaves the ServerNode's existing value.
            XmlNode subNodeInst = xn.SelectSingleNode("Host");
            treeNode.ConnectionParams.Server = subNodeInst.InnerText;

            subNodeInst = xn.SelectSingleNode("User");            
            if ( subNodeInst != null )
            {
                treeNode.ConnectionParams.Login = subNodeInst.InnerText;
            }

            subNodeInst = xn.SelectSingleNode("Password");            
            if ( subNodeInst != null )
            {
                treeNode.ConnectionParams.Password = subNodeInst.InnerText;
            }

            subNodeInst = xn.SelectSingleNode("Database");            
            if ( subNodeInst != null )
            {
                treeNode.ConnectionParams.Database = subNodeInst.InnerText;
            }

            subNodeInst = xn.SelectSingleNode("WinAuth");                        
            if ( subNodeInst != null )
            {
                // Flags compare against "True" ignoring case, so "true" gives true while "1" or
                // "yes" gives false.
                treeNode.ConnectionParams.NTAuth = subNodeInst.InnerText.Equals("True", StringComparison.InvariantCultureIgnoreCase);
            }

            subNodeInst = xn.SelectSingleNode("AutoConnect");
            if (subNodeInst != null)
            {
                treeNode.ConnectionParams.ConnectOnStartup = subNodeInst.InnerText.Equals("True", StringComparison.InvariantCultureIgnoreCase);
            }

            subNodeInst = xn.SelectSingleNode("Category");
            if ( subNodeInst != null )
            {
                // The category text is trimmed before the category object is built.
                treeNode.ConnectionParams.Category = new Quest.Toad.Db.ConnectMediatorCategory(subNodeInst.InnerText.Trim());
            }

            subNodeInst = xn.SelectSingleNode("EncryptConnection");
            if(subNodeInst != null)
            {
                treeNode.ConnectionParams.EncryptConnection = subNodeInst.InnerText.Equals("True", StringComparison.InvariantCultureIgnoreCase);
            }
            
            XmlNode subNodeInt = xn.SelectSingleNode("NetworkPacketSize");            
            if ( subNodeInt != null )
            {
                // TryParse writes 0 into n on failure, but n is only assigned on success, so
                // "4096" sets 4096 and "abc" leaves the current size.
                int n = treeNode.ConnectionParams.NetworkPacketSize;
                if (int.TryParse(subNodeInt.InnerText, out n))
                {
                    treeNode.ConnectionParams.NetworkPacketSize = n;
                }
            }

            XmlNode subNodeNP = xn.SelectSingleNode("NetworkProtocol");
            if ( subNodeNP != null )
            {
                treeNode.ConnectionParams.NetworkProtocol = subNodeNP.InnerText;
            }

            // Name is read after User and WinAuth on purpose of order: the fallback caption needs
            // Login and NTAuth already set, and uses the current Windows account name when NTAuth
            // is true.
            subNodeInst = xn.SelectSingleNode("Name");
            if (subNodeInst != null)
            {
                treeNode.ConnectionParams.Caption = subNodeInst.InnerText;
            }
            else
            {
                    treeNode.ConnectionParams.Caption = SqlServerConnectMediator.DescriptionLongMethod(
                        treeNode.ConnectionParams.Server,
                        treeNode.ConnectionParams.NTAuth
                            ? System.Security.Principal.WindowsIdentity.GetCurrent().Name
                            : treeNode.ConnectionParams.Login,
                        treeNode.ConnectionParams.Database);
            }

            // An empty or missing caption falls back to the server name, so an empty Name element
            // shows the host.
            treeNode.Text = string.IsNullOrEmpty(treeNode.ConnectionParams.Caption) 
                ? treeNode.ConnectionParams.Server 
                : treeNode.ConnectionParams.Caption;
            
            // Marking runs last, once the node's text and parameters are final.
            MarkNewConnections(treeNode, xn);

            
        }


        /// <summary>
        /// Group elements become group nodes named by their lowercase name attribute; Groups and
        /// Connections wrappers are flattened into the current node; Connection becomes a
        /// ServerNode; other elements are ignored.
        /// </summary>
        static void ParseToadGroups(BaseNode node, XmlNode xmlNode)
        {
            ServerGroupNode treeSubnode;
            ServerNode treeNodeItem;

            foreach (XmlNode xnSubNode in xmlNode.ChildNodes)
            {
                if (xnSubNode.Name == "Group")
                {
                    treeSubnode = new ServerGroupNode();
                    // A Group without a name attribute throws before it is added, so that group
                    // and its contents are dropped while its siblings still load; a throw during
                    // recursion keeps the group with the children parsed so far.
                    try
                    {
                        treeSubnode.Text = xnSubNode.Attributes["name"].Value.ToString();
                        node.AddChild(treeSubnode);
                        ParseToadGroups(treeSubnode, xnSubNode);
                    }
                    catch  // allow to process last node in case of deformed file
                    {
                    }
                }
                else if (xnSubNode.Name == "Groups")
                {
                    ParseToadGroups(node, xnSubNode);
                }
                else if (xnSubNode.Name == "Connections")
                {
                    ParseToadGroups(node, xnSubNode);
                }
                else if (xnSubNode.Name == "Connection")
                {
                    treeNodeItem = new ServerNode();
                    ParseConnectionXMLIntoNode(treeNodeItem, xnSubNode);
                    node.AddChild(treeNodeItem);
                }
            }
        }


        #endregion

    }
}
