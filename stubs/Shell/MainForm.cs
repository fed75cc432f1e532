// Stand-in for the host application's main window: it registers the SQL Server provider and its service
// factory, shows the connection hierarchy, keeps it in one connections file, and calls the module's commands.
using System;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraBars;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Exceptions;
using Quest.Toad.Grouping;
using Quest.Toad.Notification;
using Quest.Toad.Settings;
using Quest.Toad.SqlServer;
using Quest.Toad.SqlServer.Azure;
using Quest.Toad.SqlServer.Common;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard;
using Quest.Toad.SqlServer.NetworkUtils.Share;
using Quest.Toad.SqlServer.ServiceManager;
using Quest.Toad.Util;

namespace Shell
{
	public sealed class MainForm : Form
	{
		static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SqlServerProviderShell");
		static readonly string ConnectionsFile = Path.Combine(Folder, "Connections.xml");
		readonly SqlServerProvider provider = new SqlServerProvider();
		readonly SqlServerServiceFactory serviceFactory = new SqlServerServiceFactory();
		readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };

		[STAThread]
		static void Main()
		{
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.ThreadException += (s, e) => ShowError(e.Exception);
			Application.AddMessageFilter(new KeyErrors());
			ModuleSettings.Folder = Folder;
			Console.WriteLine("Settings and connections: " + Folder);
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Mono lets an exception from key handling (a Leave handler run by Tab, a button run by Enter) escape a
		/// dialog's message loop, which closes the dialog and the next one with it; here it goes to ThreadException,
		/// as on Windows, and the dialog stays. Keys for an open menu or drop-down (Mono's KeyboardCapture) go their way.
		/// </summary>
		sealed class KeyErrors : IMessageFilter
		{
			static readonly PropertyInfo KeyboardCapture = typeof(Application).GetProperty("KeyboardCapture", BindingFlags.NonPublic | BindingFlags.Static);

			public bool PreFilterMessage(ref Message m)
			{
				const int WM_KEYDOWN = 0x100;
				bool captured = KeyboardCapture != null && KeyboardCapture.GetValue(null) != null;
				Control control = m.Msg == WM_KEYDOWN && !captured ? Control.FromChildHandle(m.HWnd) : null;
				try
				{
					return control != null && control.PreProcessMessage(ref m);
				}
				catch (Exception e)
				{
					Application.OnThreadException(e);
					return true;
				}
			}
		}

		MainForm()
		{
			Text = "SQL Server provider - " + ConnectionsFile;
			Size = new Size(640, 480);
			ProviderRegistry.Register(provider, serviceFactory);
			if (File.Exists(ConnectionsFile))
				Global.ConnHierarchy.Load(ConnectionsFile);
			Global.MainWindow = this;
			Global.ConnHierarchy.NodeAdded += n => Redraw();
			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem conn = new ToolStripMenuItem("&Connection"), tools = new ToolStripMenuItem("&Tools");
			conn.DropDownItems.Add(Item("&New connection", () => EditConnection(null)));
			conn.DropDownItems.Add(Item("New connection from connection &string", NewFromString));
			conn.DropDownItems.Add(Item("&Edit connection", () => EditConnection(Selected())));
			conn.DropDownItems.Add(Item("C&onnect", Connect));
			conn.DropDownItems.Add(Item("&Properties", Properties));
			tools.DropDownItems.Add(Item("&Import registered servers", Import));
			tools.DropDownItems.Add(Item("SQL &Azure portal", SqlAzurePortal.LaunchWebSite));
			tools.DropDownItems.Add(Item("&Service manager", ServiceManager));
			ToolStripMenuItem msTools = new ToolStripMenuItem("&Microsoft tools");
			msTools.DropDownItems.Add("-");
			msTools.DropDownOpening += (s, e) => ListTools(msTools);
			tools.DropDownItems.Add(msTools);
			tools.DropDownItems.Add(Item("&Connect to share", () => Share(true)));
			tools.DropDownItems.Add(Item("&Disconnect share", () => Share(false)));
			menu.Items.Add(conn);
			menu.Items.Add(tools);
			Controls.Add(tree);
			Controls.Add(menu);
			MainMenuStrip = menu;
			Redraw();
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// as the host does once at start: offers the silent import of registered servers
			Run(() => provider.CreateImporter(null));
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Directory.CreateDirectory(Folder);
			Global.ConnHierarchy.Save(ConnectionsFile);
			ModuleSettings.SaveAll();
			base.OnFormClosed(e);
		}

		static ToolStripMenuItem Item(string text, Action action)
		{
			return new ToolStripMenuItem(text, null, (s, e) => Run(action));
		}

		static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				ShowError(e);
			}
		}

		static void ShowError(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			NotificationManager.Exception(Global.MainWindow, e);
		}

		void Redraw()
		{
			tree.BeginUpdate();
			tree.Nodes.Clear();
			foreach (ConnGroupNode root in Global.ConnHierarchy)
				tree.Nodes.Add(NodeOf(root));
			tree.ExpandAll();
			tree.EndUpdate();
		}

		static TreeNode NodeOf(Node node)
		{
			TreeNode treeNode = new TreeNode(node.IsGroup ? node.Name : node.ConnectOptions.DescriptionShort) { Tag = node };
			if (node.IsGroup)
				treeNode.Nodes.AddRange(((ConnGroupNode)node).Select(NodeOf).ToArray());
			return treeNode;
		}

		ConnectMediator Selected()
		{
			Node node = tree.SelectedNode == null ? null : (Node)tree.SelectedNode.Tag;
			if (node == null || node.IsGroup)
				throw new InformationException(MessageBoxIcon.Information, "Select a connection first.");
			return node.ConnectOptions;
		}

		void Add(ConnectMediator mediator)
		{
			ConnHostNode node = new ConnHostNode(mediator);
			Global.ConnHierarchy.FindGroup(provider.ConnectMediatorType).Add(node);
			Global.ConnHierarchy.SignalAdded(node);
		}

		void EditConnection(ConnectMediator mediator)
		{
			ConnectMediator edited = mediator == null ? ConnectMediator.CreateInstance(provider.ConnectMediatorType) : ConnectMediator.CreateInstance(mediator);
			BaseConnectionPropertiesPanel panel = provider.CreateConnectionPanel();
			panel.InitUI(edited, mediator == null ? ConnectionFormStyle.Create : ConnectionFormStyle.Edit);
			Dialog(mediator == null ? "New connection" : "Edit connection", panel, () => {
				panel.SaveChanges(edited);
				if (mediator == null)
					Add(edited);
				else
				{
					mediator.Copy(edited);
					Redraw();
				}
			});
		}

		/// <summary>Shows the control with OK and Cancel; ok runs after OK, before the control is disposed.</summary>
		void Dialog(string title, Control content, Action ok)
		{
			using (Form form = new Form { Text = title, StartPosition = FormStartPosition.CenterParent })
			{
				Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK }, cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
				FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
				buttons.Controls.AddRange(new Control[] { cancel, okButton });
				form.ClientSize = new Size(Math.Max(content.Width, 300), content.Height + buttons.Height);
				content.Dock = DockStyle.Fill;
				form.Controls.Add(content);
				form.Controls.Add(buttons);
				form.AcceptButton = okButton;
				form.CancelButton = cancel;
				if (form.ShowDialog(this) == DialogResult.OK)
					ok();
			}
		}

		string Ask(string title, string text)
		{
			TextBox box = new TextBox { Text = text, Width = 500, Height = 24 };
			string answer = null;
			Dialog(title, box, () => answer = box.Text);
			return answer;
		}

		void NewFromString()
		{
			string text = Ask("New connection from connection string", "Data Source=;User ID=;Initial Catalog=");
			if (text != null)
				Add(provider.ConnectStringToMediator(text));
		}

		void Connect()
		{
			bool existing;
			Connection connection = ConnectionFacade.GetConnection(Selected(), out existing, true, true, true, this);
			DbConnection db = connection.DbConnection;
			MessageBox.Show("Server version: " + db.ServerVersion + "\nDatabase: " + db.Database, "Connected");
		}

		void Properties()
		{
			ConnectMediator m = Selected();
			Func<Func<object>, string> value = f => { try { return Convert.ToString(f()); } catch (Exception e) { return "(" + e.GetType().Name + ": " + e.Message + ")"; } };
			string text = "ConnectString: " + value(() => provider.ConnectString(m))
				+ "\nTrl: " + value(() => provider.Trl(m))
				+ "\nDescriptionLong: " + value(() => m.DescriptionLong)
				+ "\nIcon index: " + value(() => provider.GetConnectionIcon(m, false, false))
				+ "\nDefault service: " + value(() => DescribeService(provider.GetDefaultService(m)))
				+ "\nService status: " + value(() => provider.DefaultServiceStatus(m));
			MessageBox.Show(text, "Properties of " + m.Name);
		}

		static string DescribeService(Quest.Toad.ServiceManager.IService service)
		{
			Quest.Toad.ServiceManager.WindowsService.WindowsService ws = service as Quest.Toad.ServiceManager.WindowsService.WindowsService;
			return service == null ? "(none)" : service.Name + (ws == null ? "" : ": " + string.Join(", ", ws.Services.Select(s => s.Name + " on " + (s.Host ?? "this computer"))));
		}

		static void Import()
		{
			BarItem item = new BarItem();
			ImportRegisteredServersForm.Update(item);
			if (item.Enabled)
				ImportRegisteredServersForm.InvokeWizard();
		}

		void ServiceManager()
		{
			ConnectMediator m = tree.SelectedNode == null ? null : ((Node)tree.SelectedNode.Tag).ConnectOptions;
			Control control = serviceFactory.GetServiceDefinitionControl(m == null ? null : provider.GetDefaultService(m));
			Dialog("Service manager", control, () => {
				XmlDocument doc = new XmlDocument();
				bool saved = serviceFactory.CreateServiceXml(control, (XmlElement)doc.AppendChild(doc.CreateElement("Services")));
				MessageBox.Show("CreateServiceXml returned " + saved + "\n" + doc.OuterXml, "Service manager");
			});
		}

		static void ListTools(ToolStripMenuItem menu)
		{
			MicrosoftToolChecker.Refresh();
			menu.DropDownItems.Clear();
			var tools = new[] {
				new { Name = "Management Studio 2008", Path = MicrosoftToolChecker.ManagementStudio2008Path },
				new { Name = "Profiler 2008", Path = MicrosoftToolChecker.Profiler2008Path },
				new { Name = "Management Studio 2005", Path = MicrosoftToolChecker.ManagementStudio2005Path },
				new { Name = "Profiler 2005", Path = MicrosoftToolChecker.Profiler2005Path },
				new { Name = "Enterprise Manager", Path = MicrosoftToolChecker.EnterpriseManagerPath },
				new { Name = "Query Analyzer", Path = MicrosoftToolChecker.QueryAnalyzerPath },
				new { Name = "Profiler 2000", Path = MicrosoftToolChecker.Profiler2000Path } };
			foreach (var tool in tools)
				menu.DropDownItems.Add(new ToolStripMenuItem(tool.Name + ": " + tool.Path) { Enabled = tool.Path.Length > 0 });
		}

		void Share(bool connect)
		{
			string path = Ask(connect ? "Connect to share" : "Disconnect share", @"\\server\share");
			if (path == null)
				return;
			bool done = connect ? AcessToShare.AddConnectionToShare(this, path) : AcessToShare.RemoveConnectionToShare(path);
			MessageBox.Show((connect ? "AddConnectionToShare" : "RemoveConnectionToShare") + " returned " + done, path);
		}
	}
}
