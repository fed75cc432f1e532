// Connecting, browsing servers and databases, and the central management server import, against the
// SQL Server stand-in (stubs/SqlServer).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Controls;
using Quest.Toad.Db;
using Quest.Toad.SqlServer;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL;
using Quest.Toad.SqlServer.NetworkUtils;
using Quest.Toad.SqlServer.Registration;
using Quest.Toad.UI;
using SqlServerStandIn;
using Xunit;

namespace Tests
{
	public class SqlServerTests
	{
		static SqlServerTests()
		{
			if (ProviderRegistry.Find(typeof(SqlServerConnectMediator)) == null)
				ProviderRegistry.Register(new SqlServerProvider());
		}

		// the instance: a login whose default database is Sales, and the tables the module reads
		private static Server Start(string version, string databaseTable, int browserPort = -1)
		{
			XmlDocument data = new XmlDocument();
			data.LoadXml(@"<server instance='DEV' version='" + version + @"'><login name='app' password='app-pw' database='Sales'/>
<database name='master'/><database name='Sales'/><database name='msdb'/>
<table name='" + databaseTable + @"' columns='name nvarchar, owner nvarchar, has_access bit, is_system bit, is_federation_member bit'>
<row>Archive|legacy|0|0|0</row><row>master|sa|1|1|0</row><row>Sales|app|1|0|0</row><row>Scratch||1|0|0</row></table>
<table name='msdb.dbo.sysmanagement_shared_server_groups' columns='Id int, ParentId int, NodeId int, Name nvarchar, Description nvarchar'>
<row>7|6|0|Web|NULL</row><row>6|1|0|Production|p</row><row>8|1|0|Test|NULL</row></table>
<table name='msdb.dbo.sysmanagement_shared_registered_servers' columns='ParentId int, NodeId int, Name nvarchar, ServerName nvarchar'>
<row>7|0|Web front|WEBSQL\WEB</row><row>1|0|Reporting|REPORTSRV</row><row>6|0|Orders|PRODSQL01</row></table></server>");
			Server server = new Server(data);
			server.Start(0, browserPort);
			return server;
		}

		private static SqlServerConnectMediator Mediator(Server server, string password)
		{
			var m = (SqlServerConnectMediator)ConnectMediator.CreateInstance(typeof(SqlServerConnectMediator));
			m.HostName = "127.0.0.1," + server.Port;
			m.UserName = "app";
			m.Password = password;
			return m;
		}

		private static Connection Connect(SqlServerConnectMediator m)
		{
			bool existing;
			return ConnectionFacade.GetConnection(m, out existing, false, false, false, null);
		}

		[Fact]
		public void ConnectOpensTheServerInItsDefaultDatabaseAndAWrongPasswordGetsTheServersMessage()
		{
			Server server = Start("10.50.1600.1", "sys.databases");
			try
			{
				using (Connection c = Connect(Mediator(server, "app-pw")))
				{
					Assert.Equal(ConnectionState.Open, c.DbConnection.State);
					Assert.Equal("10.50.1600", c.DbConnection.ServerVersion);
					Assert.Equal("Sales", c.DbConnection.Database);
				}
				SqlException e = Assert.Throws<SqlException>(() => Connect(Mediator(server, "wrong")));
				Assert.Equal(18456, e.Number);
				Assert.StartsWith("Login failed for user 'app'.", e.Message);
			}
			finally
			{
				server.Stop();
			}
		}

		/// <summary>Opens the database browser and pumps messages until its search ends; returns its tree and any message shown.</summary>
		private static TreeList Browse(Server server, string password, out string message)
		{
			SynchronizationContext before = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			string shown = null;
			using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 })
			using (SqlServerDbSearchForm form = new SqlServerDbSearchForm(new SqlServerProvider().ConnectString(Mediator(server, password))))
			{
				closer.Tick += (s, e) =>
				{
					Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is Quest.Toad.Gui.Confirmations.ConfirmationForm);
					if (dialog != null)
					{
						shown = string.Join("\n", dialog.Controls.OfType<Label>().Select(l => l.Text));
						dialog.Close();
					}
				};
				closer.Start();
				form.Show();
				TreeList tree = (TreeList)typeof(SqlServerDbSearchForm).GetField("mainTree", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				for (DateTime end = DateTime.Now.AddSeconds(20); DateTime.Now < end && tree.Nodes.Count == 0 && form.DialogResult == DialogResult.None; )
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				SynchronizationContext.SetSynchronizationContext(before);
				message = shown;
				return tree;
			}
		}

		private static string Text(TreeListNode node)
		{
			return (string)node[0];
		}

		[Theory]
		[InlineData("8.0.2039.0", "master.dbo.sysdatabases")]
		[InlineData("10.50.1600.1", "sys.databases")]
		public void DatabaseBrowserSortsSystemAndUserDatabasesMarksTheDefaultAndLocksTheInaccessible(string version, string databaseTable)
		{
			Server server = Start(version, databaseTable);
			try
			{
				string message;
				TreeListNode root = Browse(server, "app-pw", out message).Nodes.Single();
				Assert.Null(message);
				Assert.Equal("127.0.0.1," + server.Port, Text(root));
				Assert.Equal(new[] { "master (sa)" }, root.Nodes[0].Nodes.Select(Text));
				Assert.Equal(new[] { "Archive (legacy)", "Sales (app) <default>", "Scratch" }, root.Nodes[1].Nodes.Select(Text));
				TreeListNode archive = root.Nodes[1].Nodes[0], sales = root.Nodes[1].Nodes[1];
				Assert.Null(archive.Tag);
				Assert.Equal(CompositeImageManager.CompositeImageIndex((int)ToadImages.RedLock, (int)ToadImages.Database), archive.ImageIndex);
				Assert.Equal("Sales", ((SqlServerShortDbInfo)sales.Tag).Name);
				Assert.Equal(CompositeImageManager.CompositeImageIndex((int)ToadImages.Default, (int)ToadImages.Database), sales.ImageIndex);
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void DatabaseBrowserShowsTheServersMessageForAWrongPassword()
		{
			Server server = Start("10.50.1600.1", "sys.databases");
			try
			{
				string message;
				Assert.Equal(0, Browse(server, "wrong", out message).Nodes.Count);
				Assert.StartsWith("Login failed for user 'app'.", message);
			}
			finally
			{
				server.Stop();
			}
		}

		private static string Dump(BaseNode node)
		{
			return string.Join(",", node.Children.Select(c => c is ServerNode ? c.Text + "=" + ((ServerNode)c).ConnectionParams.Server : c.Text + "{" + Dump(c) + "}"));
		}

		[Fact]
		public void CentralManagementServerImportNestsGroupsAndPutsRootServersUnderItsRoot()
		{
			Server server = Start("10.50.1600.1", "sys.databases");
			try
			{
				RootNode root = new RootNode("CMS");
				using (Connection c = Connect(Mediator(server, "app-pw")))
					ImportHelper.ImportFromCMSConnections(root, c);
				Assert.Equal(@"CMS Connections{Production{Web{Web front=WEBSQL\WEB},Orders=PRODSQL01},Test{},Reporting=REPORTSRV}", Dump(root));
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void InstanceEnumeratorReportsTheBrowsersInstanceAndTheMissingDefaultOne()
		{
			Server server = Start("10.50.1600.1", "sys.databases", 1434);
			SqlInstancesEnumerator enumerator = new SqlInstancesEnumerator();
			try
			{
				List<InstanceEnumEventArgs> found = new List<InstanceEnumEventArgs>();
				InstanceEnumEventArgs missing = null;
				string error = null;
				ManualResetEvent done = new ManualResetEvent(false);
				enumerator.InstanceFound += (s, e) => found.Add(e);
				enumerator.InstanceNotFound += (s, e) => { missing = e; done.Set(); };
				enumerator.EnumError += (s, e) => { error = e.Message; done.Set(); };
				enumerator.Start(Dns.GetHostName());
				Assert.True(done.WaitOne(10000));
				Assert.Null(error);
				InstanceEnumEventArgs instance = found.Single();
				Assert.Equal(new[] { "DEV", "10.50.1600.1", server.Port.ToString() }, new[] { instance.InstanceName, instance.Version, instance.Port });
				Assert.Equal(Dns.GetHostName(), instance.ServerInfo.Name, StringComparer.OrdinalIgnoreCase);
				Assert.Equal("MSSQLSERVER", missing.InstanceName);
			}
			finally
			{
				enumerator.Stop();
				server.Stop();
			}
		}
	}
}
