// Stand-in for the third-party control library NJFLib.Controls: a splitter that hides or shows
// ControlToHide when double-clicked.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NJFLib.Controls
{
	public enum VisualStyles { XP }

	public class CollapsibleSplitter : Splitter
	{
		public int AnimationDelay { get; set; }
		public int AnimationStep { get; set; }
		public Border3DStyle BorderStyle3D { get; set; }
		public Control ControlToHide { get; set; }
		public bool ExpandParentForm { get; set; }
		public Color HotColor { get; set; }
		public bool UseAnimations { get; set; }
		public VisualStyles VisualStyle { get; set; }

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			if (ControlToHide != null)
				ControlToHide.Visible = !ControlToHide.Visible;
		}
	}
}
