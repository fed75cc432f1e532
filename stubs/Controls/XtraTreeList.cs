// Stand-in for the third-party control library: the tree list (namespaces DevExpress.XtraTreeList,
// .Columns, .Nodes) over a WinForms TreeView. A node keeps one value per column and shows its
// non-empty values as one text; a header line above the tree shows the column captions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Columns
{
	/// <summary>
	/// These column options are only stored; none of them changes what this stub allows, unlike
	/// DevExpress, which applies them.
	/// </summary>
	public class TreeListOptionsColumn
	{
		public bool AllowEdit { get; set; } = true;
		public bool AllowMove { get; set; } = true;
		public bool AllowMoveToCustomizationForm { get; set; } = true;
		public bool AllowSize { get; set; } = true;
		public bool AllowSort { get; set; } = true;
		public bool ReadOnly { get; set; }
		public bool ShowInCustomizationForm { get; set; } = true;
	}

	public class TreeListColumn
	{
		private string caption;
		internal TreeList Tree;

		public string Caption { get { return caption; } set { caption = value; Tree?.UpdateView(); } }
		public string FieldName { get; set; }
		public string Name { get; set; }
		public int Width { get; set; } = 75;
		/// <summary>
		/// A column starts visible here. In DevExpress, a column created in code stays hidden until
		/// Visible is set to true.
		/// </summary>
		public bool Visible { get; set; } = true;
		public int VisibleIndex { get; set; }
		public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
	}

	public class TreeListColumnCollection : Collection<TreeListColumn>
	{
		private readonly TreeList tree;
		internal TreeListColumnCollection(TreeList tree) { this.tree = tree; }

		public void AddRange(TreeListColumn[] columns) { foreach (var c in columns) Add(c); }

		protected override void InsertItem(int index, TreeListColumn item)
		{
			item.Tree = tree;
			base.InsertItem(index, item);
			tree.UpdateView();
		}
	}
}

namespace DevExpress.XtraTreeList.Nodes
{
	public class TreeListNode
	{
		private readonly TreeList tree;
		private readonly List<object> values = new List<object>();
		internal readonly TreeNode TreeNode = new TreeNode();

		// nodeData: the column values as an array, or a single value for the first column.
		internal TreeListNode(TreeList tree, object nodeData)
		{
			this.tree = tree;
			Id = tree.NewId();
			TreeNode.Tag = this;
			Nodes = new TreeListNodes(tree, TreeNode.Nodes);
			if (nodeData is object[] data)
				values.AddRange(data);
			else if (nodeData != null)
				values.Add(nodeData);
			UpdateText();
		}

		public int Id { get; }
		public object Tag { get; set; }
		public TreeListNodes Nodes { get; }
		public TreeListNode ParentNode { get { return TreeNode.Parent?.Tag as TreeListNode; } }
		public int ImageIndex { get { return TreeNode.ImageIndex; } set { TreeNode.ImageIndex = value; } }
		public int SelectImageIndex { get { return TreeNode.SelectedImageIndex; } set { TreeNode.SelectedImageIndex = value; } }
		/// <summary>
		/// Only stored; this stub draws no state image for the node.
		/// </summary>
		public int StateImageIndex { get; set; }

		public bool Expanded
		{
			get { return TreeNode.IsExpanded; }
			set { if (value) TreeNode.Expand(); else TreeNode.Collapse(); }
		}

		public bool Selected
		{
			get { return tree.FocusedNode == this; }
			set { if (value) tree.FocusedNode = this; else if (Selected) tree.FocusedNode = null; }
		}

		public void ExpandAll() { TreeNode.ExpandAll(); }

		public object this[object column] { get { return GetValue(column); } set { SetValue(column, value); } }

		public object GetValue(object column)
		{
			int i = tree.ColumnIndex(column);
			return i >= 0 && i < values.Count ? values[i] : null;
		}

		public void SetValue(object column, object value)
		{
			int i = tree.ColumnIndex(column);
			if (i < 0)
				return;
			while (values.Count <= i)
				values.Add(null);
			values[i] = value;
			UpdateText();
		}

		private void UpdateText()
		{
			TreeNode.Text = string.Join("   ", values.Where(v => v != null && v.ToString().Length > 0));
		}
	}

	public class TreeListNodes : IEnumerable<TreeListNode>
	{
		private readonly TreeList tree;
		private readonly TreeNodeCollection items;

		internal TreeListNodes(TreeList tree, TreeNodeCollection items)
		{
			this.tree = tree;
			this.items = items;
		}

		public int Count { get { return items.Count; } }
		public TreeListNode this[int index] { get { return (TreeListNode)items[index].Tag; } }

		public TreeListNode Add(object nodeData)
		{
			var node = new TreeListNode(tree, nodeData);
			items.Add(node.TreeNode);
			tree.CheckFocus();
			return node;
		}

		public int IndexOf(TreeListNode node) { return node == null ? -1 : items.IndexOf(node.TreeNode); }

		public void Remove(TreeListNode node)
		{
			if (node == null)
				return;
			items.Remove(node.TreeNode);
			tree.CheckFocus();
		}

		public void Clear()
		{
			items.Clear();
			tree.CheckFocus();
		}

		// A copy, so the loop may remove nodes.
		public IEnumerator<TreeListNode> GetEnumerator()
		{
			return items.Cast<TreeNode>().Select(t => (TreeListNode)t.Tag).ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}

namespace DevExpress.XtraTreeList
{
	public enum LineStyle { None, Solid }

	/// <summary>
	/// Like the print, selection and menu options below, these behavior options are only stored and
	/// change nothing in this stub's tree. DevExpress applies them.
	/// </summary>
	public class TreeListOptionsBehavior
	{
		public bool AllowExpandOnDblClick { get; set; } = true;
		public bool AllowIncrementalSearch { get; set; }
		public bool AutoNodeHeight { get; set; } = true;
		public bool AutoPopulateColumns { get; set; } = true;
		public bool Editable { get; set; } = true;
	}

	public class TreeListOptionsPrint
	{
		public bool UsePrintStyles { get; set; }
	}

	public class TreeListOptionsSelection
	{
		public bool EnableAppearanceFocusedCell { get; set; } = true;
	}

	public class TreeListOptionsMenu
	{
		public bool EnableColumnMenu { get; set; } = true;
		public bool EnableFooterMenu { get; set; } = true;
	}

	public class TreeListOptionsView
	{
		private readonly Action changed;
		private bool showColumns = true, showRoot = true;
		internal TreeListOptionsView(Action changed) { this.changed = changed; }
		public bool AutoWidth { get; set; } = true;
		public bool ShowIndicator { get; set; } = true;
		public bool ShowHorzLines { get; set; } = true;
		public bool ShowVertLines { get; set; } = true;
		public bool ShowColumns { get { return showColumns; } set { showColumns = value; changed(); } }
		public bool ShowRoot { get { return showRoot; } set { showRoot = value; changed(); } }
	}

	public class TreeListHitInfo
	{
		internal TreeListHitInfo(TreeListNode node) { Node = node; }
		public TreeListNode Node { get; }
	}

	public class NodeEventArgs : EventArgs
	{
		public NodeEventArgs(TreeListNode node) { Node = node; }
		public TreeListNode Node { get; }
	}

	public delegate void NodeEventHandler(object sender, NodeEventArgs e);

	public class FocusedNodeChangedEventArgs : NodeEventArgs
	{
		public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) : base(node) { OldNode = oldNode; }
		public TreeListNode OldNode { get; }
	}

	public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

	public class TreeListMultiSelection
	{
		private readonly TreeList tree;
		internal TreeListMultiSelection(TreeList tree) { this.tree = tree; }
		/// <summary>
		/// Adding a node moves the focus to it and drops any earlier selection. In DevExpress,
		/// Selection.Add adds the node to the selected set and leaves the focus alone.
		/// </summary>
		public void Add(TreeListNode node) { tree.FocusedNode = node; }
	}

	/// <summary>
	/// One focused (selected) node, which is the TreeView's selected node. A tree that has nodes
	/// always has a focused one: the first node added, or another when the focused one is removed.
	/// </summary>
	public class TreeList : UserControl, ISupportInitialize
	{
		private readonly TreeView view = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
		private readonly Label header = new Label { Dock = DockStyle.Top, Height = 20, BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleLeft };
		private TreeListNode focused;
		private int lastId;
		private ImageList selectImages, stateImages;
		private LineStyle lineStyle = LineStyle.Solid;

		public TreeList()
		{
			Controls.Add(view);
			Controls.Add(header);
			Nodes = new TreeListNodes(this, view.Nodes);
			Columns = new TreeListColumnCollection(this);
			OptionsView = new TreeListOptionsView(UpdateView);
			Selection = new TreeListMultiSelection(this);
			view.AfterSelect += (s, e) => SetFocused(e.Node?.Tag as TreeListNode);
			view.AfterExpand += (s, e) => AfterExpand?.Invoke(this, new NodeEventArgs(e.Node.Tag as TreeListNode));
			view.AfterCollapse += (s, e) => AfterCollapse?.Invoke(this, new NodeEventArgs(e.Node.Tag as TreeListNode));
			view.DoubleClick += (s, e) => OnDoubleClick(e);
			view.KeyDown += (s, e) => OnKeyDown(e);
			view.MouseMove += (s, e) => ToolTipController?.Process(this, PointToClient(view.PointToScreen(e.Location)));
			UpdateView();
		}

		public TreeListNodes Nodes { get; }
		public TreeListColumnCollection Columns { get; }
		public TreeListMultiSelection Selection { get; }
		public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
		public TreeListOptionsPrint OptionsPrint { get; } = new TreeListOptionsPrint();
		public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
		public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
		public TreeListOptionsView OptionsView { get; }
		public ToolTipController ToolTipController { get; set; }
		public LineStyle TreeLineStyle { get { return lineStyle; } set { lineStyle = value; UpdateView(); } }
		public ImageList SelectImageList { get { return selectImages; } set { selectImages = value; UpdateView(); } }
		public ImageList StateImageList { get { return stateImages; } set { stateImages = value; UpdateView(); } }

		public event FocusedNodeChangedEventHandler FocusedNodeChanged;
		public event NodeEventHandler AfterExpand;
		public event NodeEventHandler AfterCollapse;

		public TreeListNode FocusedNode
		{
			get { return focused; }
			set
			{
				view.SelectedNode = value?.TreeNode;
				SetFocused(value);
			}
		}

		public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
		{
			return (parentNode == null ? Nodes : parentNode.Nodes).Add(nodeData);
		}

		public TreeListNode AppendNode(object nodeData, int parentNodeId, int imageIndex, int selectImageIndex, int stateImageIndex)
		{
			var node = AppendNode(nodeData, AllNodes(Nodes).FirstOrDefault(n => n.Id == parentNodeId));
			node.ImageIndex = imageIndex;
			node.SelectImageIndex = selectImageIndex;
			node.StateImageIndex = stateImageIndex;
			return node;
		}

		public TreeListNode FindNodeByFieldValue(string fieldName, object value)
		{
			var column = Columns.FirstOrDefault(c => c.FieldName == fieldName);
			return column == null ? null : AllNodes(Nodes).FirstOrDefault(n => Equals(n.GetValue(column), value));
		}

		public TreeListHitInfo CalcHitInfo(Point point)
		{
			var node = view.GetNodeAt(view.PointToClient(PointToScreen(point)));
			return new TreeListHitInfo(node?.Tag as TreeListNode);
		}

		public void ClearNodes() { Nodes.Clear(); }
		public void ExpandAll() { view.ExpandAll(); }
		public void BeginUpdate() { view.BeginUpdate(); }
		public void EndUpdate() { view.EndUpdate(); }
		/// <summary>
		/// Does nothing, so layout is not deferred during initialization. Only EndInit refreshes
		/// the header and lines.
		/// </summary>
		public void BeginInit() { }
		public void EndInit() { UpdateView(); }

		internal int NewId() { return lastId++; }

		internal int ColumnIndex(object column)
		{
			if (column is int i)
				return i;
			if (column is TreeListColumn c)
				return Columns.IndexOf(c);
			var name = column as string;
			return Columns.ToList().FindIndex(x => x.FieldName == name);
		}

		internal void UpdateView()
		{
			header.Visible = OptionsView.ShowColumns;
			header.Text = string.Join(" | ", Columns.Where(c => c.Visible).Select(c => c.Caption));
			view.ShowRootLines = OptionsView.ShowRoot;
			view.ShowLines = lineStyle != LineStyle.None;
			view.ImageList = stateImages ?? selectImages;
		}

		// After nodes are added or removed: a removed focused node passes the focus on, and a tree
		// without a focused node focuses its first node.
		internal void CheckFocus()
		{
			if (focused != null && !InTree(focused))
			{
				var selected = view.SelectedNode?.Tag as TreeListNode;
				FocusedNode = selected != null && InTree(selected) ? selected : (Nodes.Count > 0 ? Nodes[0] : null);
			}
			else if (focused == null && Nodes.Count > 0)
				FocusedNode = Nodes[0];
		}

		private bool InTree(TreeListNode node)
		{
			var t = node.TreeNode;
			while (t.Parent != null)
				t = t.Parent;
			return view.Nodes.Contains(t);
		}

		private void SetFocused(TreeListNode node)
		{
			if (node == focused)
				return;
			var old = focused;
			focused = node;
			FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, node));
		}

		private static IEnumerable<TreeListNode> AllNodes(TreeListNodes nodes)
		{
			foreach (var n in nodes)
			{
				yield return n;
				foreach (var c in AllNodes(n.Nodes))
					yield return c;
			}
		}
	}
}
