// Stand-in for the host application's wizard control (Quest.Toad.Controls.Wizard): Wizard,
// WizardPage, WizardPageStyle, PageEventArgs and PageEventHandler.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Quest.Toad.Controls.Wizard
{
	public enum WizardPageStyle { Standard, Welcome, Finish }

	public class PageEventArgs : EventArgs
	{
		public PageEventArgs(WizardPage page) { Page = page; }

		/// <summary>The page the wizard goes to next; a handler may set another one, or the current page to stay.</summary>
		public WizardPage Page { get; set; }
	}

	public delegate void PageEventHandler(object sender, PageEventArgs e);

	public class WizardPage : Panel
	{
		private readonly Label header = new Label { Dock = DockStyle.Top, Height = 48 };
		private string title, description;

		public WizardPage() { Controls.Add(header); }

		public WizardPageStyle PageStyle { get; set; }
		public string Title { get { return title; } set { title = value; header.Text = title + "\n" + description; } }
		public string Description { get { return description; } set { description = value; header.Text = title + "\n" + description; } }

		// The header is docked first, so the page's own controls fill the space below it.
		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			header.SendToBack();
		}
		public event EventHandler ShowFromNext;
		public event PageEventHandler CloseFromNext;

		internal void RaiseShowFromNext() { ShowFromNext?.Invoke(this, EventArgs.Empty); }
		internal void RaiseCloseFromNext(PageEventArgs e) { CloseFromNext?.Invoke(this, e); }
	}

	/// <summary>
	/// Shows one enabled page at a time with Back, Next (Finish on the last page) and Cancel.
	/// Next raises the page's CloseFromNext, then the next page's ShowFromNext; Finish closes the
	/// form with OK; Cancel raises CloseFromCancel and closes the form with Cancel unless cancelled.
	/// </summary>
	public class Wizard : XtraUserControl
	{
		private readonly Panel bar = new Panel { Dock = DockStyle.Bottom, Height = 40 };
		private readonly Button back = new Button { Text = "< Back" };
		private readonly Button next = new Button { Text = "Next >" };
		private readonly Button cancel = new Button { Text = "Cancel" };
		private WizardPage current;

		public Wizard()
		{
			Dock = DockStyle.Fill;
			foreach (var b in new[] { cancel, next, back })
			{
				b.Anchor = AnchorStyles.Top | AnchorStyles.Right;
				b.Width = 80;
				b.Top = 8;
				b.Left = bar.Width - 90 * (bar.Controls.Count + 1);
				bar.Controls.Add(b);
			}
			back.Click += (s, e) => Activate(Neighbour(-1), false);
			next.Click += (s, e) => Next();
			cancel.Click += (s, e) => Cancel();
			Controls.Add(bar);
		}

		public List<WizardPage> Pages { get; } = new List<WizardPage>();
		public bool BackEnabled { get { return back.Enabled; } set { back.Enabled = value; } }
		public bool NextEnabled { get { return next.Enabled; } set { next.Enabled = value; } }
		public bool CancelEnabled { get { return cancel.Enabled; } set { cancel.Enabled = value; } }
		public event CancelEventHandler CloseFromCancel;

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			if (e.Control is WizardPage)
			{
				e.Control.Dock = DockStyle.Fill;
				e.Control.Visible = e.Control == current;
				bar.SendToBack();
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (current == null)
				Activate(Pages.FirstOrDefault(p => p.Enabled), true);
		}

		private bool IsLast { get { return current.PageStyle == WizardPageStyle.Finish || Neighbour(1) == null; } }

		// The nearest enabled page before (-1) or after (1) the current one.
		private WizardPage Neighbour(int step)
		{
			for (int i = Pages.IndexOf(current) + step; i >= 0 && i < Pages.Count; i += step)
				if (Pages[i].Enabled)
					return Pages[i];
			return null;
		}

		private void Activate(WizardPage page, bool fromNext)
		{
			if (page == null)
				return;
			if (current != null)
				current.Visible = false;
			current = page;
			page.Visible = true;
			page.BringToFront();
			back.Enabled = Neighbour(-1) != null;
			next.Enabled = true;
			next.Text = IsLast ? "Finish" : "Next >";
			if (fromNext)
				page.RaiseShowFromNext();
		}

		private void Next()
		{
			if (current == null)
				return;
			var e = new PageEventArgs(IsLast ? null : Neighbour(1));
			current.RaiseCloseFromNext(e);
			if (e.Page == null)
				Close(DialogResult.OK);
			else if (e.Page != current)
				Activate(e.Page, true);
		}

		private void Cancel()
		{
			var e = new CancelEventArgs();
			CloseFromCancel?.Invoke(this, e);
			if (!e.Cancel)
				Close(DialogResult.Cancel);
		}

		private void Close(DialogResult result)
		{
			var form = FindForm();
			if (form == null)
				return;
			form.DialogResult = result;
			if (!form.Modal)
				form.Close();
		}
	}
}
