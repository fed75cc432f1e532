// The connection properties panel starts a new connection on this computer's first instance and edits one.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Quest.Toad.ConnectionManager;
using Quest.Toad.SqlServer;
using Quest.Toad.Util;
using Xunit;

namespace Tests
{
	public class ConnectionPanelTests
	{
		/// <summary>
		/// Searches the panel's whole control tree by name; Single makes the test fail when the
		/// name is absent or used more than once.
		/// </summary>
		private static T Find<T>(Control panel, string name) where T : Control
		{
			return (T)panel.Controls.Find(name, true).Single();
		}

		// Types text into a grid cell as a user would; returns the cell's error text.
		private static string Edit(DataGridView grid, int row, int column, string text)
		{
			// Making the cell current lets BeginEdit open its editing control, and typing into
			// that control rather than setting the cell value makes the grid's own validation run
			// on EndEdit.
			grid.CurrentCell = grid[column, row];
			grid.BeginEdit(true);
			grid.EditingControl.Text = text;
			// Marks the cell dirty so EndEdit treats the typed text as a change to commit.
			grid.NotifyCurrentCellDirty(true);
			grid.EndEdit();
			string error = grid[column, row].ErrorText;
			// A cell still in edit mode after EndEdit had its value refused; the error text is
			// read first, and cancelling then restores the old value so the next call starts from
			// a committed grid.
			if (grid.IsCurrentCellInEditMode)
				grid.CancelEdit();
			return error;
		}

		[Fact]
		public void NewConnectionStartsOnThisComputersFirstInstance()
		{
			var m = ConnectMediator.CreateInstance(typeof(SqlServerConnectMediator));
			var panel = new SqlServerProvider().CreateConnectionPanel();
			using (var form = new Form())
			{
				form.Controls.Add(panel);
				// Showing the form creates the handles of the panel and its controls before InitUI
				// runs.
				form.Show();
				panel.InitUI(m, ConnectionFormStyle.Create);
				// In Create style a fresh mediator leaves the server box holding this computer's
				// name.
				Assert.Equal(Environment.MachineName, Find<ButtonEdit>(panel, "editCtrlServerName").Text);
			}
		}

		/// <summary>
		/// A mediator of a provider type other than SQL Server, used to check that the SQL Server
		/// panel edits its host, login and password; copying does nothing and no two instances
		/// compare equal.
		/// </summary>
		private sealed class OtherProvidersMediator : ConnectMediator
		{
			public override string ProviderType { get { return "Other"; } }
			public override string DescriptionShort { get { return HostName; } }
			public override string DescriptionLong { get { return HostName; } }
			public override bool UsesPassword { get { return true; } }
			public override string HostNameDefault { get { return "other"; } }
			protected override bool CanConnectInternal { get { return true; } }
			protected override bool IsEqualInternal(ConnectMediator mediator) { return false; }
			protected override void CopyInternal(ConnectMediator source) { }
		}

		[Fact]
		public void AnotherProvidersSettingsAreEditedAndAStoredPasswordNotShownIsKept()
		{
			var other = new OtherProvidersMediator { HostName = "db1", UserName = "sa", Password = "kept" };
			var panel = new SqlServerProvider().CreateConnectionPanel();
			using (var form = new Form())
			{
				form.Controls.Add(panel);
				form.Show();
				panel.InitUI(other, ConnectionFormStyle.Connect);
				// The stored password is not shown in the box, yet it must survive a save with the
				// box left empty.
				Assert.Equal("", Find<TextEdit>(panel, "editCtrlPassword").Text);
				Find<TextEdit>(panel, "editCtrlLogin").Text = "app";
				panel.SaveChanges(other);
				// The host and the untouched password come back as before, while the login takes
				// the typed value.
				Assert.Equal(new object[] { "db1", "app", "kept" }, new object[] { other.HostName, other.UserName, Encryption.Decrypt(other.Password) });
			}
		}

		[Fact]
		public void TypedSettingsAndGridParametersReachTheMediator()
		{
			var m = (SqlServerConnectMediator)ConnectMediator.CreateInstance(typeof(SqlServerConnectMediator));
			m.HostName = @"srv\DEV";
			m.UserName = "sa";
			m.SqlServerExtraParameters.Add("Workstation ID", "ws1");
			var panel = new SqlServerProvider().CreateConnectionPanel();
			using (var form = new Form())
			{
				form.Controls.Add(panel);
				form.Show();
				panel.InitUI(m, ConnectionFormStyle.Edit);

				Find<ButtonEdit>(panel, "editCtrlServerName").Text = "db2,1444";
				Find<TextEdit>(panel, "editCtrlLogin").Text = "app";
				Find<TextEdit>(panel, "editCtrlPassword").Text = "app-pass";
				Find<ComboBoxEdit>(panel, "editCtrlDatabase").Text = "Sales";
				Find<CheckEdit>(panel, "ceEncryptConnection").Checked = true;
				// Index 2 of the protocol list is expected to save as NetworkProtocolTypes.TCP.
				Find<ComboBoxEdit>(panel, "comboBoxEditNetworkProtocol").SelectedIndex = 2;
				Find<SpinEdit>(panel, "seNetworkPacketSize").Value = 8192;

				Find<TabControl>(panel, "xtraTabControlAdvanced").SelectedIndex = 1;
				// The parameter grid is a control whose first child is the DataGridView being
				// edited.
				var grid = (DataGridView)Find<Control>(panel, "extraParametersGrid").Controls[0];
				var rows = grid.Rows.Cast<DataGridViewRow>().ToList();
				// Rows are located by name, so their order in the grid does not matter;
				// Application Name is present although the mediator was only given Workstation ID.
				int app = rows.FindIndex(r => (string)r.Cells[0].Value == "Application Name");
				int ws = rows.FindIndex(r => (string)r.Cells[0].Value == "Workstation ID");
				Assert.Equal("", Edit(grid, app, 1, "Tester"));
				// Each refused edit is cancelled by Edit, so this row keeps the name Workstation
				// ID for the checks that follow.
				Assert.Equal("Duplicate parameter", Edit(grid, ws, 0, "Application Name"));
				Assert.Equal("Missing name", Edit(grid, ws, 0, ""));
				// The last row is the grid's new-row placeholder; typing into it adds a row.
				int added = grid.Rows.Count - 1;
				Assert.Equal("Duplicate parameter", Edit(grid, added, 0, "Workstation ID"));
				Assert.Equal("", Edit(grid, added, 0, "Connect Timeout"));
				Assert.Equal("", Edit(grid, added, 1, "30"));
				// Renaming the added parameter keeps its value 30, as the saved list shows.
				Assert.Equal("", Edit(grid, added, 0, "Connection Timeout"));
				grid.CurrentCell = grid[0, ws];
				// OnKeyDown is protected, so reflection delivers a Delete key press with the
				// Workstation ID cell current; the saved list below no longer holds Workstation
				// ID.
				typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(grid, new object[] { new KeyEventArgs(Keys.Delete) });
				// Application Name is still in use after the deletion, so a new row with that name
				// is refused.
				Assert.Equal("Duplicate parameter", Edit(grid, grid.Rows.Count - 1, 0, "Application Name"));

				var saved = (SqlServerConnectMediator)ConnectMediator.CreateInstance(typeof(SqlServerConnectMediator));
				// The target already holds Workstation ID, yet after SaveChanges it holds only the
				// grid's two parameters, so saving replaces the parameter set rather than adding
				// to it.
				saved.SqlServerExtraParameters.Add("Workstation ID", "ws1");
				panel.SaveChanges(saved);
				Assert.Equal("db2,1444", saved.HostName);
				Assert.False(saved.WindowsAuthentication);
				Assert.Equal("app", saved.UserName);
				Assert.Equal("app-pass", Encryption.Decrypt(saved.Password));
				Assert.Equal("Sales", saved.Database);
				Assert.True(saved.EncryptConnection);
				Assert.Equal(NetworkProtocolTypes.TCP, saved.NetworkProtocol);
				Assert.Equal(8192, saved.NetworkPacketSize);
				// Sorted, so the order the mediator keeps its parameters in does not matter.
				Assert.Equal(new[] { "Application Name=Tester", "Connection Timeout=30" },
					saved.SqlServerExtraParameters.Select(p => p.Key + "=" + p.Value).OrderBy(s => s));
			}
		}
	}
}
