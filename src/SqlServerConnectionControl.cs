/*
 * Provides the SQL Server connection panel: it shows a connection mediator's host, authentication,
 * credentials, database, encryption, network protocol, packet size and a grid of extra name/value
 * parameters, and writes them back. InitUI fills the fixed combo lists and builds the grid's list
 * from the mediator, then calls RefreshUI, which keeps the mediator (or a SQL Server copy of
 * another provider's mediator) in connectMediator and loads the controls with their change
 * handlers detached. After that each edit handler writes straight into connectMediator and raises
 * a change notification, so RefreshUI must run before any user edit. SaveChanges copies the
 * control values into the mediator it is given and reconciles the extra-parameter dictionary with
 * the grid.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Grid;
using Quest.Toad.Map;
using Quest.Toad.Util;
using Quest.Toad.SqlServer.NetworkUtils;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Quest.Toad.SqlServer.Registration;
using System.Data.SqlClient;

namespace Quest.Toad.SqlServer
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed partial class SqlServerConnectionControl : BaseConnectionPropertiesPanel
    {
        /// <summary>
        /// Mediator being edited; set only by RefreshUI and then updated live by every edit handler
        /// and used by SignalChange, so handlers that reach it before RefreshUI has run have no
        /// mediator to write to.
        /// </summary>
        private SqlServerConnectMediator connectMediator;

        private delegate void ExecuteDelegate();

        /// <summary>
        /// True once the user has typed in the password box since SetCredentials last filled it;
        /// SaveChanges writes the password only then, and GetDmoConnectParams reads the box as
        /// plain text only then.
        /// </summary>
        private bool passwordModified;

        /// <summary>
        /// Form style passed to InitUI; SetCredentials uses it to decide whether a stored password
        /// is shown and whether the password box takes focus.
        /// </summary>
        private ConnectionFormStyle displayStyle;

        /// <summary>
        /// Kept so the grid handlers can tell by reference which column an edit belongs to.
        /// </summary>
        private GridColumn columnName;
        private GridColumn columnValue;

        /// <summary>
        /// Grid data source built in InitUI from the mediator's extra-parameter dictionary;
        /// validation checks names against it and SynchronizeExtraParameters copies it back.
        /// </summary>
        private BindingList<SqlServerExtraParameter> extraParameters;

        public SqlServerConnectionControl()
        {
            InitializeComponent();
            // Masks the password with a filled circle character.
            editCtrlPassword.Properties.PasswordChar = '\u25cf';
            peHostHelper.Image = Global.ImageList.Images[331];
            // The ODBC driver picker and its group are shown only in the analysts application;
            // RefreshUI and SaveChanges check the same condition before touching the picker.
            var isAnalystApp = MapValidation.IsAnalystsApp();
            
            odbcDriversCombo1.Visible = isAnalystApp;
            if (!isAnalystApp)
            {
                groupControlODBCDriver.Visible = false;
            }
            InitExtraParametersGrid();
        }

        /// <summary>
        /// Adds an editable Name and Value column bound to SqlServerExtraParameter properties,
        /// enables add and delete with a new-item row at the bottom, and hooks the handlers that
        /// validate names, delete rows and report changes.
        /// </summary>
        private void InitExtraParametersGrid()
        {
            columnName = extraParametersGrid.GridView.Columns.Add();
            columnName.Caption = Global.GetString(GetType(), "Parameter Name");
            columnName.VisibleIndex = 0;
            columnName.FieldName = "Name";
            columnName.OptionsColumn.AllowEdit = true;
            var repositoryItemTextEdit = new RepositoryItemTextEdit();
            repositoryItemTextEdit.ReadOnly = false;
            columnName.ColumnEdit = repositoryItemTextEdit;

            columnValue = extraParametersGrid.GridView.Columns.Add();
            columnValue.Caption = Global.GetString(GetType(), "Value");
            columnValue.VisibleIndex = 1;
            columnValue.FieldName = "Value";
            columnValue.OptionsColumn.AllowEdit = true;
            var repositoryItemTextEdit2 = new RepositoryItemTextEdit();
            repositoryItemTextEdit2.ReadOnly = false;
            columnValue.ColumnEdit = repositoryItemTextEdit2;

            var gridView = (GridView)extraParametersGrid.GridView;
            gridView.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
            gridView.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
            gridView.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            gridView.OptionsBehavior.Editable = true;
            gridView.KeyDown += ViewOnKeyDown;
            gridView.ValidatingEditor += ViewOnValidatingEditor;
            gridView.CellValueChanged += ViewOnCellValueChanged;
            // Adding or deleting a row changes the row count, so both are reported as panel
            // changes even though no cell value changed.
            gridView.RowCountChanged += (sender, args) => SignalChange();
            extraParametersGrid.Editable = true;
        }

        private void ViewOnCellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            var gridView = sender as GridView;
            // An edit of the Value column is copied into the row object; the binding has
            // already updated a changed name.
            if (object.ReferenceEquals(columnValue, e.Column))
            {
                var param = gridView.GetRow(e.RowHandle) as SqlServerExtraParameter;
                param.Value = (string) e.Value;
            }
            SignalChange();
        }

        /// <summary>
        /// Pressing Delete removes every selected row; the row-count handler then signals the
        /// change.
        /// </summary>
        private void ViewOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                var gridView = sender as GridView;
                if (gridView != null)
                {

                    gridView.DeleteSelectedRows();
                }
            }
        }

        /// <summary>
        /// Rejects a Name edit when the new name is empty or equal to another row's name, using
        /// exact ordinal comparison; other columns pass unchecked. Example: rows "Application Name"
        /// and "Timeout"; typing "Timeout" into the first row's name finds the second row, sets
        /// "Duplicate parameter" and marks the edit invalid.
        /// </summary>
        private void ViewOnValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
        {
            var view = sender as GridView;
            if (view != null)
            {
                var duplicate = false;
                // Only edits of the name column are checked. A name equal to another row's name
                // counts as a duplicate; an empty name overrides that message with "Missing name".
                if (object.ReferenceEquals(view.FocusedColumn, columnName))
                {
                    var newName = (string) e.Value;
                    var param = view.GetRow(view.FocusedRowHandle) as SqlServerExtraParameter;
                    if (param != null)
                    {
                        // Scans the whole list, skipping the edited row itself by reference so
                        // keeping a row's own name is not a duplicate.
                        foreach (var extraParameter in extraParameters)
                        {
                            if (extraParameter.Name == newName && !object.ReferenceEquals(extraParameter, param))
                            {
                                duplicate = true;
                            }
                        }
                    }
                    if (duplicate)
                    {
                        e.ErrorText = Global.GetString(GetType(), "Duplicate parameter");
                    }

                    if (string.IsNullOrEmpty(newName))
                    {
                        e.ErrorText = Global.GetString(GetType(), "Missing name");
                    }
                    e.Valid = string.IsNullOrEmpty(e.ErrorText);
                }

            }
        }

        /// <summary>
        /// overriden InitUI
        /// </summary>
        /// <param name="connectOptions"></param>
        public override void InitUI(ConnectMediator connectOptions, ConnectionFormStyle displayStyle)
        {
            // Item order is the contract with the rest of the class: authentication index 0 means
            // Windows and 1 means SQL Server authentication; protocol indexes 0 to 3 mean default,
            // shared memory, TCP/IP and named pipes, matching RefreshUI and setNetworkProtocol.
            this.displayStyle = displayStyle;
            comboBoxEditAuthentication.Properties.Items.Clear();
            comboBoxEditAuthentication.Properties.Items.Add(Global.GetString(typeof(SqlServerConnectionControl), "Windows Authentication"));
            comboBoxEditAuthentication.Properties.Items.Add(Global.GetString(typeof(SqlServerConnectionControl), "SQL Server Authentication"));

            comboBoxEditNetworkProtocol.Properties.Items.Clear();
            comboBoxEditNetworkProtocol.Properties.Items.Add(Global.GetString(typeof(SqlServerConnectionControl), "<default>"));
            comboBoxEditNetworkProtocol.Properties.Items.Add(Global.GetString(typeof(SqlServerConnectionControl), "Shared Memory"));
            comboBoxEditNetworkProtocol.Properties.Items.Add(Global.GetString(typeof(SqlServerConnectionControl), "TCP/IP"));
            comboBoxEditNetworkProtocol.Properties.Items.Add(Global.GetString(typeof(SqlServerConnectionControl), "Named Pipes"));        
            var connectMediator = connectOptions as SqlServerConnectMediator;
            if (connectMediator != null)
            {
                // The application name entry is added to the mediator's own dictionary, not just
                // the grid, so it appears as a row and stays after SynchronizeExtraParameters
                // unless the user deletes that row.
                if(!connectMediator.SqlServerExtraParameters.ContainsKey("Application Name"))
                {
                    connectMediator.SqlServerExtraParameters.Add("Application Name", Global.ApplicationTitle);
                }
                // A fresh list is built on every InitUI call, so grid edits not yet saved are
                // dropped when the panel is initialised again.
                extraParameters = new BindingList<SqlServerExtraParameter>();
                foreach (var extraParameter in connectMediator.SqlServerExtraParameters)
                {
                    var param = new SqlServerExtraParameter()
                    {
                        Name = extraParameter.Key,
                        Value = extraParameter.Value,
                    };
                    extraParameters.Add(param);
                }
                extraParametersGrid.DataSource = extraParameters;
            }
            else //Don't display for other providers (e.g. Oracle Connect)
            {
                extraParametersGrid.Visible = false;
            }


            // RefreshUI fills the remaining controls and sets connectMediator, which the handlers
            // need.
            RefreshUI(connectOptions);
        }

        /// <summary>
        /// Updates the specified UI
        /// </summary>
        /// <param name="connectOptions"></param>
        public override void RefreshUI(ConnectMediator connectOptions)
        {
            // A SQL Server mediator is edited in place; any other type is replaced by a new SQL
            // Server mediator that copies its settings, and SaveChanges copies them back.
            this.connectMediator = connectOptions as SqlServerConnectMediator;
            if (connectMediator == null)
            {
                // Another provider's mediator (see InitUI) is shown and edited through a SQL Server
                // copy of its shared settings.
                connectMediator = (SqlServerConnectMediator)ConnectMediator.CreateInstance(typeof(SqlServerConnectMediator));
                connectMediator.Copy(connectOptions);
            }
            base.RefreshUI(connectMediator);

            // Handler is detached while the text is set so loading does not write back to the
            // mediator or signal a change.
            editCtrlServerName.EditValueChanged -= new System.EventHandler(this.editCtrlServerName_EditValueChanged);

            // An empty or null host falls back to the mediator's default host, which is also
            // stored in the mediator.
            if (connectMediator.HostName == null || connectMediator.HostName.Length == 0)
            {
                connectMediator.HostName = connectMediator.HostNameDefault;
            }

            editCtrlServerName.Text = connectMediator.HostName;

            editCtrlServerName.EditValueChanged += new System.EventHandler(this.editCtrlServerName_EditValueChanged);

            SetCredentials();
            // Runs after SetCredentials so an Azure host can override the authentication shown.
            CheckForAzure();
            editCtrlDatabase.Properties.EditValueChanged -= new System.EventHandler(this.editCtrlDatabase_Properties_EditValueChanged);

            // An empty database is displayed as the default placeholder text with the clear button
            // hidden; ReadDatabaseName maps that text back to an empty name.
            if (connectMediator.Database != null && connectMediator.Database.Length > 0)
            {
                editCtrlDatabase.Text = connectMediator.Database;
                editCtrlDatabase.Properties.Buttons[0].Visible = true;
            }
            else
            {
                editCtrlDatabase.Text = ConnectMediator.DatabaseDefault;
                editCtrlDatabase.Properties.Buttons[0].Visible = false;
            }

            ceEncryptConnection.Checked = connectMediator.EncryptConnection;
            // Maps the stored protocol to the combo indexes added in InitUI; any other value shows
            // the default entry at index 0.
            switch (connectMediator.NetworkProtocol)
            {
                case NetworkProtocolTypes.SharedMemory:
                    comboBoxEditNetworkProtocol.SelectedIndex = 1;
                    break;
                case NetworkProtocolTypes.TCP:
                    comboBoxEditNetworkProtocol.SelectedIndex = 2;
                    break;
                case NetworkProtocolTypes.NamedPipes:
                    comboBoxEditNetworkProtocol.SelectedIndex = 3;
                    break;
                default:
                    comboBoxEditNetworkProtocol.SelectedIndex = 0;
                    break;
            }

            seNetworkPacketSize.Value = connectMediator.NetworkPacketSize;
            editCtrlDatabase.Properties.EditValueChanged += new System.EventHandler(this.editCtrlDatabase_Properties_EditValueChanged);

            if (MapValidation.IsAnalystsApp())
            {
                odbcDriversCombo1.ConnectOptions = connectOptions;
            }
        }

        private void CheckForAzure()
        {
            // Azure hosts are locked to SQL Server authentication: the combo becomes read-only at
            // index 1. When the index actually changes, the authentication handler fires, switches
            // the mediator off Windows authentication and refills the credential boxes.
            if (!SqlServerProvider.IsAzure(connectMediator))
            {
                comboBoxEditAuthentication.Properties.ReadOnly = false;
            }
            else //always SQLAuthentication
            {
                comboBoxEditAuthentication.Properties.ReadOnly = true;
                comboBoxEditAuthentication.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Saves UI changes to the ConnectMediator
        /// overriden SaveChanges
        /// </summary>
        /// <param name="connectOptions"></param>
        public override void SaveChanges(ConnectMediator connectOptions)
        {
            // Writes into the given mediator when it is a SQL Server one, otherwise into the copy
            // kept by RefreshUI; the host name is trimmed, the password is not.
            var connDetails = connectOptions as SqlServerConnectMediator ?? connectMediator;
            connDetails.HostName = this.editCtrlServerName.Text.Trim();
            connDetails.WindowsAuthentication = this.comboBoxEditAuthentication.SelectedIndex == 0;

            ReadDatabaseName(connDetails);

            // Windows authentication clears both user name and password; SQL Server authentication
            // stores the trimmed login.
            if (!connDetails.WindowsAuthentication)
            {
                connDetails.UserName = this.editCtrlLogin.Text.Trim();
                // The password is written only when the user changed it, so an untouched stored
                // value, shown or left hidden by SetCredentials, is not overwritten.
                if (this.passwordModified)
                {
                    connDetails.Password = this.editCtrlPassword.Text;
                }
            }
            else
            {
                connDetails.UserName = null;
                connDetails.Password = null;
            }

            connDetails.EncryptConnection = this.ceEncryptConnection.Checked;
            connDetails.NetworkPacketSize = Convert.ToInt32(this.seNetworkPacketSize.Value);
            setNetworkProtocol(connDetails);

            // Only a SQL Server mediator has its extra-parameter dictionary reconciled; for other
            // types this call does nothing.
            SynchronizeExtraParameters(connectOptions);
            // Another provider's mediator takes the shared settings back from the copy.
            if (!object.ReferenceEquals(connDetails, connectOptions))
            {
                connectOptions.Copy(connDetails);
            }
            //Analysts only
            if (MapValidation.IsAnalystsApp())
            {
                // An empty driver selection removes the ODBC driver entry rather than storing an
                // empty value.
                if (!string.IsNullOrEmpty(odbcDriversCombo1.SelectedODBCDriver))
                {
                    connectOptions.ExtraParameters[Connection.ODBCDriverName] = odbcDriversCombo1.SelectedODBCDriver;
                }
                else
                {
                    connectOptions.ExtraParameters.Remove(Connection.ODBCDriverName);
                }
            }
        }

        /// <summary>
        /// Makes the mediator's dictionary match the grid: changed values are overwritten, new
        /// names added and names no longer in the grid removed, all by ordinal comparison. Example:
        /// dictionary {A=1, B=2} and grid rows A=1, C=3 leave A untouched, add C=3 and remove B.
        /// </summary>
        private void SynchronizeExtraParameters(ConnectMediator connectOptions)
        {
            var sqlMediator = connectOptions as SqlServerConnectMediator;
            if (sqlMediator != null)
            {
                
                foreach (var extraParameter in extraParameters)
                {
                    var value = string.Empty;
                    //If exists, update it
                    if(sqlMediator.SqlServerExtraParameters.TryGetValue(extraParameter.Name, out value))
                    {
                        if (string.Compare(value, extraParameter.Value, StringComparison.Ordinal) != 0)
                        {
                            sqlMediator.SqlServerExtraParameters[extraParameter.Name] = extraParameter.Value;
                        }
                    }
                    else //Otherwise, add it.
                    {
                        sqlMediator.SqlServerExtraParameters.Add(extraParameter.Name, extraParameter.Value);
                    }
                }
                //If deleted from grid, remove from parameter
                var remove = new System.Collections.Generic.List<string>();
                bool exists;
                foreach (var param in sqlMediator.SqlServerExtraParameters)
                {
                    exists = false;
                    foreach (var item in extraParameters)
                    {
                        if (string.Compare(param.Key, item.Name, StringComparison.Ordinal) == 0)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        remove.Add(param.Key);
                    }
                }
                if (remove.Count > 0)
                {
                    foreach (var item in remove)
                    {
                        sqlMediator.SqlServerExtraParameters.Remove(item);
                    }
                }
            }
        }
        /// <summary>
        /// Inverse of the mapping in RefreshUI: indexes 1, 2 and 3 pick shared memory, TCP and
        /// named pipes, and any other index, including -1 for no selection, stores the default
        /// protocol.
        /// </summary>
        private void setNetworkProtocol(SqlServerConnectMediator connDetails)
        {
            switch (comboBoxEditNetworkProtocol.SelectedIndex)
            {
                case 1: connDetails.NetworkProtocol = NetworkProtocolTypes.SharedMemory;
                    break;
                case 2: connDetails.NetworkProtocol = NetworkProtocolTypes.TCP;
                    break;
                case 3: connDetails.NetworkProtocol = NetworkProtocolTypes.NamedPipes;
                    break;
                default: connDetails.NetworkProtocol = NetworkProtocolTypes.Default;
                    break;
            }
        }
        #region Connection UI event handlers
        private void SqlServerConnectionControl_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Index 0 means Windows authentication. Switching to SQL Server authentication moves focus
        /// to the login box with the caret at the end of its text.
        /// </summary>
        private void comboBoxEditAuthentication_SelectedIndexChanged(object sender, EventArgs e)
        {
            connectMediator.WindowsAuthentication = comboBoxEditAuthentication.SelectedIndex == 0;
            SetCredentials();
            if (comboBoxEditAuthentication.SelectedIndex == 1)
            {
                editCtrlLogin.Focus();
                editCtrlLogin.SelectionStart = editCtrlLogin.Text.Length;
            }

            SignalChange();
        }

        /// <summary>
        /// Raises the base class change event carrying the mediator being edited, so listeners see
        /// the live values.
        /// </summary>
        private void SignalChange()
        {
            OnChange(new ConnectionPanelEventArgs(connectMediator));
        }

        /// <summary>
        /// Fills the authentication combo, login and password from the mediator with their handlers
        /// detached, so these assignments are not taken as user edits and do not set
        /// passwordModified or signal changes.
        /// </summary>
        private void SetCredentials()
        {
            comboBoxEditAuthentication.SelectedIndexChanged -= new System.EventHandler(this.comboBoxEditAuthentication_SelectedIndexChanged);
            editCtrlLogin.EditValueChanged -= new System.EventHandler(this.editCtrlLogin_EditValueChanged);
            editCtrlPassword.EditValueChanged -= new System.EventHandler(this.editCtrlPassword_EditValueChanged);

            var isWindowsAuthentication = connectMediator.WindowsAuthentication;

            comboBoxEditAuthentication.SelectedIndex = isWindowsAuthentication ? 0 : 1;
            editCtrlLogin.Text = connectMediator.TrueUserName;
            editCtrlLogin.Enabled = !isWindowsAuthentication;
            lblLogin.Enabled = editCtrlLogin.Enabled;

            // Reset before filling the password box; it stays false when a stored password exists
            // but is not shown, so SaveChanges keeps the stored value instead of saving the empty
            // box.
            this.passwordModified = false;
            if (isWindowsAuthentication)
            {
                editCtrlPassword.Text = string.Empty;
            }
            else
            {
                // A stored password is shown only when saving passwords is on or the form is in
                // edit mode; otherwise the box is left empty and SaveChanges keeps the stored
                // value as long as the user does not type.
                if (connectMediator.SavePassword || this.displayStyle == ConnectionFormStyle.Edit)
                {
                    editCtrlPassword.Text = connectMediator.Password;
                }
                else
                {
                    editCtrlPassword.Text = string.Empty;

                    if (connectMediator.Password != null && connectMediator.Password.Length > 0)
                        this.passwordModified = false;
                }
            }
            editCtrlPassword.Enabled = !isWindowsAuthentication;
            lblPassword.Enabled = editCtrlPassword.Enabled;

            // In connect mode the password box becomes the active control, since it is the field
            // most often still to be filled.
            if (this.displayStyle == ConnectionFormStyle.Connect)
            {
                base.ActiveControl = editCtrlPassword;
            }

            comboBoxEditAuthentication.SelectedIndexChanged += new System.EventHandler(this.comboBoxEditAuthentication_SelectedIndexChanged);
            editCtrlLogin.EditValueChanged += new System.EventHandler(this.editCtrlLogin_EditValueChanged);
            editCtrlPassword.EditValueChanged += new System.EventHandler(this.editCtrlPassword_EditValueChanged);
        }

        /// <summary>
        /// The Azure check reruns on each host edit so the authentication combo locks or unlocks as
        /// the server name changes.
        /// </summary>
        private void editCtrlServerName_EditValueChanged(object sender, System.EventArgs e)
        {
            connectMediator.HostName = editCtrlServerName.Text.Trim();
            SignalChange();
            CheckForAzure();
        }

        private void editCtrlLogin_EditValueChanged(object sender, System.EventArgs e)
        {
            connectMediator.UserName = editCtrlLogin.Text.Trim();
            SignalChange();
        }

        /// <summary>
        /// Any change to the password box, including clearing it, marks the password as modified.
        /// </summary>
        private void editCtrlPassword_EditValueChanged(object sender, System.EventArgs e)
        {
            connectMediator.Password = editCtrlPassword.Text;
            passwordModified = true;
            SignalChange();
        }

        private void editCtrlDatabase_Properties_EditValueChanged(object sender, EventArgs e)
        {
            ReadDatabaseName(connectMediator);
            SignalChange();
        }

        private void ceEncryptConnection_CheckedChanged(object sender, System.EventArgs e)
        {
            connectMediator.EncryptConnection = ceEncryptConnection.Checked;
            SignalChange();
        }

        private void comboBoxEditNetworkProtocol_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            setNetworkProtocol(connectMediator);
            SignalChange();
        }

        private void seNetworkPacketSize_EditValueChanged(object sender, System.EventArgs e)
        {
            connectMediator.NetworkPacketSize = Convert.ToInt32(this.seNetworkPacketSize.Value);
            SignalChange();
        }

        /// <summary>
        /// Compares the box text with the default placeholder using Global.CompareStrings; a match
        /// stores an empty database name and hides the clear button, anything else is stored as
        /// typed and shows it.
        /// </summary>
        private void ReadDatabaseName(ConnectMediator connDetails)
        {
            var dbNameFromUI = this.editCtrlDatabase.Text;
            //convert empty database name (edit control might hold value of '< default >') into empty string in connect mediator!
            if (Global.CompareStrings(dbNameFromUI, ConnectMediator.DatabaseDefault))
            {
                //Database Name Cleanup - hide clean-up button when database empty
                this.editCtrlDatabase.Properties.Buttons[0].Visible = false;
                connDetails.Database = string.Empty;
            }
            else
            {
                //Database Name Cleanup - show clean-up button when database not empty
                this.editCtrlDatabase.Properties.Buttons[0].Visible = true;
                connDetails.Database = dbNameFromUI;
            }

        }

        /// <summary>
        /// The ellipsis button opens the server browser with its search time taken from the
        /// settings; it is set on the dialog type before the dialog is created. Choosing a server
        /// sets the box text, which fires the host handler and so updates the mediator and the
        /// Azure check.
        /// </summary>
        private void editCtrlServerName_ButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            if (e.Button.Kind == ButtonPredefines.Ellipsis)
            {
                ServersEnumDialog.SearchInterval = Global.Settings.SearchInstancesTimeout.CurrentValue;
                ServersEnumDialog serversEnum = new ServersEnumDialog();
                try
                {
                    if (System.Windows.Forms.DialogResult.OK == serversEnum.ShowDialog(this))
                    {
                        var serverBox = sender as DevExpress.XtraEditors.ButtonEdit;
                        serverBox.Text = serversEnum.SelectedServer;
                        //Highlight the end of text
                        serverBox.SelectionStart = serverBox.Text.Length;
                    }
                }
                finally
                {
                    serversEnum.Dispose();
                }
            }
        }

        private void editCtrlDatabase_Properties_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            var buttonEdit = sender as DevExpress.XtraEditors.ButtonEdit;
            // The clear button puts back the placeholder, which the edit handler turns into an
            // empty database name; the ellipsis button opens a database search using a connection
            // string built from the current boxes.
            if (e.Button.Kind == ButtonPredefines.Delete)
            {
                buttonEdit.Text = ConnectMediator.DatabaseDefault;
            }
            else if (e.Button.Kind == ButtonPredefines.Ellipsis)
            {
                using (var frm = new SqlServerDbSearchForm(BuildSqlConnectionString()))
                    if (frm.ShowDialog() == DialogResult.OK)
                {
                    buttonEdit.Text = frm.SelectedDatabaseName;
                    //Highlight the end of text
                    buttonEdit.SelectionStart = buttonEdit.Text.Length;
                }
            }
        }

        /// <summary>
        /// Immutable holder for the server, authentication mode, login and password read from the
        /// controls to build a connection string.
        /// </summary>
        private sealed class SqlServerDmoConnectParams
        {
            public SqlServerDmoConnectParams(string serverInstance, bool osAuthentication, string userName, string password)
            {
                this.serverInstance = serverInstance;
                this.osAuthentication = osAuthentication;
                this.userName = userName;
                this.password = password;
            }

            private string serverInstance;
            private string userName;
            private string password;
            private bool osAuthentication;

            public string ServerInstance
            {
                get { return serverInstance; }
            }

            public string UserName
            {
                get { return userName; }
            }

            public string Password
            {
                get { return password; }
            }

            public bool OSAuthentication
            {
                get { return osAuthentication; }
            }
        }

        /// <summary>
        /// Builds a connection string carrying the application title, the server as data source,
        /// and either integrated security or the SQL Server login and password; only non-null
        /// values are assigned.
        /// </summary>
        private string BuildSqlConnectionString()
        {
            SqlServerDmoConnectParams connParams = this.GetDmoConnectParams();
            SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder();
            builder.ApplicationName = Global.ApplicationTitle;
            if (connParams.ServerInstance != null)
            {
                builder.DataSource = connParams.ServerInstance;
            }
            builder.IntegratedSecurity = connParams.OSAuthentication;
            if (!connParams.OSAuthentication)
            {
                if (connParams.UserName != null)
                {
                    builder.UserID = connParams.UserName;
                }
                if (connParams.Password != null)
                {
                    builder.Password = connParams.Password;
                }
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Reads server and login from the boxes as typed, without trimming. Under SQL Server
        /// authentication a password the user typed is used as is; an untouched box is passed
        /// through Encryption.Decrypt, and under Windows authentication the password stays empty.
        /// </summary>
        private SqlServerDmoConnectParams GetDmoConnectParams()
        {
            string serverInstance = this.editCtrlServerName.Text;
            string login = this.editCtrlLogin.Text;
            string password = string.Empty;

            if (!this.connectMediator.WindowsAuthentication)
            {
                if (this.passwordModified)
                {
                    password = this.editCtrlPassword.Text;
                }
                else
                {
                    password = Encryption.Decrypt(this.editCtrlPassword.Text);
                }
            }
            return new SqlServerDmoConnectParams(serverInstance, this.connectMediator.WindowsAuthentication, login, password);
        }

        #endregion Connection UI event handlers

        /// <summary>
        /// Changing the ODBC driver only signals a change; the selection is read in SaveChanges.
        /// </summary>
        private void odbcDriversCombo1_SelectedIndexChanged(object sender, EventArgs e)
        {
            SignalChange();
        }
    }
}
