/*
 * Root of the wizard's node tree: it owns the id registry and the id counter for the whole tree,
 * and it checks for duplicate entries among sibling nodes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL
{
    [Serializable]
    internal sealed class RootNode : BaseNode
    {
        private int _nLastID;
        private SortedList<int, BaseNode> _slstnNodes;

        public RootNode()
        {
            ImageIndex = 69;
            SelectedImageIndex = 69;
            m_canMove = false;
        }

        public RootNode(string Text) : base(Text)
        {
            ImageIndex = 69;
            SelectedImageIndex = 69;
            m_canMove = false;
        }

        /// <summary>
        /// Created on first use, with the root itself registered under RootNodeID.
        /// </summary>
        protected override SortedList<int, BaseNode> HierarchyNodes
        {
            get
            {
                if (_slstnNodes == null)
                {
                    _slstnNodes = new SortedList<int, BaseNode>(64);
                    _slstnNodes[RootNodeID] = this;
                }
                return _slstnNodes;
            }
        }

        public override int ID
        {
            get { return RootNodeID; }
        }

        protected override int TakeNewID()
        {
            // Pre-increment from 0, so the first id handed out is 1.
            return ++_nLastID;
        }

        public override string ToStringType()
        {
            return "Root Node";
        }

        /// <summary>
        /// True when any item in coll has the same trimmed text, compared without case, and the
        /// same runtime type name as node.
        /// </summary>
        public override bool ContainsInConnection(TreeNodeCollection coll, TreeNode node)
        {
            foreach (BaseNode item in coll)
            {
                if (item.Text.Trim().Equals(node.Text.Trim(), StringComparison.CurrentCultureIgnoreCase)
                    && item.GetType().Name == node.GetType().Name)
                    return true;
            }
            return false;
        }
    }
}
