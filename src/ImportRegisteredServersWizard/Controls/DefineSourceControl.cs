/*
 * Lets the user pick where the registered servers are read from: one of four radio buttons, plus a
 * file name or a connection for the file and central management server choices. The constructor
 * fills the connection list from the SQL Server group of the connection hierarchy and then calls
 * UpdateState, so only the input belonging to the checked radio is enabled. Every radio's
 * CheckedChanged runs UpdateState again. The wizard then reads ImportType, FileName and
 * SelectedConnectionOptions to drive the import.
 */
using System;
using System.Windows.Forms;
using Quest.Toad.Controls;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Grouping;
using Quest.Toad.Util;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.Controls
{
	/// <summary>
	/// The wizard's source page: where the registered servers are read from.
	/// </summary>
	internal sealed class DefineSourceControl : BaseUserControl
	{
		private RadioButton radioEnterpriseManager;
		private RadioButton radioQuestCentral;
		private RadioButton radioFile;
		private RadioButton radioCMS;
		private DevExpress.XtraEditors.ButtonEdit editFileName;
		private ListBox listConnections;

		public DefineSourceControl()
		{
			InitializeComponent();
			AddConnections(Global.ConnHierarchy.FindGroup(typeof(SqlServerConnectMediator)));
			UpdateState(this, EventArgs.Empty);
		}

		/// <summary>
		/// The radios are tested in order, and Enterprise Manager is the fallback. That fallback
		/// also matches the designer default, which checks radioEnterpriseManager.
		/// </summary>
		public EnumImportTypeList ImportType
		{
			get
			{
				if (radioQuestCentral.Checked)
					return EnumImportTypeList.QuestCentral;
				if (radioFile.Checked)
					return EnumImportTypeList.FromFile;
				if (radioCMS.Checked)
					return EnumImportTypeList.CMSConnections;
				return EnumImportTypeList.EnterpriseManager;
			}
		}

		public string FileName
		{
			get { return editFileName.Text; }
		}

		/// <summary>The connection chosen for the central management server, or null.</summary>
		public ConnectMediator SelectedConnectionOptions
		{
			get { return listConnections.SelectedItem as ConnectMediator; }
		}

		/// <summary>
		/// If the Quest Central radio is hidden while checked, the check moves to Enterprise
		/// Manager, so ImportType never reports a source the user cannot see.
		/// </summary>
		public void ShowImportFromQuestCentral(bool show)
		{
			radioQuestCentral.Visible = show;
			if (!show && radioQuestCentral.Checked)
				radioEnterpriseManager.Checked = true;
		}

		/// <summary>
		/// Walks groups depth first, so connections in nested groups appear in the flat list too. A
		/// null group, meaning the hierarchy has no SQL Server group, leaves the list empty. Each
		/// item is the node's ConnectOptions, displayed through DescriptionShort.
		/// </summary>
		private void AddConnections(ConnGroupNode group)
		{
			if (group == null)
				return;
			foreach (Node node in group)
			{
				if (node.IsGroup)
					AddConnections(node as ConnGroupNode);
				else
					listConnections.Items.Add(node.ConnectOptions);
			}
		}

		private void UpdateState(object sender, EventArgs e)
		{
			editFileName.Enabled = radioFile.Checked;
			listConnections.Enabled = radioCMS.Checked;
		}

		/// <summary>
		/// The dialog opens on the current text, and a cancelled dialog leaves the text as it was.
		/// </summary>
		private void editFileName_ButtonPressed(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = Global.GetString(GetType(), "Connection files (*.xml)|*.xml|All files (*.*)|*.*");
				dialog.FileName = editFileName.Text;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					editFileName.Text = dialog.FileName;
			}
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.radioEnterpriseManager = new System.Windows.Forms.RadioButton();
			this.radioQuestCentral = new System.Windows.Forms.RadioButton();
			this.radioFile = new System.Windows.Forms.RadioButton();
			this.editFileName = new DevExpress.XtraEditors.ButtonEdit();
			this.radioCMS = new System.Windows.Forms.RadioButton();
			this.listConnections = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// radioEnterpriseManager
			// 
			this.radioEnterpriseManager.Checked = true;
			this.radioEnterpriseManager.Dock = System.Windows.Forms.DockStyle.Top;
			this.radioEnterpriseManager.Name = "radioEnterpriseManager";
			this.radioEnterpriseManager.Size = new System.Drawing.Size(520, 24);
			this.radioEnterpriseManager.TabIndex = 0;
			this.radioEnterpriseManager.Text = "Enterprise Manager and Management Studio registered servers";
			this.radioEnterpriseManager.CheckedChanged += new System.EventHandler(this.UpdateState);
			// 
			// radioQuestCentral
			// 
			this.radioQuestCentral.Dock = System.Windows.Forms.DockStyle.Top;
			this.radioQuestCentral.Name = "radioQuestCentral";
			this.radioQuestCentral.Size = new System.Drawing.Size(520, 24);
			this.radioQuestCentral.TabIndex = 1;
			this.radioQuestCentral.Text = "Quest Central registered servers";
			this.radioQuestCentral.CheckedChanged += new System.EventHandler(this.UpdateState);
			// 
			// radioFile
			// 
			this.radioFile.Dock = System.Windows.Forms.DockStyle.Top;
			this.radioFile.Name = "radioFile";
			this.radioFile.Size = new System.Drawing.Size(520, 24);
			this.radioFile.TabIndex = 2;
			this.radioFile.Text = "Connection file:";
			this.radioFile.CheckedChanged += new System.EventHandler(this.UpdateState);
			// 
			// editFileName
			// 
			this.editFileName.Dock = System.Windows.Forms.DockStyle.Top;
			this.editFileName.Name = "editFileName";
			this.editFileName.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
			new DevExpress.XtraEditors.Controls.EditorButton()});
			this.editFileName.Size = new System.Drawing.Size(520, 20);
			this.editFileName.TabIndex = 3;
			this.editFileName.ButtonPressed += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.editFileName_ButtonPressed);
			// 
			// radioCMS
			// 
			this.radioCMS.Dock = System.Windows.Forms.DockStyle.Top;
			this.radioCMS.Name = "radioCMS";
			this.radioCMS.Size = new System.Drawing.Size(520, 24);
			this.radioCMS.TabIndex = 4;
			this.radioCMS.Text = "Central Management Server of the connection:";
			this.radioCMS.CheckedChanged += new System.EventHandler(this.UpdateState);
			// 
			// listConnections
			// 
			this.listConnections.DisplayMember = "DescriptionShort";
			this.listConnections.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listConnections.IntegralHeight = false;
			this.listConnections.Name = "listConnections";
			this.listConnections.TabIndex = 5;
			// 
			// DefineSourceControl
			// 
			this.Controls.Add(this.listConnections);
			this.Controls.Add(this.radioCMS);
			this.Controls.Add(this.editFileName);
			this.Controls.Add(this.radioFile);
			this.Controls.Add(this.radioQuestCentral);
			this.Controls.Add(this.radioEnterpriseManager);
			this.Name = "DefineSourceControl";
			this.Padding = new System.Windows.Forms.Padding(8);
			this.Size = new System.Drawing.Size(536, 284);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
