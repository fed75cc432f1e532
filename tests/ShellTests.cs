// The Shell's start as it joins the module: silent import at first start, Microsoft tool paths,
// provider settings kept between runs. Each "start" runs in its own AppDomain (its own statics).
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Microsoft.Win32;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Settings;
using Quest.Toad.SqlServer;
using Quest.Toad.SqlServer.Common;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard;
using Quest.Toad.SqlServer.ServiceManager;
using Quest.Toad.Util;
using Xunit;

namespace Tests
{
	public class ShellTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "ShellTests-" + Guid.NewGuid().ToString("N"));

		public ShellTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>Runs one start of the program with its settings in folder; returns what it left in "result".</summary>
		private static object Start(string folder, CrossAppDomainDelegate run)
		{
			AppDomain domain = AppDomain.CreateDomain("start", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				domain.SetData("folder", folder);
				domain.DoCallBack(run);
				return domain.GetData("result");
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		private static void ShellStart()
		{
			ModuleSettings.Folder = (string)AppDomain.CurrentDomain.GetData("folder");
			SqlServerProvider provider = new SqlServerProvider();
			ProviderRegistry.Register(provider, new SqlServerServiceFactory());
			provider.CreateImporter(null);
			ModuleSettings.SaveAll();
			AppDomain.CurrentDomain.SetData("result", Global.ConnHierarchy.FindGroup(typeof(SqlServerConnectMediator)).Connections
				.Select(n => n.ConnectOptions.HostName).ToArray());
		}

		[Fact]
		public void SilentImportAddsRegisteredServersAtFirstStartOnly()
		{
			using (ScratchKey group = new ScratchKey(Registry.CurrentUser, @"Software\Microsoft\Microsoft SQL Server\80\Tools\SQLEW\Registered Servers X\ShellSilentImport"))
			{
				group.Key.SetValue(@"SRV11\ONE", new byte[] { 1 });
				group.Key.SetValue("SRV11TWO", new byte[] { 1 });
				group.Key.Flush();
				string[] first = (string[])Start(folder, ShellStart);
				Assert.Contains(@"SRV11\ONE", first);
				Assert.Contains("SRV11TWO", first);
				Assert.Empty((string[])Start(folder, ShellStart));
			}
		}

		[Fact]
		public void ToolPathsComeFromRegistryAndExistingFiles()
		{
			Directory.CreateDirectory(Path.Combine(folder, "Binn"));
			File.WriteAllText(Path.Combine(folder, "Binn", "SQL Server Enterprise Manager.MSC"), "");
			File.WriteAllText(Path.Combine(folder, "Binn", "isqlw.exe"), "");
			using (ScratchKey setup = new ScratchKey(Registry.LocalMachine, @"SOFTWARE\Microsoft\Microsoft SQL Server\80\Tools\ClientSetup"))
			{
				setup.Key.SetValue("SQLPath", folder);
				MicrosoftToolChecker.Refresh();
				try
				{
					Assert.Equal("mmc.exe \"" + folder + "\\Binn\\SQL Server Enterprise Manager.MSC\"", MicrosoftToolChecker.EnterpriseManagerPath);
					Assert.Equal("\"" + folder + "\\Binn\\isqlw.exe\"", MicrosoftToolChecker.QueryAnalyzerPath);
					Assert.Equal("", MicrosoftToolChecker.Profiler2000Path);
					Assert.Equal("", MicrosoftToolChecker.ManagementStudio2008Path);
				}
				finally
				{
					MicrosoftToolChecker.Refresh();
				}
			}
		}

		private static void WizardStart()
		{
			ModuleSettings.Folder = (string)AppDomain.CurrentDomain.GetData("folder");
			ImportRegisteredServersForm.InvokeWizard();
			Form form = Application.OpenForms.OfType<ImportRegisteredServersForm>().Single();
			bool welcome = form.Controls.Find("pageWelcome", true).Single().Enabled;
			if (welcome)
			{
				((CheckEdit)form.Controls.Find("checkShowNextTime", true).Single()).Checked = true;
				form.Controls.Find("wizard", true).Single().Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>())
					.Single(b => b.Text == "Next >").PerformClick();
			}
			ModuleSettings.SaveAll();
			SqlServerProviderSettings settings = SqlServerProviderSettings.Instance;
			AppDomain.CurrentDomain.SetData("result", new[] { welcome, settings.HideWelcomePageImportServersWizard, settings.ImportRegisteredWizardAllowAutoInvoke });
			form.Dispose();
		}

		[Fact]
		public void WelcomePageChoiceAndAutoInvokeFlagAreKeptBetweenRuns()
		{
			Assert.Equal(new[] { true, true, false }, (bool[])Start(folder, WizardStart));
			Assert.Equal(new[] { false, true, false }, (bool[])Start(folder, WizardStart));
		}
	}
}
