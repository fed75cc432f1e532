// Stand-in for the host application's connection panel framework (Quest.Toad.ConnectionManager):
// BaseConnectionPropertiesPanel, ConnectionFormStyle, ConnectionPanelEventArgs and OdbcDriversCombo.
using System;
using System.IO;
using System.Linq;
using DevExpress.XtraEditors;
using Quest.Toad.Controls;
using Quest.Toad.Db;

namespace Quest.Toad.ConnectionManager
{
	public enum ConnectionFormStyle { Create, Edit, Connect }

	public class ConnectionPanelEventArgs : EventArgs
	{
		public ConnectionPanelEventArgs(ConnectMediator connectMediator) { ConnectMediator = connectMediator; }
		public ConnectMediator ConnectMediator { get; }
	}

	/// <summary>The panel a provider gives for editing its connection settings.</summary>
	public abstract class BaseConnectionPropertiesPanel : BaseUserControl
	{
		/// <summary>Raised when the user changes a setting.</summary>
		public event EventHandler<ConnectionPanelEventArgs> Change;

		public abstract void InitUI(ConnectMediator connectOptions, ConnectionFormStyle displayStyle);
		public virtual void RefreshUI(ConnectMediator connectOptions) { }
		public abstract void SaveChanges(ConnectMediator connectOptions);

		protected virtual void OnChange(ConnectionPanelEventArgs e) { Change?.Invoke(this, e); }
	}

	/// <summary>The ODBC drivers installed on this machine: the driver sections of /etc/odbcinst.ini.</summary>
	public class OdbcDriversCombo : ComboBoxEdit
	{
		private ConnectMediator connectOptions;

		public OdbcDriversCombo()
		{
			const string ini = "/etc/odbcinst.ini";
			if (File.Exists(ini))
				Properties.Items.AddRange(File.ReadAllLines(ini).Select(l => l.Trim())
					.Where(l => l.StartsWith("[") && l.EndsWith("]")).Select(l => l.Substring(1, l.Length - 2).Trim())
					.Where(s => s != "ODBC" && s != "ODBC Drivers").ToArray<object>());
		}

		/// <summary>Shows the driver the connection names.</summary>
		public ConnectMediator ConnectOptions
		{
			get { return connectOptions; }
			set
			{
				connectOptions = value;
				string driver;
				EditValue = value != null && value.ExtraParameters.TryGetValue(Connection.ODBCDriverName, out driver) ? driver : null;
			}
		}

		public string SelectedODBCDriver { get { return Text; } }
	}
}
