/*
 * Runs a five-page wizard that imports registered server connections and groups, and also offers a
 * silent path that imports everything with no user choices. In the wizard, the define-source page
 * checks the chosen file or Central Management Server connection on Next. The selecting page then
 * loads the current node tree, marks its group and server nodes as not movable, and hands it to
 * ServerSelectControl. Pressing Next on the review page imports the selected nodes through
 * ImportHelper.ImportNodeList, and the final page reports the result. A static field allows only
 * one wizard window at a time and toggles the auto-invoke setting while that window is open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Xml.Serialization;
using DevExpress.XtraEditors; 
using Quest.Toad.ConnectionManager;
using Quest.Toad.Gui;
using Quest.Toad.Gui.Confirmations;
using Quest.Toad.Util;
using DevExpress.XtraBars;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard.Controls;
using Quest.Toad.SqlServer.NetworkUtils;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard
{
    public sealed class ImportRegisteredServersForm : BaseDialogForm
    {
        #region Members
        /// <summary>
        /// The one open wizard instance, or null when none is open. InvokeWizard sets it and
        /// wzd_FormClosed clears it.
        /// </summary>
        private static ImportRegisteredServersForm wzd; 

        private System.ComponentModel.IContainer components;
        private Quest.Toad.Controls.Wizard.Wizard wizard;
        private Quest.Toad.Controls.Wizard.WizardPage pageWelcome;
        private DevExpress.XtraEditors.CheckEdit checkShowNextTime;
        private Quest.Toad.Controls.Wizard.WizardPage pageDefineSource;
        private Quest.Toad.Controls.Wizard.WizardPage pageSelecting;
        private DefineSourceControl defineSourceControl;
        private ServerSelectControl serverSelectControl;
        private Quest.Toad.Controls.Wizard.WizardPage pageFinal;
        private DevExpress.XtraEditors.MemoEdit memoSummary;
        private Quest.Toad.Controls.Wizard.WizardPage pageReview;
        private DevExpress.XtraEditors.MemoEdit memoInfo;
       
        #endregion

        #region Properties
        /// <summary>
        /// Path of the per-user RegSrvr.xml under the "90" tools folder, which InvokeSilentImport
        /// reads for its 2005 group. The 2008 property differs only in using "100".
        /// </summary>
        public static String RegSrvrFilePath_SQL2005
        {
            get
            {
               return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Microsoft SQL Server\\90\\Tools\\Shell\\RegSrvr.xml";
            }
        }

        public static String RegSrvrFilePath_SQL2008
        {
            get
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Microsoft SQL Server\\100\\Tools\\Shell\\RegSrvr.xml";
            }
        }
        #endregion 

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Registers the pages in the order welcome, define source, selecting, review, final, and
        /// wires their page events. The review page's CloseFromNext is bound to
        /// pageSelecting_CloseFromNext, so the import happens when Next is pressed on the review
        /// page.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportRegisteredServersForm));
            this.wizard = new Quest.Toad.Controls.Wizard.Wizard();
            this.pageSelecting = new Quest.Toad.Controls.Wizard.WizardPage();
            this.serverSelectControl = new ServerSelectControl();
            this.pageReview = new Quest.Toad.Controls.Wizard.WizardPage();
            this.memoInfo = new DevExpress.XtraEditors.MemoEdit();
            this.pageDefineSource = new Quest.Toad.Controls.Wizard.WizardPage();
            this.defineSourceControl = new DefineSourceControl();
            this.pageWelcome = new Quest.Toad.Controls.Wizard.WizardPage();
            this.checkShowNextTime = new DevExpress.XtraEditors.CheckEdit();
            this.pageFinal = new Quest.Toad.Controls.Wizard.WizardPage();
            this.memoSummary = new DevExpress.XtraEditors.MemoEdit();
            this.wizard.SuspendLayout();
            this.pageSelecting.SuspendLayout();
            this.pageReview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.memoInfo.Properties)).BeginInit();
            this.pageDefineSource.SuspendLayout();
            this.pageWelcome.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkShowNextTime.Properties)).BeginInit();
            this.pageFinal.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.memoSummary.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // wizard
            // 
            this.wizard.Appearance.Options.UseImage = true;
            this.wizard.Controls.Add(this.pageFinal);
            this.wizard.Controls.Add(this.pageReview);
            this.wizard.Controls.Add(this.pageSelecting);
            this.wizard.Controls.Add(this.pageDefineSource);
            this.wizard.Controls.Add(this.pageWelcome);
            resources.ApplyResources(this.wizard, "wizard");
            this.helpTopicProvider.SetHelpFile(this.wizard, "");
            this.helpTopicProvider.SetHelpTopic(this.wizard, "");
            this.wizard.Name = "wizard";
            this.wizard.Pages.AddRange(new Quest.Toad.Controls.Wizard.WizardPage[] {
            this.pageWelcome,
            this.pageDefineSource,
            this.pageSelecting,
            this.pageReview,
            this.pageFinal});
            this.toolTip.SetSuperTip(this.wizard, null);
            // 
            // pageSelecting
            // 
            this.pageSelecting.Controls.Add(this.serverSelectControl);
            resources.ApplyResources(this.pageSelecting, "pageSelecting");
            this.helpTopicProvider.SetHelpFile(this.pageSelecting, "");
            this.helpTopicProvider.SetHelpTopic(this.pageSelecting, "");
            this.pageSelecting.Name = "pageSelecting";
            this.toolTip.SetSuperTip(this.pageSelecting, null);
            this.pageSelecting.ShowFromNext += new System.EventHandler(this.pageSelecting_ShowFromNext);
            // 
            // serverSelectControl
            // 
            resources.ApplyResources(this.serverSelectControl, "serverSelectControl");
            this.helpTopicProvider.SetHelpFile(this.serverSelectControl, "");
            this.helpTopicProvider.SetHelpTopic(this.serverSelectControl, "");
            this.serverSelectControl.Name = "serverSelectControl";
            this.toolTip.SetSuperTip(this.serverSelectControl, null);
            // 
            // pageReview
            // 
            this.pageReview.Controls.Add(this.memoInfo);
            resources.ApplyResources(this.pageReview, "pageReview");
            this.helpTopicProvider.SetHelpFile(this.pageReview, "");
            this.helpTopicProvider.SetHelpTopic(this.pageReview, "");
            this.pageReview.Name = "pageReview";
            this.toolTip.SetSuperTip(this.pageReview, null);
            this.pageReview.CloseFromNext += new Quest.Toad.Controls.Wizard.PageEventHandler(this.pageSelecting_CloseFromNext);
            this.pageReview.ShowFromNext += new System.EventHandler(this.pageReview_ShowFromNext);
            // 
            // memoInfo
            // 
            resources.ApplyResources(this.memoInfo, "memoInfo");
            this.helpTopicProvider.SetHelpFile(this.memoInfo, "");
            this.helpTopicProvider.SetHelpTopic(this.memoInfo, "");
            this.memoInfo.Name = "memoInfo";
            // 
            // pageDefineSource
            // 
            this.pageDefineSource.Controls.Add(this.defineSourceControl);
            resources.ApplyResources(this.pageDefineSource, "pageDefineSource");
            this.helpTopicProvider.SetHelpFile(this.pageDefineSource, "");
            this.helpTopicProvider.SetHelpTopic(this.pageDefineSource, "");
            this.pageDefineSource.Name = "pageDefineSource";
            this.toolTip.SetSuperTip(this.pageDefineSource, null);
            this.pageDefineSource.CloseFromNext += new Quest.Toad.Controls.Wizard.PageEventHandler(this.pageDefineSource_CloseFromNext);
            this.pageDefineSource.ShowFromNext += new System.EventHandler(this.pageDefineSource_ShowFromNext);
            // 
            // defineSourceControl
            // 
            resources.ApplyResources(this.defineSourceControl, "defineSourceControl");
            this.defineSourceControl.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.defineSourceControl.Appearance.Options.UseFont = true;
            this.helpTopicProvider.SetHelpFile(this.defineSourceControl, "");
            this.helpTopicProvider.SetHelpTopic(this.defineSourceControl, "");
            this.defineSourceControl.Name = "defineSourceControl";
            this.toolTip.SetSuperTip(this.defineSourceControl, null);
            // 
            // pageWelcome
            // 
            this.pageWelcome.Controls.Add(this.checkShowNextTime);
            resources.ApplyResources(this.pageWelcome, "pageWelcome");
            this.helpTopicProvider.SetHelpFile(this.pageWelcome, "");
            this.helpTopicProvider.SetHelpTopic(this.pageWelcome, "");
            this.pageWelcome.Name = "pageWelcome";
            this.pageWelcome.PageStyle = Quest.Toad.Controls.Wizard.WizardPageStyle.Welcome;
            this.toolTip.SetSuperTip(this.pageWelcome, null);
            this.pageWelcome.CloseFromNext += new Quest.Toad.Controls.Wizard.PageEventHandler(this.pageWelcome_CloseFromNext);
            // 
            // checkShowNextTime
            // 
            resources.ApplyResources(this.checkShowNextTime, "checkShowNextTime");
            this.helpTopicProvider.SetHelpFile(this.checkShowNextTime, "");
            this.helpTopicProvider.SetHelpTopic(this.checkShowNextTime, "");
            this.checkShowNextTime.Name = "checkShowNextTime";
            this.checkShowNextTime.Properties.Appearance.BackColor = System.Drawing.Color.White;
            this.checkShowNextTime.Properties.Appearance.Options.UseBackColor = true;
            this.checkShowNextTime.Properties.Caption = resources.GetString("checkShowNextTime.Properties.Caption");
            // 
            // pageFinal
            // 
            this.pageFinal.Controls.Add(this.memoSummary);
            resources.ApplyResources(this.pageFinal, "pageFinal");
            this.helpTopicProvider.SetHelpFile(this.pageFinal, "");
            this.helpTopicProvider.SetHelpTopic(this.pageFinal, "");
            this.pageFinal.Name = "pageFinal";
            this.pageFinal.PageStyle = Quest.Toad.Controls.Wizard.WizardPageStyle.Finish;
            this.toolTip.SetSuperTip(this.pageFinal, null);
            this.pageFinal.ShowFromNext += new System.EventHandler(this.pageFinal_ShowFromNext);
            // 
            // memoSummary
            // 
            resources.ApplyResources(this.memoSummary, "memoSummary");
            this.helpTopicProvider.SetHelpFile(this.memoSummary, "");
            this.helpTopicProvider.SetHelpTopic(this.memoSummary, "");
            this.memoSummary.Name = "memoSummary";
            // 
            // ImportRegisteredServersForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizard);
            this.helpTopicProvider.SetHelpFile(this, "");
            this.helpTopicProvider.SetHelpTopic(this, "");
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Name = "ImportRegisteredServersForm";
            this.toolTip.SetSuperTip(this, null);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImportRegisteredServersForm_FormClosing);
            this.wizard.ResumeLayout(false);
            this.pageSelecting.ResumeLayout(false);
            this.pageReview.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.memoInfo.Properties)).EndInit();
            this.pageDefineSource.ResumeLayout(false);
            this.pageWelcome.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.checkShowNextTime.Properties)).EndInit();
            this.pageFinal.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.memoSummary.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
        
        public ImportRegisteredServersForm()
        {
            InitializeComponent();
            
            // The preference saved by pageWelcome_CloseFromNext disables the welcome page.
            if (SqlServerProviderSettings.Instance.HideWelcomePageImportServersWizard)
                this.pageWelcome.Enabled = false;
            // ServerSelectControl drives the wizard's Next button through this event, so Next
            // follows the control's selection state.
            serverSelectControl.SetNextButtonState += new ServerSelectControl.SetNextButtonStateDelegate(serverSelectControl_SetNextButtonState);

            // The matching import option appears only when
            // ImportFromQuestCentral.QuestCentralIsInstalled returns true.
            defineSourceControl.ShowImportFromQuestCentral(ImportRegisteredServersWizard.PL.ImportFromQuestCentral.QuestCentralIsInstalled());
            
            this.wizard.CancelEnabled = true;
            this.wizard.CloseFromCancel += new System.ComponentModel.CancelEventHandler(wizard_CloseFromCancel);

        }

        #region [Common logic]

        /// <summary>
        /// Asks for confirmation when DialogResult is Cancel. Answering No sets e.Cancel and keeps
        /// the wizard open.
        /// </summary>
        private void wizard_CloseFromCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if ((this.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                && (ConfirmationForm.Show(SqlServerProviderConfirmations.MessageOnExitImportRegisteredServersWizard
                    , ConfirmationButtons.YesNo
                    , this.Text
                    , Global.GetString(typeof(ImportRegisteredServersForm), "Are you sure you want to exit from the wizard?")
                    ) == System.Windows.Forms.DialogResult.No)
                )
                e.Cancel = true;
        }

        /// <summary>
        /// Saves the check box state, so the constructor disables the welcome page the next time
        /// the wizard is created.
        /// </summary>
        private void pageWelcome_CloseFromNext(object sender, Quest.Toad.Controls.Wizard.PageEventArgs e)
        {
            SqlServerProviderSettings.Instance.HideWelcomePageImportServersWizard = checkShowNextTime.Checked;
        }

        private void pageDefineSource_ShowFromNext(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Checks the chosen source before leaving the page. Each of these produces a message: a
        /// missing file, no CMS connection, a connection that is not a SqlServerConnectMediator, or
        /// an Azure connection. An exception thrown by these checks becomes the message too. When
        /// there is a message it is shown, and e.Page is reset to this page so the wizard stays
        /// here.
        /// </summary>
        private void pageDefineSource_CloseFromNext(object sender, Quest.Toad.Controls.Wizard.PageEventArgs e)
        {
            string msg = null; 

            try
            {

                if (defineSourceControl.ImportType == EnumImportTypeList.FromFile)
                {
                    if (!File.Exists(defineSourceControl.FileName))
                        msg = Global.GetString(typeof(ImportRegisteredServersForm), "The file does not exist.");
                }
                else
                    if (defineSourceControl.ImportType == EnumImportTypeList.CMSConnections)
                    {
                        if (defineSourceControl.SelectedConnectionOptions == null)
                            msg = Global.GetString(typeof(ImportRegisteredServersForm), "Central Management Server connection is not selected.");
                        else
                            if (!(defineSourceControl.SelectedConnectionOptions is SqlServerConnectMediator))
                                msg = Global.GetString(typeof(ImportRegisteredServersForm), "Central Management Server is supported by SQL Server connections only.");
                            else
                                if (SqlServerProvider.IsAzure(defineSourceControl.SelectedConnectionOptions as SqlServerConnectMediator))
                                    msg = Global.GetString(typeof(ImportRegisteredServersForm), "SQL Azure connections do not support Central Management Server.");
                    }

            }
            catch (Exception exc)
            {
                msg = exc.Message;
            }

            if (msg != null)
            {
                ConfirmationForm.Show(ConfirmationButtons.OK, SystemIcons.Error, this.Text, Global.GetString(typeof(ImportRegisteredServersForm), msg));
                e.Page = this.pageDefineSource;
            }
        }
        
        /// <summary>
        /// Fetches a fresh node list each time the page is entered via Next, then marks its group
        /// and server nodes as not movable. It then passes the source type, file name, root node
        /// and connection to the selection control.
        /// </summary>
        private void pageSelecting_ShowFromNext(object sender, EventArgs e)
        {
            inputNodes = ImportHelper.GetNodeList();
            MarkAs(inputNodes.Children, false);
            serverSelectControl.Initialize(defineSourceControl.ImportType, defineSourceControl.FileName, inputNodes, defineSourceControl.SelectedConnectionOptions);
        }

        private void serverSelectControl_SetNextButtonState(bool enabled)
        {
            this.wizard.NextEnabled = enabled;
        }

        /// <summary>
        /// Depth-first walk that sets CanMove on every ServerGroupNode and ServerNode. Other node
        /// types keep their flag, but their children are still visited.
        /// </summary>
        internal void MarkAs(IEnumerable<BaseNode> coll, bool CanMove)
        {
            foreach (BaseNode item in coll)
            {
                
                if ((item is ServerGroupNode) || (item is ServerNode))
                    item.CanMove = CanMove;

                MarkAs(item.Children, CanMove);    
            }
        }
       
        #region Selecting

        /// <summary>
        /// Bound to the review page's CloseFromNext, so it runs when Next leaves the review page.
        /// It imports only the nodes that the selection control reports as selected.
        /// </summary>
        private void pageSelecting_CloseFromNext(object sender, Quest.Toad.Controls.Wizard.PageEventArgs e)
        {
            ImportHelper.ImportNodeList(serverSelectControl.SelectedNodes());
        }
        #endregion


        #region Statistics
        /// <summary>
        /// Builds the summary text from the selection control's import list, for the review page
        /// (before = true) and the final page (before = false). With no nodes the result is empty.
        /// Otherwise it is a header, one line per name and a blank line. Example: names A and B
        /// give header, newline, A, newline, B, then two newlines.
        /// </summary>
        private string MakeStatistic(bool before)
        {
            string statistic = string.Empty;

            List<string> importNodesSelected = serverSelectControl.GetImportNodes();
            if (importNodesSelected.Count > 0)
            {
                if (before)
                {
                    statistic += Global.GetString(typeof(ImportRegisteredServersForm), "The connection information for the following connections/groups will be imported:");
                }
                else
                {
                    statistic += Global.GetString(typeof(ImportRegisteredServersForm), "The connection information for the following connections/groups has been successfully imported:");    
                }

                foreach (string item in importNodesSelected)
                {
                    statistic += Environment.NewLine + item;
                }
                statistic += Environment.NewLine + Environment.NewLine;
            }

            return statistic;
        }

        private void CollectMovableNodeTexts(List<string> texts, BaseNode node)
        {
            foreach (BaseNode item in node.Children)
            {
                if ((!texts.Contains(item.Text)) && (item.CanMove))
                    texts.Add(item.Text);
                CollectMovableNodeTexts(texts, item);
            }
        }

        private void pageFinal_ShowFromNext(object sender, EventArgs e)
        {
            // The import has already run by the time this page appears, so going back is blocked.
            wizard.BackEnabled = false;

            memoSummary.Text = MakeStatistic(false);
            // Puts the caret at position 0 with a zero-length selection, so no text is
            // highlighted.
            memoSummary.Select(0, 0);
            memoSummary.Properties.ReadOnly = true;
        }

        private void pageReview_ShowFromNext(object sender, EventArgs e)
        {
            memoInfo.Text = MakeStatistic(true);

            memoInfo.Select(0, 0);
            memoInfo.Properties.ReadOnly = true;
        }
        #endregion


        #region [Client logic]
        private BaseNode inputNodes;
        #endregion

        /// <summary>
        /// Applies the same check as wizard_CloseFromCancel when the window itself closes. If
        /// DialogResult is Cancel and the user answers No, the close is cancelled.
        /// </summary>
        private void ImportRegisteredServersForm_FormClosing(object sender, FormClosingEventArgs e)
        {

            if ((this.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                && (ConfirmationForm.Show(SqlServerProviderConfirmations.MessageOnExitImportRegisteredServersWizard
                    , ConfirmationButtons.YesNo
                    , this.Text
                    , Global.GetString(typeof(ImportRegisteredServersForm), "Are you sure you want to exit from the wizard?")
                    ) == System.Windows.Forms.DialogResult.No)
                )
                e.Cancel = true;

        }
        #endregion

        /// <summary>
        /// Shows the wizard without blocking the caller. A second call while a wizard is open only
        /// brings that window forward. The auto-invoke setting is cleared while the window is open,
        /// and wzd_FormClosed sets it back.
        /// </summary>
        public static void InvokeWizard()
        {
            if (wzd != null)
            {
                wzd.BringToFront();
                wzd.Activate();
                return;
            }
            
            wzd = new ImportRegisteredServersForm();
            wzd.Show();
            wzd.FormClosed += new FormClosedEventHandler(wzd_FormClosed);
            SqlServerProviderSettings.Instance.ImportRegisteredWizardAllowAutoInvoke = false;
        }

        private static void wzd_FormClosed(object sender, FormClosedEventArgs e)
        {
            wzd = null;
            SqlServerProviderSettings.Instance.ImportRegisteredWizardAllowAutoInvoke = true;
        }

        #region Import
       
        /// <summary>
        /// Imports without user interaction. It adds one group node per available source under the
        /// root from ImportHelper.GetNodeList, then passes the whole tree to
        /// ImportHelper.ImportNodeList with no selection step.
        /// </summary>
        public static void InvokeSilentImport()
        {
            
            #region Prepare

            BaseNode nodeRoot = ImportHelper.GetNodeList();
            #endregion
            
            #region Load from Managment Studio

            // The 2008 file is read before the 2005 one, and each gets its own group node. That
            // node is removed if it has no children after the attempt, whether deserializing
            // failed or simply found nothing.
            string fileName = RegSrvrFilePath_SQL2008;
            if (File.Exists(fileName))
            {
                ServerGroupNode requiredNode = new ServerGroupNode();
                requiredNode.ImageIndex = 0;
                requiredNode.SelectedImageIndex = 0;
                requiredNode.Text = Global.GetString(typeof(ImportRegisteredServersForm), "Management Studio 2008");
                nodeRoot.AddChild(requiredNode);
                try
                {
                    ImportFromManagementStudio.Deserialize2008(fileName, requiredNode);
                }
                catch (Exception exc)
                {
                    // A parse error is shown to the user, but the remaining sources still load.
                    ConfirmationForm.Show(ConfirmationButtons.OK, SystemIcons.Error, string.Empty, exc.Message);
                }

                if (requiredNode.ChildrenCount == 0)
                    nodeRoot.RemoveChild(requiredNode);
            }

            fileName = RegSrvrFilePath_SQL2005;
            if (File.Exists(fileName))
            {
                ServerGroupNode requiredNode2005 = new ServerGroupNode();
                requiredNode2005.ImageIndex = 0;
                requiredNode2005.SelectedImageIndex = 0;
                requiredNode2005.Text = Global.GetString(typeof(ImportRegisteredServersForm), "Management Studio 2005");
                nodeRoot.AddChild(requiredNode2005);
                try
                {
                    ImportFromManagementStudio.Deserialize2005(fileName, requiredNode2005);
                }
                catch (Exception exc)
                {
                    ConfirmationForm.Show(ConfirmationButtons.OK, SystemIcons.Error, string.Empty, exc.Message);
                }

                if (requiredNode2005.ChildrenCount == 0)
                    nodeRoot.RemoveChild(requiredNode2005);
            }
            #endregion Load from Managment Studio
            
            #region Load from Enterprisemanager
            {
                // Unlike the file sources, this group is always added. Each registered group name
                // becomes a child group, filled from the register and from LoadGroups. The whole
                // group is removed when no names come back. An exception from GetRegisteredGroups
                // is not caught here, so ImportNodeList would not run.
                ServerGroupNode requiredNode = new ServerGroupNode();
                requiredNode.ImageIndex = 0;
                requiredNode.SelectedImageIndex = 0;
                requiredNode.Text = Global.GetString(typeof(ImportRegisteredServersForm), "Enterprise Manager");
                nodeRoot.AddChild(requiredNode);
                


                string[] groups = ServerInfo.GetRegisteredGroups();
                foreach (string groupName in groups)
                {
                    ServerGroupNode childGroup = new ServerGroupNode(groupName);
                    requiredNode.AddChild(childGroup);
                    childGroup.LoadFromRegister();
                    ImportRegisteredServersWizard.Controls.ServerSelectControl.LoadGroups(groupName, childGroup);
                }

                if (requiredNode.ChildrenCount == 0)
                    nodeRoot.RemoveChild(requiredNode);
            }
            #endregion Load from Enterprisemanager

            #region Post
            ImportHelper.ImportNodeList(nodeRoot);
            #endregion    
        }
        #endregion
        
        /// <summary>
        /// Leaves the bar item enabled in every state.
        /// </summary>
        public static void Update(BarItem item)
        {
            item.Enabled = true;
        }
    }


    
}
