/*
 * Modal dialog that looks for SQL Server hosts, optionally within a chosen domain, and lists them
 * so the user can pick one, whose name is then read from SelectedServer. The constructor calls
 * beginLoad, which starts a worker thread; initSearch gets the host list and hands it to loadList
 * through Global.Invoke, then starts SqlInstancesEnumerator. The enumerator's found and not-found
 * events, and each host's Changed event, only queue data under lock(this). A repeating refresh
 * timer drains those queues into the tree through refreshList. A one-shot stop timer, closing the
 * form or changing the domain calls endLoad, which stops everything, drains the queues once more
 * and nulls them so late events are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Threading;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using Quest.Toad.TreeList;
using Quest.Toad.Gui;
using Quest.Toad.Gui.Confirmations;
using Quest.Toad.Util;

namespace Quest.Toad.SqlServer.NetworkUtils
{
	/// <summary>
	/// Dialog
	/// </summary>
	public sealed class ServersEnumDialog : BaseForm
	{
        private PictureEdit m_pictureBox;
        private LabelControl label1;
        private SimpleButton btnCancel;
        private SimpleButton btnOK;
        private LabelControl m_lblInfo;
        private LabelControl label2;
        private PictureEdit m_pictureBoxStop;
        private LinkLabel m_lnkDomain;
        private LabelControl m_lblDomain;
        /// <summary>
        /// Columns bind by FieldName: Name, ipAddress, Description and Version, in the order set in
        /// InitializeComponent.
        /// </summary>
        private ToadTreeList m_treeList;
        private TreeListColumn m_columnIPAddress;
        private TreeListColumn m_columnDesc;
        private TreeListColumn m_columnVersion;
        private TreeListColumn m_columnName;

        private System.ComponentModel.Container components;

        /// <summary>
        /// Timer intervals in milliseconds; static, so every instance of the dialog shares them.
        /// </summary>
        private static int c_firstRefreshInterval = 200;
        private static int c_refreshInterval = 1000;
        /// <summary>
        /// Read through SearchInterval; beginRefresh uses it as the stop timer's interval, so a
        /// change only affects searches started afterwards.
        /// </summary>
        private static int c_searchInterval = 30000;

        private Thread m_startThread;
        /// <summary>
        /// Hand-off from the search thread to loadList; loadList nulls it once the rows are built.
        /// </summary>
        private ServerInfo[] m_servers;
        /// <summary>
        /// Used as a set: each ServerInfo that raised Changed is stored under itself, so repeated
        /// changes collapse to one entry.
        /// </summary>
        private Hashtable m_serversChanged;
        /// <summary>
        /// Queues filled by enumerator callbacks and emptied by refreshList, all under lock(this);
        /// null outside an active search, which makes the handlers drop events.
        /// </summary>
        private List<InstanceEnumEventArgs> m_serversFound;
        private List<InstanceEnumEventArgs> m_serversNotFound;

        private SqlInstancesEnumerator m_loader;
        private System.Timers.Timer m_timerStop;
        private System.Timers.Timer m_timerRefresh;

        private string m_domainName = string.Empty;
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public ServersEnumDialog()
		{
			// Hooks are added after InitializeComponent because the tree list must exist first;
			// the search starts right away, from the constructor.
			InitializeComponent();
                       

            m_lblDomain.Text = string.Empty;

            m_treeList.DoubleClick += new EventHandler(m_treeList_DoubleClick);
            m_treeList.KeyDown += new KeyEventHandler(m_treeList_KeyDown);

			// Search starts before the form is shown, so the list may already hold results when it
			// first appears.
			beginLoad();
		}
		#endregion

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServersEnumDialog));
            this.m_pictureBox = new DevExpress.XtraEditors.PictureEdit();
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.btnOK = new DevExpress.XtraEditors.SimpleButton();
            this.m_lblInfo = new DevExpress.XtraEditors.LabelControl();
            this.label2 = new DevExpress.XtraEditors.LabelControl();
            this.m_pictureBoxStop = new DevExpress.XtraEditors.PictureEdit();
            this.m_lnkDomain = new System.Windows.Forms.LinkLabel();
            this.m_lblDomain = new DevExpress.XtraEditors.LabelControl();
            this.m_treeList = new Quest.Toad.TreeList.ToadTreeList();
            this.m_columnName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.m_columnIPAddress = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.m_columnDesc = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.m_columnVersion = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxStop.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_treeList)).BeginInit();
            this.SuspendLayout();
            // 
            // toolTip
            // 
            this.globalImageListManager.SetGlobalImages(this.toolTip, null);
            // 
            // m_pictureBox
            // 
            resources.ApplyResources(this.m_pictureBox, "m_pictureBox");
            this.helpTopicProvider.SetHelpFile(this.m_pictureBox, null);
            this.helpTopicProvider.SetHelpTopic(this.m_pictureBox, null);
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.Properties.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("m_pictureBox.Properties.Appearance.BackColor")));
            this.m_pictureBox.Properties.Appearance.Options.UseBackColor = true;
            this.m_pictureBox.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.helpTopicProvider.SetHelpFile(this.label1, null);
            this.helpTopicProvider.SetHelpTopic(this.label1, null);
            this.label1.Name = "label1";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.globalImageListManager.SetGlobalImages(this.btnCancel, null);
            this.helpTopicProvider.SetHelpFile(this.btnCancel, null);
            this.helpTopicProvider.SetHelpTopic(this.btnCancel, null);
            this.btnCancel.Name = "btnCancel";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.globalImageListManager.SetGlobalImages(this.btnOK, null);
            this.helpTopicProvider.SetHelpFile(this.btnOK, null);
            this.helpTopicProvider.SetHelpTopic(this.btnOK, null);
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // m_lblInfo
            // 
            this.helpTopicProvider.SetHelpFile(this.m_lblInfo, null);
            this.helpTopicProvider.SetHelpTopic(this.m_lblInfo, null);
            resources.ApplyResources(this.m_lblInfo, "m_lblInfo");
            this.m_lblInfo.Name = "m_lblInfo";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.helpTopicProvider.SetHelpFile(this.label2, null);
            this.helpTopicProvider.SetHelpTopic(this.label2, null);
            this.label2.Name = "label2";
            // 
            // m_pictureBoxStop
            // 
            resources.ApplyResources(this.m_pictureBoxStop, "m_pictureBoxStop");
            this.helpTopicProvider.SetHelpFile(this.m_pictureBoxStop, null);
            this.helpTopicProvider.SetHelpTopic(this.m_pictureBoxStop, null);
            this.m_pictureBoxStop.Name = "m_pictureBoxStop";
            this.m_pictureBoxStop.Properties.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("m_pictureBoxStop.Properties.Appearance.BackColor")));
            this.m_pictureBoxStop.Properties.Appearance.Options.UseBackColor = true;
            this.m_pictureBoxStop.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            // 
            // m_lnkDomain
            // 
            resources.ApplyResources(this.m_lnkDomain, "m_lnkDomain");
            this.globalImageListManager.SetGlobalImages(this.m_lnkDomain, null);
            this.helpTopicProvider.SetHelpFile(this.m_lnkDomain, null);
            this.helpTopicProvider.SetHelpTopic(this.m_lnkDomain, null);
            this.m_lnkDomain.Name = "m_lnkDomain";
            this.m_lnkDomain.TabStop = true;
            this.m_lnkDomain.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_lnkDomain_LinkClicked);
            // 
            // m_lblDomain
            // 
            resources.ApplyResources(this.m_lblDomain, "m_lblDomain");
            this.helpTopicProvider.SetHelpFile(this.m_lblDomain, null);
            this.helpTopicProvider.SetHelpTopic(this.m_lblDomain, null);
            this.m_lblDomain.Name = "m_lblDomain";
            // 
            // m_treeList
            // 
            resources.ApplyResources(this.m_treeList, "m_treeList");
            this.m_treeList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.m_columnName,
            this.m_columnIPAddress,
            this.m_columnDesc,
            this.m_columnVersion});
            this.globalImageListManager.SetGlobalImages(this.m_treeList, null);
            this.helpTopicProvider.SetHelpFile(this.m_treeList, null);
            this.helpTopicProvider.SetHelpTopic(this.m_treeList, null);
            this.m_treeList.Name = "m_treeList";
            this.m_treeList.OptionsBehavior.AllowExpandOnDblClick = false;
            this.m_treeList.OptionsBehavior.AllowIncrementalSearch = true;
            this.m_treeList.OptionsBehavior.AutoNodeHeight = false;
            this.m_treeList.OptionsBehavior.Editable = false;
            this.m_treeList.OptionsPrint.UsePrintStyles = true;
            this.m_treeList.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.m_treeList.OptionsView.AutoWidth = false;
            this.m_treeList.OptionsView.ShowIndicator = false;
            this.m_treeList.TreeLineStyle = DevExpress.XtraTreeList.LineStyle.Solid;
            // 
            // m_columnName
            // 
            resources.ApplyResources(this.m_columnName, "m_columnName");
            this.m_columnName.FieldName = "Name";
            this.m_columnName.Name = "m_columnName";
            this.m_columnName.OptionsColumn.AllowEdit = false;
            this.m_columnName.OptionsColumn.AllowMove = false;
            this.m_columnName.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.m_columnName.OptionsColumn.ReadOnly = true;
            // 
            // m_columnIPAddress
            // 
            resources.ApplyResources(this.m_columnIPAddress, "m_columnIPAddress");
            this.m_columnIPAddress.FieldName = "ipAddress";
            this.m_columnIPAddress.Name = "m_columnIPAddress";
            this.m_columnIPAddress.OptionsColumn.AllowEdit = false;
            this.m_columnIPAddress.OptionsColumn.AllowMove = false;
            this.m_columnIPAddress.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.m_columnIPAddress.OptionsColumn.ReadOnly = true;
            // 
            // m_columnDesc
            // 
            resources.ApplyResources(this.m_columnDesc, "m_columnDesc");
            this.m_columnDesc.FieldName = "Description";
            this.m_columnDesc.Name = "m_columnDesc";
            this.m_columnDesc.OptionsColumn.AllowEdit = false;
            this.m_columnDesc.OptionsColumn.AllowMove = false;
            this.m_columnDesc.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.m_columnDesc.OptionsColumn.ReadOnly = true;
            // 
            // m_columnVersion
            // 
            resources.ApplyResources(this.m_columnVersion, "m_columnVersion");
            this.m_columnVersion.FieldName = "Version";
            this.m_columnVersion.Name = "m_columnVersion";
            this.m_columnVersion.OptionsColumn.AllowEdit = false;
            this.m_columnVersion.OptionsColumn.AllowMove = false;
            this.m_columnVersion.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.m_columnVersion.OptionsColumn.ReadOnly = true;
            // 
            // ServersEnumDialog
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.m_treeList);
            this.Controls.Add(this.m_lnkDomain);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_lblInfo);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_pictureBox);
            this.Controls.Add(this.m_pictureBoxStop);
            this.Controls.Add(this.m_lblDomain);
            this.helpTopicProvider.SetHelpFile(this, null);
            this.helpTopicProvider.SetHelpTopic(this, null);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServersEnumDialog";
            this.Closed += new System.EventHandler(this.ServersEnumDialog_Closed);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxStop.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_treeList)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        #region SearchInterval
        /// <summary>
        /// Gets or sets search interval 
        /// </summary>
        public static int SearchInterval
        {
            get { return c_searchInterval; }
            set
            {
                // Zero or negative input falls back to the default, e.g. setting -5 stores 30000.
                if (value <= 0)
                    value = 30000;
                c_searchInterval = value;
            }
        }
        #endregion

        #region SelectedServer
        /// <summary>
        /// Returns selected server
        /// </summary>
        public string SelectedServer
        {
            // Returns the focused row's Name cell; for an instance row this is the combined
            // "host\instance" text built in refreshList, e.g. "HOST1\INST".
            get { return (m_treeList.FocusedNode == null) ? string.Empty : m_treeList.FocusedNode.GetValue(m_columnName).ToString(); }
        }
        #endregion

        #region Load
        /// <summary>
        /// Resets the UI for a new search: OK is disabled and a single placeholder row is shown
        /// until loadList replaces it.
        /// </summary>
        private void beginLoad()
        {
            btnOK.Enabled = false;
            m_pictureBox.BringToFront();
            m_lblInfo.Text = Global.GetString(GetType(), "Active Servers:");

            m_treeList.Nodes.Clear();
            m_treeList.Nodes.Add(new string[] {Global.GetString(GetType(), "Search...")});

            // An empty domain leaves the label blank; otherwise it shows the localized prefix plus
            // the domain.
            if (string.IsNullOrEmpty(m_domainName))
                m_lblDomain.Text = string.Empty;
            else
                m_lblDomain.Text = Global.GetString(GetType(), "Domain: ") + m_domainName;

            // Host discovery runs off the UI thread; the field lets endLoad abort the thread if it
            // is still running.
            m_startThread = new Thread(initSearch);
            m_startThread.Start();
        }

        private void initSearch()
        {
            // Runs on m_startThread; may return null or an empty array, both of which lead
            // straight to endLoad.
            ServerInfo[] servers = ServerInfo.FindServers(ServerInfo.ServerType.SQLSERVER, m_domainName);

            m_servers = servers;

            // loadList runs even when nothing was found, so the placeholder row is cleared and the
            // count shows zero.
            Global.Invoke(new ThreadStart(loadList));

            if (servers != null && servers.Length > 0)
            {
                // The queues are created before the enumerator is started, so its first events
                // find them non-null; Changed events raised earlier are dropped by
                // server_Changed's null check.
                m_serversChanged = new Hashtable();
                m_serversFound = new List<InstanceEnumEventArgs>();
                m_serversNotFound = new List<InstanceEnumEventArgs>();


                Global.Invoke(new ThreadStart(beginRefresh));

                m_loader = new SqlInstancesEnumerator();
                m_loader.InstanceFound += new InstanceEnumEventHandler(m_loader_InstanceFound);
                m_loader.InstanceNotFound += new InstanceEnumEventHandler(m_loader_InstanceNotFound);
                // Passes the local copy, since loadList may already have nulled m_servers.
                m_loader.Start(servers);
            }
            else
                Global.Invoke(new ThreadStart(endLoad));

            // Cleared at the end so a later endLoad does not try to abort a thread that has
            // already finished.
            m_startThread = null;
        }

        private void beginRefresh()
        {
            // One-shot timer: first drain after 200 ms, then m_timerRefresh_Elapsed re-arms it at
            // 1000 ms.
            m_timerRefresh = new System.Timers.Timer(c_firstRefreshInterval);
            m_timerRefresh.AutoReset = false;
            m_timerRefresh.Elapsed += new ElapsedEventHandler(m_timerRefresh_Elapsed);
            m_timerRefresh.Start();

            // Also one-shot; when it fires the whole search is ended, 30000 ms after start by
            // default.
            m_timerStop = new System.Timers.Timer(c_searchInterval);
            m_timerStop.AutoReset = false;
            m_timerStop.Elapsed += new ElapsedEventHandler(m_timerStop_Elapsed);
            m_timerStop.Start();
        }

        /// <summary>
        /// Tears down in a fixed order: timers first so no new refresh is scheduled, then the
        /// thread and the enumerator, then one last refreshList to apply what was queued. Each step
        /// has its own try/catch so a failure in one does not skip the rest. A second call finds
        /// every field null; refreshList then returns early.
        /// </summary>
        private void endLoad()
        {
            if (m_timerStop != null)
            {
                try { m_timerStop.Close(); }
                catch { }
                m_timerStop = null;
            }

            if (m_timerRefresh != null)
            {
                try { m_timerRefresh.Close(); }
                catch { }
                m_timerRefresh = null;
            }

            if (m_startThread != null)
            {
                try { m_startThread.Abort(); }
                catch { }
                m_startThread = null;
            }

            if (m_loader != null)
            {
                try { m_loader.Stop(); }
                catch { }
                m_loader = null;
            }

            // Must run before the queues are nulled below, or results queued since the last tick
            // would be lost.
            try { refreshList(); }
            catch { }

            try
            {
                // With the queues null, every event handler returns without queuing, so callbacks
                // arriving after the stop are ignored.
                m_serversChanged = null;
                m_serversFound = null;
                m_serversNotFound = null;
                m_servers = null;

                m_pictureBoxStop.BringToFront();
            }
            catch { }
        }
        #endregion

        #region List
        /// <summary>
        /// Builds one row per host with Name, IP, comment and an empty version; the version is
        /// filled in later by refreshList.
        /// </summary>
        private void loadList()
        {
            lock (this)
            {
                m_treeList.BeginUpdate();
                try
                {
                    m_treeList.Nodes.Clear();

                    if (m_servers != null)
                    {
                        foreach (ServerInfo info in m_servers)
                        {
                            TreeListNode node = m_treeList.Nodes.Add(
                                new string[]{info.Name, Convert.ToString(info.IPAddress), 
                                                 info.Comment, string.Empty});
                            node.Tag = info;
                            // Each host's Changed event feeds m_serversChanged, which refreshList
                            // later uses to update IP and comment cells.
                            info.Changed+=new EventHandler(server_Changed);
                        }

                        // Selects the first row so OK and Enter have something to act on
                        // immediately.
                        if (m_treeList.Nodes.Count > 0)
                            m_treeList.Nodes[0].Selected = true;                        
                    }
                }
                finally
                {
                    m_treeList.EndUpdate();
                }

                SetInfoTextAndOkEnabled();
                m_servers = null;
            }
        }

        /// <summary>
        /// Shared by loadList and refreshList: the count label and OK's enabled state always follow
        /// the current row count.
        /// </summary>
        private void SetInfoTextAndOkEnabled()
        {
            string strInfo = Global.GetString(GetType(), "Active Servers: ({0} found)");
            m_lblInfo.Text = string.Format(strInfo, m_treeList.Nodes.Count);
            btnOK.Enabled = (m_treeList.Nodes.Count > 0);
        }

        /// <summary>
        /// Drains the three queues into the tree under the same lock the event handlers use.
        /// Returns at once when endLoad has nulled the queues or nothing is pending.
        /// </summary>
        private void refreshList()
        {
            lock (this)
            {
                if (m_serversChanged == null || m_serversFound == null || m_serversNotFound == null)
                    return;

                if (m_serversChanged.Count > 0 || m_serversFound.Count > 0 || m_serversNotFound.Count > 0)
                {
                    m_treeList.BeginUpdate();

                    try
                    {
                        if (m_serversFound.Count > 0)
                        {
                            // Walks backwards so RemoveAt(i) never shifts an entry that has not
                            // been read yet.
                            for (int i = m_serversFound.Count - 1; i >= 0; i--)
                            {
                                InstanceEnumEventArgs e = m_serversFound[i];
                                m_serversFound.RemoveAt(i);

                                // An event with an instance name adds a new "host\instance" row;
                                // one without only writes the version into the existing row whose
                                // Name equals the host name.
                                if (!string.IsNullOrEmpty(e.InstanceName))
                                {
                                    string name;
                                    if (!string.IsNullOrEmpty(e.InstanceName))
                                        name = e.ServerInfo.Name + "\\" + e.InstanceName;
                                    else
                                        name = e.ServerInfo.Name;

                                    TreeListNode node = m_treeList.Nodes.Add(
                                        new string[] { name, 
                                                   Convert.ToString(e.ServerInfo.IPAddress), 
                                                   e.ServerInfo.Comment, 
                                                   e.Version});
                                    node.Tag = e.ServerInfo;
                                }
                                else if (m_treeList.Nodes.Count > 0)
                                {
                                    TreeListNode node = m_treeList.FindNodeByFieldValue("Name",
                                            e.ServerInfo.Name);

                                    if (node != null)
                                    {
                                        node.SetValue(m_columnVersion, e.Version);
                                    }
                                }
                            }
                        }

                        // Removes the row whose Name matches the host. If it was selected,
                        // selection moves to the row that takes its index: with rows A, B, C and B
                        // selected, removing B at n = 1 selects C; if the last row is removed,
                        // nothing is selected.
                        if (m_serversNotFound.Count > 0)
                        {
                            for (int i = m_serversNotFound.Count - 1; i >= 0; i--)
                            {
                                InstanceEnumEventArgs e = m_serversNotFound[i];
                                m_serversNotFound.RemoveAt(i);

                                if (m_treeList.Nodes.Count > 0)
                                {
                                    TreeListNode node = m_treeList.FindNodeByFieldValue("Name",
                                            e.ServerInfo.Name);

                                    int n = m_treeList.Nodes.IndexOf(node);

                                    if (node != null)
                                    {
                                        bool selected = node.Selected;

                                        m_treeList.Nodes.Remove(node);

                                        if (selected && m_treeList.Nodes.Count > n)
                                            m_treeList.Nodes[n].Selected = true;
                                    }
                                }

                            }
                        }

                        //items changed
                        if (m_serversChanged.Count > 0)
                        {
                            // Rows whose Tag is a changed ServerInfo get their IP and comment
                            // refreshed from it; the set is then cleared.
                            foreach (TreeListNode node in m_treeList.Nodes)
                            {
                                if (m_serversChanged.ContainsKey(node.Tag))
                                {
                                    ServerInfo info = (ServerInfo)node.Tag;
                                    node.SetValue(m_columnIPAddress, info.IPAddress);
                                    node.SetValue(m_columnDesc, info.Comment);
                                }
                            }

                            m_serversChanged.Clear();
                        }
                    }
                    catch { }


                    // Reached even after an exception, since the catch swallows it, so BeginUpdate
                    // is always balanced.
                    m_treeList.EndUpdate();
                    SetInfoTextAndOkEnabled();
                }
            }
        }
        #endregion

        /// <summary>
        /// Single path to close with OK, used by double-click, Enter and the OK button. It needs OK
        /// enabled and a non-empty name in the focused row; false lets the button show an error.
        /// </summary>
        private bool selectServer()
        {
            if (btnOK.Enabled && !string.IsNullOrEmpty(SelectedServer))
            {
                DialogResult = DialogResult.OK;
                return true;
            }

            return false;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            
            // Fills the rest of the tree's width; e.g. tree width 400, version column 80 and
            // scrollbar 17 give 400 - 80 - 17 - 4 = 299.
            m_columnName.Width = m_treeList.Width - m_columnVersion.Width - SystemInformation.VerticalScrollBarWidth - 4;
            m_columnDesc.Width = m_treeList.Width - m_columnIPAddress.Width - SystemInformation.VerticalScrollBarWidth - 4;
        }

        #region Events handling
        private void m_treeList_DoubleClick(object sender, EventArgs e)
        {
            selectServer();
        }

        private void m_treeList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                selectServer();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // btnOK has no DialogResult of its own, so the dialog only closes through
            // selectServer.
            if (!selectServer())
                ShowErrorConfirmation(Global.GetString(GetType(),
                    "Please, select server before click " + btnOK.Text + " button."));
        }

        private void ShowErrorConfirmation(string message)
        {
            // Hand icon, no extra buttons and a localized "Error" caption.
            ConfIcon icon = new ConfIcon(MessageBoxIcon.Hand);

            ConfButtons buttons = new ConfButtons(ConfirmationButtons.None);

            ConfCaption caption = new ConfCaption(Global.GetString(
                GetType(), 
                "Error"));

            ConfirmationForm.Show(message, icon, buttons, caption);
        }

        private void ServersEnumDialog_Closed(object sender, EventArgs e)
        {
            // Only while the enumerator is still running: the status text is shown and Refresh
            // repaints at once, before endLoad stops it.
            if (m_loader != null)
            {
                m_lblInfo.Text = Global.GetString(GetType(), "Cancel search ...");
                this.Refresh(); 
            }
            endLoad();
        }

        private void server_Changed(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_serversChanged == null)
                    return;

                // Indexer assignment, so a host that changes several times between refreshes is
                // stored once.
                m_serversChanged[sender] = sender;
            }
        }

        private void m_loader_InstanceFound(object sender, InstanceEnumEventArgs e)
        {
            lock (this)
            {
                // Null after endLoad, so late results are discarded instead of queued.
                if (m_serversFound == null)
                    return;
                m_serversFound.Add(e);
            }
        }

        private void m_loader_InstanceNotFound(object sender, InstanceEnumEventArgs e)
        {
            lock (this)
            {
                if (m_serversNotFound == null)
                    return;
                m_serversNotFound.Add(e);
            }
        }

        private void m_timerRefresh_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread; the queues are drained through Global.Invoke before the
            // timer is re-armed.
            Global.Invoke(new ThreadStart(refreshList));
            // Restarted on the UI thread, where endLoad runs, and only while this timer is still
            // the dialog's: a timer that endLoad closed or replaced stays stopped.
            Global.Invoke(new ThreadStart(delegate
            {
                if (object.ReferenceEquals(sender, m_timerRefresh))
                {
                    m_timerRefresh.Interval = c_refreshInterval;
                    m_timerRefresh.Start();
                }
            }));
        }

        private void m_timerStop_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Marshals endLoad the same way as the refresh handler, so teardown does not run on
            // the timer thread.
            Global.Invoke(new ThreadStart(endLoad));
        }

        private void m_lnkDomain_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The DomainDialog is disposed by using after it closes, whatever the result.
                using (DomainDialog form = new DomainDialog())
                {
                    form.DomainName = m_domainName;

                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        // The running search is stopped before the domain changes, then a fresh
                        // search starts with the new name; errors from either step are shown in
                        // the error confirmation.
                        endLoad();
                        m_domainName = form.DomainName;
                        beginLoad();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorConfirmation(ex.Message);
            }
        }
        #endregion

        #region ItemsComparer
        /// <summary>
        /// IComparer over ListViewItem rows: SortColumn 0–3 picks name, IP, comment or version, and
        /// any other value falls back to name. Non-ListViewItem or null arguments sort first.
        /// SortAsc false negates the result.
        /// </summary>
        private sealed class ItemsComparer : IComparer
        {
            private int sortColumn;
            private bool sortAsc = true;

            public ItemsComparer()
            {
            }

            public int SortColumn
            {
                get { return sortColumn; }
                set { sortColumn = value; }
            }

            public bool SortAsc
            {
                get { return sortAsc; }
                set { sortAsc = value; }
            }

            public int Compare(object x, object y)
            {
                ListViewItem item1 = x as ListViewItem;
                ListViewItem item2 = y as ListViewItem;

                if (item1 == null && item2 != null)
                    return -1;
                if (item1 != null && item2 == null)
                    return 1;
                if (item1 == null && item2 == null)
                    return 0;

                int ret;

                switch (sortColumn)
                {
                    case 0:
                        ret = compareName(item1, item2);
                        break;

                    case 1:
                        ret = compareIPAddress(item1, item2);
                        break;

                    case 2:
                        ret = compareComment(item1, item2);
                        break;

                    case 3:
                        ret = compareVersion(item1, item2);
                        break;

                    default:
                        ret = compareName(item1, item2);
                        break;
                }

                return sortAsc ? ret : -ret;

            }

            /// <summary>
            /// Plain string.Compare, so case counts here, unlike the comment and version
            /// comparisons.
            /// </summary>
            private static int compareName(ListViewItem item1, ListViewItem item2)
            {
                return string.Compare(item1.Text, item2.Text);
            }

            /// <summary>
            /// Rows without a ServerInfo tag sort first; equal IPs fall back to name order.
            /// </summary>
            private static int compareIPAddress(ListViewItem item1, ListViewItem item2)
            {
                ServerInfo info1 = item1.Tag as ServerInfo;
                ServerInfo info2 = item2.Tag as ServerInfo;

                if (info1 == null && info2 != null)
                    return -1;
                if (info1 != null && info2 == null)
                    return 1;
                if (info1 == null && info2 == null)
                    return compareName(item1, item2);

                int ret = cmpIp(info1.IPAddress, info2.IPAddress);

                if (ret == 0)
                    return compareName(item1, item2);
                return ret;
            }

            private static int compareComment(ListViewItem item1, ListViewItem item2)
            {
                ServerInfo info1 = item1.Tag as ServerInfo;
                ServerInfo info2 = item2.Tag as ServerInfo;

                if (info1 == null && info2 != null)
                    return -1;
                if (info1 != null && info2 == null)
                    return 1;
                if (info1 == null && info2 == null)
                    return compareName(item1, item2);

                // Case-insensitive; ties fall back to name so the order is stable between rows
                // with equal comments.
                int ret = string.Compare(info1.Comment, info2.Comment, true);

                if (ret == 0)
                    return compareName(item1, item2);
                return ret;
            }

            private static int compareVersion(ListViewItem item1, ListViewItem item2)
            {
                // Reads the fourth column's text, so versions compare as strings, e.g. "10.50"
                // sorts before "9.00".
                string version1 = item1.SubItems[3].Text;
                string version2 = item2.SubItems[3].Text;
                int ret = string.Compare(version1, version2, true);

                if (ret == 0)
                    return compareName(item1, item2);
                return ret;
            }

            private static int cmpIp(IPAddress addr1, IPAddress addr2)
            {
                if (addr1 != null && addr2 != null)
                {
                    byte[] addrBytes1 = addr1.GetAddressBytes();
                    byte[] addrBytes2 = addr2.GetAddressBytes();

                    for (int i = 0; i < addrBytes1.Length; i++)
                    {
                        if (addrBytes1[i] < addrBytes2[i])
                            return -1;
                        if (addrBytes1[i] > addrBytes2[i])
                            return 1;
                    }
                    return 0;
                }
                if (addr1 == null && addr2 != null)
                    return -1;
                if (addr1 != null && addr2 == null)
                    return 1;

                return 0;
            }
        }
        #endregion
    }
}
