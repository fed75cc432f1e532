// The import wizard's sources read by the module's readers into its node trees, as the
// wizard's source page joins them, and the merge of the chosen nodes into the connection hierarchy.
using System;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Quest.FastData;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Grouping;
using Quest.Toad.SqlServer;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard.Controls;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL;
using ServerInfo = Quest.Toad.SqlServer.NetworkUtils.ServerInfo;
using Quest.Toad.Util;
using Xunit;

// the tests share the registry and Global.ConnHierarchy
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class ImportTests
	{
		/// <summary>
		/// The lookup keeps the provider from being registered a second time when it is already
		/// known.
		/// </summary>
		static ImportTests()
		{
			if (ProviderRegistry.Find(typeof(SqlServerConnectMediator)) == null)
				ProviderRegistry.Register(new SqlServerProvider());
		}

		/// <summary>Groups as Name{...}, servers as Text=Server.</summary>
		private static string Dump(BaseNode node)
		{
			// Recurses into each group, so a group without children prints as Name{}; e.g. group
			// Prod holding server Orders on PROD1 prints Prod{Orders=PROD1}.
			return string.Join(",", node.Children.Select(c => c is ServerNode ? c.Text + "=" + ((ServerNode)c).ConnectionParams.Server : c.Text + "{" + Dump(c) + "}"));
		}

		private static T Find<T>(BaseNode node, string text) where T : BaseNode
		{
			// Depth first: each child is tested before its own descendants and the first match
			// wins, so a text looked up here must come first in that order; null when nothing
			// matches.
			foreach (BaseNode c in node.Children)
			{
				T found = c.Text == text && c is T ? (T)c : Find<T>(c, text);
				if (found != null)
					return found;
			}
			return null;
		}

		private static string TempFile(string text)
		{
			// GetTempFileName creates an empty file under a unique name, which the text then
			// overwrites; the files stay in the temp folder.
			string path = Path.GetTempFileName();
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>Creates the key; disposing deletes the topmost key that did not exist before.</summary>
		[Fact]
		public void ManagementStudio2005And2008FilesGiveTheirServers()
		{
			RootNode r2005 = new RootNode("2005"), r2008 = new RootNode("2008");
			// In the 2005 layout the ServerType with the other id is skipped (Cube is not in the
			// dump), nested Group elements become nested groups, AuthenticationType 1 gives NTAuth
			// false and 0 gives true, and the description attribute becomes Description.
			ImportFromManagementStudio.Deserialize2005(TempFile(@"<RegisteredServers>
<ServerType id='8c91a03d-f9b4-46c0-a305-b5dcc79ff907'><Group name='Prod'>
 <Server name='Orders' description='main'><ConnectionInformation><ServerName>PROD1</ServerName><AuthenticationType>1</AuthenticationType>
  <UserName>app</UserName><AdvancedOptions><DATABASE>Sales</DATABASE></AdvancedOptions></ConnectionInformation></Server>
 <Group name='Web'><Server name='W1'><ConnectionInformation><ServerName>WEB1\A</ServerName><AuthenticationType>0</AuthenticationType><UserName/></ConnectionInformation></Server></Group>
</Group></ServerType><ServerType id='other'><Server name='Cube'/></ServerType></RegisteredServers>"), r2005);
			Assert.Equal(@"Prod{Orders=PROD1,Web{W1=WEB1\A}}", Dump(r2005));
			ConnectParams orders = Find<ServerNode>(r2005, "Orders").ConnectionParams;
			Assert.Equal(new object[] { "Orders", "app", false, "Sales", "main" }, new object[] { orders.Caption, orders.Login, orders.NTAuth, orders.Database, orders.Description });
			Assert.True(Find<ServerNode>(r2005, "W1").ConnectionParams.NTAuth);

			// In the 2008 layout the AnalysisServices entry is dropped, server . is shown as
			// (local), uid " app " is trimmed to app, the encrypted password is not carried over
			// (Password stays empty), and the ServerGroup document adds no node to the dump.
			ImportFromManagementStudio.Deserialize2008(TempFile(@"<a:model xmlns:a='http://schemas.serviceml.org/smlif/2007/02' xmlns:R='http://schemas.microsoft.com/sqlserver/RegisteredServers/2007/08'>
<a:document><R:ServerGroup><R:Name>Prod</R:Name></R:ServerGroup></a:document>
<a:document><R:RegisteredServer><R:Name>Orders</R:Name><R:ServerName>PROD1</R:ServerName><R:ServerType>DatabaseEngine</R:ServerType>
 <R:ConnectionStringWithEncryptedPassword>server=PROD1;uid= app ;password=AQ==;database=Sales</R:ConnectionStringWithEncryptedPassword></R:RegisteredServer></a:document>
<a:document><R:RegisteredServer><R:Name>Local</R:Name><R:ServerName>.</R:ServerName><R:ServerType>DatabaseEngine</R:ServerType>
 <R:ConnectionStringWithEncryptedPassword>server=.;trusted_connection=true</R:ConnectionStringWithEncryptedPassword></R:RegisteredServer></a:document>
<a:document><R:RegisteredServer><R:Name>Cube</R:Name><R:ServerName>AS1</R:ServerName><R:ServerType>AnalysisServices</R:ServerType></R:RegisteredServer></a:document>
</a:model>"), r2008);
			Assert.Equal("Orders=PROD1,Local=(local)", Dump(r2008));
			orders = Find<ServerNode>(r2008, "Orders").ConnectionParams;
			Assert.Equal(new object[] { "app", false, "Sales", "" }, new object[] { orders.Login, orders.NTAuth, orders.Database, orders.Password });
			Assert.True(Find<ServerNode>(r2008, "Local").ConnectionParams.NTAuth);
		}

		[Fact]
		public void ConnectionFileOfEitherLayoutGivesItsServersAndOtherFilesAreRefused()
		{
			// the host's own connections file, as it saves it
			ConnGroupNode group = Global.ConnHierarchy.FindGroup(typeof(SqlServerConnectMediator)).AddGroup("File-" + Guid.NewGuid().ToString("N"), "");
			var saved = (SqlServerConnectMediator)ConnectMediator.CreateInstance(typeof(SqlServerConnectMediator));
			saved.HostName = @"SRV\DEV";
			saved.UserName = "app";
			saved.Password = "secret";
			saved.SavePassword = true;
			saved.Database = "Sales";
			saved.NetworkPacketSize = 8192;
			saved.NetworkProtocol = NetworkProtocolTypes.TCP;
			group.AddGroup("Sub", "").Add(new ConnHostNode(saved));
			string file = Path.GetTempFileName();
			// Saving the host's own hierarchy produces the first layout; read back, the root's
			// text becomes ToadStudio.
			Global.ConnHierarchy.Save(file);
			RootNode root = new RootNode();
			ImportFromFile.Deserialize(file, root);
			Assert.Equal("ToadStudio", root.Text);
			// A server without a caption of its own is named host (login), database, here SRV\DEV
			// (app), Sales.
			Assert.Equal(@"Sub{SRV\DEV (app), Sales=SRV\DEV}", Dump(Find<ServerGroupNode>(root, group.Name)));
			ConnectParams p = Find<ServerNode>(root, @"SRV\DEV (app), Sales").ConnectionParams;
			Assert.Equal(new object[] { "app", false, "secret", 8192, "TCP" }, new object[] { p.Login, p.NTAuth, Encryption.Decrypt(p.Password), p.NetworkPacketSize, p.NetworkProtocol });

			// the Hierarchy/Platform layout
			root = new RootNode();
			// In the Hierarchy/Platform layout a server may sit inside a servergroup's servers
			// element, as Orders does, or straight under the servergroup, as WEB1 does after an
			// empty servers element; both are read, and the root takes the AppName.
			ImportFromFile.Deserialize(TempFile(@"<Export AppName='Other tool'><Hierarchy><Platform Name='Microsoft SQL Servers'>
<server><ProviderType>SqlServer</ProviderType><Name>Top</Name><Host>TOP1</Host><WinAuth>True</WinAuth></server>
<servergroup Name='Prod'><servers><server><ProviderType>SqlServer</ProviderType><Name>Orders</Name><Host>PROD1</Host><User>app</User>
 <WinAuth>False</WinAuth><NetworkPacketSize>16384</NetworkPacketSize><NetworkProtocol>NamedPipes</NetworkProtocol></server></servers>
 <servergroup Name='Web'><servers/><server><ProviderType>SqlServer</ProviderType><Host>WEB1</Host><User>web</User><WinAuth>False</WinAuth><Database>Shop</Database></server></servergroup>
</servergroup></Platform></Hierarchy></Export>"), root);
			Assert.Equal("Other tool", root.Text);
			// Servers with a Name keep it, while WEB1, having none, gets host (login), database as
			// for the first layout.
			Assert.Equal("Top=TOP1,Prod{Orders=PROD1,Web{WEB1 (web), Shop=WEB1}}", Dump(root));
			p = Find<ServerNode>(root, "Orders").ConnectionParams;
			Assert.Equal(new object[] { "app", false, 16384, "NamedPipes" }, new object[] { p.Login, p.NTAuth, p.NetworkPacketSize, p.NetworkProtocol });

			// A root element of neither layout is refused with an ArgumentException.
			Assert.Equal("Unknown file format.", Assert.Throws<ArgumentException>(() => ImportFromFile.Deserialize(TempFile("<Servers/>"), new RootNode())).Message);
		}

		[Fact]
		public void EnterpriseManagerGroupsAndSubgroupsComeFromTheRegistry()
		{
			string name = "import-" + Guid.NewGuid().ToString("N");
			// The test adds a key named after the group under Registered Servers X, holding one
			// server as a value and a subkey sub holding SRV3.
			using (ScratchKey key = new ScratchKey(Registry.CurrentUser, @"Software\Microsoft\Microsoft SQL Server\80\Tools\SQLEW\Registered Servers X\" + name))
			{
				key.Key.SetValue(@"SRV2\INST", new byte[0]);
				key.Key.CreateSubKey("sub").SetValue("SRV3", new byte[0]);
				key.Key.Flush();
				// as the silent import reads them (the source page leaves out subgroups)
				RootNode root = new RootNode();
				foreach (string groupName in ServerInfo.GetRegisteredGroups())
				{
					ServerGroupNode group = new ServerGroupNode(groupName);
					root.AddChild(group);
					group.LoadFromRegister();
					// Together these give the group its server value and its subkey as the
					// subgroup sub{SRV3=SRV3}.
					ServerSelectControl.LoadGroups(groupName, group);
				}
				Assert.Equal(@"SRV2\INST=SRV2\INST,sub{SRV3=SRV3}", Dump(Find<ServerGroupNode>(root, name)));
			}
			// Once the using block has ended, no servers are found for the group any more.
			Assert.Empty(ServerInfo.GetRegisteredServers(name));
		}

		[Fact]
		public void QuestCentralRegistrationsComeFromItsKeyAndTheSourceIsHiddenWithoutIt()
		{
			string path = @"Software\Quest Software\Quest Central\SQL Server\Registered Servers";
			using (ScratchKey key = new ScratchKey(Registry.CurrentUser, path))
			{
				key.Key.SetValue("QC1", "");
				key.Key.CreateSubKey("prod").CreateSubKey("web").SetValue(@"WEB\A", "");
				key.Key.Flush();
				// Quest Central counts as installed while its Registered Servers key exists; the
				// check after the using block expects false.
				Assert.True(ImportFromQuestCentral.QuestCentralIsInstalled());
				RootNode root = new RootNode();
				// Values become servers and subkeys nested groups, prod then web holding WEB\A;
				// Contains checks only these parts of the dump.
				ImportFromQuestCentral.Deserialize(root);
				Assert.Contains(@"prod{web{WEB\A=WEB\A}}", Dump(root));
				Assert.Contains("QC1=QC1", Dump(root));
				Assert.Equal("QC1", Find<ServerNode>(root, "QC1").ConnectionParams.Caption);
			}
			Assert.False(ImportFromQuestCentral.QuestCentralIsInstalled());
		}

		/// <summary>
		/// Name, Description and ServerName columns are strings and every other column an int; the
		/// FastTable reads the rows through a data reader.
		/// </summary>
		private static FastTable Table(string columns, params object[][] rows)
		{
			DataTable t = new DataTable();
			foreach (string c in columns.Split(','))
				t.Columns.Add(c, c == "Name" || c == "Description" || c == "ServerName" ? typeof(string) : typeof(int));
			foreach (object[] r in rows)
				t.Rows.Add(r);
			return new FastTable(t.CreateDataReader());
		}

		[Fact]
		public void CentralManagementServerTreeKeepsItsGroupsAndCutsACycle()
		{
			RootNode root = new RootNode("CMS");
			// Id 1 belongs to no group, so Production and Reporting (parent 1) go under a CMS
			// Connections group; 9 and 10 are each other's parents, and the cycle is cut with B at
			// the top holding A, which holds C; Orphan's parent 42 is unknown, so it lands at the
			// root with NTAuth set.
			FastTable groups = Table("Id,ParentId,NodeId,Name,Description",
				new object[] { 7, 6, 0, "Web", null }, new object[] { 6, 1, 0, "Production", "p" },
				new object[] { 9, 10, 0, "A", null }, new object[] { 10, 9, 0, "B", null }, new object[] { 11, 9, 0, "C", null });
			FastTable conns = Table("ParentId,NodeId,Name,ServerName",
				new object[] { 7, 0, "Web front", @"WEBSQL\WEB" }, new object[] { 1, 0, "Reporting", "REPORTSRV" },
				new object[] { 11, 0, "In cycle", "CYC" }, new object[] { 42, 0, "Orphan", "ORPH" });
			ImportHelper.ImportFromCMSConnections(root, groups, conns);
			Assert.Equal(@"B{A{C{In cycle=CYC}}},CMS Connections{Production{Web{Web front=WEBSQL\WEB}},Reporting=REPORTSRV},Orphan=ORPH", Dump(root));
			Assert.True(Find<ServerNode>(root, "Orphan").ConnectionParams.NTAuth);

			// a group moved straight to another parent keeps its ID and leaves the old parent
			BaseNode web = Find<ServerGroupNode>(root, "Web"), cms = Find<ServerGroupNode>(root, "CMS Connections");
			// Moving Web under CMS Connections leaves Production{} empty, puts Web last there, and
			// the node is still found by its old ID.
			int webId = web.ID;
			cms.AddChild(web);
			Assert.Equal(@"B{A{C{In cycle=CYC}}},CMS Connections{Production{},Reporting=REPORTSRV,Web{Web front=WEBSQL\WEB}},Orphan=ORPH", Dump(root));
			Assert.Same(web, root.FindHierarchyNodeByID(webId));

			// a group without a parent hangs from the branch root, also when that is not the tree's root
			ServerGroupNode branch = new ServerGroupNode("Branch");
			new RootNode().AddChild(branch);
			ImportHelper.ImportFromCMSConnections(branch, Table("Id,ParentId,NodeId,Name,Description", new object[] { 5, null, 0, "Loose", null }), Table("ParentId,NodeId,Name,ServerName"));
			Assert.Equal("Loose{},CMS Connections{}", Dump(branch));
		}

		[Fact]
		public void MergeAddsNewGroupsAndServersOnceWithTheirSettings()
		{
			// The group and its server go into the host's shared hierarchy, which GetNodeList
			// reads below.
			ConnGroupNode existing = Global.ConnHierarchy.FindGroup(typeof(SqlServerConnectMediator)).AddGroup("Merge-" + Guid.NewGuid().ToString("N"), "");
			var old = (SqlServerConnectMediator)ConnectMediator.CreateInstance(typeof(SqlServerConnectMediator));
			old.HostName = "OLD1";
			existing.Add(new ConnHostNode(old));

			// GetNodeList gives the hierarchy as import nodes, so the existing group turns up with
			// OLD1 in it.
			BaseNode input = ImportHelper.GetNodeList();
			ServerGroupNode target = Find<ServerGroupNode>(input, existing.Name);
			Assert.Equal("OLD1=OLD1", Dump(target));
			ServerNode server = new ServerNode("Orders");
			server.ConnectionParams.Caption = "Orders";
			server.ConnectionParams.Server = "PROD1";
			server.ConnectionParams.NTAuth = false;
			server.ConnectionParams.Login = "app";
			server.ConnectionParams.Password = Encryption.Encrypt("secret");
			server.ConnectionParams.Database = "Sales";
			server.ConnectionParams.NetworkProtocol = "NamedPipes";
			server.ConnectionParams.NetworkPacketSize = 16384;
			target.AddChild(server);
			ServerGroupNode added = new ServerGroupNode("New");
			target.AddChild(added);
			ServerNode w1 = new ServerNode("W1");
			w1.ConnectionParams.Caption = "W1";
			added.AddChild(w1);
			// Merging back matches OLD1 and does not add it again, while Orders and the New group
			// with W1 are added.
			ImportHelper.ImportNodeList(input);

			Assert.Equal("OLD1,Orders,New{W1}", string.Join(",", existing.Select(n => n.IsGroup ? n.Name + "{" + string.Join(",", ((ConnGroupNode)n).Select(c => c.Name)) + "}" : n.Name)));
			var m = (SqlServerConnectMediator)existing.OfType<ConnHostNode>().Single(n => n.Name == "Orders").ConnectOptions;
			// The password decrypts to its value, SavePassword is set, and the protocol string
			// NamedPipes becomes NetworkProtocolTypes.NamedPipes.
			Assert.Equal(new object[] { "PROD1", "app", "secret", true, "Sales", NetworkProtocolTypes.NamedPipes, 16384, false },
				new object[] { m.HostName, m.UserName, Encryption.Decrypt(m.Password), m.SavePassword, m.Database, m.NetworkProtocol, m.NetworkPacketSize, m.WindowsAuthentication });
			// Exactly one connection with host OLD1 remains in the SQL Server group after the
			// merge.
			Assert.Single(Global.ConnHierarchy.FindGroup(typeof(SqlServerConnectMediator)).Connections, n => n.ConnectOptions.HostName == "OLD1");
		}
	}
}
