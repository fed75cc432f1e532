/*
 * Implements the SQL Server connection provider, which turns SqlClient connection strings into
 * SqlServerConnectMediator settings and back, builds TRL strings, picks connection icons and names
 * the Windows service behind an instance. ConnectStringToMediator and ConnectString map the same
 * fields in opposite directions, and the three protocol constants tie Network Library codes to
 * NetworkProtocolTypes. DefaultService, GetConnectionIcon and DefaultServiceStatus all check
 * IsAzure, so Azure hosts get no Windows service, a manual service status and a composite icon.
 * CreateImporter can also schedule a one-time silent import of registered servers before it hands
 * over to the base importer.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using Quest.Toad.ConnectionManager;
using Quest.Toad.ConnectionManager.ConnectionHierarchy;
using Quest.Toad.Controls;
using Quest.Toad.Db;
using Quest.Toad.Exceptions;
using Quest.Toad.Grouping;
using Quest.Toad.ServiceManager;
using Quest.Toad.Util;
using Quest.Toad.ServiceManager.WindowsService;

namespace Quest.Toad.SqlServer
{
	public sealed class SqlServerProvider : Provider
	{
		public const string SQLSERVER_TYPE = "SqlServer";
        public const string SQLAZURE_TYPE = "SqlAzure";

		#region Network Protocols
		/// <summary>
		/// These are values of the connection string's Network Library keyword, and the two
		/// conversion methods below translate them to and from NetworkProtocolTypes.
		/// </summary>
		public const string NetworkProtocolTCP = "dbmssocn";
		public const string NetworkProtocolSharedMemory = "dbmslpcn";
		public const string NetworkProtocolNamedPipes = "dbnmpntw";
		#endregion

		#region ConnectionDescriptor

		public override int ImageIndex {
			get {
				return 69;
			}
		}

		public override int ImageOverlayIndex {
			get {
				return 535;
			}
		}

		public override string Scheme {
			get {
				return SqlServerTrlParser.SCHEME_TYPE;
			}
		}

		public override string ConnectionIDName {
			get {
				return Global.GetString(typeof (SqlServerProvider), "SPID");
			}
		}
		#endregion ConnectionDescriptor

		public SqlServerProvider()
		{
		}

		public override string Type
		{
			get
			{
				return SQLSERVER_TYPE;
			}
		}

		/// <summary>
		/// Builds the service name from the instance name: a bare host such as "HOST" maps to
		/// MSSQLSERVER, and "HOST\SQLEXPRESS,1433" maps to MSSQL$SQLEXPRESS on machine HOST. Azure
		/// hosts return null before any service is built.
		/// </summary>
		protected override IService DefaultService(ConnectMediator options)
		{
			List<Quest.Toad.ServiceManager.WindowsService.Service> services = new List<Quest.Toad.ServiceManager.WindowsService.Service>();

			string instanceName = ((SqlServerConnectMediator) options).InstanceNameAntiAliased;
			string[] instanceParts = instanceName.Split('\\');

			// The host is compared with the localized resource string for "(local)", so the match
			// follows that resource; a null machine name tells Service to use the local machine.
			if (instanceParts[0] == Global.GetString(typeof (SqlServerProvider), "(local)"))
			{
				instanceParts[0] = null; //indicator for local machine
			}

			string serviceName = null;
			if (IsAzure(options))
			{
				return null;
			}
			else if (instanceParts.Length == 1) //The stand alone instance
			{
				serviceName = "MSSQLSERVER"; 
			}
			else //named instance
			{
				string pureName = instanceParts[1];
				// A port may follow the instance name after a comma, and it is cut off because the
				// service name uses only the instance part.
				int commaPos = instanceParts[1].IndexOf(',');
				if (commaPos >= 0)
				{
					pureName = pureName.Substring(0, commaPos);
				}
				serviceName = "MSSQL$" + pureName;
			}

			services.Add(new Quest.Toad.ServiceManager.WindowsService.Service(serviceName, instanceParts[0], Global.GetString(typeof (SqlServerProvider), SQLSERVER_TYPE)));

			return new WindowsService(Global.GetString(typeof (SqlServerProvider), "Default Service"), services);
		}

		public override BaseConnectionPropertiesPanel CreateConnectionPanel()
		{
			return new SqlServerConnectionControl();
		}

		/// <summary>
		/// Finds the concrete connection class through the facility registered as
		/// "Database:SqlServer/Connection:SqlServer". The class needs a public constructor taking
		/// exactly (provider type, ConnectMediatorType), because GetConstructor looks up that
		/// signature and the result is invoked directly.
		/// </summary>
		protected override Connection CreateProviderConnection(ConnectMediator mediator)
		{
			string connectionFullTypeName = string.Format(CultureInfo.InvariantCulture, "Database:{0}/Connection:{0}", Type);
			Facility facility = FacilityFactory.GetFacility(connectionFullTypeName);
			Type connectionType = facility.ImplementationType;

			ConstructorInfo constructor = connectionType.GetConstructor(new Type[] {GetType(), ConnectMediatorType});
			return (Connection) constructor.Invoke(new object[] {this, mediator});
		}

		public override string DisplayName
		{
			get
			{
				return "SQL Server";
			}
		}

        /// <summary>
        /// Copies host, user and database from the mediator into a SqlServerTrlParser and returns
        /// the TRL it builds, so the mediator is expected to be a SqlServerConnectMediator.
        /// </summary>
        public override string Trl(ConnectMediator mediator)
        {
            SqlServerConnectMediator sql = mediator as SqlServerConnectMediator;
            SqlServerTrlParser parser = new SqlServerTrlParser();
            parser.ServerInstance = sql.HostName;
            parser.User = sql.UserName;
            parser.DefaultDatabase = sql.Database;

            return parser.Trl;
        }

        /// <summary>
        /// SqlConnectionStringBuilder throws on a malformed string. Only source, authentication,
        /// user, protocol, packet size, encryption and database are copied, and the new mediator is
        /// placed under the group named by DisplayName.
        /// </summary>
        public override ConnectMediator ConnectStringToMediator(string connectString)
        {
            SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder(connectString);
            SqlServerConnectMediator sql = (SqlServerConnectMediator)SqlServerConnectMediator.CreateInstance(typeof(SqlServerConnectMediator));          
            sql.HostName = cb.DataSource;
            sql.WindowsAuthentication = cb.IntegratedSecurity;
            sql.UserName = cb.UserID;

            NetworkProtocolTypes npt = NetworkProtocolTypes.Default;
            // An unrecognised or empty Network Library value leaves the protocol at Default.
            switch (cb.NetworkLibrary)
            {
                case NetworkProtocolNamedPipes: 
                    npt = NetworkProtocolTypes.NamedPipes;
                    break;
                case NetworkProtocolSharedMemory:
                    npt = NetworkProtocolTypes.SharedMemory;
                    break;
                case NetworkProtocolTCP:
                    npt = NetworkProtocolTypes.TCP;
                    break;
            }
            sql.NetworkProtocol = npt;
            sql.NetworkPacketSize = cb.PacketSize;
            sql.EncryptConnection = cb.Encrypt;
            sql.Database = cb.InitialCatalog;

            sql.GroupPath = DisplayName;
            return sql;
        }

        public override string ConnectString(ConnectMediator mediator)
        {
            SqlServerConnectMediator sqlMediator = mediator as SqlServerConnectMediator;
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            csb.DataSource = sqlMediator.HostName;
            // A null database is written as an empty Initial Catalog.
            csb.InitialCatalog = sqlMediator.Database == null ? string.Empty : sqlMediator.Database;
            csb.IntegratedSecurity = sqlMediator.WindowsAuthentication;
            csb.ConnectTimeout = Global.Settings.ConnectionTimeout;
            csb.Encrypt = sqlMediator.EncryptConnection;

            // The Default protocol matches no case, so Network Library stays unset.
            switch (sqlMediator.NetworkProtocol)
            {
                case NetworkProtocolTypes.NamedPipes:
                    {
                        csb.NetworkLibrary = NetworkProtocolNamedPipes;
                        break;
                    }
                case NetworkProtocolTypes.SharedMemory:
                    {
                        csb.NetworkLibrary = NetworkProtocolSharedMemory;
                        break;
                    }
                case NetworkProtocolTypes.TCP:
                    {
                        csb.NetworkLibrary = NetworkProtocolTCP;
                        break;
                    }
            }
            csb.PacketSize = sqlMediator.NetworkPacketSize;
            // User and password are written only for SQL authentication. The stored password is
            // decrypted here, and a null result leaves Password unset.
            if (!sqlMediator.WindowsAuthentication)
            {
                csb.UserID = sqlMediator.UserName;
                var decryptedPassword = Encryption.Decrypt(sqlMediator.Password);
                if (decryptedPassword != null)
                {
                    csb.Password = decryptedPassword;
                }
            }
            // Pooling is switched off in every connection string this method produces.
            csb.Pooling = false;
            var exceptions = new List<ArgumentException>();
            // Extra parameters are added after the built-in keys, so a key given there, for
            // example Encrypt, replaces the value set above. A rejected key does not stop the
            // loop; all rejections are collected and their messages are reported together in a
            // single InformationException.
            foreach (var kvp in sqlMediator.SqlServerExtraParameters)
            {
                try
                {
                    csb.Add(kvp.Key, kvp.Value);
                }
                catch (ArgumentException e)
                {
                    exceptions.Add(e);
                }
            }
            if (exceptions.Count > 0)
            {
                var builder = new StringBuilder();
                foreach (var exception in exceptions)
                {
                    builder.AppendLine(exception.Message);
                }
                throw new InformationException(MessageBoxIcon.Hand, builder.ToString());
            }
            return csb.ConnectionString;
        }

		#region ConnectionDescriptor

		/// <summary>
		/// Azure connections use a composite of image layers: a disconnected one shows two layers,
		/// and a connected one adds a third front layer that differs between the active and an
		/// inactive connection. Every other host uses the base icon.
		/// </summary>
		public override int GetConnectionIcon(ConnectMediator options, bool connected, bool active)
		{
			if (IsAzure(options))
			{
				if (connected)
				{
					if (active)
					{
						return CompositeImageManager.CompositeImageIndex(new int[] { 42, 662, 41 });
					}
					else
					{
						return CompositeImageManager.CompositeImageIndex(new int[] { 443, 662, 41 });
					}
				}
				else
				{
					return CompositeImageManager.CompositeImageIndex(new int[] { 662, 41 });
				}
			}
			return base.GetConnectionIcon(options, connected, active);
		}

		public override Type ConnectMediatorType
		{
			get
			{
				return typeof(SqlServerConnectMediator);
			}
		}

		public override ConnectionImporter CreateImporter(ConnectMediator connOptions)
		{
			// The setting is cleared before anything else, so the silent import is attempted at
			// most once after the setting is turned on. It runs only when the SQL Server group
			// exists and has no children, and BeginInvoke defers it instead of running it inside
			// this call.
			if (SqlServerProviderSettings.Instance.ImportRegisteredWizardAllowAutoInvoke)
			{
				SqlServerProviderSettings.Instance.ImportRegisteredWizardAllowAutoInvoke = false;
				ConnGroupNode sqlServerConGroup = Global.ConnHierarchy.FindGroup(typeof(SqlServerConnectMediator));
				if (sqlServerConGroup != null && sqlServerConGroup.ChildCount == 0)
				{
					Global.BeginInvoke(new MethodInvoker(Quest.Toad.SqlServer.ImportRegisteredServersWizard.ImportRegisteredServersForm.InvokeSilentImport));
				}
			}
			return base.CreateImporter(connOptions);
		}

        public override ServiceStatus DefaultServiceStatus(ConnectMediator mediator)
        {
            // Azure hosts have no local Windows service to query, so their status is reported as
            // Manual.
            if (IsAzure(mediator))
            {
                return ServiceStatus.Manual;
            }
            return base.DefaultServiceStatus(mediator);
        }

		/// <summary>
		/// Checks only the part of the host before any backslash. For example,
		/// "abc.database.windows.net\x" is Azure because the test is a case-insensitive EndsWith,
		/// and any host counts as Azure once an IsSQLAzure extra parameter is present, whatever its
		/// value.
		/// </summary>
		public static bool IsAzure(ConnectMediator connectMediator)
		{
			string[] instanceParts = connectMediator.HostName.Split(new char[] { '\\' });
			if (instanceParts[0].EndsWith("database.windows.net", StringComparison.CurrentCultureIgnoreCase) || connectMediator.ExtraParameters.ContainsKey("IsSQLAzure"))
			{
				return true;
			}
			return false;
		}

		#endregion
	}
}
