// Stand-in for the third-party control library: the editors (namespace DevExpress.XtraEditors and
// its Controls, Repository and Mask namespaces) as thin subclasses of WinForms controls. Each
// editor's "Properties" object forwards its settings to the WinForms control it belongs to.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Mask
{
	public enum MaskType { None, Numeric, RegEx, Simple }

	/// <summary>
	/// The mask is only stored: nothing in this stub reads EditMask or MaskType, so typing is never
	/// restricted. DevExpress, by contrast, limits and formats input to a set mask.
	/// </summary>
	public class MaskProperties
	{
		public string EditMask { get; set; }
		public MaskType MaskType { get; set; }
	}
}

namespace DevExpress.XtraEditors.Controls
{
	public enum ButtonPredefines { Glyph, Combo, Ellipsis, Delete }
	public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
	public enum BorderStyles { Default, NoBorder, Simple, Style3D }

	public class EditorButton
	{
		private bool visible = true;
		internal string Caption;
		internal int Width;
		internal bool Enabled = true;
		internal Image Image;
		internal Action Changed;

		public EditorButton() : this(ButtonPredefines.Ellipsis) { }
		public EditorButton(ButtonPredefines kind) { Kind = kind; }
		/// <summary>
		/// Only caption, width, enabled, visible and image are kept. isLeft, imageLocation,
		/// shortcut, appearance, toolTip, tag, superTip and enableImageTransparency are ignored, so
		/// a button with isLeft true is still docked at the right and shows no tool tip. DevExpress
		/// honours these arguments.
		/// </summary>
		public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
			ImageLocation imageLocation, Image image, KeyShortcut shortcut, AppearanceObject appearance, string toolTip,
			object tag, SuperToolTip superTip, bool enableImageTransparency) : this(kind)
		{
			Caption = caption;
			Width = width;
			Enabled = enabled;
			this.visible = visible;
			Image = image;
		}

		public ButtonPredefines Kind { get; set; }
		public bool Visible { get { return visible; } set { visible = value; Changed?.Invoke(); } }
	}

	/// <summary>A list that tells its editor when it changes.</summary>
	public class NotifyingCollection<T> : Collection<T>
	{
		internal Action Changed;
		public void AddRange(T[] items) { foreach (var i in items) Add(i); }
		protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Changed?.Invoke(); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(); }
		protected override void SetItem(int index, T item) { base.SetItem(index, item); Changed?.Invoke(); }
		protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(); }
	}

	public class EditorButtonCollection : NotifyingCollection<EditorButton>
	{
		protected override void InsertItem(int index, EditorButton item) { item.Changed = () => Changed?.Invoke(); base.InsertItem(index, item); }
	}

	public class ComboBoxItemCollection : NotifyingCollection<object> { }

	public class ButtonPressedEventArgs : EventArgs
	{
		public ButtonPressedEventArgs(EditorButton button) { Button = button; }
		public EditorButton Button { get; }
	}

	public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

	public class BaseContainerValidateEditorEventArgs : EventArgs
	{
		public BaseContainerValidateEditorEventArgs(object value) { Value = value; }
		public object Value { get; set; }
		public bool Valid { get; set; } = true;
		public string ErrorText { get; set; }
	}

	public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
	/// <summary>Editor settings; Owner is the WinForms control they apply to (none for a grid column editor).</summary>
	public class RepositoryItem : ISupportInitialize
	{
		private bool readOnly;
		internal Control Owner;

		public RepositoryItem() { Appearance = new AppearanceObject(() => Owner); }

		public AppearanceObject Appearance { get; }
		public bool ReadOnly { get { return readOnly; } set { readOnly = value; UpdateOwner(); } }
		public event EventHandler EditValueChanged;

		internal void RaiseEditValueChanged(object sender) { EditValueChanged?.Invoke(sender, EventArgs.Empty); }
		internal virtual void UpdateOwner()
		{
			if (Owner is TextBoxBase t)
				t.ReadOnly = readOnly;
			else if (Owner is UpDownBase u)
				u.ReadOnly = readOnly;
		}

		public void BeginInit() { }
		public void EndInit() { UpdateOwner(); }
	}

	public class RepositoryItemTextEdit : RepositoryItem
	{
		private char passwordChar;
		public MaskProperties Mask { get; } = new MaskProperties();
		public char PasswordChar
		{
			get { return passwordChar; }
			set { passwordChar = value; if (Owner is TextBox t) t.PasswordChar = value; }
		}
	}

	public class RepositoryItemMemoEdit : RepositoryItemTextEdit { }

	public class RepositoryItemButtonEdit : RepositoryItemTextEdit
	{
		private TextEditStyles style;
		public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
		public TextEditStyles TextEditStyle { get { return style; } set { style = value; UpdateOwner(); } }
		public event ButtonPressedEventHandler ButtonClick;

		internal void RaiseButtonClick(object sender, ButtonPressedEventArgs e) { ButtonClick?.Invoke(sender, e); }
		internal override void UpdateOwner()
		{
			base.UpdateOwner();
			// HideTextEditor is treated like DisableTextEditor here: the text stays visible and
			// only becomes read-only. DevExpress hides the text area for HideTextEditor.
			if (Owner is TextBoxBase t && style != TextEditStyles.Standard)
				t.ReadOnly = true;
		}
	}

	public class RepositoryItemComboBox : RepositoryItemButtonEdit
	{
		public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
	}

	public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
	{
		private bool isFloat = true;
		private NumericUpDown Spin { get { return Owner as NumericUpDown; } }
		public bool IsFloatValue { get { return isFloat; } set { isFloat = value; if (Spin != null) Spin.DecimalPlaces = value ? 2 : 0; } }
		public decimal MinValue { get { return Spin.Minimum; } set { Spin.Minimum = value; } }
		public decimal MaxValue { get { return Spin.Maximum; } set { Spin.Maximum = value; } }
	}

	public class RepositoryItemCheckEdit : RepositoryItem
	{
		public string Caption { get { return Owner.Text; } set { Owner.Text = value; } }
	}

	public class RepositoryItemPictureEdit : RepositoryItem
	{
		private BorderStyles border;
		public BorderStyles BorderStyle
		{
			get { return border; }
			set { border = value; if (Owner is PictureBox p) p.BorderStyle = XtraEditors.Borders.ToWin(value); }
		}
	}

	public class RepositoryItemMarqueeProgressBar : RepositoryItem
	{
		private bool showTitle, stopped;
		public bool ShowTitle { get { return showTitle; } set { showTitle = value; (Owner as MarqueeProgressBarControl)?.UpdateView(); } }
		public bool Stopped { get { return stopped; } set { stopped = value; (Owner as MarqueeProgressBarControl)?.UpdateView(); } }
	}
}

namespace DevExpress.XtraEditors
{
	public enum ImageLocation { Default, MiddleCenter }

	internal static class Borders
	{
		internal static BorderStyle ToWin(BorderStyles s)
		{
			return s == BorderStyles.NoBorder ? BorderStyle.None : s == BorderStyles.Style3D ? BorderStyle.Fixed3D : BorderStyle.FixedSingle;
		}
	}

	public class XtraUserControl : UserControl
	{
		public XtraUserControl() { Appearance = new AppearanceObject(() => this); }
		public AppearanceObject Appearance { get; }
	}

	public class LabelControl : Label
	{
		private BorderStyles border;
		public new BorderStyles BorderStyle { get { return border; } set { border = value; base.BorderStyle = Borders.ToWin(value); } }
	}

	public class SimpleButton : Button { }

	public class GroupControl : GroupBox, ISupportInitialize
	{
		public void BeginInit() { SuspendLayout(); }
		public void EndInit() { ResumeLayout(); }
	}

	public class PanelControl : Panel, ISupportInitialize
	{
		private BorderStyles border;
		public new BorderStyles BorderStyle { get { return border; } set { border = value; base.BorderStyle = Borders.ToWin(value); } }
		public void BeginInit() { SuspendLayout(); }
		public void EndInit() { ResumeLayout(); }
	}

	public class CheckEdit : CheckBox
	{
		public CheckEdit() { Properties = new RepositoryItemCheckEdit { Owner = this }; }
		public RepositoryItemCheckEdit Properties { get; }
	}

	public class PictureEdit : PictureBox
	{
		public PictureEdit() { Properties = new RepositoryItemPictureEdit { Owner = this }; }
		public RepositoryItemPictureEdit Properties { get; }
	}

	public class SpinEdit : NumericUpDown
	{
		public SpinEdit()
		{
			Minimum = int.MinValue;
			Maximum = int.MaxValue;
			Properties = new RepositoryItemSpinEdit { Owner = this };
		}

		public RepositoryItemSpinEdit Properties { get; }
		public new decimal Value { get { return base.Value; } set { base.Value = Math.Max(Minimum, Math.Min(Maximum, value)); } }
		public event EventHandler EditValueChanged;

		protected override void OnValueChanged(EventArgs e)
		{
			base.OnValueChanged(e);
			EditValueChanged?.Invoke(this, e);
			Properties.RaiseEditValueChanged(this);
		}
	}

	/// <summary>A title over a marquee progress bar.</summary>
	public class MarqueeProgressBarControl : Control
	{
		private readonly Label title = new Label { Dock = DockStyle.Top, TextAlign = ContentAlignment.MiddleCenter };
		private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee };

		public MarqueeProgressBarControl()
		{
			Controls.Add(bar);
			Controls.Add(title);
			Properties = new RepositoryItemMarqueeProgressBar { Owner = this };
			UpdateView();
		}

		public RepositoryItemMarqueeProgressBar Properties { get; }
		public override string Text { get { return title.Text; } set { title.Text = value; } }

		internal void UpdateView()
		{
			title.Visible = Properties.ShowTitle;
			bar.Style = Properties.Stopped ? ProgressBarStyle.Blocks : ProgressBarStyle.Marquee;
		}
	}

	public class TextEdit : TextBox
	{
		private readonly RepositoryItemTextEdit properties;

		public TextEdit()
		{
			properties = CreateProperties();
			properties.Owner = this;
		}

		internal virtual RepositoryItemTextEdit CreateProperties() { return new RepositoryItemTextEdit(); }

		public RepositoryItemTextEdit Properties { get { return properties; } }
		public virtual object EditValue { get { return Text; } set { Text = value == null ? string.Empty : value.ToString(); } }
		public event EventHandler EditValueChanged;

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			EditValueChanged?.Invoke(this, e);
			properties?.RaiseEditValueChanged(this);
		}
	}

	public class MemoEdit : TextEdit
	{
		public MemoEdit()
		{
			Multiline = true;
			ScrollBars = ScrollBars.Vertical;
		}

		internal override RepositoryItemTextEdit CreateProperties() { return new RepositoryItemMemoEdit(); }
		public new RepositoryItemMemoEdit Properties { get { return (RepositoryItemMemoEdit)base.Properties; } }
	}

	/// <summary>A text box with its visible EditorButtons as small buttons docked at its right.</summary>
	public class ButtonEdit : TextEdit
	{
		private readonly List<Control> shown = new List<Control>();

		/// <summary>
		/// The button collection starts empty, so a ButtonEdit shows no button until one is added.
		/// DevExpress gives a new ButtonEdit one ellipsis button by default.
		/// </summary>
		public ButtonEdit()
		{
			Properties.Buttons.Changed = RebuildButtons;
			RebuildButtons();
		}

		internal override RepositoryItemTextEdit CreateProperties() { return new RepositoryItemButtonEdit(); }
		public new RepositoryItemButtonEdit Properties { get { return (RepositoryItemButtonEdit)base.Properties; } }
		public event ButtonPressedEventHandler ButtonPressed;

		internal virtual IEnumerable<EditorButton> ShownButtons { get { return Properties.Buttons; } }

		private void RebuildButtons()
		{
			foreach (var b in shown)
			{
				Controls.Remove(b);
				b.Dispose();
			}
			shown.Clear();
			foreach (var eb in ShownButtons.Where(x => x.Visible))
			{
				var b = new GlyphButton
				{
					Dock = DockStyle.Right,
					Width = eb.Width > 0 ? eb.Width : 18,
					Enabled = eb.Enabled,
					Image = eb.Image,
					Text = Glyph(eb),
					Cursor = Cursors.Default,
				};
				var button = eb;
				b.Click += (s, e) => OnButtonClick(button);
				Controls.Add(b);
				shown.Add(b);
			}
		}

		private static string Glyph(EditorButton b)
		{
			switch (b.Kind)
			{
				case ButtonPredefines.Combo: return "\u25bc";
				case ButtonPredefines.Delete: return "x";
				case ButtonPredefines.Glyph: return b.Caption;
				default: return "...";
			}
		}

		/// <summary>
		/// ButtonPressed and ButtonClick both fire together after the button's Click. DevExpress
		/// raises ButtonPressed when the mouse button goes down and ButtonClick when the click
		/// completes.
		/// </summary>
		internal virtual void OnButtonClick(EditorButton button)
		{
			var e = new ButtonPressedEventArgs(button);
			ButtonPressed?.Invoke(this, e);
			Properties.RaiseButtonClick(this, e);
		}
	}

	// A button that draws its glyph in whatever height the text box leaves it.
	internal class GlyphButton : Control
	{
		internal Image Image;

		protected override void OnPaint(PaintEventArgs e)
		{
			ControlPaint.DrawButton(e.Graphics, ClientRectangle, Enabled ? ButtonState.Normal : ButtonState.Inactive);
			if (Image != null)
				e.Graphics.DrawImage(Image, (Width - Image.Width) / 2, (Height - Image.Height) / 2);
			else
				TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText,
					TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
		}
	}

	/// <summary>
	/// A button edit whose Combo button drops down its Items; the selected index follows the text
	/// (an item whose text equals the edit's text is the selected one).
	/// </summary>
	public class ComboBoxEdit : ButtonEdit
	{
		private int index = -1;
		private bool setting;
		private ContextMenuStrip popup;

		public ComboBoxEdit() { Properties.Items.Changed = Sync; }

		internal override RepositoryItemTextEdit CreateProperties() { return new RepositoryItemComboBox(); }
		public new RepositoryItemComboBox Properties { get { return (RepositoryItemComboBox)base.Properties; } }
		public event EventHandler SelectedIndexChanged;

		// Without buttons of its own the combo shows the drop-down button.
		internal override IEnumerable<EditorButton> ShownButtons
		{
			// DevExpress keeps a Combo button in Buttons by default, so buttons added later sit
			// beside it. Here the synthesized Combo button disappears as soon as any button is
			// added.
			get { return Properties.Buttons.Count > 0 ? Properties.Buttons : (IEnumerable<EditorButton>)new[] { new EditorButton(ButtonPredefines.Combo) }; }
		}

		public int SelectedIndex
		{
			get { return index; }
			set
			{
				if (value < 0 || value >= Properties.Items.Count)
					value = -1;
				setting = true;
				try { Text = value < 0 ? string.Empty : Convert.ToString(Properties.Items[value]); }
				finally { setting = false; }
				SetIndex(value);
			}
		}

		public object SelectedItem
		{
			get { return index < 0 ? null : Properties.Items[index]; }
			set { SelectedIndex = Properties.Items.IndexOf(value); }
		}

		public override object EditValue
		{
			get { return index < 0 ? Text : Properties.Items[index]; }
			set
			{
				int i = value == null ? -1 : Properties.Items.IndexOf(value);
				if (i >= 0 || value == null)
					SelectedIndex = i;
				else
					Text = value.ToString();
			}
		}

		private void SetIndex(int i)
		{
			if (i == index)
				return;
			index = i;
			SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
		}

		private void Sync()
		{
			var items = Properties.Items;
			if (index >= 0 && index < items.Count && Convert.ToString(items[index]) == Text)
				return;
			int found = -1;
			for (int i = 0; i < items.Count && found < 0; i++)
				if (Convert.ToString(items[i]) == Text)
					found = i;
			SetIndex(found);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			if (!setting && base.Properties != null)
				Sync();
			base.OnTextChanged(e);
		}

		internal override void OnButtonClick(EditorButton button)
		{
			if (button.Kind == ButtonPredefines.Combo)
				ShowPopup();
			else
				base.OnButtonClick(button);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (Properties.TextEditStyle != TextEditStyles.Standard)
				ShowPopup();
		}

		/// <summary>
		/// The items open as a context menu under the edit, with the current item checked, rather
		/// than as the drop-down list DevExpress shows.
		/// </summary>
		private void ShowPopup()
		{
			if (Properties.ReadOnly || !Enabled || Properties.Items.Count == 0)
				return;
			if (popup == null)
				popup = new ContextMenuStrip();
			popup.Items.Clear();
			for (int i = 0; i < Properties.Items.Count; i++)
			{
				int n = i;
				var item = popup.Items.Add(Convert.ToString(Properties.Items[i]), null, (s, e) => SelectedIndex = n);
				((ToolStripMenuItem)item).Checked = i == index;
			}
			popup.Show(this, 0, Height);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && popup != null)
				popup.Dispose();
			base.Dispose(disposing);
		}
	}
}
