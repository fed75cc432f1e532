// Stand-in for the host application's base forms and controls: BaseForm, BaseDialogForm and the
// designer helpers HelpTopicProvider and GlobalImageListManager (Quest.Toad.Gui), BaseUserControl
// and ToadLabel (Quest.Toad.Controls).
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using Quest.Toad.Gui;

namespace Quest.Toad.Gui
{
	/// <summary>Keeps the help file and topic set for each control.</summary>
	public class HelpTopicProvider : Component
	{
		private readonly Dictionary<Control, string> files = new Dictionary<Control, string>();
		private readonly Dictionary<Control, string> topics = new Dictionary<Control, string>();

		public HelpTopicProvider(IContainer container) { container.Add(this); }

		public void SetHelpFile(Control control, string file) { files[control] = file; }
		public void SetHelpTopic(Control control, string topic) { topics[control] = topic; }
	}

	/// <summary>Keeps the names of the global images set for each component.</summary>
	public class GlobalImageListManager : Component
	{
		private readonly Dictionary<object, string[]> images = new Dictionary<object, string[]>();

		public GlobalImageListManager(IContainer container) { container.Add(this); }

		public void SetGlobalImages(object component, string[] names) { images[component] = names; }

		public void SetGlobalImageList(object component, StringCollection names)
		{
			var list = new string[names == null ? 0 : names.Count];
			names?.CopyTo(list, 0);
			images[component] = list;
		}
	}

	public class BaseForm : Form
	{
		private readonly Container baseComponents = new Container();
		protected ToolTipController toolTip;
		protected GlobalImageListManager globalImageListManager;
		protected HelpTopicProvider helpTopicProvider;

		public BaseForm()
		{
			toolTip = new ToolTipController(baseComponents);
			globalImageListManager = new GlobalImageListManager(baseComponents);
			helpTopicProvider = new HelpTopicProvider(baseComponents);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				baseComponents.Dispose();
			base.Dispose(disposing);
		}
	}

	public class BaseDialogForm : BaseForm
	{
		public BaseDialogForm()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
		}
	}
}

namespace Quest.Toad.Controls
{
	public class BaseUserControl : XtraUserControl
	{
		private readonly Container baseComponents = new Container();
		protected GlobalImageListManager globalImageListManager;
		protected HelpTopicProvider helpTopicProvider;

		public BaseUserControl()
		{
			globalImageListManager = new GlobalImageListManager(baseComponents);
			helpTopicProvider = new HelpTopicProvider(baseComponents);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				baseComponents.Dispose();
			base.Dispose(disposing);
		}
	}

	public class ToadLabel : Label { }
}
