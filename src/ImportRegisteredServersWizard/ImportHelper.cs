/*
 * Copies SQL Server connection trees between the application's connection hierarchy and the import
 * wizard's node tree. GetNodeList mirrors the SQL Server group of Global.ConnHierarchy into a
 * RootNode tree whose nodes link back to their source entries. ImportNodeList walks such a tree
 * and creates hierarchy entries for each node that has no link. The ImportFromCMSConnections
 * overloads read Central Management Server group and connection tables, build group nodes with
 * BuildTreeBranch, then hang each connection under its group's node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using Quest.FastData;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Grouping;
using Quest.Toad.Processing;
using Quest.Toad.SqlServer.Common;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL;
using Quest.Toad.Trl;
using Quest.Toad.Util;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard
{
    public static class ImportHelper
    {
        /// <summary>
        /// Id given to the added group row that holds all CMS connections; one less than it serves
        /// as the no-parent value.
        /// </summary>
        public const int CMSConnectionsDataHierarchyRootIDValue = 1;

        internal static BaseNode GetNodeList()
        {
            // Null when the hierarchy has no group for the SQL Server mediator type.
            ConnGroupNode group = Global.ConnHierarchy.FindGroup(typeof(SqlServerConnectMediator));
            if (group != null)
                return HierarchyToIRSNode(group);
            return null;
        }

        internal static void ImportNodeList(BaseNode node)
        {
            MergeFromIRSNodeToHierarchy(node);
        }

        internal static void ImportFromCMSConnections(BaseNode baseNodeParent, IConnection iconnection)
        {
            // One parser yields two paths: the connection's type path with the CMS groups type,
            // then with the CMS connections type.
            TrlParser parser = new TrlParser(iconnection.TypeTrlPath);
            parser.Type = StringsTrls.trlCMSGroups;
            ITrl groupsTrl = TrlScheme.CreateTrl(parser.ToString(), iconnection);
            parser.Type = StringsTrls.trlCMSConnections;
            ITrl connsTrl = TrlScheme.CreateTrl(parser.ToString(), iconnection);
            FastTable fastTableGroups = ((BaseSqlTrl)groupsTrl).FastTable.Copy();
            FastTable fastTableConns = ((BaseSqlTrl)connsTrl).FastTable.Copy();
            ImportFromCMSConnections(baseNodeParent, fastTableGroups, fastTableConns);
        }

        internal static void ImportFromCMSConnections(BaseNode baseNodeParent, FastTable fastTableGroups, FastTable fastTableConns)
        {
            using (new Busy())
            {
                if (fastTableGroups.Rows.Count > 0 || fastTableConns.Rows.Count > 0)
                {
                    int nGroupIdIndex = fastTableGroups.Columns.IndexOf(ConstantStrings.SqlTrlColumnName_Id);
                    int nGroupParentIdIndex = fastTableGroups.Columns.IndexOf(ConstantStrings.SqlTrlColumnName_ParentId);
                    int nGroupTreeNodeIdIndex = fastTableGroups.Columns.IndexOf(ConstantStrings.SqlTrlColumnName_NodeId);
                    int nConnParentGroupIdIndex = fastTableConns.Columns.IndexOf(ConstantStrings.SqlTrlColumnName_ParentId);
                    int nConnTreeNodeIdIndex = fastTableConns.Columns.IndexOf(ConstantStrings.SqlTrlColumnName_NodeId);
                    // With root id 1 this is 0. A fetched group whose parent is null or 0 hangs
                    // directly from baseNodeParent; a group whose parent is 1 goes under the added
                    // CMS group.
                    int nRootIdValue = CMSConnectionsDataHierarchyRootIDValue - 1;

                    // add the group holding all central management server connections
                    object[] rootValues = new object[fastTableGroups.Columns.Count];
                    // Columns other than id, parent, name and description stay null in the added
                    // row.
                    rootValues[nGroupIdIndex] = new SqlInt32(CMSConnectionsDataHierarchyRootIDValue);
                    rootValues[nGroupParentIdIndex] = new SqlInt32(nRootIdValue);
                    rootValues[fastTableGroups.Columns.IndexOf(ConstantStrings.SqlTrlColumnName_Name)] =
                        Global.GetString(typeof(ImportHelper), "CMS Connections");
                    rootValues[fastTableGroups.Columns.IndexOf(ConstantStrings.SqlTrlColumnName_Description)] =
                        Global.GetString(typeof(ImportHelper), "Central Management Server Connections");
                    fastTableGroups.AddRowAccepted(rootValues);

                    // -1 marks rows that have no tree node yet; BuildTreeBranch overwrites it with
                    // each group's node id.
                    foreach (IFastRow row in fastTableGroups)
                        row[nGroupTreeNodeIdIndex] = -1;

                    // Passing baseNodeParent.ID as the branch root makes top-level groups direct
                    // children of baseNodeParent.
                    BuildTreeBranch(baseNodeParent, fastTableGroups, nGroupIdIndex, nGroupParentIdIndex, baseNodeParent.ID, nRootIdValue, nGroupTreeNodeIdIndex);

                    // Creates a Windows-authenticated server node named after the row's Name and
                    // places it under the node with the given id. It stores the id that AddChild
                    // returns in the row's node-id column and links the row to the node.
                    Action<IFastRow, int> addConnection = (ifastRowPar, nTreeNodeIdPar) =>
                    {
                        BaseNode baseNodeParentCur = baseNodeParent.FindHierarchyNodeByID(nTreeNodeIdPar);
                        ServerNode serverNodeConn = new ServerNode((string)ifastRowPar[ConstantStrings.SqlTrlColumnName_Name]);
                        serverNodeConn.ConnectionParams.Caption = serverNodeConn.Text;
                        serverNodeConn.ConnectionParams.Server = (string)ifastRowPar[ConstantStrings.SqlTrlColumnName_ServerName];
                        serverNodeConn.ConnectionParams.NTAuth = true;
                        ifastRowPar[nConnTreeNodeIdIndex] = baseNodeParentCur.AddChild(serverNodeConn);
                        serverNodeConn.LinkedObjectInternal = ifastRowPar;
                    };

                    // Resetting to -1 lets the final loop tell connections placed through the join
                    // from those that were not.
                    foreach (IFastRow row in fastTableConns)
                        row[nConnTreeNodeIdIndex] = -1;

                    // Pairs each connection with the group whose Id equals its ParentId and takes
                    // that group's node id written by BuildTreeBranch. A connection whose ParentId
                    // matches no group gets no pair.
                    var connectionsInGroups = FastTableExtensions.AsEnumerable(fastTableGroups).Join(
                        FastTableExtensions.AsEnumerable(fastTableConns),
                        ifastRowGroup => (int)ifastRowGroup[nGroupIdIndex],
                        ifastRowConn => (int)ifastRowConn[nConnParentGroupIdIndex],
                        (ifastRowGroup, ifastRowConn) => new { Row = ifastRowConn, GroupId = (int)ifastRowGroup[nGroupTreeNodeIdIndex] });

                    foreach (var item in connectionsInGroups)
                        addConnection(item.Row, item.GroupId);

                    foreach (IFastRow row in fastTableGroups)
                        row[nGroupTreeNodeIdIndex] = -1;

                    // connections without a group go to the parent node
                    foreach (IFastRow row in fastTableConns)
                    {
                        // Only connections still at -1 remain here, so no connection is added
                        // twice.
                        if ((int)row[nConnTreeNodeIdIndex] < 0)
                            addConnection(row, baseNodeParent.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a group node for every row and hangs it from its parent row's node or from the
        /// branch root. Each node is then linked to its row and moved to the row's index among its
        /// siblings. When nNodeIdIndex is not negative, the node's id is written back into the row.
        /// Row ids must be unique, since Hashtable.Add throws on a repeated key.
        /// </summary>
        internal static void BuildTreeBranch(BaseNode baseNodeParent, IFastTable ifastTable, int nIdIndex, int nParentIdIndex, int nBranchRootIdValue, int nRootIdValue, int nNodeIdIndex)
        {
            if (ifastTable.Rows.Count > 0)
            {
                // maps row id to row index, later to the created node
                Hashtable idMap = new Hashtable(ifastTable.Rows.Count);
                for (int i = 0; i < ifastTable.Rows.Count; i++)
                {
                    // An idMap entry that is still an int means the row's node is not built yet;
                    // once built, the entry holds the BaseNode.
                    int rowId = (int)ifastTable.Rows[i][nIdIndex];
                    idMap.Add(rowId, i);
                }

                // Receives every row whose parent is the root value, is absent from the table, or
                // closes a cycle.
                BaseNode branchRoot = baseNodeParent.FindHierarchyNodeByID(nBranchRootIdValue);
                List<int> path = new List<int>(idMap.Count);

                for (int rowIndex = 0; rowIndex < ifastTable.Rows.Count; rowIndex++)
                {
                    // The walk climbs through parents until it meets the root value, an id missing
                    // from idMap (Hashtable gives null) or a row that already has a node. A row
                    // built earlier as another row's ancestor leaves path empty.
                    int id = (int)ifastTable.Rows[rowIndex][nIdIndex];

                    // collect ancestors that have no node yet
                    while (idMap[id] is int)
                    {
                        path.Add(id);
                        int parentId = GetParentFieldValue(ifastTable.Rows[(int)idMap[id]], nParentIdIndex, nRootIdValue);
                        // Compares the next parent with the middle entry of the path. Once the
                        // walk is inside a cycle, the gap from the middle grows by at most one per
                        // step, so it reaches a multiple of the cycle length. Example: row 5 with
                        // parent 6 and row 6 with parent 5 give path 5, 6, 5 with next parent 6,
                        // which equals path[1].
                        if (path[path.Count / 2] == parentId)
                        {
                            // cycle found, drop its repeated part
                            int last = path.Count - 1;
                            // In that example the last 6 is at index 1, so cycleLength is 2. The
                            // trim starts at index 2, finds path[2] equal to path[0] and removes
                            // it, leaving 5, 6: one entry per row.
                            while (last >= 0 && path[last] != parentId)
                                last--;
                            int cycleLength = path.Count - last;
                            last = path.Count / 2 + cycleLength - 1;
                            while (last >= cycleLength && path[last] == path[last - cycleLength])
                                last--;
                            path.RemoveRange(last + 1, path.Count - last - 1);
                            break;
                        }
                        id = parentId;
                    }

                    // create nodes from the topmost ancestor down
                    for (int i = path.Count - 1; i >= 0; i--)
                    {
                        // For path 5, 6 this creates 6 first, under the branch root since idMap[5]
                        // is still an int, and then 5 under 6.
                        id = path[i];
                        IFastRow row = ifastTable.Rows[(int)idMap[id]];
                        int parentId = GetParentFieldValue(row, nParentIdIndex, nRootIdValue);
                        // Relies on the reverse order: a parent on the path was created just
                        // before, so idMap already holds its node; the top of a cut cycle hangs
                        // from the branch root.
                        BaseNode parentNode = nRootIdValue == parentId ? branchRoot : (idMap[parentId] as BaseNode ?? branchRoot);
                        ServerGroupNode groupNode = new ServerGroupNode((string)row[ConstantStrings.SqlTrlColumnName_Name]);
                        // The id that AddChild returns is looked up so that idMap holds the node
                        // as registered in the hierarchy.
                        idMap[id] = parentNode.FindHierarchyNodeByID(parentNode.AddChild(groupNode));
                    }
                    path.Clear();

                    // After the build loop id equals path[0], the current row's id, or was left
                    // untouched when path was empty.
                    BaseNode node = (BaseNode)idMap[id];
                    node.LinkedObjectInternal = ifastTable.Rows[rowIndex];
                    // Moves the node to its row's index among its siblings, clamped to the sibling
                    // count.
                    SetNodeIndex(node, rowIndex);
                    if (nNodeIdIndex >= 0)
                        ifastTable.Rows[rowIndex][nNodeIdIndex] = node.ID;
                }
            }
        }

        /// <summary>
        /// Returns a RootNode named after the group, linked to it through ConnNode, with the
        /// group's contents copied below; null for a null group.
        /// </summary>
        private static BaseNode HierarchyToIRSNode(ConnGroupNode groupNode)
        {
            if (groupNode != null)
            {
                RootNode rootNode = new RootNode(groupNode.Name);
                rootNode.ConnNode = groupNode;
                AddItems(groupNode, rootNode);
                return rootNode;
            }
            return null;
        }

        /// <summary>
        /// Mirrors groupNode's children under isrNode depth first: subgroups recurse, and each
        /// server entry becomes a ServerNode filled from its connect options and linked back
        /// through ConnNode.
        /// </summary>
        private static void AddItems(ConnGroupNode groupNode, BaseNode isrNode)
        {
            if (groupNode != null)
            {
                foreach (Node node in groupNode)
                {
                    if (node.IsGroup)
                    {
                        ServerGroupNode groupItem = new ServerGroupNode(node.Name);
                        groupItem.ConnNode = node;
                        groupItem.ImageIndex = 162;
                        isrNode.AddChild(groupItem);
                        AddItems(node as ConnGroupNode, groupItem);
                    }
                    else
                    {
                        ServerNode serverItem = new ServerNode(node.ConnectOptions.Name);
                        serverItem.ConnNode = node;
                        serverItem.ImageIndex = 40;
                        serverItem.ConnectionParams.Login = node.ConnectOptions.TrueUserName;
                        serverItem.ConnectionParams.NTAuth = node.ConnectOptions.WindowsAuthentication;
                        serverItem.ConnectionParams.Server = node.ConnectOptions.HostName;
                        serverItem.ConnectionParams.Caption = node.ConnectOptions.Name;
                        isrNode.AddChild(serverItem);
                    }
                }
            }
        }

        /// <summary>
        /// Runs depth first over the wizard tree. A node with no ConnNode is new and is created in
        /// the hierarchy under its parent's ConnNode, which must be a ConnGroupNode. A linked node
        /// is only descended into when it has children.
        /// </summary>
        private static void MergeFromIRSNodeToHierarchy(BaseNode baseNode)
        {
            foreach (BaseNode node in baseNode.Children)
            {
                if (node.ConnNode == null)
                {
                    ConnGroupNode parentGroup = node.ParentNode.ConnNode as ConnGroupNode;
                    if (node is RootNode || node is ServerGroupNode)
                    {
                        // ConnNode is set before recursing so that the new group's children find
                        // it as their parent group.
                        ConnGroupNode newGroup = parentGroup.AddGroup(node.Text, string.Empty);
                        node.ConnNode = newGroup;
                        Global.ConnHierarchy.SignalAdded(newGroup);
                        MergeFromIRSNodeToHierarchy(node);
                    }
                    else
                    {
                        ServerNode serverNode = node as ServerNode;
                        if (serverNode != null)
                        {
                            SqlServerConnectMediator mediator = (SqlServerConnectMediator)ConnectMediator.CreateInstance(typeof(SqlServerConnectMediator));
                            string caption = serverNode.ConnectionParams.Caption;
                            // Name is set and UseCustomName switched on only when a caption
                            // exists.
                            if (caption != null && caption.Length > 0)
                            {
                                mediator.Name = caption;
                                mediator.UseCustomName = true;
                            }
                            mediator.HostName = serverNode.ConnectionParams.Server;
                            mediator.WindowsAuthentication = serverNode.ConnectionParams.NTAuth;
                            if (serverNode.ConnectionParams.Database != null && serverNode.ConnectionParams.Database.Length > 0)
                                mediator.Database = serverNode.ConnectionParams.Database;
                            // Login and password are copied only for SQL authentication; the
                            // stored password is decrypted and marked to be saved.
                            if (!serverNode.ConnectionParams.NTAuth)
                            {
                                mediator.UserName = serverNode.ConnectionParams.Login;
                                if (serverNode.ConnectionParams.Password != null && serverNode.ConnectionParams.Password.Length > 0)
                                {
                                    mediator.Password = Encryption.Decrypt(serverNode.ConnectionParams.Password);
                                    mediator.SavePassword = true;
                                }
                            }
                            mediator.AutoConnect = serverNode.ConnectionParams.ConnectOnStartup;
                            mediator.Category = serverNode.ConnectionParams.Category;
                            mediator.EncryptConnection = serverNode.ConnectionParams.EncryptConnection;
                            mediator.NetworkPacketSize = serverNode.ConnectionParams.NetworkPacketSize;
                            // Enum.Parse throws if the stored protocol text is not a
                            // NetworkProtocolTypes name.
                            mediator.NetworkProtocol = (NetworkProtocolTypes)Enum.Parse(typeof(NetworkProtocolTypes), serverNode.ConnectionParams.NetworkProtocol);

                            Node hostNode = new ConnHostNode(mediator);
                            parentGroup.Add(hostNode);
                            // Every addition, group or host, is signalled to the hierarchy right
                            // after it is inserted.
                            Global.ConnHierarchy.SignalAdded(hostNode);
                        }
                    }
                }
                else if (node.ChildrenCount > 0)
                {
                    MergeFromIRSNodeToHierarchy(node);
                }
            }
        }

        /// <summary>
        /// A null or DBNull parent maps to the root value, so such rows count as top level.
        /// </summary>
        private static int GetParentFieldValue(IFastRow ifastRow, int nParentIdIndex, int rootIDValue)
        {
            int parentId = rootIDValue;
            object value = ifastRow[nParentIdIndex];
            if (value != null && value != DBNull.Value)
                parentId = (int)value;
            return parentId;
        }

        private static void SetNodeIndex(BaseNode node, int index)
        {
            if (node == null || node.ParentNode == null)
                return;

            BaseNode parent = node.ParentNode;
            // The index is clamped against the count before removal and compared after it.
            // Example: with three children and index 5 the index becomes 2; after removal two
            // remain, so 2 equals the count and the node is appended at the end.
            index = Math.Min(parent.ChildrenCount - 1, Math.Max(index, 0));
            parent.RemoveChild(node);
            if (index == parent.ChildrenCount)
            {
                parent.AddChild(node);
                return;
            }
            parent.InsertChild(index, node);
        }
    }
}
