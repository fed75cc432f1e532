// The connect string, TRL, connection XML and the connection's description.
using System;
using System.Data.SqlClient;
using Microsoft.Win32;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Exceptions;
using Quest.Toad.ServiceManager;
using Quest.Toad.ServiceManager.WindowsService;
using Quest.Toad.SqlServer;
using Quest.Toad.Util;
using Xunit;

namespace Tests
{
	public class ProviderTests
	{
		private static readonly SqlServerProvider provider = Registered();

		private static SqlServerProvider Registered()
		{
			SqlServerProvider p = (SqlServerProvider)ProviderRegistry.Find(typeof(SqlServerConnectMediator)) ?? new SqlServerProvider();
			if (ProviderRegistry.Find(typeof(SqlServerConnectMediator)) == null)
				ProviderRegistry.Register(p);
			return p;
		}

		private static SqlServerConnectMediator Mediator(string host)
		{
			var m = (SqlServerConnectMediator)ConnectMediator.CreateInstance(typeof(SqlServerConnectMediator));
			m.HostName = host;
			m.UserName = "sa";
			m.Password = "pa;ss";
			m.Database = "Sales";
			return m;
		}

		[Fact]
		public void ConnectStringCarriesTheSettingsAndListsEveryRejectedParameter()
		{
			var m = Mediator(@"srv\DEV");
			m.NetworkPacketSize = 8192;
			m.EncryptConnection = true;
			m.SqlServerExtraParameters.Add("Application Name", "T");
			var csb = new SqlConnectionStringBuilder(provider.ConnectString(m));
			Assert.Equal(@"srv\DEV", csb.DataSource);
			Assert.Equal("Sales", csb.InitialCatalog);
			Assert.Equal("sa", csb.UserID);
			Assert.Equal("pa;ss", csb.Password);
			Assert.Equal(8192, csb.PacketSize);
			Assert.True(csb.Encrypt);
			Assert.False(csb.Pooling);
			Assert.Equal("T", csb.ApplicationName);

			m.WindowsAuthentication = true;
			csb = new SqlConnectionStringBuilder(provider.ConnectString(m));
			Assert.True(csb.IntegratedSecurity);
			Assert.Equal("", csb.UserID);

			m.SqlServerExtraParameters.Add("Bogus One", "1");
			m.SqlServerExtraParameters.Add("Bogus Two", "2");
			var e = Assert.Throws<InformationException>(() => provider.ConnectString(m));
			Assert.Contains("bogus one", e.Message.ToLowerInvariant());
			Assert.Contains("bogus two", e.Message.ToLowerInvariant());
		}

		[Fact]
		public void TrlGoesBothWays()
		{
			string trl = provider.Trl(Mediator("dbhost"));
			Assert.Equal("sqlserver://sa:Sales@dbhost", trl);
			var parser = new SqlServerTrlParser(trl);
			Assert.Equal("sa", parser.User);
			Assert.Equal("Sales", parser.DefaultDatabase);
			Assert.Equal("dbhost", parser.ServerInstance);
			parser = new SqlServerTrlParser(provider.Trl(Mediator(@"srv\dev,1433")));
			Assert.Equal(@"srv\dev,1433", parser.ServerInstance);
		}

		[Fact]
		public void ConnectionXmlKeepsEverySettingButTheCmsMarker()
		{
			var m = Mediator("prod.database.windows.net");
			m.SavePassword = true;
			m.NetworkProtocol = NetworkProtocolTypes.NamedPipes;
			m.NetworkPacketSize = 512;
			m.EncryptConnection = true;
			m.SqlServerExtraParameters.Add("Workstation ID", "ws1");
			m.ExtraParameters.Add(Connection.IsCMSConnectionsInitialized, "true");
			string xml = m.Xml;
			Assert.DoesNotContain(Connection.IsCMSConnectionsInitialized, xml);
			Assert.True(m.ExtraParameters.ContainsKey(Connection.IsCMSConnectionsInitialized));

			var back = (SqlServerConnectMediator)ConnectMediator.CreateInstance(xml);
			Assert.True(back.IsEqual(m));
			Assert.Equal(NetworkProtocolTypes.NamedPipes, back.NetworkProtocol);
			Assert.Equal(512, back.NetworkPacketSize);
			Assert.True(back.EncryptConnection);
			Assert.Equal("ws1", back.SqlServerExtraParameters["Workstation ID"]);
			Assert.Equal("pa;ss", Encryption.Decrypt(back.Password));
			Assert.Equal("true", back.ExtraParameters["IsSQLAzure"]);
			Assert.False(back.ExtraParameters.ContainsKey(Connection.IsCMSConnectionsInitialized));
		}

		[Fact]
		public void DescribesServiceAzureEqualityAndCopy()
		{
			var m = Mediator(@"srv\DEV,1433");
			Assert.Equal(@"srv\DEV,1433 (sa), Sales", m.DescriptionLong);
			Assert.True(m.CanConnect);
			var service = (WindowsService)provider.GetDefaultService(m);
			Assert.Equal("MSSQL$DEV", service.Services[0].Name);
			Assert.Equal("srv", service.Services[0].Host);
			Assert.Equal(ServiceStatus.Unknown, provider.DefaultServiceStatus(m));
			m.HostName = "(local)";
			Assert.Equal("MSSQLSERVER", ((WindowsService)provider.GetDefaultService(m)).Services[0].Name);
			Assert.Null(((WindowsService)provider.GetDefaultService(m)).Services[0].Host);
			Assert.Equal(ServiceStatus.Running, provider.DefaultServiceStatus(m));

			string key = @"SOFTWARE\Microsoft\MSSQLServer\Client\ConnectTo";
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
				k.SetValue("aliasX", @"DBMSSOCN,real\INST2");
			try
			{
				m.HostName = "aliasX";
				Assert.Equal(@"real\INST2", m.InstanceNameAntiAliased);
				Assert.Equal("MSSQL$INST2", ((WindowsService)provider.GetDefaultService(m)).Services[0].Name);
			}
			finally
			{
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key, true))
					k.DeleteValue("aliasX");
			}

			var azure = Mediator(@"x.DATABASE.windows.net\db");
			Assert.True(SqlServerProvider.IsAzure(azure));
			Assert.Null(provider.GetDefaultService(azure));
			Assert.Equal(ServiceStatus.Manual, provider.DefaultServiceStatus(azure));
			Assert.NotEqual(provider.GetConnectionIcon(m, false, false), provider.GetConnectionIcon(azure, false, false));

			var copy = (SqlServerConnectMediator)ConnectMediator.CreateInstance(m);
			Assert.True(copy.IsEqual(m));
			copy.SqlServerExtraParameters.Add("Application Name", "ignored");
			Assert.True(copy.IsEqual(m));
			copy.SqlServerExtraParameters.Add("Workstation ID", "w");
			Assert.False(copy.IsEqual(m));
			Assert.False(m.SqlServerExtraParameters.ContainsKey("Workstation ID"));
			copy.SqlServerExtraParameters.Remove("Workstation ID");
			copy.NetworkPacketSize = 1024;
			Assert.False(copy.IsEqual(m));
			copy.UserName = null;
			Assert.False(copy.CanConnect);
		}
	}
}
