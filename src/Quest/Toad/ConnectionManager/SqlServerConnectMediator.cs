using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;

using Microsoft.Win32;

using Quest.Toad.Db;
using Quest.Toad.SqlServer;
using Quest.Toad.SqlServer.ServiceManager;
using Quest.Toad.Util;

namespace Quest.Toad.ConnectionManager
{
	#region Enum: NetworkProtocolTypes

	/// <summary>
	/// Network connection protocols used by SqlClient
	/// </summary>
	public enum NetworkProtocolTypes
	{
		/// <summary>
		/// Use the default network protocol. TCP preferred but shared memory is used if the server is local.
		/// </summary>
		Default,
		/// <summary>
		/// TCP sockets
		/// </summary>
		TCP,
		/// <summary>
		/// Shared memory support for connections to a local instance of SQL Server. 
		/// </summary>
		SharedMemory,
		/// <summary>
		/// Windows named pipes. 
		/// </summary>
		NamedPipes
	}
	#endregion

	#region Class: SqlServerConnectMediator
	/// <summary>
	/// Connection mediator holding the settings of a SQL Server connection
	/// </summary>
	public sealed class SqlServerConnectMediator : ConnectMediator
	{
		#region Constructor

		/// <summary>
		/// Default Constructor
		/// </summary>
		public SqlServerConnectMediator()
		{
			// New connections start with the default protocol, a 4096-byte packet size, no
			// encryption and an empty extra-parameter map, so comparison and XML output never see
			// a null map from a fresh object.
			networkProtocol	 = NetworkProtocolTypes.Default;
			networkPacketSize	 = 4096;
			encryptConnection	 = false;
			extraParameters	 = new Dictionary<string,string>();
		}
		#endregion

		#region Properties

		/// <summary>
		/// NetworkProtocol
		/// </summary>
		public NetworkProtocolTypes NetworkProtocol
		{
			get
			{
				return networkProtocol;
			}
			set
			{
				networkProtocol = value;
			}
		}

		/// <summary>
		/// NetworkPacketSize
		/// </summary>
		public int NetworkPacketSize
		{
			get
			{
				return networkPacketSize;
			}
			set
			{
				networkPacketSize = value;
			}
		}

		/// <summary>
		/// EncryptConnection
		/// </summary>
		public bool EncryptConnection
		{
			get
			{
				return encryptConnection;
			}
			set
			{
				encryptConnection = value;
			}
		}
		
		/// <summary>
		/// Name of provider to be used by this connection
		/// </summary>
		public override string ProviderType
		{
			get
			{
				return SqlServerProvider.SQLSERVER_TYPE;
			}
		}
		
		/// <summary>
		/// Dictionary containing Key/Value pairs which are extra parameters used for a SqlServer connection
		/// </summary>
		public Dictionary<string,string> SqlServerExtraParameters
		{
			get
			{
				return extraParameters;
			}
			set
			{
				extraParameters = value;
			}
		}
		
		/// <summary>
		/// The displayed short format of the connections description.
		/// </summary>
		public override string DescriptionShort
		{
			get
			{
				return DescriptionShortMethod(HostName, TrueUserName);
			}
		}
		
		/// <summary>
		/// The displayed long format of the connections description.
		/// </summary>
		public override string DescriptionLong
		{
			get
			{
				return DescriptionLongMethod(HostName, TrueUserName, Database);
			}
		}

		/// <summary>
		/// Gets a string that is displayable in a SQL Editor or connection string property
		/// </summary>
		internal static string DescriptionLongMethod(string hostName, string userName, string databaseName)
		{
			// Produces "host (user), database", dropping the user part when the user name is null
			// or empty and the database part when the database name is null or empty.
			string desc = HostNameCompleteForDisplayMethod(hostName);
			
			if (!String.IsNullOrEmpty(userName))
			{
				desc = desc + " (" + userName + ")";
			}
			
			if (!String.IsNullOrEmpty(databaseName))
			{
				desc = desc + ", " + databaseName;
			}
			return desc;
		}

		/// <summary>
		/// Gets a string that is displayable in a connection tree
		/// </summary>
		internal static string DescriptionShortMethod(string hostName, string userName)
		{
			string desc = HostNameCompleteForDisplayMethod(hostName);
			
			if (!String.IsNullOrEmpty(userName))
			{
				desc = desc + " (" + userName + ")";
			}
			return desc; 
		}

		/// <summary>
		/// Gets the host name as it should be displayed, falling back to the default host name.
		/// </summary>
		internal static string HostNameCompleteForDisplayMethod(string hostName)
		{
			string desc = null;
			
			// An empty or null host name falls back to the shared default host, which is looked up
			// once and cached for the whole process.
			if ((hostName != null) && (hostName.Length > 0))
			{
				desc = hostName;
			}
			else
			{
				if (hostNameDefault == null)
				{
					hostNameDefault = GetHostNameDefault();
				}
				desc = hostNameDefault;
			}
			return desc; 
		}
		
		/// <summary>
		/// The host name as it should be displayed
		/// </summary>
		private string HostNameCompleteForDisplay
		{
			get
			{
				return HostNameCompleteForDisplayMethod(HostName);
			}
		}
		
		/// <summary>
		/// Determines if this connection type uses a password to connect to the database
		/// </summary>
		public override bool UsesPassword
		{
			get
			{
				return (!WindowsAuthentication);
			}
		}
		
		private static string GetHostNameDefault()
		{
			// Use the instance of the first SQL Server service as the default
			List<ServiceData> instanceServiceStates = ServiceData.GetSqlServerServices(null);
			if (instanceServiceStates.Count > 0)
			{
				return instanceServiceStates[0].InstanceName;
			}
			return String.Empty;
		}
		
		/// <summary>
		/// The default hostname to connect to
		/// </summary>
		public override string HostNameDefault
		{
			get
			{	
				if (hostNameDefault == null)
				{
					hostNameDefault = GetHostNameDefault();
				}
				return hostNameDefault;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Determines if changes are allowed to this connection in the connection dialogs
		/// </summary>
		public override bool AllowConfigure
		{
			get
			{
				// Until a value is assigned, the base class decides whether configuring is
				// allowed; once assigned, the stored value overrides it.
				return allowConfigure == null ? base.AllowConfigure : (bool)allowConfigure;
			}
			set
			{
				allowConfigure = value;
			}
		}
		
		/// <summary>
		/// Returns the fully qualified instance name to ensure SQL Server will be able to use a named 
		/// LOCAL pipe properly.
		/// </summary>
		public string FullInstanceName
		{
			get
			{
				string name = HostName;
				// Only a leading dot is replaced by the local machine name, e.g. ".\SQLEXPRESS"
				// becomes "MYPC\SQLEXPRESS"; a dot anywhere else is left alone.
				int pos = name.IndexOf(".", StringComparison.InvariantCulture);
				if (pos == 0)
				{
					name = Environment.MachineName + name.Substring(1);
				}
				return name;
			}
		}
		
		/// <summary>
		/// Returns the anti-aliased instance name for SQL Server connection strings.
		/// </summary>
		public string InstanceNameAntiAliased
		{
			get
			{
				string name = HostName;
				string path = @"SOFTWARE\Microsoft\MSSQLServer\Client\ConnectTo";
				// A 32-bit process on a 64-bit OS reads client aliases from the Wow6432Node view
				// of the registry.
				if (ToadEnvironment.IsOS64Bit() && !ToadEnvironment.IsApp64Bit())
				{
					path = @"SOFTWARE\Wow6432Node\Microsoft\MSSQLServer\Client\ConnectTo";
				}
				RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(path);
				if (registryKey != null)
				{
					string alias = (string)registryKey.GetValue(name);
					registryKey.Close();
					if (!String.IsNullOrEmpty(alias))
					{
						// Keeps the text after the first comma of the alias value; when the value
						// has no comma, IndexOf returns -1 and the whole value is kept.
						name = alias.Substring(alias.IndexOf(",") + 1);
					}
				}
				return name;
			}
		}
		
		/// <summary>
		/// Determines if the connection is valid... enough data is in the connection object to try to make a connect.
		/// </summary>
		protected override bool CanConnectInternal
		{
			get
			{
				// A host name is always required; a user name is also required only when the
				// connection uses a password, that is, when it does not use Windows
				// authentication.
				bool result = (HostName != null) && (HostName.Length > 0);
				if (result && UsesPassword) 
				{
					if ((UserName == null) || (UserName.Length == 0)) 
					{
						result = false;
					}
				}
				return result;
			}
		}
		
		/// <summary>
		/// Compares arbitrary connection objects and determines if they are equal
		/// </summary>
		protected override bool IsEqualInternal(ConnectMediator mediator)
		{
			if (WindowsAuthentication != mediator.WindowsAuthentication)
			{
				return false;
			}
			if (!Global.CompareStrings(HostName, mediator.HostName))
			{
				return false;
			}
			if (!Global.CompareStrings(Database, mediator.Database))
			{
				return false;
			}
			// User names are compared only for SQL authentication, because under Windows
			// authentication the stored user name does not identify the login.
			if (!WindowsAuthentication && !Global.CompareStrings(mediator.UserName, UserName))
			{
				return false;
			}

			// The settings specific to this provider are compared only when the other mediator is
			// also a SqlServerConnectMediator; with any other type, the shared fields alone
			// decide.
			SqlServerConnectMediator m = mediator as SqlServerConnectMediator;
			if (m != null)
			{
				if (EncryptConnection != m.EncryptConnection)
				{
					return false;
				}
				if (NetworkPacketSize != m.NetworkPacketSize)
				{
					return false;
				}
				if (NetworkProtocol != m.NetworkProtocol)
				{
					return false;
				}
				if (!ExtraParametersEqual(SqlServerExtraParameters, m.SqlServerExtraParameters))
				{
					return false;
				}
			}
			
			return true;
		}

		private bool ExtraParametersEqual(IDictionary<string,string> first, IDictionary<string,string> second)
		{
			if (ReferenceEquals(first, second))
			{
				return true;
			}

			if (first == null || second == null)
			{
				return false;
			}

			// "Application Name" is ignored on both sides, so two connections that differ only in
			// that entry still count as equal.
			foreach (KeyValuePair<string,string> entry1 in first)
			{
				if (entry1.Key != "Application Name")
				{
					string entry2Value;
					if (!second.TryGetValue(entry1.Key, out entry2Value))
					{
						return false;
					}
					if (!entry1.Value.Equals(entry2Value))
					{
						return false;
					}
				}
			}

			// The first loop only proves that the first map is contained in the second, so this
			// pass catches keys that exist only in the second map.
			foreach (string key in second.Keys)
			{
				if (key != "Application Name")
				{
					if (!first.ContainsKey(key))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Copies values from one connection object to another one
		/// </summary>
		/// <param name="source">Source object</param>
		protected override void CopyInternal(ConnectMediator source)
		{
			SqlServerConnectMediator s = source as SqlServerConnectMediator;
			if (s != null)
			{
				// Copies the raw nullable field rather than the property, so a source that never
				// had the value set stays unset in the copy.
				allowConfigure = s.allowConfigure;
				EncryptConnection = s.EncryptConnection;
				NetworkPacketSize = s.NetworkPacketSize;
				NetworkProtocol = s.NetworkProtocol;
				if (SqlServerExtraParameters == null)
				{
					SqlServerExtraParameters = new Dictionary<string,string>();
				}
				else
				{
					SqlServerExtraParameters.Clear();
				}
				// Entries are copied into this object's own dictionary instead of sharing the
				// source's reference, so later edits to one do not affect the other.
				foreach (KeyValuePair<string,string> entry in s.SqlServerExtraParameters)
				{
					SqlServerExtraParameters.Add(entry.Key, entry.Value);
				}
			}
		}
		
		/// <summary>
		/// Creates an XmlDocument object from the connection object
		/// </summary>
		/// <returns>XmlDocument</returns>
		protected override XmlDocument GenerateXmlDocument()
		{
			XmlDocument doc = null;
			string value = null;
			// The CMS-initialized marker is taken out of the extra parameters so it is not written
			// to XML, and the finally block puts it back even if generation throws.
			bool exists = ExtraParameters.TryGetValue(Connection.IsCMSConnectionsInitialized, out value);
			if (exists) ExtraParameters.Remove(Connection.IsCMSConnectionsInitialized);
			try
			{
				doc = base.GenerateXmlDocument();
				XmlUtil.SetElement(doc.DocumentElement, "EncryptConnection", EncryptConnection.ToString());
				XmlUtil.SetElement(doc.DocumentElement, "NetworkPacketSize", NetworkPacketSize.ToString());
				XmlUtil.SetElement(doc.DocumentElement, "NetworkProtocol", NetworkProtocol.ToString());

				foreach (KeyValuePair<string,string> entry in SqlServerExtraParameters)
				{
					XmlElement values = doc.CreateElement("SqlServerEntry");
					values.SetAttribute("Key", entry.Key);
					values.SetAttribute("Value", entry.Value);
					doc.DocumentElement.AppendChild(values);
				}
			}
			finally
            {
                if (exists) ExtraParameters.Add(Connection.IsCMSConnectionsInitialized, value);
            }
			return doc;
		}
		
		/// <summary>
		/// Initializes the connection object from an XmlDocument
		/// </summary>
		/// <param name="doc">Source document</param>
		protected override void InitFromXmlDocument(XmlDocument doc)
		{
			// Initialize base properties
			base.InitFromXmlDocument(doc);

			// Flag Azure connections in the extra properties
			if (SqlServerProvider.IsAzure(this))
			{
			    // Guarded because an Azure connection loaded a second time may already carry the
			    // flag, and Add would throw on a duplicate key.
			    if (!ExtraParameters.ContainsKey("IsSQLAzure"))
			    {
				    ExtraParameters.Add("IsSQLAzure", "true");
			    }
			}

			// Initialize client specific properties
			string encrypt = String.Empty;
			string packet = String.Empty;
			string protocol = String.Empty;
			if (XmlUtil.TryGetElement(doc, "//EncryptConnection", ref encrypt))
			{
				// An element holding something that cannot be converted makes Convert throw; an
				// element that is missing leaves the current value unchanged.
				EncryptConnection = Convert.ToBoolean(encrypt);
			}
			if (XmlUtil.TryGetElement(doc, "//NetworkPacketSize", ref packet))
			{
				NetworkPacketSize = Convert.ToInt32(packet);
			}
			if (XmlUtil.TryGetElement(doc, "//NetworkProtocol", ref protocol))
			{
				switch (protocol)
				{
					case "SharedMemory":
						NetworkProtocol = NetworkProtocolTypes.SharedMemory;
						break;
					case "NamedPipes":
						NetworkProtocol = NetworkProtocolTypes.NamedPipes;
						break;
					case "TCP":
						NetworkProtocol = NetworkProtocolTypes.TCP;
						break;
					// An unrecognised protocol name falls back to Default instead of failing the
					// load.
					default:
						NetworkProtocol = NetworkProtocolTypes.Default;
						break;
				}
			}
			// The map is rebuilt from the document, so entries left over from an earlier state are
			// dropped; a duplicate Key in the XML makes Add throw.
			if (SqlServerExtraParameters == null)
			{
				SqlServerExtraParameters = new Dictionary<string, string>();
			}
			else
			{
				SqlServerExtraParameters.Clear();
			}
			foreach (XmlElement values in doc.SelectNodes("//SqlServerEntry"))
			{
				SqlServerExtraParameters.Add(values.GetAttribute("Key"), values.GetAttribute("Value"));
			}
		}
		#endregion

		private Dictionary<string, string> extraParameters;

		#region Fields
		/// <summary>
		/// Network protocol to use to connect to SqlServer
		/// </summary>
		NetworkProtocolTypes networkProtocol;
		/// <summary>
		/// Network packet size used by communication with SqlServer
		/// </summary>
		int networkPacketSize;
		/// <summary>
		/// Determines if SSL is required for the connection and if the server certificate should be validated.
		/// </summary>
		bool encryptConnection;
		
		private bool? allowConfigure = null;
		private static string hostNameDefault;
		#endregion
	}
	#endregion
}
