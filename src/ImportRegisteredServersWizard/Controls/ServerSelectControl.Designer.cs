namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.Controls
{
    partial class ServerSelectControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerSelectControl));
            this.m_imageList = new System.Windows.Forms.ImageList(this.components);
            this.btnTo = new DevExpress.XtraEditors.SimpleButton();
            this.btnToAll = new DevExpress.XtraEditors.SimpleButton();
            this.btnFromAll = new DevExpress.XtraEditors.SimpleButton();
            this.btnFrom = new DevExpress.XtraEditors.SimpleButton();
            this.collapsibleSplitter = new NJFLib.Controls.CollapsibleSplitter();
            this.panelLeft = new System.Windows.Forms.Panel();
            this.m_fromTree = new Quest.Toad.TreeList.ToadTreeList();
            this.colName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.labelLeft = new System.Windows.Forms.Label();
            this.panelRight = new System.Windows.Forms.Panel();
            this.m_toTree = new Quest.Toad.TreeList.ToadTreeList();
            this.treeListColumn2 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.labelRight = new System.Windows.Forms.Label();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.panelControl3 = new DevExpress.XtraEditors.PanelControl();
            this.panelControl4 = new DevExpress.XtraEditors.PanelControl();
            this.panelLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_fromTree)).BeginInit();
            this.panelRight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_toTree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).BeginInit();
            this.panelControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl4)).BeginInit();
            this.panelControl4.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_imageList
            // 
            this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
            this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imageList.Images.SetKeyName(0, "");
            this.m_imageList.Images.SetKeyName(1, "");
            this.m_imageList.Images.SetKeyName(2, "");
            this.m_imageList.Images.SetKeyName(3, "");
            // 
            // btnTo
            // 
            resources.ApplyResources(this.btnTo, "btnTo");
            this.helpTopicProvider.SetHelpFile(this.btnTo, "");
            this.helpTopicProvider.SetHelpTopic(this.btnTo, "");
            this.btnTo.Name = "btnTo";
            this.btnTo.Click += new System.EventHandler(this.btnTo_Click);
            // 
            // btnToAll
            // 
            resources.ApplyResources(this.btnToAll, "btnToAll");
            this.helpTopicProvider.SetHelpFile(this.btnToAll, "");
            this.helpTopicProvider.SetHelpTopic(this.btnToAll, "");
            this.btnToAll.Name = "btnToAll";
            this.btnToAll.Click += new System.EventHandler(this.btnToAll_Click);
            // 
            // btnFromAll
            // 
            resources.ApplyResources(this.btnFromAll, "btnFromAll");
            this.helpTopicProvider.SetHelpFile(this.btnFromAll, "");
            this.helpTopicProvider.SetHelpTopic(this.btnFromAll, "");
            this.btnFromAll.Name = "btnFromAll";
            this.btnFromAll.Click += new System.EventHandler(this.btnFromAll_Click);
            // 
            // btnFrom
            // 
            resources.ApplyResources(this.btnFrom, "btnFrom");
            this.helpTopicProvider.SetHelpFile(this.btnFrom, "");
            this.helpTopicProvider.SetHelpTopic(this.btnFrom, "");
            this.btnFrom.Name = "btnFrom";
            this.btnFrom.Click += new System.EventHandler(this.btnFrom_Click);
            // 
            // collapsibleSplitter
            // 
            this.collapsibleSplitter.AnimationDelay = 20;
            this.collapsibleSplitter.AnimationStep = 20;
            this.collapsibleSplitter.BorderStyle3D = System.Windows.Forms.Border3DStyle.Flat;
            this.collapsibleSplitter.ControlToHide = null;
            resources.ApplyResources(this.collapsibleSplitter, "collapsibleSplitter");
            this.collapsibleSplitter.ExpandParentForm = false;
            this.helpTopicProvider.SetHelpFile(this.collapsibleSplitter, "");
            this.helpTopicProvider.SetHelpTopic(this.collapsibleSplitter, "");
            this.collapsibleSplitter.HotColor = System.Drawing.Color.Lavender;
            this.collapsibleSplitter.Name = "collapsibleSplitter";
            this.collapsibleSplitter.TabStop = false;
            this.collapsibleSplitter.UseAnimations = false;
            this.collapsibleSplitter.VisualStyle = NJFLib.Controls.VisualStyles.XP;
            // 
            // panelLeft
            // 
            this.panelLeft.Controls.Add(this.panelControl2);
            resources.ApplyResources(this.panelLeft, "panelLeft");
            this.helpTopicProvider.SetHelpFile(this.panelLeft, "");
            this.helpTopicProvider.SetHelpTopic(this.panelLeft, "");
            this.panelLeft.Name = "panelLeft";
            // 
            // m_fromTree
            // 
            this.m_fromTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.colName});
            resources.ApplyResources(this.m_fromTree, "m_fromTree");
            this.helpTopicProvider.SetHelpFile(this.m_fromTree, "");
            this.helpTopicProvider.SetHelpTopic(this.m_fromTree, "");
            this.m_fromTree.Name = "m_fromTree";
            this.m_fromTree.OptionsBehavior.AllowIncrementalSearch = true;
            this.m_fromTree.OptionsBehavior.AutoNodeHeight = false;
            this.m_fromTree.OptionsMenu.EnableColumnMenu = false;
            this.m_fromTree.OptionsMenu.EnableFooterMenu = false;
            this.m_fromTree.OptionsPrint.UsePrintStyles = true;
            this.m_fromTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.m_fromTree.OptionsView.ShowColumns = false;
            this.m_fromTree.OptionsView.ShowHorzLines = false;
            this.m_fromTree.OptionsView.ShowIndicator = false;
            this.m_fromTree.OptionsView.ShowRoot = false;
            this.m_fromTree.OptionsView.ShowVertLines = false;
            this.m_fromTree.TreeLineStyle = DevExpress.XtraTreeList.LineStyle.None;
            this.m_fromTree.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.m_fromTree_FocusedNodeChanged);
            this.m_fromTree.DoubleClick += new System.EventHandler(this.m_fromTree_DoubleClick);
            // 
            // colName
            // 
            this.colName.FieldName = "Name";
            this.colName.Name = "colName";
            this.colName.OptionsColumn.AllowEdit = false;
            this.colName.OptionsColumn.AllowMove = false;
            this.colName.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.colName.OptionsColumn.ReadOnly = true;
            resources.ApplyResources(this.colName, "colName");
            // 
            // labelLeft
            // 
            resources.ApplyResources(this.labelLeft, "labelLeft");
            this.helpTopicProvider.SetHelpFile(this.labelLeft, "");
            this.helpTopicProvider.SetHelpTopic(this.labelLeft, "");
            this.labelLeft.Name = "labelLeft";
            // 
            // panelRight
            // 
            this.panelRight.Controls.Add(this.panelControl1);
            resources.ApplyResources(this.panelRight, "panelRight");
            this.helpTopicProvider.SetHelpFile(this.panelRight, "");
            this.helpTopicProvider.SetHelpTopic(this.panelRight, "");
            this.panelRight.Name = "panelRight";
            // 
            // m_toTree
            // 
            this.m_toTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn2});
            resources.ApplyResources(this.m_toTree, "m_toTree");
            this.helpTopicProvider.SetHelpFile(this.m_toTree, "");
            this.helpTopicProvider.SetHelpTopic(this.m_toTree, "");
            this.m_toTree.Name = "m_toTree";
            this.m_toTree.OptionsBehavior.AllowIncrementalSearch = true;
            this.m_toTree.OptionsBehavior.AutoNodeHeight = false;
            this.m_toTree.OptionsBehavior.AutoPopulateColumns = false;
            this.m_toTree.OptionsMenu.EnableColumnMenu = false;
            this.m_toTree.OptionsMenu.EnableFooterMenu = false;
            this.m_toTree.OptionsPrint.UsePrintStyles = true;
            this.m_toTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.m_toTree.OptionsView.ShowColumns = false;
            this.m_toTree.OptionsView.ShowHorzLines = false;
            this.m_toTree.OptionsView.ShowIndicator = false;
            this.m_toTree.OptionsView.ShowRoot = false;
            this.m_toTree.OptionsView.ShowVertLines = false;
            this.m_toTree.TreeLineStyle = DevExpress.XtraTreeList.LineStyle.None;
            this.m_toTree.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.m_toTree_FocusedNodeChanged);
            this.m_toTree.DoubleClick += new System.EventHandler(this.m_toTree_DoubleClick);
            // 
            // treeListColumn2
            // 
            this.treeListColumn2.FieldName = "Name";
            resources.ApplyResources(this.treeListColumn2, "treeListColumn2");
            this.treeListColumn2.Name = "treeListColumn2";
            this.treeListColumn2.OptionsColumn.AllowEdit = false;
            this.treeListColumn2.OptionsColumn.AllowMove = false;
            this.treeListColumn2.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumn2.OptionsColumn.AllowSize = false;
            this.treeListColumn2.OptionsColumn.ReadOnly = true;
            // 
            // labelRight
            // 
            resources.ApplyResources(this.labelRight, "labelRight");
            this.helpTopicProvider.SetHelpFile(this.labelRight, "");
            this.helpTopicProvider.SetHelpTopic(this.labelRight, "");
            this.labelRight.Name = "labelRight";
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.m_toTree);
            this.panelControl1.Controls.Add(this.panelControl4);
            this.panelControl1.Controls.Add(this.labelRight);
            resources.ApplyResources(this.panelControl1, "panelControl1");
            this.helpTopicProvider.SetHelpFile(this.panelControl1, "");
            this.helpTopicProvider.SetHelpTopic(this.panelControl1, "");
            this.panelControl1.Name = "panelControl1";
            // 
            // panelControl2
            // 
            this.panelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl2.Controls.Add(this.m_fromTree);
            this.panelControl2.Controls.Add(this.panelControl3);
            this.panelControl2.Controls.Add(this.labelLeft);
            resources.ApplyResources(this.panelControl2, "panelControl2");
            this.helpTopicProvider.SetHelpFile(this.panelControl2, "");
            this.helpTopicProvider.SetHelpTopic(this.panelControl2, "");
            this.panelControl2.Name = "panelControl2";
            // 
            // panelControl3
            // 
            this.panelControl3.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl3.Controls.Add(this.btnToAll);
            this.panelControl3.Controls.Add(this.btnTo);
            resources.ApplyResources(this.panelControl3, "panelControl3");
            this.helpTopicProvider.SetHelpFile(this.panelControl3, "");
            this.helpTopicProvider.SetHelpTopic(this.panelControl3, "");
            this.panelControl3.Name = "panelControl3";
            // 
            // panelControl4
            // 
            this.panelControl4.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl4.Controls.Add(this.btnFromAll);
            this.panelControl4.Controls.Add(this.btnFrom);
            resources.ApplyResources(this.panelControl4, "panelControl4");
            this.helpTopicProvider.SetHelpFile(this.panelControl4, "");
            this.helpTopicProvider.SetHelpTopic(this.panelControl4, "");
            this.panelControl4.Name = "panelControl4";
            // 
            // ServerSelectControl
            // 
            this.Controls.Add(this.panelLeft);
            this.Controls.Add(this.collapsibleSplitter);
            this.Controls.Add(this.panelRight);
            this.helpTopicProvider.SetHelpFile(this, "");
            this.helpTopicProvider.SetHelpTopic(this, "");
            this.MinimumSize = new System.Drawing.Size(386, 150);
            this.Name = "ServerSelectControl";
            resources.ApplyResources(this, "$this");
            this.panelLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_fromTree)).EndInit();
            this.panelRight.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_toTree)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).EndInit();
            this.panelControl3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl4)).EndInit();
            this.panelControl4.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.SimpleButton btnTo;
        private DevExpress.XtraEditors.SimpleButton btnFrom;
        private NJFLib.Controls.CollapsibleSplitter collapsibleSplitter;
        private System.Windows.Forms.Panel panelLeft;
        private System.Windows.Forms.Label labelLeft;
        private System.Windows.Forms.Panel panelRight;
        private System.Windows.Forms.Label labelRight;
        private DevExpress.XtraEditors.SimpleButton btnToAll;
        private DevExpress.XtraEditors.SimpleButton btnFromAll;
        private Quest.Toad.TreeList.ToadTreeList m_fromTree;
        private DevExpress.XtraTreeList.Columns.TreeListColumn colName;
        private Quest.Toad.TreeList.ToadTreeList m_toTree;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn2;
        private System.Windows.Forms.ImageList m_imageList;
        private DevExpress.XtraEditors.PanelControl panelControl2;
        private DevExpress.XtraEditors.PanelControl panelControl3;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.PanelControl panelControl4;
    }
}
