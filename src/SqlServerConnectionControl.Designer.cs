namespace Quest.Toad.SqlServer
{
    using System.ComponentModel;
    using DevExpress.XtraEditors;

    public partial class SqlServerConnectionControl
    {
        /// <summary>
        /// Initialization.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlServerConnectionControl));
            var serializableAppearanceObject1 = new DevExpress.Utils.SerializableAppearanceObject();
            this.editCtrlServerName = new DevExpress.XtraEditors.ButtonEdit();
            this.comboBoxEditAuthentication = new DevExpress.XtraEditors.ComboBoxEdit();
            this.editCtrlLogin = new DevExpress.XtraEditors.TextEdit();
            this.editCtrlDatabase = new DevExpress.XtraEditors.ComboBoxEdit();
            this.editCtrlPassword = new DevExpress.XtraEditors.TextEdit();
            this.lblServername = new System.Windows.Forms.Label();
            this.lblAuthentication = new System.Windows.Forms.Label();
            this.lblLogin = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblDatabase = new System.Windows.Forms.Label();
            this.toadLabelDefaultOdbcDriver = new Quest.Toad.Controls.ToadLabel();
            this.odbcDriversCombo1 = new Quest.Toad.ConnectionManager.OdbcDriversCombo();
            this.xtraTabControlAdvanced = new DevExpress.XtraTab.XtraTabControl();
            this.xtraTabPageLogin = new DevExpress.XtraTab.XtraTabPage();
            this.peHostHelper = new DevExpress.XtraEditors.PictureEdit();
            this.ceEncryptConnection = new DevExpress.XtraEditors.CheckEdit();
            this.xtraTabPageOdbc = new DevExpress.XtraTab.XtraTabPage();
            this.extraParametersGrid = new Quest.Toad.Grid.ToadGridControl();
            this.groupControlNetworkOptions = new DevExpress.XtraEditors.GroupControl();
            this.lblBytes = new DevExpress.XtraEditors.LabelControl();
            this.seNetworkPacketSize = new DevExpress.XtraEditors.SpinEdit();
            this.lblNetworkPacketSize = new DevExpress.XtraEditors.LabelControl();
            this.lblNetworkProtocol = new DevExpress.XtraEditors.LabelControl();
            this.comboBoxEditNetworkProtocol = new DevExpress.XtraEditors.ComboBoxEdit();
            this.groupControlODBCDriver = new DevExpress.XtraEditors.GroupControl();
            this.toadLabelODBCDriver = new Quest.Toad.Controls.ToadLabel();
            ((System.ComponentModel.ISupportInitialize)(this.editCtrlServerName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditAuthentication.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.editCtrlLogin.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.editCtrlDatabase.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.editCtrlPassword.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.odbcDriversCombo1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControlAdvanced)).BeginInit();
            this.xtraTabControlAdvanced.SuspendLayout();
            this.xtraTabPageLogin.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.peHostHelper.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ceEncryptConnection.Properties)).BeginInit();
            this.xtraTabPageOdbc.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlNetworkOptions)).BeginInit();
            this.groupControlNetworkOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.seNetworkPacketSize.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditNetworkProtocol.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlODBCDriver)).BeginInit();
            this.groupControlODBCDriver.SuspendLayout();
            this.SuspendLayout();
            // 
            // editCtrlServerName
            // 
            resources.ApplyResources(this.editCtrlServerName, "editCtrlServerName");
            this.helpTopicProvider.SetHelpFile(this.editCtrlServerName, "");
            this.helpTopicProvider.SetHelpTopic(this.editCtrlServerName, "");
            this.editCtrlServerName.Name = "editCtrlServerName";
            this.editCtrlServerName.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.editCtrlServerName.ButtonPressed += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.editCtrlServerName_ButtonPressed);
            this.editCtrlServerName.EditValueChanged += new System.EventHandler(this.editCtrlServerName_EditValueChanged);
            // 
            // comboBoxEditAuthentication
            // 
            resources.ApplyResources(this.comboBoxEditAuthentication, "comboBoxEditAuthentication");
            this.helpTopicProvider.SetHelpFile(this.comboBoxEditAuthentication, "");
            this.helpTopicProvider.SetHelpTopic(this.comboBoxEditAuthentication, "");
            this.comboBoxEditAuthentication.Name = "comboBoxEditAuthentication";
            this.comboBoxEditAuthentication.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("comboBoxEditAuthentication.Properties.Buttons"))))});
            this.comboBoxEditAuthentication.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboBoxEditAuthentication.SelectedIndexChanged += new System.EventHandler(this.comboBoxEditAuthentication_SelectedIndexChanged);
            // 
            // editCtrlLogin
            // 
            resources.ApplyResources(this.editCtrlLogin, "editCtrlLogin");
            this.helpTopicProvider.SetHelpFile(this.editCtrlLogin, "");
            this.helpTopicProvider.SetHelpTopic(this.editCtrlLogin, "");
            this.editCtrlLogin.Name = "editCtrlLogin";
            this.editCtrlLogin.EditValueChanged += new System.EventHandler(this.editCtrlLogin_EditValueChanged);
            // 
            // editCtrlDatabase
            // 
            resources.ApplyResources(this.editCtrlDatabase, "editCtrlDatabase");
            this.helpTopicProvider.SetHelpFile(this.editCtrlDatabase, "");
            this.helpTopicProvider.SetHelpTopic(this.editCtrlDatabase, "");
            this.editCtrlDatabase.Name = "editCtrlDatabase";
            this.editCtrlDatabase.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("editCtrlDatabase.Properties.Buttons"))), resources.GetString("editCtrlDatabase.Properties.Buttons1"), ((int)(resources.GetObject("editCtrlDatabase.Properties.Buttons2"))), ((bool)(resources.GetObject("editCtrlDatabase.Properties.Buttons3"))), ((bool)(resources.GetObject("editCtrlDatabase.Properties.Buttons4"))), ((bool)(resources.GetObject("editCtrlDatabase.Properties.Buttons5"))), ((DevExpress.XtraEditors.ImageLocation)(resources.GetObject("editCtrlDatabase.Properties.Buttons6"))), ((System.Drawing.Image)(resources.GetObject("editCtrlDatabase.Properties.Buttons7"))), new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject1, resources.GetString("editCtrlDatabase.Properties.Buttons8"), resources.GetObject("editCtrlDatabase.Properties.Buttons9"), ((DevExpress.Utils.SuperToolTip)(resources.GetObject("editCtrlDatabase.Properties.Buttons10"))), ((bool)(resources.GetObject("editCtrlDatabase.Properties.Buttons11")))),
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.editCtrlDatabase.Properties.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.editCtrlDatabase_Properties_ButtonClick);
            this.editCtrlDatabase.Properties.EditValueChanged += new System.EventHandler(this.editCtrlDatabase_Properties_EditValueChanged);
            // 
            // editCtrlPassword
            // 
            resources.ApplyResources(this.editCtrlPassword, "editCtrlPassword");
            this.helpTopicProvider.SetHelpFile(this.editCtrlPassword, "");
            this.helpTopicProvider.SetHelpTopic(this.editCtrlPassword, "");
            this.editCtrlPassword.Name = "editCtrlPassword";
            this.editCtrlPassword.EditValueChanged += new System.EventHandler(this.editCtrlPassword_EditValueChanged);
            // 
            // lblServername
            // 
            resources.ApplyResources(this.lblServername, "lblServername");
            this.globalImageListManager.SetGlobalImages(this.lblServername, ((string[])(null)));
            this.helpTopicProvider.SetHelpFile(this.lblServername, "");
            this.helpTopicProvider.SetHelpTopic(this.lblServername, "");
            this.lblServername.Name = "lblServername";
            // 
            // lblAuthentication
            // 
            resources.ApplyResources(this.lblAuthentication, "lblAuthentication");
            this.globalImageListManager.SetGlobalImages(this.lblAuthentication, ((string[])(null)));
            this.helpTopicProvider.SetHelpFile(this.lblAuthentication, "");
            this.helpTopicProvider.SetHelpTopic(this.lblAuthentication, "");
            this.lblAuthentication.Name = "lblAuthentication";
            // 
            // lblLogin
            // 
            resources.ApplyResources(this.lblLogin, "lblLogin");
            this.globalImageListManager.SetGlobalImages(this.lblLogin, ((string[])(null)));
            this.helpTopicProvider.SetHelpFile(this.lblLogin, "");
            this.helpTopicProvider.SetHelpTopic(this.lblLogin, "");
            this.lblLogin.Name = "lblLogin";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.globalImageListManager.SetGlobalImages(this.lblPassword, ((string[])(null)));
            this.helpTopicProvider.SetHelpFile(this.lblPassword, "");
            this.helpTopicProvider.SetHelpTopic(this.lblPassword, "");
            this.lblPassword.Name = "lblPassword";
            // 
            // lblDatabase
            // 
            resources.ApplyResources(this.lblDatabase, "lblDatabase");
            this.globalImageListManager.SetGlobalImages(this.lblDatabase, ((string[])(null)));
            this.helpTopicProvider.SetHelpFile(this.lblDatabase, "");
            this.helpTopicProvider.SetHelpTopic(this.lblDatabase, "");
            this.lblDatabase.Name = "lblDatabase";
            // 
            // toadLabelDefaultOdbcDriver
            // 
            resources.ApplyResources(this.toadLabelDefaultOdbcDriver, "toadLabelDefaultOdbcDriver");
            this.globalImageListManager.SetGlobalImages(this.toadLabelDefaultOdbcDriver, ((string[])(null)));
            this.helpTopicProvider.SetHelpFile(this.toadLabelDefaultOdbcDriver, "");
            this.helpTopicProvider.SetHelpTopic(this.toadLabelDefaultOdbcDriver, "");
            this.toadLabelDefaultOdbcDriver.Name = "toadLabelDefaultOdbcDriver";
            // 
            // odbcDriversCombo1
            // 
            this.helpTopicProvider.SetHelpFile(this.odbcDriversCombo1, "");
            this.helpTopicProvider.SetHelpTopic(this.odbcDriversCombo1, "");
            resources.ApplyResources(this.odbcDriversCombo1, "odbcDriversCombo1");
            this.odbcDriversCombo1.Name = "odbcDriversCombo1";
            this.odbcDriversCombo1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("odbcDriversCombo1.Properties.Buttons"))))});
            this.odbcDriversCombo1.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.odbcDriversCombo1.SelectedIndexChanged += new System.EventHandler(this.odbcDriversCombo1_SelectedIndexChanged);
            // 
            // xtraTabControlAdvanced
            // 
            resources.ApplyResources(this.xtraTabControlAdvanced, "xtraTabControlAdvanced");
            this.globalImageListManager.SetGlobalImages(this.xtraTabControlAdvanced, ((string[])(null)));
            this.helpTopicProvider.SetHelpFile(this.xtraTabControlAdvanced, "");
            this.helpTopicProvider.SetHelpTopic(this.xtraTabControlAdvanced, "");
            this.xtraTabControlAdvanced.Name = "xtraTabControlAdvanced";
            this.xtraTabControlAdvanced.SelectedTabPage = this.xtraTabPageLogin;
            this.xtraTabControlAdvanced.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTabPageLogin,
            this.xtraTabPageOdbc});
            // 
            // xtraTabPageLogin
            // 
            this.xtraTabPageLogin.Controls.Add(this.peHostHelper);
            this.xtraTabPageLogin.Controls.Add(this.ceEncryptConnection);
            this.xtraTabPageLogin.Controls.Add(this.lblServername);
            this.xtraTabPageLogin.Controls.Add(this.lblAuthentication);
            this.xtraTabPageLogin.Controls.Add(this.lblLogin);
            this.xtraTabPageLogin.Controls.Add(this.editCtrlServerName);
            this.xtraTabPageLogin.Controls.Add(this.lblPassword);
            this.xtraTabPageLogin.Controls.Add(this.comboBoxEditAuthentication);
            this.xtraTabPageLogin.Controls.Add(this.lblDatabase);
            this.xtraTabPageLogin.Controls.Add(this.editCtrlLogin);
            this.xtraTabPageLogin.Controls.Add(this.editCtrlDatabase);
            this.xtraTabPageLogin.Controls.Add(this.editCtrlPassword);
            this.helpTopicProvider.SetHelpFile(this.xtraTabPageLogin, "");
            this.helpTopicProvider.SetHelpTopic(this.xtraTabPageLogin, "");
            this.xtraTabPageLogin.Name = "xtraTabPageLogin";
            resources.ApplyResources(this.xtraTabPageLogin, "xtraTabPageLogin");
            // 
            // peHostHelper
            // 
            this.helpTopicProvider.SetHelpFile(this.peHostHelper, "");
            this.helpTopicProvider.SetHelpTopic(this.peHostHelper, "");
            resources.ApplyResources(this.peHostHelper, "peHostHelper");
            this.peHostHelper.Name = "peHostHelper";
            this.peHostHelper.Properties.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("peHostHelper.Properties.Appearance.BackColor")));
            this.peHostHelper.Properties.Appearance.Options.UseBackColor = true;
            this.peHostHelper.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            // 
            // ceEncryptConnection
            // 
            this.helpTopicProvider.SetHelpFile(this.ceEncryptConnection, "");
            this.helpTopicProvider.SetHelpTopic(this.ceEncryptConnection, "");
            resources.ApplyResources(this.ceEncryptConnection, "ceEncryptConnection");
            this.ceEncryptConnection.Name = "ceEncryptConnection";
            this.ceEncryptConnection.Properties.Caption = resources.GetString("ceEncryptConnection.Properties.Caption");
            this.ceEncryptConnection.CheckedChanged += new System.EventHandler(this.ceEncryptConnection_CheckedChanged);
            // 
            // xtraTabPageOdbc
            // 
            this.xtraTabPageOdbc.Controls.Add(this.extraParametersGrid);
            this.xtraTabPageOdbc.Controls.Add(this.groupControlNetworkOptions);
            this.xtraTabPageOdbc.Controls.Add(this.groupControlODBCDriver);
            this.helpTopicProvider.SetHelpFile(this.xtraTabPageOdbc, "");
            this.helpTopicProvider.SetHelpTopic(this.xtraTabPageOdbc, "");
            this.xtraTabPageOdbc.Name = "xtraTabPageOdbc";
            resources.ApplyResources(this.xtraTabPageOdbc, "xtraTabPageOdbc");
            // 
            // extraParametersGrid
            // 
            this.extraParametersGrid.AllowCardView = false;
            this.extraParametersGrid.AllowDataHistogram = false;
            this.extraParametersGrid.AllowDeleteRow = false;
            this.extraParametersGrid.AllowFilter = Quest.Toad.Grid.SettingOverride.Yes;
            this.extraParametersGrid.AllowFooter = Quest.Toad.Grid.SettingOverride.Yes;
            this.extraParametersGrid.AllowGroup = Quest.Toad.Grid.SettingOverride.Yes;
            this.extraParametersGrid.AllowInsertRow = false;
            this.extraParametersGrid.AllowPrint = false;
            this.extraParametersGrid.AllowPublishing = false;
            this.extraParametersGrid.AllowSendToLocalStorage = true;
            this.extraParametersGrid.AllowSendToVisualization = false;
            this.extraParametersGrid.AllowSort = Quest.Toad.Grid.SettingOverride.Yes;
            this.extraParametersGrid.AllowTransformAndCleanse = false;
            resources.ApplyResources(this.extraParametersGrid, "extraParametersGrid");
            this.extraParametersGrid.AutoPopulateColumns = false;
            this.extraParametersGrid.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.extraParametersGrid.ConfirmationRowDeletion = true;
            this.helpTopicProvider.SetHelpFile(this.extraParametersGrid, "");
            this.helpTopicProvider.SetHelpTopic(this.extraParametersGrid, "");
            this.extraParametersGrid.Name = "extraParametersGrid";
            this.extraParametersGrid.ShowContextMenu = false;
            this.extraParametersGrid.ShowNavigatorPanelEditButtons = true;
            this.extraParametersGrid.UseEmbeddedNavigator = false;
            // 
            // groupControlNetworkOptions
            // 
            resources.ApplyResources(this.groupControlNetworkOptions, "groupControlNetworkOptions");
            this.groupControlNetworkOptions.Controls.Add(this.lblBytes);
            this.groupControlNetworkOptions.Controls.Add(this.seNetworkPacketSize);
            this.groupControlNetworkOptions.Controls.Add(this.lblNetworkPacketSize);
            this.groupControlNetworkOptions.Controls.Add(this.lblNetworkProtocol);
            this.groupControlNetworkOptions.Controls.Add(this.comboBoxEditNetworkProtocol);
            this.helpTopicProvider.SetHelpFile(this.groupControlNetworkOptions, "");
            this.helpTopicProvider.SetHelpTopic(this.groupControlNetworkOptions, "");
            this.groupControlNetworkOptions.Name = "groupControlNetworkOptions";
            // 
            // lblBytes
            // 
            this.helpTopicProvider.SetHelpFile(this.lblBytes, "");
            this.helpTopicProvider.SetHelpTopic(this.lblBytes, "");
            resources.ApplyResources(this.lblBytes, "lblBytes");
            this.lblBytes.Name = "lblBytes";
            // 
            // seNetworkPacketSize
            // 
            resources.ApplyResources(this.seNetworkPacketSize, "seNetworkPacketSize");
            this.helpTopicProvider.SetHelpFile(this.seNetworkPacketSize, "");
            this.helpTopicProvider.SetHelpTopic(this.seNetworkPacketSize, "");
            this.seNetworkPacketSize.Name = "seNetworkPacketSize";
            this.seNetworkPacketSize.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.seNetworkPacketSize.Properties.IsFloatValue = false;
            this.seNetworkPacketSize.Properties.Mask.EditMask = resources.GetString("seNetworkPacketSize.Properties.Mask.EditMask");
            this.seNetworkPacketSize.Properties.MaxValue = new decimal(new int[] {
            32768,
            0,
            0,
            0});
            this.seNetworkPacketSize.Properties.MinValue = new decimal(new int[] {
            512,
            0,
            0,
            0});
            this.seNetworkPacketSize.EditValueChanged += new System.EventHandler(this.seNetworkPacketSize_EditValueChanged);
            // 
            // lblNetworkPacketSize
            // 
            this.helpTopicProvider.SetHelpFile(this.lblNetworkPacketSize, "");
            this.helpTopicProvider.SetHelpTopic(this.lblNetworkPacketSize, "");
            resources.ApplyResources(this.lblNetworkPacketSize, "lblNetworkPacketSize");
            this.lblNetworkPacketSize.Name = "lblNetworkPacketSize";
            // 
            // lblNetworkProtocol
            // 
            this.helpTopicProvider.SetHelpFile(this.lblNetworkProtocol, "");
            this.helpTopicProvider.SetHelpTopic(this.lblNetworkProtocol, "");
            resources.ApplyResources(this.lblNetworkProtocol, "lblNetworkProtocol");
            this.lblNetworkProtocol.Name = "lblNetworkProtocol";
            // 
            // comboBoxEditNetworkProtocol
            // 
            resources.ApplyResources(this.comboBoxEditNetworkProtocol, "comboBoxEditNetworkProtocol");
            this.helpTopicProvider.SetHelpFile(this.comboBoxEditNetworkProtocol, "");
            this.helpTopicProvider.SetHelpTopic(this.comboBoxEditNetworkProtocol, "");
            this.comboBoxEditNetworkProtocol.Name = "comboBoxEditNetworkProtocol";
            this.comboBoxEditNetworkProtocol.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("comboBoxEditNetworkProtocol.Properties.Buttons"))))});
            this.comboBoxEditNetworkProtocol.SelectedIndexChanged += new System.EventHandler(this.comboBoxEditNetworkProtocol_SelectedIndexChanged);
            // 
            // groupControlODBCDriver
            // 
            resources.ApplyResources(this.groupControlODBCDriver, "groupControlODBCDriver");
            this.groupControlODBCDriver.Controls.Add(this.toadLabelODBCDriver);
            this.groupControlODBCDriver.Controls.Add(this.odbcDriversCombo1);
            this.groupControlODBCDriver.Controls.Add(this.toadLabelDefaultOdbcDriver);
            this.helpTopicProvider.SetHelpFile(this.groupControlODBCDriver, "");
            this.helpTopicProvider.SetHelpTopic(this.groupControlODBCDriver, "");
            this.groupControlODBCDriver.Name = "groupControlODBCDriver";
            // 
            // toadLabelODBCDriver
            // 
            resources.ApplyResources(this.toadLabelODBCDriver, "toadLabelODBCDriver");
            this.globalImageListManager.SetGlobalImages(this.toadLabelODBCDriver, ((string[])(null)));
            this.helpTopicProvider.SetHelpFile(this.toadLabelODBCDriver, "");
            this.helpTopicProvider.SetHelpTopic(this.toadLabelODBCDriver, "");
            this.toadLabelODBCDriver.Name = "toadLabelODBCDriver";
            // 
            // SqlServerConnectionControl
            // 
            this.Controls.Add(this.xtraTabControlAdvanced);
            this.helpTopicProvider.SetHelpFile(this, "");
            this.helpTopicProvider.SetHelpTopic(this, "");
            this.Name = "SqlServerConnectionControl";
            resources.ApplyResources(this, "$this");
            this.Load += new System.EventHandler(this.SqlServerConnectionControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.editCtrlServerName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditAuthentication.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.editCtrlLogin.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.editCtrlDatabase.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.editCtrlPassword.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.odbcDriversCombo1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControlAdvanced)).EndInit();
            this.xtraTabControlAdvanced.ResumeLayout(false);
            this.xtraTabPageLogin.ResumeLayout(false);
            this.xtraTabPageLogin.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.peHostHelper.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ceEncryptConnection.Properties)).EndInit();
            this.xtraTabPageOdbc.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControlNetworkOptions)).EndInit();
            this.groupControlNetworkOptions.ResumeLayout(false);
            this.groupControlNetworkOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.seNetworkPacketSize.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditNetworkProtocol.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlODBCDriver)).EndInit();
            this.groupControlODBCDriver.ResumeLayout(false);
            this.groupControlODBCDriver.PerformLayout();
            this.ResumeLayout(false);

        }

        private DevExpress.XtraEditors.ButtonEdit editCtrlServerName;
        private DevExpress.XtraEditors.ComboBoxEdit comboBoxEditAuthentication;
        private DevExpress.XtraEditors.TextEdit editCtrlLogin;
        private DevExpress.XtraEditors.TextEdit editCtrlPassword;
        private DevExpress.XtraEditors.ComboBoxEdit editCtrlDatabase;
        private System.Windows.Forms.Label lblServername;
        private System.Windows.Forms.Label lblAuthentication;
        private System.Windows.Forms.Label lblLogin;
        private System.Windows.Forms.Label lblPassword;
        private Quest.Toad.Controls.ToadLabel toadLabelDefaultOdbcDriver;
        private Quest.Toad.ConnectionManager.OdbcDriversCombo odbcDriversCombo1;
        private DevExpress.XtraTab.XtraTabControl xtraTabControlAdvanced;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageLogin;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageOdbc;
        private DevExpress.XtraEditors.GroupControl groupControlODBCDriver;
        private Quest.Toad.Controls.ToadLabel toadLabelODBCDriver;
        private DevExpress.XtraEditors.CheckEdit ceEncryptConnection;
        private DevExpress.XtraEditors.GroupControl groupControlNetworkOptions;
        private DevExpress.XtraEditors.LabelControl lblBytes;
        private DevExpress.XtraEditors.SpinEdit seNetworkPacketSize;
        private DevExpress.XtraEditors.LabelControl lblNetworkPacketSize;
        private DevExpress.XtraEditors.LabelControl lblNetworkProtocol;
        private DevExpress.XtraEditors.ComboBoxEdit comboBoxEditNetworkProtocol;
        private DevExpress.XtraEditors.PictureEdit peHostHelper;
        private Quest.Toad.Grid.ToadGridControl extraParametersGrid;
        private System.Windows.Forms.Label lblDatabase;
        
    }
}
