/*
 * Carries one instance result to event handlers. The constructor stores the server, instance name,
 * version and port exactly as passed, with no checks, and the read-only properties hand them back
 * unchanged; the port stays a string.
 */
using System;

namespace Quest.Toad.SqlServer.NetworkUtils
{
	/// <summary>
	/// A SQL Server instance found (or not found) on a server.
	/// </summary>
	public sealed class InstanceEnumEventArgs : EventArgs
	{
		private readonly ServerInfo m_serverInfo;
		private readonly string m_instanceName;
		private readonly string m_version;
		private readonly string m_port;

		public InstanceEnumEventArgs(ServerInfo serverInfo, string instanceName, string version, string port)
		{
			m_serverInfo = serverInfo;
			m_instanceName = instanceName;
			m_version = version;
			m_port = port;
		}

		public ServerInfo ServerInfo
		{
			get { return m_serverInfo; }
		}

		public string InstanceName
		{
			get { return m_instanceName; }
		}

		public string Version
		{
			get { return m_version; }
		}

		public string Port
		{
			get { return m_port; }
		}
	}
}
