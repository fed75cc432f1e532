/*
 * Lets the user pick a database on a SQL Server instance. On load the form starts a background
 * worker that opens the connection string, picks a database-list query by server kind and version,
 * and reads each row into a SqlServerShortDbInfo. The list, the connection's current database and
 * an Azure flag travel back in a DatabaseInfo struct to the completion handler. That handler
 * builds a tree of server, system, user and, for Azure, federation-member folders. Only nodes
 * whose Tag holds a SqlServerShortDbInfo can be chosen. Closing the form while the worker runs
 * requests cancellation.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.ComponentModel;
using System.Data.SqlClient;
using Quest.Toad.Util;
using Quest.Toad.UI;

namespace Quest.Toad.SqlServer.Registration
{
  /// <summary>
  /// The caller reads SelectedDatabaseName once the dialog result is OK; it stays null otherwise,
  /// because only SelectItemAndClose sets it.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public sealed class SqlServerDbSearchForm : Gui.BaseDialogForm
  {
    /// <summary>
    /// Runs the query off the UI thread. Its progress and completion events are raised back on the
    /// thread that created the form, so those handlers may touch controls.
    /// </summary>
    private BackgroundWorker worker;
    /// <summary>
    /// Passed to the worker as its argument and read again in the completion handler, which takes
    /// the root node's server name from it.
    /// </summary>
    private string connectString;
    private string selectedDatabaseName;

    /// <summary>
    /// These nodes are recreated by each completed search and compared by reference in the expand,
    /// collapse and tooltip handlers. The federation folder is only created for Azure servers.
    /// </summary>
    private DevExpress.XtraTreeList.Nodes.TreeListNode serverNode;
    private DevExpress.XtraTreeList.Nodes.TreeListNode systemDbNode;
    private DevExpress.XtraTreeList.Nodes.TreeListNode userDbNode;
    private DevExpress.XtraTreeList.Nodes.TreeListNode userFederationMembersNode;

    private System.Windows.Forms.Label labelTop;
    private DevExpress.XtraEditors.SimpleButton btnOK;
    private DevExpress.XtraEditors.SimpleButton btnCancel;
    private Quest.Toad.TreeList.ToadTreeList mainTree;
    private DevExpress.XtraTreeList.Columns.TreeListColumn treeListDatabaseName;
    private DevExpress.XtraEditors.MarqueeProgressBarControl marqueeProgressBarControl1;
    private System.ComponentModel.IContainer components;

    public string SelectedDatabaseName
    {
      get { return selectedDatabaseName; }
    }

    /// <summary>
    /// Cancellation support is needed because Form_Closing calls CancelAsync. Progress support is
    /// needed because DoWork calls ReportProgress, which throws when it is disabled.
    /// </summary>
    public SqlServerDbSearchForm(string connectString)
    {
      InitializeComponent();

      this.connectString = connectString;

      worker = new BackgroundWorker();
      worker.WorkerSupportsCancellation = true;
      worker.WorkerReportsProgress = true;
      worker.DoWork += new DoWorkEventHandler(worker_DoWork);
      worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
      worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }

        // The worker is not added to components, so it is disposed here explicitly.
        worker.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlServerDbSearchForm));
      this.mainTree = new Quest.Toad.TreeList.ToadTreeList();
      this.treeListDatabaseName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
      this.btnOK = new DevExpress.XtraEditors.SimpleButton();
      this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
      this.labelTop = new System.Windows.Forms.Label();
      this.marqueeProgressBarControl1 = new DevExpress.XtraEditors.MarqueeProgressBarControl();
      ((System.ComponentModel.ISupportInitialize)(this.mainTree)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.marqueeProgressBarControl1.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // toolTip
      // 
      this.toolTip.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.toolTip_GetActiveObjectInfo);
      // 
      // mainTree
      // 
      resources.ApplyResources(this.mainTree, "mainTree");
      this.mainTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListDatabaseName});
      this.globalImageListManager.SetGlobalImageList(this.mainTree, ((System.Collections.Specialized.StringCollection)(resources.GetObject("mainTree.GlobalImageList"))));
      this.helpTopicProvider.SetHelpFile(this.mainTree, "");
      this.helpTopicProvider.SetHelpTopic(this.mainTree, "");
      this.mainTree.Name = "mainTree";
      this.mainTree.OptionsBehavior.Editable = false;
      this.mainTree.OptionsSelection.EnableAppearanceFocusedCell = false;
      this.mainTree.OptionsView.ShowHorzLines = false;
      this.mainTree.OptionsView.ShowIndicator = false;
      this.mainTree.OptionsView.ShowVertLines = false;
      this.mainTree.ToolTipController = this.toolTip;
      this.mainTree.AfterCollapse += new DevExpress.XtraTreeList.NodeEventHandler(this.mainTree_AfterCollapse);
      this.mainTree.AfterExpand += new DevExpress.XtraTreeList.NodeEventHandler(this.mainTree_AfterExpand);
      this.mainTree.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.mainTree_FocusedNodeChanged);
      this.mainTree.DoubleClick += new System.EventHandler(this.mainTree_DoubleClick);
      // 
      // treeListDatabaseName
      // 
      this.treeListDatabaseName.FieldName = "treeListServerName";
      resources.ApplyResources(this.treeListDatabaseName, "treeListDatabaseName");
      this.treeListDatabaseName.Name = "treeListDatabaseName";
      this.treeListDatabaseName.OptionsColumn.AllowMove = false;
      this.treeListDatabaseName.OptionsColumn.AllowMoveToCustomizationForm = false;
      this.treeListDatabaseName.OptionsColumn.AllowSize = false;
      this.treeListDatabaseName.OptionsColumn.AllowSort = false;
      this.treeListDatabaseName.OptionsColumn.ReadOnly = true;
      this.treeListDatabaseName.OptionsColumn.ShowInCustomizationForm = false;
      // 
      // btnOK
      // 
      resources.ApplyResources(this.btnOK, "btnOK");
      this.helpTopicProvider.SetHelpFile(this.btnOK, "");
      this.helpTopicProvider.SetHelpTopic(this.btnOK, "");
      this.btnOK.Name = "btnOK";
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.helpTopicProvider.SetHelpFile(this.btnCancel, "");
      this.helpTopicProvider.SetHelpTopic(this.btnCancel, "");
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // labelTop
      // 
      resources.ApplyResources(this.labelTop, "labelTop");
      this.labelTop.BackColor = System.Drawing.Color.Transparent;
      this.helpTopicProvider.SetHelpFile(this.labelTop, "");
      this.helpTopicProvider.SetHelpTopic(this.labelTop, "");
      this.labelTop.Name = "labelTop";
      this.toolTip.SetSuperTip(this.labelTop, null);
      // 
      // marqueeProgressBarControl1
      // 
      resources.ApplyResources(this.marqueeProgressBarControl1, "marqueeProgressBarControl1");
      this.helpTopicProvider.SetHelpFile(this.marqueeProgressBarControl1, "");
      this.helpTopicProvider.SetHelpTopic(this.marqueeProgressBarControl1, "");
      this.marqueeProgressBarControl1.Name = "marqueeProgressBarControl1";
      this.marqueeProgressBarControl1.Properties.ShowTitle = true;
      // 
      // SqlServerDbSearchForm
      // 
      this.AcceptButton = this.btnOK;
      resources.ApplyResources(this, "$this");
      this.CancelButton = this.btnCancel;
      this.Controls.Add(this.marqueeProgressBarControl1);
      this.Controls.Add(this.labelTop);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.mainTree);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
      this.helpTopicProvider.SetHelpFile(this, "");
      this.helpTopicProvider.SetHelpTopic(this, "");
      this.Name = "SqlServerDbSearchForm";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.toolTip.SetSuperTip(this, null);
      this.Closing += new System.ComponentModel.CancelEventHandler(this.Form_Closing);
      this.Load += new System.EventHandler(this.SqlServerSearchForm_Load);
      ((System.ComponentModel.ISupportInitialize)(this.mainTree)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.marqueeProgressBarControl1.Properties)).EndInit();
      this.ResumeLayout(false);

    }

    /// <summary>
    /// Only database nodes the user can access carry a SqlServerShortDbInfo in Tag. For the server,
    /// folder or inaccessible nodes the call does nothing and the dialog stays open.
    /// </summary>
    private void SelectItemAndClose()
    {
      if (this.mainTree.FocusedNode != null && this.mainTree.FocusedNode.Tag != null)
      {
        selectedDatabaseName = ((SqlServerShortDbInfo)this.mainTree.FocusedNode.Tag).Name;
        this.DialogResult = DialogResult.OK;
      }
    }


    private void SqlServerSearchForm_Load(object sender, EventArgs e)
    {
      BeginSearch();
    }

    /// <summary>
    /// OK stays disabled until a selectable node is focused, and the tree header is hidden and the
    /// marquee shown while the query runs. RunWorkerAsync throws if the worker is already busy;
    /// here it is called only from Load.
    /// </summary>
    private void BeginSearch()
    {
      btnOK.Enabled = false;
      mainTree.ClearNodes();
      this.mainTree.OptionsView.ShowColumns = false;
      marqueeProgressBarControl1.Visible = true;
      marqueeProgressBarControl1.Properties.Stopped = false;
      worker.RunWorkerAsync(this.connectString);
    }

    /// <summary>
    /// Runs on a pool thread and must not touch controls: status text goes through ReportProgress
    /// and the result through e.Result. An exception here, such as a failed Open, is not caught and
    /// reaches worker_RunWorkerCompleted as e.Error.
    /// </summary>
    private void worker_DoWork(object sender, DoWorkEventArgs e)
    {
      string connectString = e.Argument as string;

      List<SqlServerShortDbInfo> databaseNames = new List<SqlServerShortDbInfo>();

      BackgroundWorker worker = sender as BackgroundWorker;

      worker.ReportProgress(0, Global.GetString(typeof(SqlServerDbSearchForm), "Waiting to connect ..."));

      using (SqlConnection connection = new SqlConnection(connectString))
      {
        connection.Open();

        worker.ReportProgress(0, Global.GetString(typeof(SqlServerDbSearchForm), "Querying for databases ..."));

        // Cancellation is checked after Open, which itself is not interrupted, and after each row
        // read. Setting e.Cancel makes the completion handler skip all of its work.
        if (worker.CancellationPending)
        {
          e.Cancel = true;
          return;
        }

        string sql = null;
          // ServerVersion has the form major.minor.build; for "10.50.1600" the text before the
          // first dot gives 10.
          string majorVersion = connection.ServerVersion.Substring(0, connection.ServerVersion.IndexOf('.'));
          int nMajorVersion = Convert.ToInt32(majorVersion);

          string minorVersion = connection.ServerVersion.Substring(connection.ServerVersion.IndexOf('.') + 1);
          minorVersion = minorVersion.Substring(0, connection.ServerVersion.IndexOf('.'));
          int nMinorVersion = Convert.ToInt32(minorVersion);

          // The Azure host suffix is checked first, so an Azure server gets its own query whatever
          // version it reports. Otherwise, major version 8 or lower selects DatabaseList2k and
          // anything higher selects DatabaseList2005.
          if (connection.DataSource.EndsWith("database.windows.net"))
          {
              sql = Query.AzureDatabaseList1_0;
          }
          else if (nMajorVersion <= 8)
          {
              sql = Query.DatabaseList2k;
          }
          else
          {
              sql = Query.DatabaseList2005;
          }

        using (SqlCommand cmd = new SqlCommand(sql, connection))
        {
          using (SqlDataReader dr = cmd.ExecuteReader())
          {
            while (dr.Read())
            {
              // Each query must return name and owner first, then three bit columns. A NULL in any
              // of those three fails the bool cast with InvalidCastException, which ends the
              // search with an error.
              SqlServerShortDbInfo dbInfo = new SqlServerShortDbInfo(dr[0].ToString(), dr[1].ToString(), (bool)(dr[2]), (bool)(dr[3]), (bool)(dr[4]));
              databaseNames.Add(dbInfo);

              if (worker.CancellationPending)
              {
                e.Cancel = true;
                return;
              }
            }
          }

          // Built only when every row was read without cancellation. connection.Database is the
          // connection's current database, which is later marked as the default.
          DatabaseInfo databaseInfo = new DatabaseInfo();
          databaseInfo.databases = databaseNames;
          databaseInfo.defaultDatabase = connection.Database;
          databaseInfo.isSqlAzure = connection.DataSource.EndsWith("database.windows.net");
          e.Result = databaseInfo;
        }
      }
    }

    private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      marqueeProgressBarControl1.Text = e.UserState as string;
    }

    /// <summary>
    /// Runs on the UI thread after DoWork ends. After a cancellation it does nothing; a
    /// DialogResult that is already set means Cancel was pressed and the form is closing.
    /// </summary>
    private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (!e.Cancelled)
      {
        if (this.DialogResult != DialogResult.None)
        {
          // пользователь нажал на кнопку Cancel. Ничего делать не надо.
          return;
        }

        // Setting DialogResult closes the dialog. Database errors such as a failed login are shown
        // as a plain message, and other exceptions go to the notification manager.
        if (e.Error != null)
        {
          this.DialogResult = DialogResult.Cancel;
          if (e.Error is System.Data.Common.DbException)
            Gui.Confirmations.ConfirmationForm.Show(this, Gui.Confirmations.ConfirmationButtons.Ok, System.Drawing.SystemIcons.Information, Global.ApplicationTitle, e.Error.Message);
          else
            Notification.NotificationManager.Exception(this, e.Error);
        }
        else if (e.Result != null)
        {
          this.mainTree.OptionsView.ShowColumns = true;
          marqueeProgressBarControl1.Visible = false;
          marqueeProgressBarControl1.Properties.Stopped = true;

          DatabaseInfo databaseInfo = (DatabaseInfo)e.Result;
          List<SqlServerShortDbInfo> dbNames = databaseInfo.databases;

          // fill treelist of search results
          this.mainTree.Columns[0].Caption = Global.GetString(typeof(SqlServerDbSearchForm), "Databases - ({0} found)", dbNames.Count);
          // Nodes are added between BeginUpdate and EndUpdate so the tree redraws once at the end.
          this.mainTree.ClearNodes();
          this.mainTree.BeginUpdate();

          serverNode = this.mainTree.AppendNode(null, null);
          serverNode.ImageIndex = serverNode.SelectImageIndex = (int)Quest.Toad.UI.ToadImages.Server_Node;

          // The root node shows the data source parsed from the connection string, not the one
          // from the opened connection.
          SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(connectString);
          serverNode[0] = csb.DataSource;

          systemDbNode = this.mainTree.AppendNode(null, serverNode);
          systemDbNode.ImageIndex = systemDbNode.SelectImageIndex = (int)Quest.Toad.UI.ToadImages.Folder_closed;
          systemDbNode[0] = Global.GetString(typeof(SqlServerDbSearchForm), "System Databases");

          userDbNode = this.mainTree.AppendNode(null, serverNode);
          userDbNode.ImageIndex = userDbNode.SelectImageIndex = (int)Quest.Toad.UI.ToadImages.Folder_closed;
          userDbNode[0] = Global.GetString(typeof(SqlServerDbSearchForm), "User Databases");

          if (databaseInfo.isSqlAzure)
          {
            userFederationMembersNode = this.mainTree.AppendNode(null, serverNode);
            userFederationMembersNode.ImageIndex = userFederationMembersNode.SelectImageIndex = (int)Quest.Toad.UI.ToadImages.Folder_closed;
            userFederationMembersNode[0] = Global.GetString(typeof(SqlServerDbSearchForm), "Federation Members");
          }

          foreach (SqlServerShortDbInfo dbInfo in dbNames)
          {
            // the database node, under its folder
            DevExpress.XtraTreeList.Nodes.TreeListNode dbNode;
            // System databases take precedence, so a database flagged both system and federation
            // member goes under System Databases.
            if (dbInfo.IsSystemObject)
              dbNode = this.mainTree.AppendNode(null, systemDbNode);
            else if (dbInfo.IsFederationMember)
            {
              dbNode = this.mainTree.AppendNode(null, userFederationMembersNode);
            }
            else
              dbNode = this.mainTree.AppendNode(null, userDbNode);

            // The owner is shown in parentheses. With an empty owner, "tempdb ()" ends in "()",
            // and cutting the last three characters, " ()", leaves "tempdb".
            string dbKey = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1})", dbInfo.Name, dbInfo.Owner);
            if (dbKey.EndsWith("()"))
              dbKey = dbKey.Substring(0, dbKey.Length - 3);

            // set node image
            if (dbInfo.HasAccess)
            {
              // Only accessible databases get a Tag, and that Tag is what enables OK, allows
              // selection and suppresses the Cannot Access tooltip.
              dbNode.SelectImageIndex = dbNode.ImageIndex = (int)ToadImages.Database;
              dbNode.Tag = dbInfo;
              // The name is compared case-sensitively with the connection's current database; a
              // match adds the default label and a composite default-database image.
              if (dbInfo.Name.Equals(databaseInfo.defaultDatabase))
              {
                dbKey += " " + Toad.ConnectionManager.ConnectMediator.DatabaseDefault;
                dbNode.SelectImageIndex = dbNode.ImageIndex = Quest.Toad.Controls.CompositeImageManager.CompositeImageIndex((int)ToadImages.Default, (int)ToadImages.Database);
              }
              dbNode[0] = dbKey;
            }
            else
            {
              // Inaccessible databases are listed with a lock overlay but no Tag, so they cannot
              // be chosen.
              dbNode.SelectImageIndex = dbNode.ImageIndex = Quest.Toad.Controls.CompositeImageManager.CompositeImageIndex((int)ToadImages.RedLock, (int)ToadImages.Database);
              dbNode[0] = dbKey;
            }
          }

          // The federation folder is left collapsed.
          serverNode.Expanded = true;
          systemDbNode.Expanded = true;
          userDbNode.Expanded = true;

          this.mainTree.EndUpdate();
        }
      }
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
      SelectItemAndClose();
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Only the three folder nodes swap to the closed-folder image; the server and database nodes
    /// keep theirs.
    /// </summary>
    private void mainTree_AfterCollapse(object sender, DevExpress.XtraTreeList.NodeEventArgs e)
    {
      if (e.Node == systemDbNode)
      {
        systemDbNode.ImageIndex = systemDbNode.SelectImageIndex = (int)ToadImages.Folder_closed;
      }
      else if (e.Node == userDbNode)
      {
        userDbNode.ImageIndex = userDbNode.SelectImageIndex = (int)ToadImages.Folder_closed;
      }
      else if (e.Node == userFederationMembersNode)
      {
        userFederationMembersNode.ImageIndex = userFederationMembersNode.SelectImageIndex = (int)ToadImages.Folder_closed;
      }
    }

    /// <summary>
    /// Mirrors mainTree_AfterCollapse, setting the open-folder image on the same three folder
    /// nodes.
    /// </summary>
    private void mainTree_AfterExpand(object sender, DevExpress.XtraTreeList.NodeEventArgs e)
    {
      if (e.Node == systemDbNode)
      {
        systemDbNode.ImageIndex = systemDbNode.SelectImageIndex = (int)ToadImages.Folder_opened;
      }
      else if (e.Node == userDbNode)
      {
        userDbNode.ImageIndex = userDbNode.SelectImageIndex = (int)ToadImages.Folder_opened;
      }
      else if (e.Node == userFederationMembersNode)
      {
        userFederationMembersNode.ImageIndex = userFederationMembersNode.SelectImageIndex = (int)ToadImages.Folder_opened;
      }
    }

    private void mainTree_DoubleClick(object sender, EventArgs e)
    {
      SelectItemAndClose();
    }

    private void mainTree_FocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
    {
      // OK is enabled only for nodes with a Tag, matching the test in SelectItemAndClose.
      btnOK.Enabled = (this.mainTree.FocusedNode.Tag != null);
    }

    /// <summary>
    /// событие срабатывает когда что-нибудь ожидается показать ToolTip
    /// </summary>
    private void toolTip_GetActiveObjectInfo(object sender, DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventArgs e)
    {
      // Shows Cannot Access over database nodes without a Tag. The server and folder nodes also
      // lack a Tag, so they are excluded by reference first.
      if (e.SelectedControl == this.mainTree)
      {
        DevExpress.XtraTreeList.TreeListHitInfo ht = this.mainTree.CalcHitInfo(e.ControlMousePosition);
        if (ht.Node != null && ht.Node != serverNode && ht.Node != systemDbNode && ht.Node != userDbNode && 
          ht.Node != userFederationMembersNode && ht.Node.Tag == null)
        {
          string text = Global.GetString(typeof(SqlServerDbSearchForm), "Cannot Access");
          e.Info = new DevExpress.Utils.ToolTipControlInfo(ht.Node, text);
        }
      }
    }

    private void Form_Closing(object sender, CancelEventArgs e)
    {
      // Cancellation is only requested: the form closes without waiting, and DoWork stops at its
      // next check of CancellationPending.
      if (worker.IsBusy)
      {
        worker.CancelAsync();
      }
    }
    /// <summary>
    /// Carries the worker's results to the UI thread through e.Result. Being a struct, it is boxed
    /// there and unboxed by the cast in the completion handler.
    /// </summary>
    private struct DatabaseInfo
    {
        internal List<SqlServerShortDbInfo> databases;
        internal string defaultDatabase;
        internal bool isSqlAzure;        
    }

  }

}
