// The service manager panel, on the Windows services stand-in's sample data (stubs/ServiceProcess/services.xml).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraEditors;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Exceptions;
using Quest.Toad.ServiceManager.WindowsService;
using Quest.Toad.SqlServer;
using Quest.Toad.SqlServer.ServiceManager;
using Xunit;

namespace Tests
{
	public class ServiceManagerTests
	{
		private static readonly SqlServerServiceFactory factory = new SqlServerServiceFactory();

		private static string Saved(Control control)
		{
			XmlDocument doc = new XmlDocument();
			Assert.True(factory.CreateServiceXml(control, (XmlElement)doc.AppendChild(doc.CreateElement("Services"))));
			return doc.OuterXml;
		}

		[Fact]
		public void ListsTheHostsInstancesKeepsTheStoredOneAndWritesItsAgent()
		{
			var m = (SqlServerConnectMediator)ConnectMediator.CreateInstance(typeof(SqlServerConnectMediator));
			m.HostName = Environment.MachineName + @"\DEV";
			Control control = factory.GetServiceDefinitionControl(new SqlServerProvider().GetDefaultService(m));
			var services = (ComboBoxEdit)control.Controls.Find("serviceName", true).Single();
			Assert.Equal(new[] { "SQL Server (MSSQLSERVER)", "SQL Server (DEV)" }, services.Properties.Items.Cast<object>().Select(s => s.ToString()));
			Assert.Equal("SQL Server (DEV)", services.SelectedItem.ToString());
			string host = " Host=\"" + Environment.MachineName + "\" />";
			Assert.Equal("<Services><Service Name=\"MSSQL$DEV\"" + host + "<Service Name=\"SQLAgent$DEV\"" + host + "</Services>", Saved(control));
		}

		[Fact]
		public void AnInstanceWithoutAgentIsWrittenAloneAndAnUnknownHostIsReported()
		{
			Func<string, List<Service>> on = host => new List<Service> { new Service("MSSQL$SQLEXPRESS", host, "SQL Server") };
			Control control = factory.GetServiceDefinitionControl(new WindowsService("Default Service", on("SRVB")));
			Assert.Equal("<Services><Service Name=\"MSSQL$SQLEXPRESS\" Host=\"SRVB\" /></Services>", Saved(control));

			var e = Assert.Throws<InformationException>(() => factory.GetServiceDefinitionControl(new WindowsService("Default Service", on("nohost"))));
			Assert.Equal("Couldn't read available services", e.Message);
			Assert.IsType<InvalidOperationException>(e.InnerException);
		}
	}
}
