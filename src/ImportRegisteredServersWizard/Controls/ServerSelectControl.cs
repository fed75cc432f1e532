/*
 * Shows two tree lists side by side in an import wizard step. The source tree holds server groups
 * and servers read from Management Studio files, the registry, a connection file, Quest Central or
 * a Central Management Server. The destination tree starts as a copy of an existing node
 * hierarchy. Moving a node right appends destination nodes tagged with the same BaseNode object,
 * and moving it back rebuilds it under its original parent in the source tree, found through
 * BaseNode.OldParent, which BuildTree sets and on which every move rule and button state depends.
 * After moves AccessButtons recomputes the buttons and raises SetNextButtonState, and
 * SelectedNodes finally turns the destination tree back into a BaseNode hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Quest.Toad.TreeList;
using DevExpress.XtraTreeList.Nodes;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL;
using System.IO;
using DevExpress.XtraTreeList;
using Quest.Toad.Gui.Confirmations;
using System.Drawing;


namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.Controls
{
    using Quest.Toad.Controls;
    using Quest.Toad.Util;

    internal sealed partial class ServerSelectControl : BaseUserControl
    {
        public ServerSelectControl()
        {
            InitializeComponent();

            // Every append below passes the BaseNode image index as the state image index as well,
            // so both trees need the shared tree icons as their state image list.
            m_fromTree.StateImageList = Settings.Images.TreeIcons;
            m_toTree.StateImageList = Settings.Images.TreeIcons;
        }

        // Initialize the controls when a Wizard step becomes active
        public void Initialize(
            EnumImportTypeList importType, string filename,
            BaseNode inputNode, Quest.Toad.Db.IConnectMediator iconnectMediator)
        {
            // BuildTree may throw, because the Central Management Server branch does not catch
            // import errors, but the finally still resets the buttons.
            try
            {
                BuildTree(importType, filename, inputNode, iconnectMediator);
            }
            finally
            {
                // AccessButtons raises SetNextButtonState with its own result, and the two lines
                // after it override that, so after initialization Next is signalled disabled and
                // btnFromAll is disabled whatever the trees hold.
                btnTo.Enabled = false;
                AccessButtons();
                OnSetNextState(false);
                btnFromAll.Enabled = false;
            }
        }

        // recursive function to search the tree for the node holding the original parent
        private TreeListNode SearchForOriginalParent(TreeListNodes nodes, BaseNode originalParent)
        {
            // Depth-first search that compares Tag by reference and returns the first tree node
            // holding originalParent, or null when none matches.
            foreach (TreeListNode childNode in nodes)
            {
                if (childNode.Tag == originalParent)
                    return childNode;

                if (childNode.Nodes.Count > 0)
                {
                    TreeListNode retNode = SearchForOriginalParent(childNode.Nodes, originalParent);
                    if (retNode != null)
                        return retNode;
                }
            }
            return null;
        }

        // gets the TreeListNode that is the node in the Selection Tree that the source node came from
        private TreeListNode getOriginalParent(BaseNode node)
        {
            // Returns the source-tree node for node.OldParent, so node.OldParent must be set. The
            // OldParent chain is walked upward by recursion and resolved downward: a parent whose
            // own OldParent is null is looked up among the top-level source nodes, and each lower
            // level is found among the children of the node resolved above it.
            BaseNode originalParentNode = node.OldParent;

            // if the parent node is root then ...
            if (originalParentNode.OldParent == null)
            {
                // If several top-level nodes carry this Tag the last one wins, and null comes back
                // when none does.
                TreeListNode retNode = null;
                foreach (TreeListNode childNode in m_fromTree.Nodes)
                {
                    if (childNode.Tag == originalParentNode)
                    {
                        retNode = childNode;
                    }
                }
                return retNode;
            }
            else // node is not root so get its parent
            {
                TreeListNode parentNode = getOriginalParent(originalParentNode);
                foreach (TreeListNode checknode in parentNode.Nodes)
                {
                    if (checknode.Tag == originalParentNode)
                        return checknode;
                }
                //if not found then create a new one - this will already have happen if Expand All was clicked
                return CreateNodeSource(parentNode.Id, originalParentNode);
            }
        }

        // recursive function to build the tree starting from the root
        private void AddNodeFrom(BaseNode root, BaseNode originalParent)
        {
            // Appends root under whichever source node holds originalParent; nothing is added when
            // no node holds it.
            TreeListNode parent = SearchForOriginalParent(m_fromTree.Nodes, originalParent);
            if (parent != null)
            {
                TreeListNode topNode = m_fromTree.AppendNode(root, parent);

                topNode.ImageIndex = root.ImageIndex;
                topNode.SelectImageIndex = root.SelectedImageIndex;
                topNode.StateImageIndex = root.ImageIndex;
                topNode.Tag = root;
                topNode.SetValue(0, root.Text);

                AddChildNodes(root, topNode.Id);
                topNode.ExpandAll();

                if (topNode.ParentNode != null)
                {
                    // make sure that the expanded state of the first node is not trashed
                    topNode.ParentNode.Expanded = true;
                }

            }
        }

        // recursive function to build the tree starting from the root
        private void AddNodeFrom(BaseNode root, int rootID)
        {
            // A rootID of -1 makes the node top-level, which is how BuildTree uses this overload;
            // Text is then written into column 0, the Name column.
            TreeListNode topNode = m_fromTree.AppendNode(root, rootID,
                root.ImageIndex, root.SelectedImageIndex, root.ImageIndex);

            topNode.Tag = root;
            topNode.SetValue(0, root.Text);
            AddChildNodes(root, topNode.Id);

            topNode.ExpandAll();
            if (topNode.ParentNode != null)
            {
                topNode.ParentNode.Expanded = true; // make sure that the expanded state of the first node is not trashed
            }
        }

        /// <summary>
        /// Copies the BaseNode children of node into the source tree under the tree node with id
        /// rootID, depth-first and in their original order.
        /// </summary>
        private void AddChildNodes(BaseNode node, int rootID)
        {
            foreach (BaseNode child in node.Children)
            {
                TreeListNode childNode = m_fromTree.AppendNode(child, rootID,
                    child.ImageIndex, child.SelectedImageIndex, child.ImageIndex);

                childNode.Tag = child;
                childNode.SetValue(0, child.Text);

                if (child.ChildrenCount > 0)
                {
                    AddChildNodes(child, childNode.Id);
                }
            }
        }

        // when a node is moved 
        private TreeListNode CreateNodeSource(TreeListNode parentNode, BaseNode node)
        {
            // Adds one source-tree node for node without its children; CopyNodes uses this
            // overload and fills the children itself.
            TreeListNode topNode = m_fromTree.AppendNode(node.Text, parentNode.Id,
                node.ImageIndex, node.SelectedImageIndex, node.ImageIndex);

            topNode.Tag = node;
            topNode.SetValue(0, node.Text);

            return topNode;
        }

        /// <summary>
        /// Same as the overload above but keyed by parent id; getOriginalParent uses it to
        /// re-create a missing intermediate group.
        /// </summary>
        private TreeListNode CreateNodeSource(int parentNodeID, BaseNode node)
        {
            TreeListNode topNode = m_fromTree.AppendNode(node.Text, parentNodeID,
                node.ImageIndex, node.SelectedImageIndex, node.ImageIndex);

            topNode.Tag = node;
            topNode.SetValue(0, node.Text);

            return topNode;
        }

        /// <summary>
        /// Mirrors a BaseNode hierarchy into the destination tree; unlike AddChildNodes it recurses
        /// unconditionally and stops when Children is empty.
        /// </summary>
        private void AddChildNodesTo(IEnumerable<BaseNode> nodes, int rootID)
        {
            foreach (BaseNode child in nodes)
            {
                TreeListNode childNode = m_toTree.AppendNode(child.Text, rootID,
                    child.ImageIndex, child.SelectedImageIndex, child.ImageIndex);

                childNode.Tag = child;
                childNode.SetValue(0, child.Text);

                AddChildNodesTo(child.Children, childNode.Id);
            }
        }

        /// <summary>
        /// Create the destination Tree with the existing node
        /// </summary>
        /// <param name="m_inputNode"></param>
        public void BuildTree(EnumImportTypeList importType, string Filename, BaseNode m_inputNode,
            Quest.Toad.Db.IConnectMediator iconnectMediator)
        {
            // Every call rebuilds both trees from scratch, so earlier moves are discarded.
            m_fromTree.Nodes.Clear();

            RootNode rootNode = new RootNode();   // Root SourceNode invisible
            // Set only in the Enterprise Manager branch and selected once the source tree is
            // built.
            TreeListNode rootTreeListnode = null;
            string RegSrvrFilePath_SQL2008;
            string RegSrvrFilePath_SQL2005;
            switch (importType)
            {
                case EnumImportTypeList.EnterpriseManager:
                    RegSrvrFilePath_SQL2008 = ImportRegisteredServersForm.RegSrvrFilePath_SQL2008;
                    // Each Management Studio file that exists becomes its own top-level root,
                    // added before rootNode; a failing file shows its error and the other sources
                    // still load.
                    if (System.IO.File.Exists(RegSrvrFilePath_SQL2008))
                    {
                        RootNode root = new RootNode();
                        root.ImageIndex = 164;
                        root.SelectedImageIndex = 164;
                        root.Text = Global.GetString(typeof(ServerSelectControl), "Management Studio 2008");
                        try
                        {
                            ImportFromManagementStudio.Deserialize2008(RegSrvrFilePath_SQL2008, root);
                            // Appended only after Deserialize returns, so a file that throws adds
                            // no node.
                            AddNodeFrom(root, -1);
                        }
                        catch (Exception ex)
                        {
                            ConfirmationForm.Show(ConfirmationButtons.OK, SystemIcons.Error, FindForm().Text, ex.Message);
                        }
                    }

                    RegSrvrFilePath_SQL2005 = ImportRegisteredServersForm.RegSrvrFilePath_SQL2005;
                    if (System.IO.File.Exists(RegSrvrFilePath_SQL2005))
                    {
                        RootNode root = new RootNode();
                        root.ImageIndex = 164;
                        root.SelectedImageIndex = 164;
                        root.Text = Global.GetString(typeof(ServerSelectControl), "Management Studio 2005");
                        try
                        {
                            ImportFromManagementStudio.Deserialize2005(RegSrvrFilePath_SQL2005, root);
                            AddNodeFrom(root, -1);
                        }
                        catch (Exception ex)
                        {
                            ConfirmationForm.Show(ConfirmationButtons.OK, SystemIcons.Error, FindForm().Text, ex.Message);
                        }
                    }

                    rootNode.ImageIndex = 164;
                    rootNode.SelectedImageIndex = 164;
                    rootNode.Text = Global.GetString(typeof(ServerSelectControl), "Enterprise Manager");

                    #region registrygroups

                    // Registry groups are attached to rootNode, which reaches the tree only at the
                    // end of BuildTree; nested subgroups are read only when Settings.LoadSubgroups
                    // is on.
                    string[] GroupNames = Quest.Toad.SqlServer.NetworkUtils.ServerInfo.GetRegisteredGroups();
                    foreach (string GroupName in GroupNames)
                    {
                        ServerGroupNode root = new ServerGroupNode(GroupName);
                        rootNode.AddChild(root);
                        root.LoadFromRegister();
                        if (Settings.LoadSubgroups)
                        {
                            LoadGroups(GroupName, root);
                        }
                    }
                    // At this point the source tree holds only the Management Studio roots, so
                    // this picks the first child of the first such root added, and nothing when
                    // there is none or it has no children.
                    if (m_fromTree.Nodes.Count > 0)
                        if (m_fromTree.Nodes[0].Nodes.Count > 0)
                            rootTreeListnode = m_fromTree.Nodes[0].Nodes[0];

                    #endregion
                    break;
                case EnumImportTypeList.FromFile:
                    rootNode.ImageIndex = 38;
                    rootNode.SelectedImageIndex = 38;
                    rootNode.Text = Global.GetString(typeof(ServerSelectControl), "Toad Connection File");
                    try
                    {
                        // On an XmlException the file is reported as an unknown format; in every
                        // failure case rootNode is still added below, possibly with no children.
                        ImportFromFile.Deserialize(Filename, rootNode);
                        // Setting the label again after Deserialize keeps the shown text
                        // independent of anything Deserialize wrote into Text.
                        rootNode.Text = Global.GetString(typeof(ServerSelectControl), "Toad Connection File");
                    }
                    catch (System.Xml.XmlException)
                    {
                        ConfirmationForm.Show(ConfirmationButtons.OK, SystemIcons.Error, FindForm().Text, Global.GetString(typeof(ServerSelectControl), "Unknown file format."));
                    }
                    catch (Exception ex)
                    {
                        ConfirmationForm.Show(ConfirmationButtons.OK, SystemIcons.Error, FindForm().Text, ex.Message);
                    }
                    break;
                case EnumImportTypeList.QuestCentral:
                    rootNode.ImageIndex = 0;
                    rootNode.SelectedImageIndex = 0;
                    rootNode.Text = Global.GetString(typeof(ServerSelectControl), "Quest Central");
                    try
                    {
                        ImportFromQuestCentral.Deserialize(rootNode);
                    }
                    catch (Exception ex)
                    {
                        ConfirmationForm.Show(ConfirmationButtons.OK, SystemIcons.Error, FindForm().Text, ex.Message);
                    }
                    break;
                case EnumImportTypeList.CMSConnections:
                    {
                        rootNode.ImageIndex = 621;
                        rootNode.SelectedImageIndex = 621;
                        rootNode.Text = Global.GetString(typeof(ServerSelectControl), "Central Managerment Server");

                        // The mediator must be a ConnectionManager.ConnectMediator; the cast
                        // throws otherwise.
                        Quest.Toad.ConnectionManager.ConnectMediator mediator = (Quest.Toad.ConnectionManager.ConnectMediator)iconnectMediator;
                        // When notification is on, the connection is requested through the object
                        // CreateInstance returns, with its Notification set to false.
                        if (mediator.Notification)
                        {
                            mediator = Quest.Toad.ConnectionManager.ConnectMediator.CreateInstance(mediator);
                            mediator.Notification = false;
                        }

                        bool isExistingConnection;
                        // Errors from the import are not caught in this branch; they leave
                        // BuildTree after the finally has disposed a connection created here.
                        Db.Connection connection = Quest.Toad.ConnectionManager.ConnectionFacade.GetConnection(
                            mediator, out isExistingConnection, true, false, false, null);
                        try
                        {
                            ImportHelper.ImportFromCMSConnections(rootNode, connection);
                        }
                        finally
                        {
                            // an already existing connection stays open
                            if (!isExistingConnection && connection != null)
                                connection.Dispose();
                        }
                        break;
                    }
                default:
                    break;
            }

            // rootNode becomes the last top-level source node, after any Management Studio roots.
            AddNodeFrom(rootNode, -1);	// create the tree 
            if (rootTreeListnode != null)
                m_fromTree.Selection.Add(rootTreeListnode);

            // Only descendants of the top-level nodes get an OldParent here; a top-level node
            // keeps whatever OldParent it already had.
            foreach (TreeListNode childNode in m_fromTree.Nodes)
            {
                SetOriginalParentID(childNode);
            }

            // start building the destination tree
            m_toTree.Nodes.Clear();

            // The destination starts as one top-level node for m_inputNode, which must not be
            // null, with its whole child hierarchy below it.
            TreeListNode topNode = m_toTree.AppendNode(
                m_inputNode.Text, -1,
                m_inputNode.ImageIndex, m_inputNode.SelectedImageIndex, m_inputNode.ImageIndex);

            topNode.Tag = m_inputNode;
            topNode.SetValue(0, m_inputNode.Text);

            AddChildNodesTo(m_inputNode.Children, topNode.Id);
            if (topNode.ParentNode != null)
                topNode.ParentNode.Expanded = true; // make sure that the expanded state of the first node is not trashed

            m_fromTree.ExpandAll();
            m_toTree.ExpandAll();

            // btnToAll is set here from the first root's children, but Initialize recomputes it
            // through AccessButtons afterwards.
            if (m_fromTree.Nodes.Count > 0)
            {
                // we need to add something when this goes active
                m_fromTree.Selection.Add(m_fromTree.Nodes[0]);
                btnToAll.Enabled = m_fromTree.Nodes[0].Nodes.Count > 0;
            }
            // Nodes[0] always exists because topNode was appended above.
            m_toTree.Selection.Add(m_toTree.Nodes[0]);
        }

        // recursively assign the original parent ID used to validate the moves
        private void SetOriginalParentID(TreeListNode node)
        {
            // Sets each descendant's OldParent to the BaseNode of its tree parent: a server under
            // group G under root R gets OldParent G, and G gets OldParent R.
            foreach (TreeListNode childNode in node.Nodes)
            {
                (childNode.Tag as BaseNode).OldParent = node.Tag as BaseNode;

                if (childNode.Nodes.Count > 0)
                {
                    SetOriginalParentID(childNode);
                }
            }
        }

        /// <summary>
        /// Recursive function called when the registry is scanned - loading the groups
        /// </summary>
        /// <param name="GroupName">name of the group being scanned</param>
        /// <param name="parent">the parent node that child nodes are attached to</param>
        public static void LoadGroups(string GroupName, BaseNode parent)
        {
            //reading the group
            string[] GroupNames = Quest.Toad.SqlServer.NetworkUtils.ServerInfo.GetRegisteredGroups(GroupName);

            // Each subgroup's FullPath joins the parent path and its name with the platform
            // directory separator, so group "A" with subgroup "B" gives "A\B" on Windows, and the
            // recursive call reads further subgroups under that path until the registry returns
            // none.
            foreach (string s in GroupNames)
            {
                ServerGroupNode root = new ServerGroupNode();
                root.Text = s;
                root.FullPath = GroupName + System.IO.Path.DirectorySeparatorChar + s;
                parent.AddChild(root);
                root.LoadFromRegister();

                LoadGroups(root.FullPath, root);
            }
        }

        /// <summary>
        /// Extract the selection from the target list control to create the transferobject
        /// </summary>
        /// <returns></returns>
        public BaseNode SelectedNodes()
        {
            if (m_toTree.Nodes.Count == 0)
            {
                // nothing at all selected
                return null;
            }

            // The returned root is the same BaseNode that tags the destination top node,
            // m_inputNode, and CreateNodeTreeForImport replaces its children in place, so this
            // call changes that hierarchy.
            BaseNode rootNode;
            rootNode = m_toTree.Nodes[0].Tag as BaseNode;
            CreateNodeTreeForImport(m_toTree.Nodes[0], rootNode); // build the tree
            return rootNode; // return the top node
        }

        /// <summary>
        /// Texts of every destination node below the top one whose BaseNode reports CanMove,
        /// collected depth-first in tree order; it expects the top node that BuildTree adds.
        /// </summary>
        public List<string> GetImportNodes()
        {
            List<string> result = new List<string>();
            GetImportNodes(m_toTree.Nodes[0], result);
            return result;
        }

        private void GetImportNodes(TreeListNode parentNode, List<string> result)
        {
            foreach (TreeListNode node in parentNode.Nodes)
            {
                BaseNode bnode = node.Tag as BaseNode;
                if (bnode.CanMove)
                {
                    result.Add(bnode.Text);
                }
                if (node.Nodes.Count > 0)
                {
                    GetImportNodes(node, result);
                }
            }
        }

        /// <summary>
        /// Recurses through the nodes creating a parent child treeview based on what is selected
        /// </summary>
        /// <param name="parentNode">current node in the TreeView</param>
        /// <param name="parent">parent node in the node tree created for import</param>
        private void CreateNodeTreeForImport(TreeListNode parentNode, BaseNode parent)
        {
            // Existing children are cleared first so the result holds exactly the nodes shown
            // under parentNode, in tree order.
            parent.ClearChildren();
            BaseNode childNode;
            foreach (TreeListNode node in parentNode.Nodes)
            {
                childNode = node.Tag as BaseNode;
                if (childNode.CanMove && (childNode is ServerGroupNode))
                {
                    //create a new copy of the node to avoid infinite loop
                    childNode = new ServerGroupNode(childNode.Text);
                }
                else if (childNode.ParentNode != null)
                {
                    // Any other node is detached from its current BaseNode parent before being
                    // attached here, so it is not left under its old parent as well.
                    childNode.ParentNode.RemoveChild(childNode);
                }
                parent.AddChild(childNode); // add the node to the new tree
                // Clearing here matters for leaves, where the recursive call that would also clear
                // the children is not made.
                childNode.ClearChildren();
                if (node.Nodes.Count > 0)
                {
                    CreateNodeTreeForImport(node, childNode); // get the child nodes
                }
            }
        }

        //move one node on the client machine to the selected group
        private void btnTo_Click(object sender, EventArgs e)
        {
            // MoveTo returns false for a null or top-level node, so the source node is removed
            // only after a successful copy, and its subtree goes with it because MoveTo copied the
            // children too.
            if (MoveTo(m_fromTree.FocusedNode, GetDestinationNode()))
                m_fromTree.FocusedNode.ParentNode.Nodes.Remove(m_fromTree.FocusedNode);
            // Buttons are recomputed after the removal because MoveTo evaluated them while the
            // node was still in the source tree.
            AccessButtons();
        }

        /// <summary>
        /// Uses the focused destination node when it is a server group and the top node for any
        /// other focus; m_toTree must have a focused node.
        /// </summary>
        private TreeListNode GetDestinationNode()
        {
            TreeListNode destnode;
            if (m_toTree.FocusedNode.Tag is ServerGroupNode)
            {
                destnode = m_toTree.FocusedNode;
            }
            else
            {
                destnode = m_toTree.Nodes[0];
            }
            return destnode;

        }

        /// <summary>
        /// Top-level nodes are never moved themselves; the method descends into their children, so
        /// everything directly below each root is moved and the roots stay behind empty.
        /// </summary>
        private void MoveToAll(TreeListNodes nodes, TreeListNode destination)
        {
            List<TreeListNode> NodesFrom = new List<TreeListNode>();

            foreach (TreeListNode node in nodes)
            {
                if (node.ParentNode == null)
                {
                    MoveToAll(node.Nodes, destination);
                }
                else
                    if (MoveTo(node, destination))
                    {
                        NodesFrom.Add(node);
                    }
            }

            // Removal waits until the enumeration ends, because removing from nodes inside the
            // foreach would change the collection being enumerated.
            foreach (TreeListNode node in NodesFrom)
            {
                nodes.Remove(node);
            }
        }

        /// <summary>
        /// Copies treeNode and its subtree under destination in the destination tree, reusing the
        /// same BaseNode objects as Tags; the caller removes the source node.
        /// </summary>
        private bool MoveTo(TreeListNode treeNode, TreeListNode destination)
        {
            if (treeNode == null || treeNode.ParentNode == null)
            {
                ConfirmationForm.Show(ConfirmationButtons.OK, SystemIcons.Information, FindForm().Text, Global.GetString(typeof(ServerSelectControl), "This node cannot be moved."));
                return false;
            }

            //copy the nodes across
            BaseNode nodeToAdd = (BaseNode)treeNode.Tag;
            TreeListNode newNode = null;

            // Only groups merge by Text: moving group "Prod" onto a destination that already has a
            // "Prod" group reuses that node and puts the moved children under it, while a server
            // with a matching name is appended again.
            foreach (TreeListNode node in destination.Nodes)
            {
                // don't add a group if its already there
                if (nodeToAdd is ServerGroupNode && node.Tag is ServerGroupNode && (node.Tag as ServerGroupNode).Text == nodeToAdd.Text)
                {
                    newNode = node;
                    break;
                }
            }
            if (newNode == null)
            {
                // Each image index is combined with index 62 by CompositeImageManager, so
                // destination nodes use composite indexes rather than the plain source ones.
                newNode = m_toTree.AppendNode(nodeToAdd.Text, destination.Id,
                    CompositeImageManager.CompositeImageIndex(62, nodeToAdd.ImageIndex),
                    CompositeImageManager.CompositeImageIndex(62, nodeToAdd.SelectedImageIndex),
                    CompositeImageManager.CompositeImageIndex(62, nodeToAdd.ImageIndex));

                newNode.Tag = nodeToAdd;
                newNode.SetValue(0, nodeToAdd.Text);
            }

            // Children are copied recursively under the new or merged node; their results are
            // ignored because their ParentNode is treeNode, so the guard cannot reject them.
            foreach (TreeListNode node in treeNode.Nodes)
            {
                MoveTo(node, newNode);
            }

            // make sure that the expanded state of the first node is not trashed
            if (newNode.ParentNode != null)
            {
                newNode.ParentNode.Expanded = true;
            }

            // Runs once for every copied node during the recursion.
            AccessButtons();

            return true;
        }

        private void btnFrom_Click(object sender, EventArgs e)
        {

            // A null focus can occur because the focus handler enables btnFrom when no node is
            // focused; it simply returns.
            if (m_toTree.FocusedNode == null)
                return;

            // Top-level destination nodes and nodes whose OldParent is unset cannot move back.
            if (m_toTree.FocusedNode.ParentNode == null || (m_toTree.FocusedNode.Tag as BaseNode).OldParent == null)
            {
                ConfirmationForm.Show(ConfirmationButtons.OK, SystemIcons.Information, FindForm().Text, Global.GetString(typeof(ServerSelectControl), "This node cannot be moved."));
                return;
            }

            // The node is rebuilt in the source tree first and removed from the destination only
            // afterwards.
            MoveFrom(m_toTree.FocusedNode);
            m_toTree.FocusedNode.ParentNode.Nodes.Remove(m_toTree.FocusedNode);
            AccessButtons();
        }

        // copy the nodes back after one or more moves
        private void MoveFrom(TreeListNode treeNode)
        {
            // Resolves the source node for the original parent, re-creating missing intermediate
            // groups, and rebuilds this node and its descendants under it.
            TreeListNode FromTreeNode = this.getOriginalParent(treeNode.Tag as BaseNode);

            CopyNodes(FromTreeNode, treeNode);

            FromTreeNode.Expanded = true;
            AccessButtons();
        }

        private void CopyNodes(TreeListNode targetparent, TreeListNode nodeToCopy)
        {
            TreeListNode newNode = null;
            // An existing group is reused only when it holds the very same BaseNode object, unlike
            // MoveTo, which matches groups by Text; servers are always appended anew.
            if (nodeToCopy.Tag is ServerGroupNode)
            {
                foreach (TreeListNode node in targetparent.Nodes)
                {
                    // don't add a group if its already there
                    if (node.Tag == nodeToCopy.Tag)
                    {
                        newNode = node;
                        break;
                    }
                }
            }

            if (newNode == null)
            {
                newNode = CreateNodeSource(targetparent, nodeToCopy.Tag as BaseNode);
            }

            List<TreeListNode> NodesFrom = new List<TreeListNode>();
            // Each child goes through MoveFrom, so its place is resolved from its own OldParent
            // rather than assumed to be the node created or reused here; every child therefore
            // needs an OldParent.
            foreach (TreeListNode node in nodeToCopy.Nodes)
            {
                MoveFrom(node);
                NodesFrom.Add(node);
            }

            // Deferred for the same reason as in MoveToAll: the children are removed only after
            // nodeToCopy.Nodes has been enumerated.
            foreach (TreeListNode node in NodesFrom)
            {
                node.ParentNode.Nodes.Remove(node);
            }

            newNode.Expanded = true;
        }

        /// <summary>
        /// Returns TRUE  - OK   and fires an event to disable the FINISH button
        ///</summary>
        [System.ComponentModel.Browsable(true)]
        public event SetNextButtonStateDelegate SetNextButtonState
        {
            // Handlers are stored in the component's Events list under the static key, not in a
            // delegate field.
            add { base.Events.AddHandler(setNextButtonStateEvent, value); }
            remove { base.Events.RemoveHandler(setNextButtonStateEvent, value); }
        }

        private void OnSetNextState(bool state)
        {
            // Fetches the current handler chain and invokes it with state; nothing happens when no
            // handler is attached.
            SetNextButtonStateDelegate SetNextButtonStateEvent = (SetNextButtonStateDelegate)base.Events[setNextButtonStateEvent];
            if (SetNextButtonStateEvent != null)
                SetNextButtonStateEvent(state);
        }

        /// <summary>
        /// Key compared by reference in the Events list; any unique object serves.
        /// </summary>
        private static readonly object setNextButtonStateEvent = new object();
        public delegate void SetNextButtonStateDelegate(bool enabled);
        // end of events stuff

        private void btnToAll_Click(object sender, EventArgs e)
        {
            // Moves everything below the top-level source nodes to the destination chosen by the
            // current focus.
            MoveToAll(m_fromTree.Nodes, GetDestinationNode());
            AccessButtons();
        }

        private void btnFromAll_Click(object sender, EventArgs e)
        {
            // MoveNodesBack returns moved nodes to the source; RemoveNodesTo then drops any
            // destination node that still carries an OldParent.
            MoveNodesBack(m_toTree.Nodes[0].Nodes);
            RemoveNodesTo(m_toTree.Nodes[0].Nodes);
            AccessButtons();
        }

        /// <summary>
        /// A node with an OldParent goes back with its subtree through MoveFrom; any other node is
        /// searched further for moved nodes nested inside it.
        /// </summary>
        private void MoveNodesBack(TreeListNodes nodes)
        {
            List<TreeListNode> NodesFrom = new List<TreeListNode>();
            foreach (TreeListNode treenode in nodes)
            {
                // are we on manipulable nodes
                if (treenode.Tag is BaseNode && (treenode.Tag as BaseNode).OldParent != null)
                {
                    MoveFrom(treenode);
                    NodesFrom.Add(treenode);
                }
                else
                {
                    // need to recurse to see
                    // we pass the inner recursion on to another nested recursion
                    MoveNodesBack(treenode.Nodes);
                }
            }

            foreach (TreeListNode treenoderemove in NodesFrom)
            {
                nodes.Remove(treenoderemove);
            }
        }

        // recursively removes the empty folders from one of the candidate lists
        private void RemoveNodesTo(TreeListNodes nodes)
        {
            // Runs backwards so that removing the node at index i does not shift the nodes still
            // to visit.
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                TreeListNode treenode = nodes[i];
                if (treenode.Nodes.Count > 0)
                {
                    RemoveNodesTo(treenode.Nodes);
                }
                // Only nodes with an OldParent are removed, so input nodes whose OldParent is
                // unset stay; Tag must be a BaseNode here.
                if ((treenode.Tag as BaseNode).OldParent != null)
                {
                    treenode.ParentNode.Nodes.Remove(treenode);
                }
            }

        }

        /// <summary>
        /// Each of the two bulk buttons is enabled when its tree still has a movable node, and Next
        /// follows btnFromAll, so it is enabled exactly when the destination holds such a node.
        /// </summary>
        private void AccessButtons()
        {
            btnToAll.Enabled = IsMovableNodes(m_fromTree.Nodes);
            btnFromAll.Enabled = IsMovableNodes(m_toTree.Nodes);
            OnSetNextState(btnFromAll.Enabled);
        }

        private bool IsMovableNodes(TreeListNodes nodes)
        {
            foreach (TreeListNode childNode in nodes)
            {
                // Because && binds tighter than ||, this reads as a ServerNode with an OldParent
                // or a ServerGroupNode with an OldParent; other node types do not count, but their
                // children are still searched.
                if (childNode.Tag is ServerNode && (childNode.Tag as ServerNode).OldParent != null ||
                    childNode.Tag is ServerGroupNode && (childNode.Tag as ServerGroupNode).OldParent != null)
                {
                    return true;
                }

                if (childNode.Nodes.Count > 0 && IsMovableNodes(childNode.Nodes))
                {
                    return true;
                }
            }

            return false;
        }

        private void m_fromTree_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            // With no focused node the button stays enabled, and MoveTo then reports that the node
            // cannot be moved.
            if (e.Node == null)
            {
                btnTo.Enabled = true;
                return;
            }
            // Only servers and groups can be moved one at a time; root nodes leave the button
            // disabled.
            btnTo.Enabled = (e.Node.Tag is ServerNode ||
                e.Node.Tag is ServerGroupNode);
        }

        private void m_toTree_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            if (e.Node == null)
            {
                btnFrom.Enabled = true;
                return;
            }
            // Only nodes that carry an OldParent can move back.
            btnFrom.Enabled = (e.Node.Tag is BaseNode && (e.Node.Tag as BaseNode).OldParent != null);
        }

        private void m_fromTree_DoubleClick(object sender, EventArgs e)
        {
            // MousePosition is in screen coordinates, so it is converted to the tree's client
            // coordinates before the hit test finds the node under the pointer.
            Point p = m_fromTree.PointToClient(Control.MousePosition);
            TreeListNode node = m_fromTree.CalcHitInfo(p).Node;
            if (node != null)
            {
                // A double-click moves only non-top-level servers, not groups, and the source node
                // is removed once MoveTo succeeds.
                if (node.ParentNode != null && node.Tag is ServerNode && MoveTo(node, GetDestinationNode()))
                    node.ParentNode.Nodes.Remove(node);
            }
        }

        private void m_toTree_DoubleClick(object sender, EventArgs e)
        {
            Point p = m_toTree.PointToClient(Control.MousePosition);
            TreeListNode node = m_toTree.CalcHitInfo(p).Node;

            if (node != null)
            {
                // Same rules as btnFrom: not the top node and only with an OldParent, and the node
                // is rebuilt in the source before it leaves the destination.
                if (node.ParentNode != null && (node.Tag as BaseNode).OldParent != null)
                {
                    MoveFrom(node);
                    node.ParentNode.Nodes.Remove(node);
                }
            }
        }
    }
}
