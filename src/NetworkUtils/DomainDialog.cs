/*
 * Modal dialog that asks for a domain name, offering domains found on the network as choices in a
 * combo box. The domain list is looked up once and shared by all instances, and DomainName returns
 * the typed or chosen text trimmed and upper-cased.
 */
using System;
using System.Windows.Forms;

namespace Quest.Toad.SqlServer.NetworkUtils
{
	/// <summary>
	/// Summary description for DomainDialog.
	/// </summary>
	public sealed class DomainDialog : Quest.Toad.Gui.BaseForm
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Static cache of the domain lookup. A null result is not cached, so the next dialog tries
		/// the lookup again.
		/// </summary>
		private static string[] m_domains;
		private System.Windows.Forms.Label label1;
		private DevExpress.XtraEditors.SimpleButton m_btnOk;
		private DevExpress.XtraEditors.SimpleButton m_btnCancel;
		private DevExpress.XtraEditors.ComboBoxEdit m_boxDomainName;

		public DomainDialog()
		{
			InitializeComponent();
			if(m_domains==null)
			{
				m_domains = ServerInfo.FindDomains(ServerInfo.DomainType.DS_DOMAIN_ALL);
			}
			m_boxDomainName.Properties.Items.Clear();
			if(m_domains!=null) 
			{
				m_boxDomainName.Properties.Items.AddRange(m_domains);
			}

		}
		public string DomainName
		{
			get
			{
				// Example: " corp " reads back as "CORP". The setter applies the same
				// normalization and throws on null.
				return m_boxDomainName.Text.Trim().ToUpper();
			}
			set
			{
				m_boxDomainName.Text = value.Trim().ToUpper();
			}
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// OK and Cancel carry DialogResult values and are also the accept and cancel buttons, so
		/// Enter and Escape close the dialog with that result.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.m_btnOk = new DevExpress.XtraEditors.SimpleButton();
			this.m_btnCancel = new DevExpress.XtraEditors.SimpleButton();
			this.m_boxDomainName = new DevExpress.XtraEditors.ComboBoxEdit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(20, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(75, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Domain name:";
			// 
			// m_btnOk
			// 
			this.m_btnOk.Location = new System.Drawing.Point(108, 64);
			this.m_btnOk.Name = "m_btnOk";
			this.m_btnOk.Size = new System.Drawing.Size(78, 22);
			this.m_btnOk.TabIndex = 2;
			this.m_btnOk.Text = "OK";
			this.m_btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.Location = new System.Drawing.Point(192, 64);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(78, 22);
			this.m_btnCancel.TabIndex = 3;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// m_boxDomainName
			// 
			this.m_boxDomainName.Location = new System.Drawing.Point(20, 32);
			this.m_boxDomainName.Name = "m_boxDomainName";
			this.m_boxDomainName.Size = new System.Drawing.Size(252, 21);
			this.m_boxDomainName.TabIndex = 4;
			// 
			// DomainDialog
			// 
			this.AcceptButton = this.m_btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(291, 99);
			this.Controls.Add(this.m_boxDomainName);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_btnOk);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DomainDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Domain";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		

		
	}
}
