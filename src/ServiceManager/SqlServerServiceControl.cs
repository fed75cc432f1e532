/*
 * User control for picking a SQL Server service on a host and writing the choice as XML. The
 * service list is reloaded at construction, when the host box loses focus and when Service is
 * assigned, and the first service found is preselected. SaveServices adds a Service element for
 * the chosen service, and a second one for its agent service if that can be reached.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml;

using Quest.Toad.Exceptions;
using Quest.Toad.ServiceManager;
using Quest.Toad.ServiceManager.WindowsService;
using Quest.Toad.Controls;
using Quest.Toad.Gui.Confirmations;
using Quest.Toad.Util;

namespace Quest.Toad.SqlServer.ServiceManager
{
    /// <summary>
    /// Summary description for SqlServerServiceControl.
    /// </summary>
	public sealed class SqlServerServiceControl : BaseUserControl
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.ComboBoxEdit serviceName;
        private DevExpress.XtraEditors.TextEdit hostName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;

        #region Constructors

        public SqlServerServiceControl() : base()
        {
            // Runs with the host box empty, so the first list is queried with an empty host name.
            InitializeComponent();

            UpdateServers();
        }

        #endregion

        #region Code

        /// <summary>
        /// Services are re-read once when focus leaves the host box, not on each keystroke.
        /// </summary>
        private void hostName_Leave(object sender, EventArgs e)
        {
            UpdateServers();
        }

        private void UpdateServers()
        {
            // Selection and items are cleared before the query, so a failing query leaves the list
            // empty.
            serviceName.EditValue = null;
            serviceName.Properties.Items.Clear();
            
            try
            {
                foreach (ServiceData data in ServiceData.GetSqlServerServices(hostName.Text))
                {
                    serviceName.Properties.Items.Add(data);
                    
                    // select the first service
                    if (serviceName.Properties.Items.Count > 0 && serviceName.SelectedItem == null)
                        serviceName.SelectedIndex = 0;
                }
            }
            catch (InvalidOperationException ex)
            {
                // The query's InvalidOperationException is rethrown as an InformationException
                // with a translated message and an error icon.
                throw new InformationException(MessageBoxIcon.Error, Confirmations.None,
                    Global.GetString(typeof(SqlServerServiceControl), "Couldn't read available services"), ex);
            }
        }

        /// <summary>
        /// Saves selected serices and returns true if some service is selected.
        /// </summary>
        internal bool SaveServices(XmlElement root)
        {
            ServiceData service = serviceName.SelectedItem as ServiceData;
            string name = (string)hostName.EditValue;
            
            // An empty host is treated as none: no Host attribute is written and the controller is
            // opened on the local machine.
            if (name != null && name.Length == 0)
                name = null;

            if (service != null)
            {
                // The service element is appended before the agent is checked, so it is kept even
                // when the agent element is skipped.
                XmlElement elem = root.OwnerDocument.CreateElement("Service");
                elem.SetAttribute("Name", service.ServiceName);
                if (name != null)
                    elem.SetAttribute("Host", name);
                
                root.AppendChild(elem);

                try
                {
                    ServiceController controller;
                    if (name != null)
                        controller = new ServiceController(service.AgentName, name);
                    else
                        controller = new ServiceController(service.AgentName);

                    // Reading Status only checks that the agent service exists; the value is not
                    // used. If it is missing, InvalidOperationException skips the agent element.
                    // The controller is disposed either way.
                    using (controller)
                    {
                        ServiceControllerStatus status = controller.Status;
                    }
                    
                    elem = root.OwnerDocument.CreateElement("Service");
                    elem.SetAttribute("Name", service.AgentName);
                    if (name != null)
                        elem.SetAttribute("Host", name);
                    
                    root.AppendChild(elem);
                }
                catch (InvalidOperationException)
                {}

                // True whenever a service was selected, whether or not the agent element was
                // added.
                return true;
            }

            return false;
        }

        internal IService Service
        {
            set
            {
                // The value must be a WindowsService with at least one entry; only the first
                // entry's host and service name are used.
                WindowsService svc = value as WindowsService;
                hostName.EditValue = svc.Services[0].Host;
                // The list is rebuilt for the new host before matching; if no service name
                // matches, the first service stays selected.
                UpdateServers();

                // select proper service
                foreach (ServiceData data in serviceName.Properties.Items)
                {
                    if (data.ServiceName == svc.Services[0].Name)
                    {
                        serviceName.SelectedItem = data;
                        break;
                    }
                }
            }
        }
        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            // Child components are disposed only on an explicit dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlServerServiceControl));
            this.serviceName = new DevExpress.XtraEditors.ComboBoxEdit();
            this.hostName = new DevExpress.XtraEditors.TextEdit();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.serviceName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostName.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // serviceName
            // 
            resources.ApplyResources(this.serviceName, "serviceName");
            this.helpTopicProvider.SetHelpFile(this.serviceName, "");
            this.helpTopicProvider.SetHelpTopic(this.serviceName, "");
            this.serviceName.Name = "serviceName";
            this.serviceName.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("serviceName.Properties.Buttons"))))});
            this.serviceName.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // hostName
            // 
            resources.ApplyResources(this.hostName, "hostName");
            this.helpTopicProvider.SetHelpFile(this.hostName, "");
            this.helpTopicProvider.SetHelpTopic(this.hostName, "");
            this.hostName.Name = "hostName";
            this.hostName.Properties.Mask.EditMask = resources.GetString("hostName.Properties.Mask.EditMask");
            this.hostName.Properties.Mask.MaskType = ((DevExpress.XtraEditors.Mask.MaskType)(resources.GetObject("hostName.Properties.Mask.MaskType")));
            this.hostName.Leave += new System.EventHandler(this.hostName_Leave);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.helpTopicProvider.SetHelpFile(this.label1, "");
            this.helpTopicProvider.SetHelpTopic(this.label1, "");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.helpTopicProvider.SetHelpFile(this.label2, "");
            this.helpTopicProvider.SetHelpTopic(this.label2, "");
            this.label2.Name = "label2";
            // 
            // SqlServerServiceControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.serviceName);
            this.Controls.Add(this.hostName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.helpTopicProvider.SetHelpFile(this, "");
            this.helpTopicProvider.SetHelpTopic(this, "");
            this.Name = "SqlServerServiceControl";
            ((System.ComponentModel.ISupportInitialize)(this.serviceName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostName.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
