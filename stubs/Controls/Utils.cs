// Stand-in for the third-party control library (namespace DevExpress.Utils): appearance objects,
// tool-tip controller and the small value types the module's designer code uses.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
	public enum DefaultBoolean { Default, True, False }

	[Serializable]
	public class SuperToolTip { }

	public class KeyShortcut
	{
		public KeyShortcut(Keys key) { Key = key; }
		public Keys Key { get; }
	}

	public class AppearanceOptions
	{
		private readonly AppearanceObject owner;
		private bool useBackColor, useFont;
		internal AppearanceOptions(AppearanceObject owner) { this.owner = owner; }
		public bool UseBackColor { get { return useBackColor; } set { useBackColor = value; owner.Apply(); } }
		public bool UseFont { get { return useFont; } set { useFont = value; owner.Apply(); } }
		public bool UseImage { get; set; }
	}

	/// <summary>Colours and font that take effect on the owning control once their Use... option is set.</summary>
	public class AppearanceObject
	{
		private Color backColor = Color.Empty;
		private Font font;
		internal Func<Control> Owner;

		public AppearanceObject() { Options = new AppearanceOptions(this); }
		internal AppearanceObject(Func<Control> owner) : this() { Owner = owner; }

		public AppearanceOptions Options { get; }
		public Color BackColor { get { return backColor; } set { backColor = value; Apply(); } }
		public Font Font { get { return font; } set { font = value; Apply(); } }

		internal void Apply()
		{
			var c = Owner?.Invoke();
			if (c == null)
				return;
			if (Options.UseBackColor && !backColor.IsEmpty)
				c.BackColor = backColor;
			if (Options.UseFont && font != null)
				c.Font = font;
		}
	}

	public class SerializableAppearanceObject : AppearanceObject { }

	public class ToolTipControlInfo
	{
		public ToolTipControlInfo(object obj, string text) { Object = obj; Text = text; }
		public object Object { get; }
		public string Text { get; }
	}

	public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs
	{
		public ToolTipControllerGetActiveObjectInfoEventArgs(Control control, Point position)
		{
			SelectedControl = control;
			ControlMousePosition = position;
		}
		public Control SelectedControl { get; }
		public Point ControlMousePosition { get; }
		public ToolTipControlInfo Info { get; set; }
	}

	public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);

	/// <summary>Asks its handlers what to show for the point under the mouse and shows it in a WinForms ToolTip.</summary>
	public class ToolTipController : Component
	{
		private readonly ToolTip tip = new ToolTip();
		private object shownFor;

		public ToolTipController() { }
		public ToolTipController(IContainer container) { container?.Add(this); }

		public event ToolTipControllerGetActiveObjectInfoEventHandler GetActiveObjectInfo;

		public void SetSuperTip(Control control, SuperToolTip tip) { }

		/// <summary>Called by controls that use this controller when the mouse moves over them.</summary>
		public void Process(Control control, Point position)
		{
			var e = new ToolTipControllerGetActiveObjectInfoEventArgs(control, position);
			GetActiveObjectInfo?.Invoke(this, e);
			if (e.Info == null)
			{
				if (shownFor != null)
					tip.Hide(control);
				shownFor = null;
			}
			else if (!Equals(shownFor, e.Info.Object))
			{
				shownFor = e.Info.Object;
				tip.Show(e.Info.Text, control, position.X + 12, position.Y + 12);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				tip.Dispose();
			base.Dispose(disposing);
		}
	}
}
