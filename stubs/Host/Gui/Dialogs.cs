// Stand-in for the host application's message and utility windows: ConfirmationForm and its
// argument types (Quest.Toad.Gui.Confirmations), NotificationManager (Quest.Toad.Notification),
// BrowserForm (Quest.Toad.WebBrowser) and Busy (Quest.Toad.Processing).
using System;
using System.Drawing;
using System.Windows.Forms;
using Quest.Toad.Gui.Confirmations;
using Quest.Toad.Util;

namespace Quest.Toad.Gui.Confirmations
{
	public enum ConfirmationButtons { None, OK, Ok = OK, YesNo }

	public class ConfIcon
	{
		public ConfIcon(MessageBoxIcon icon) { Icon = icon; }
		public MessageBoxIcon Icon { get; }
	}

	public class ConfButtons
	{
		public ConfButtons(ConfirmationButtons buttons) { Buttons = buttons; }
		public ConfirmationButtons Buttons { get; }
	}

	public class ConfCaption
	{
		public ConfCaption(string caption) { Caption = caption; }
		public string Caption { get; }
	}

	/// <summary>A modal message with an icon; Show returns the button pressed.</summary>
	public class ConfirmationForm : Form
	{
		private ConfirmationForm(string text, Icon icon, ConfirmationButtons buttons, string caption)
		{
			Text = string.IsNullOrEmpty(caption) ? Global.ApplicationTitle : caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			var label = new Label { Text = text, AutoSize = true, MaximumSize = new Size(400, 0), Location = new Point(icon == null ? 12 : 56, 16) };
			Controls.Add(label);
			if (icon != null)
				Controls.Add(new PictureBox { Image = icon.ToBitmap(), Bounds = new Rectangle(12, 12, 32, 32) });
			var size = label.PreferredSize;
			ClientSize = new Size(Math.Max(label.Left + size.Width + 12, 260), Math.Max(size.Height + 16, 44) + 52);
			var results = buttons == ConfirmationButtons.YesNo
				? new[] { DialogResult.Yes, DialogResult.No }
				: new[] { DialogResult.OK };
			for (int i = 0; i < results.Length; i++)
			{
				var b = new Button { Text = results[i].ToString(), DialogResult = results[i], Width = 80 };
				b.Location = new Point(ClientSize.Width - 90 * (results.Length - i), ClientSize.Height - 36);
				Controls.Add(b);
			}
			AcceptButton = (IButtonControl)Controls[Controls.Count - results.Length];
			CancelButton = (IButtonControl)Controls[Controls.Count - 1];
		}

		private static Icon ToIcon(MessageBoxIcon icon)
		{
			switch (icon)
			{
				case MessageBoxIcon.Error: return SystemIcons.Error;
				case MessageBoxIcon.Question: return SystemIcons.Question;
				case MessageBoxIcon.Warning: return SystemIcons.Warning;
				case MessageBoxIcon.Information: return SystemIcons.Information;
				default: return null;
			}
		}

		public static DialogResult Show(IWin32Window owner, ConfirmationButtons buttons, Icon icon, string caption, string text)
		{
			using (var form = new ConfirmationForm(text, icon, buttons, caption))
				return form.ShowDialog(owner);
		}

		public static DialogResult Show(ConfirmationButtons buttons, Icon icon, string caption, string text)
		{
			return Show(null, buttons, icon, caption, text);
		}

		/// <summary>A question identified by its confirmation key.</summary>
		public static DialogResult Show(Enum confirmation, ConfirmationButtons buttons, string caption, string text)
		{
			return Show(null, buttons, SystemIcons.Question, caption, text);
		}

		public static DialogResult Show(string text, ConfIcon icon, ConfButtons buttons, ConfCaption caption)
		{
			return Show(null, buttons.Buttons, ToIcon(icon.Icon), caption.Caption, text);
		}
	}
}

namespace Quest.Toad.Notification
{
	public static class NotificationManager
	{
		public static void Exception(IWin32Window owner, Exception exception)
		{
			ConfirmationForm.Show(owner, ConfirmationButtons.OK, SystemIcons.Error, Global.ApplicationTitle, exception.Message);
		}
	}
}

namespace Quest.Toad.WebBrowser
{
	/// <summary>The host's browser window; here it shows the address it was opened with.</summary>
	public class BrowserForm : Form
	{
		private BrowserForm(string url)
		{
			Text = url;
			Size = new Size(600, 400);
			Controls.Add(new TextBox { Text = url, ReadOnly = true, Dock = DockStyle.Top });
		}

		public static BrowserForm Open(string url)
		{
			var form = new BrowserForm(url);
			form.Show();
			return form;
		}
	}
}

namespace Quest.Toad.Processing
{
	/// <summary>Shows the wait cursor until disposed.</summary>
	public sealed class Busy : IDisposable
	{
		private readonly Cursor previous = Cursor.Current;

		public Busy() { Cursor.Current = Cursors.WaitCursor; }

		public void Dispose() { Cursor.Current = previous; }
	}
}
