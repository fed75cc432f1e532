// Stand-in for the third-party control library: tab control and tab page (namespace DevExpress.XtraTab).
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraTab
{
	public class XtraTabControl : TabControl, ISupportInitialize
	{
		public XtraTabPage SelectedTabPage
		{
			get { return SelectedTab as XtraTabPage; }
			set { if (TabPages.Contains(value)) SelectedTab = value; }
		}

		public void BeginInit() { SuspendLayout(); }
		public void EndInit() { ResumeLayout(); }
	}

	public class XtraTabPage : TabPage { }
}
