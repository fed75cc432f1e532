/*
 * Builds a tree of wizard nodes in which each node owns a lazily created child list, and all nodes
 * of one tree share one ID-to-node map and one ID source, both reached by walking up the parent
 * chain. Adding or inserting a child first detaches it from any previous parent. It then gives the
 * child a new ID when it has none or no parent, links it, and registers it in the shared map.
 * Removing or clearing does the reverse. Because the map and the IDs come through the parent, a
 * node needs a parent, or a subclass override of those members, before it can take children. Each
 * node also carries display data and can search a Windows Forms node collection for a match of the
 * same type and text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Quest.Toad.Controls;
using Quest.Toad.Grouping;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL
{
    [Serializable]
    internal class BaseNode
    {
        public const int RootNodeID = 0;

        /// <summary>
        /// -1 means no ID yet; OnAdd replaces any negative ID with one from TakeNewID.
        /// </summary>
        private int                   _id = -1;
        private BaseNode              _parentNode;
        /// <summary>
        /// The Lazy object is made on first access through ChildrenInternal, but the list itself is
        /// made only on the first Value read, so nodes that never get children hold no list.
        /// </summary>
        private Lazy<List <BaseNode>> _lzlstChildren;
        protected bool                m_canMove = true;

        private int imageIndex = -1;
        private int selectedImageIndex = -1;
        private string _sText = string.Empty;

        public BaseNode ParentNode
        {
            get { return _parentNode;  }
            private set { _parentNode = value; }
        }

        private Lazy <List <BaseNode>> ChildrenInternal
        {
            // Passing false makes the Lazy not thread-safe, so the list is built on the first
            // Value read without any locking.
            get { return _lzlstChildren ?? (_lzlstChildren = new Lazy <List <BaseNode>>(false)); }
        }

        public IEnumerable<BaseNode> Children
        {
            get
            {
                // Checks IsValueCreated so that reading the children or the count never creates
                // the list.
                ICollection<BaseNode> result = ChildrenInternal.IsValueCreated ?
                                                                            ChildrenInternal.Value :
                                                                            Enumerable.Empty <BaseNode> () as ICollection <BaseNode>;
                return result;
            }
        }

        public int ChildrenCount
        {
            get
            {
                int result = 0;
                if (ChildrenInternal.IsValueCreated)
                {
                    result = ChildrenInternal.Value.Count;
                }

                return result;
            }
        }

        protected virtual SortedList <int, BaseNode> HierarchyNodes
        {
            // Walks up to the ancestor that supplies the shared map; on a node with no parent and
            // no override this throws NullReferenceException.
            get { return _parentNode.HierarchyNodes; }
        }
      
        public object LinkedObjectInternal { get; set; }

        public virtual int ID
        {
            get { return _id; }
            private set { _id = value; }
        }

        private Node     _connNode;

        public Node ConnNode
        {
            get
            {
              return _connNode;
            }
            set
            {
                _connNode = value;
            }
        }

        public int ImageIndex
        {
            get { return imageIndex; }
            set { imageIndex = value; }
        }

        public int SelectedImageIndex
        {
            get { return selectedImageIndex; }
            set { selectedImageIndex = value; }
        }

        public string Text
        {
            get { return _sText; }
            set { _sText = value; }
        }

        public virtual string ToolTip
        {
            get { return _sText; }
        }

        public virtual bool CanMove
        {
            get { return m_canMove; }
            set { m_canMove = value; }
        }

        BaseNode oldParent;
        public BaseNode OldParent
        {
            get { return oldParent; }
            set { oldParent = value; }
        } 

        protected BaseNode()
        { }

        public BaseNode(string sText)
        {
            _sText = sText;
        }

        /// <summary>
        /// A child that already has a parent is moved and keeps its ID, while a node with ID -1, or
        /// one detached by RemoveChild, gets a fresh ID.
        /// </summary>
        public int AddChild(BaseNode baseNode)
        {
            if (baseNode is RootNode)
            {
                throw new InvalidOperationException(string.Format("Root node: '{0}' can't be added as child one", baseNode));
            }

            LeaveOldParent(baseNode);
            ChildrenInternal.Value.Add(baseNode);
            OnAdd(baseNode);

            return baseNode.ID;
        }

        /// <summary>
        /// nIndex follows List.Insert rules and must be from 0 to ChildrenCount inclusive, so
        /// inserting at ChildrenCount appends.
        /// </summary>
        public int InsertChild(int nIndex, BaseNode baseNode)
        {
            if (baseNode is RootNode)
            {
                throw new InvalidOperationException(string.Format("Root node: '{0}' can't be inserted as child one", baseNode));
            }

            LeaveOldParent(baseNode);
            ChildrenInternal.Value.Insert(nIndex, baseNode);
            OnAdd(baseNode);

            return baseNode.ID;
        }

        /// <summary>
        /// A node moved directly from one parent to another leaves the old parent's child list and
        /// ID map first; it keeps its parent reference, so OnAdd keeps its ID.
        /// </summary>
        private static void LeaveOldParent(BaseNode baseNode)
        {
            if (baseNode.ParentNode != null)
            {
                baseNode.ParentNode.ChildrenInternal.Value.Remove(baseNode);
                baseNode.ParentNode.HierarchyNodes.Remove(baseNode.ID);
            }
        }

        private void OnAdd(BaseNode baseNode)
        {
            if (baseNode.ID < 0 ||
                baseNode.ParentNode == null)
            {
                baseNode.ID = TakeNewID();
            }
            baseNode.ParentNode = this;
            // SortedList.Add throws if the ID is already registered in the hierarchy; a moved
            // node's ID was taken out by LeaveOldParent.
            HierarchyNodes.Add(baseNode.ID, baseNode);
        }

        /// <summary>
        /// Clears the parent link and drops the ID from the map even when the node was not in this
        /// list, returning false in that case; once unlinked, adding the node again gives it a new
        /// ID.
        /// </summary>
        public bool RemoveChild(BaseNode baseNode)
        {
            bool result = ChildrenInternal.Value.Remove(baseNode);
            baseNode.ParentNode = null;
            HierarchyNodes.Remove(baseNode.ID);
            return result;
        }

        /// <summary>
        /// Works depth-first, clearing descendants while every parent link is still in place,
        /// because each child reaches the shared map through its parent; unlinking the children
        /// first would make their own clearing hit a null parent.
        /// </summary>
        public void ClearChildren()
        {
            if (ChildrenInternal.IsValueCreated)
            {
                BaseNode[] arrBaseChildren = ChildrenInternal.Value.ToArray(); 
                //clear children
                for (int ii = 0; ii < arrBaseChildren.Length; ii++)
                {
                    arrBaseChildren[ii].ClearChildren();
                }

                ChildrenInternal.Value.Clear();

                for (int ii = 0; ii < arrBaseChildren.Length; ii++)
                {
                    arrBaseChildren[ii].ParentNode = null;
                    HierarchyNodes.Remove(arrBaseChildren[ii].ID);
                }
            }
        }

        /// <summary>
        /// Searches coll and all nested nodes recursively for a node with the same runtime type
        /// name whose trimmed text matches case-insensitively in the current culture, so " Sales "
        /// matches "sales".
        /// </summary>
        public virtual bool ContainsInConnection(TreeNodeCollection coll, TreeNode node)
        {
            foreach (TreeNode parentNode in coll)
            {
                string sTypeExistingNode = parentNode.GetType().Name;
                string sTypeNode = node.GetType().Name;

                if ((sTypeExistingNode == sTypeNode) &&
                    parentNode.Text.Trim().Equals(node.Text.Trim(), StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
                else if (ContainsInConnection(parentNode.Nodes, node))
                {
                    return true;
                }
            }

            return false;
        }

        public BaseNode FindHierarchyNodeByID(int nNodeID)
        {
            // The SortedList indexer throws KeyNotFoundException for an ID that is not in the
            // shared map.
            return HierarchyNodes[nNodeID];
        }

        protected virtual int TakeNewID()
        {
            // Delegated up the parent chain; a node with no parent and no override throws
            // NullReferenceException here.
            return _parentNode.TakeNewID();
        }

        public virtual string ToStringType()
        {
            return "Base Node";
        }
    }
}
