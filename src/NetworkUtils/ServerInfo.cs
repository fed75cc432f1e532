using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Quest.Toad.SqlServer.NetworkUtils
{
	/// <summary>
	/// One server on the network as the Windows browser lists it, plus the Enterprise Manager
	/// registrations read from the registry.
	/// </summary>
	public sealed class ServerInfo
	{
		/// <summary>SV_TYPE_* values of NetServerEnum.</summary>
		[Flags]
		public enum ServerType : uint
		{
			SQLSERVER = 0x00000004
		}

		/// <summary>DS_DOMAIN_* flags of DsEnumerateDomainTrusts.</summary>
		[Flags]
		public enum DomainType : uint
		{
			DS_DOMAIN_ALL = 0x3F
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SERVER_INFO_101
		{
			public int sv101_platform_id;
			public string sv101_name;
			public int sv101_version_major;
			public int sv101_version_minor;
			public int sv101_type;
			public string sv101_comment;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct DS_DOMAIN_TRUSTS
		{
			public string NetbiosDomainName;
			public string DnsDomainName;
			public uint Flags;
			public uint ParentIndex;
			public uint TrustType;
			public uint TrustAttributes;
			public IntPtr DomainSid;
			public Guid DomainGuid;
		}

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int NetServerEnum(string servername, int level, out IntPtr bufptr, int prefmaxlen,
			out int entriesread, out int totalentries, ServerType servertype, string domain, IntPtr resume_handle);

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int NetServerGetInfo(string servername, int level, out IntPtr bufptr);

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int DsEnumerateDomainTrustsW(string servername, DomainType flags, out IntPtr domains, out int count);

		[DllImport("netapi32.dll")]
		private static extern int NetApiBufferFree(IntPtr buffer);

		private const int MAX_PREFERRED_LENGTH = -1;
		private const string c_registeredServers = @"HKEY_CURRENT_USER\Software\Microsoft\Microsoft SQL Server\80\Tools\SQLEW\Registered Servers X";

		private readonly string m_name;
		private readonly string m_comment;
		private IPAddress m_ipAddress;

		/// <summary>Raised when the address arrives.</summary>
		public event EventHandler Changed;

		private ServerInfo(string name, string comment)
		{
			m_name = name;
			m_comment = comment;
		}

		public string Name
		{
			get { return m_name; }
		}

		public IPAddress IPAddress
		{
			get { return m_ipAddress; }
		}

		public string Comment
		{
			get { return m_comment; }
		}

		/// <summary>
		/// Resolves the name by DNS and keeps its first IPv4 address (null when it has none).
		/// </summary>
		public IPAddress GetIPAddress()
		{
			foreach (IPAddress address in Dns.GetHostAddresses(m_name))
			{
				if (address.AddressFamily == AddressFamily.InterNetwork)
				{
					m_ipAddress = address;
					if (Changed != null)
						Changed(this, EventArgs.Empty);
					break;
				}
			}
			return m_ipAddress;
		}

		public static ServerInfo[] FindServers(ServerType type)
		{
			return FindServers(type, null);
		}

		/// <summary>
		/// The servers of the given type in the domain (the machine's own when empty); null when
		/// the lookup fails.
		/// </summary>
		public static ServerInfo[] FindServers(ServerType type, string domain)
		{
			IntPtr buffer;
			int read, total;
			if (NetServerEnum(null, 101, out buffer, MAX_PREFERRED_LENGTH, out read, out total, type,
				string.IsNullOrEmpty(domain) ? null : domain, IntPtr.Zero) != 0)
				return null;
			try
			{
				ServerInfo[] servers = new ServerInfo[read];
				int size = Marshal.SizeOf(typeof(SERVER_INFO_101));
				for (int i = 0; i < read; i++)
				{
					SERVER_INFO_101 info = (SERVER_INFO_101)Marshal.PtrToStructure(
						new IntPtr(buffer.ToInt64() + i * size), typeof(SERVER_INFO_101));
					servers[i] = new ServerInfo(info.sv101_name, info.sv101_comment);
				}
				return servers;
			}
			finally
			{
				NetApiBufferFree(buffer);
			}
		}

		/// <summary>The named server, or null when it is not found.</summary>
		public static ServerInfo GetServerInfo(string name)
		{
			IntPtr buffer;
			if (NetServerGetInfo(name, 101, out buffer) != 0)
				return null;
			try
			{
				SERVER_INFO_101 info = (SERVER_INFO_101)Marshal.PtrToStructure(buffer, typeof(SERVER_INFO_101));
				return new ServerInfo(info.sv101_name, info.sv101_comment);
			}
			finally
			{
				NetApiBufferFree(buffer);
			}
		}

		/// <summary>The names of the domains of the given kinds, or null when the lookup fails.</summary>
		public static string[] FindDomains(DomainType type)
		{
			IntPtr buffer;
			int count;
			if (DsEnumerateDomainTrustsW(null, type, out buffer, out count) != 0)
				return null;
			try
			{
				string[] domains = new string[count];
				int size = Marshal.SizeOf(typeof(DS_DOMAIN_TRUSTS));
				for (int i = 0; i < count; i++)
				{
					DS_DOMAIN_TRUSTS trust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure(
						new IntPtr(buffer.ToInt64() + i * size), typeof(DS_DOMAIN_TRUSTS));
					domains[i] = trust.NetbiosDomainName ?? trust.DnsDomainName;
				}
				return domains;
			}
			finally
			{
				NetApiBufferFree(buffer);
			}
		}

		#region Enterprise Manager registrations
		/// <summary>The top-level Enterprise Manager server groups.</summary>
		public static string[] GetRegisteredGroups()
		{
			return GetRegisteredGroups(string.Empty);
		}

		/// <summary>The subgroups of a group path; empty when the key is absent.</summary>
		public static string[] GetRegisteredGroups(string group)
		{
			string key = registeredKey(group);
			return RegistryHelper.KeyExists(key) ? RegistryHelper.GetSubKeyNames(key) : new string[0];
		}

		/// <summary>The servers registered in a group path; empty when the key is absent.</summary>
		public static string[] GetRegisteredServers(string group)
		{
			string key = registeredKey(group);
			return RegistryHelper.KeyExists(key) ? RegistryHelper.GetValueNames(key) : new string[0];
		}

		private static string registeredKey(string group)
		{
			return string.IsNullOrEmpty(group) ? c_registeredServers : c_registeredServers + @"\" + group;
		}
		#endregion
	}
}
