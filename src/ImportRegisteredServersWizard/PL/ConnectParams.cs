/*
 * Holds one registered server's connection settings for the import wizard: server, database,
 * credentials, authentication mode, category, caption, description and network options. Setters
 * normalize text, trimming it and turning null into empty where handled, and Server reads back "."
 * or empty as "(local)". Copies made through the copy constructor or Clone both go through Copy,
 * which gives the copy its own category object rather than sharing the source's.
 */
using System;
using Quest.Toad.Db;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard.PL
{
	/// <summary>
	/// Summary description for ConnectParams.
	/// </summary>
	internal sealed class ConnectParams :ICloneable
	{
		/// <summary>
		/// Defaults describe a local server using Windows authentication. The protocol "Default"
		/// and packet size 4096 are plain stored values, and later sets get no range check.
		/// </summary>
		private string m_server = "(local)";
		private string m_database = string.Empty;
		private string m_login = string.Empty;
		private string m_pwd = string.Empty;
		private bool m_ntAuth = true;
		private ConnectMediatorCategory m_category;
		private	bool m_connectOnStartup;
		private string m_caption = string.Empty;
		private string m_description = string.Empty;
		private string m_networkProtocol="Default";
		private int m_networkPacketSize=4096;
		private bool m_encryptConnection;


		public ConnectParams()
		{
		}

		public ConnectParams(ConnectParams source)
		{
		  
			Copy(source);
		}

		/// <summary>
		/// A null source or the instance itself leaves every field untouched, so new
		/// ConnectParams(null) keeps the defaults. The category is rebuilt from its ToString text,
		/// so editing the copy's category object does not change the source.
		/// </summary>
		private void Copy(ConnectParams source)
		{
			if(source!=null && source!=this && source.GetType()==this.GetType())
			{
				m_server	= source.m_server;
				m_login		= source.m_login;
				m_pwd		= source.m_pwd;
				m_ntAuth	= source.m_ntAuth;
				m_database = source.m_database;
				m_category = source.m_category==null ? null : new ConnectMediatorCategory(source.m_category.ToString());
				m_connectOnStartup = source.m_connectOnStartup;
				m_caption = source.m_caption;
				m_description = source.m_description;
				m_networkProtocol = source.m_networkProtocol;
				m_networkPacketSize = source.m_networkPacketSize;
				m_encryptConnection = source.m_encryptConnection;
			}
		}
		public string NetworkProtocol
		{
			get
			{
				return m_networkProtocol;
			}
			set
			{
				m_networkProtocol = value;
			}
		}
		public int NetworkPacketSize
		{
			get
			{
				return m_networkPacketSize;
			}
			set
			{
				m_networkPacketSize = value;
			}
		}
		public bool EncryptConnection
		{
			get
			{
				return m_encryptConnection;
			}
			set
			{
				m_encryptConnection = value;
			}
		}
		public string Description
		{
			get
			{
				return m_description;
			}
			set
			{
				m_description = value;
			}
		}
		public string Caption
		{
			get
			{
				return m_caption;
			}
			set
			{
				m_caption = value;
			}
		}
		/// <summary>
		/// Null becomes an empty string. Unlike Login, the value is not trimmed, so spaces in a
		/// password are kept.
		/// </summary>
		public string Password
		{
			get
			{
				return m_pwd;
			}
			set
			{
				if (value==null)
				{
					value = string.Empty;
				}
				m_pwd = value;
			}
		}
		/// <summary>
		/// Server Name
		/// </summary>
		public string Server
		{
			// Example: setting " . " stores "." after trimming, and that reads back as "(local)".
			get
			{
				if (m_server=="." || string.IsNullOrEmpty(m_server))
				{
					return "(local)";
				}
				return m_server;
			}
			// Trims surrounding spaces. A null value is not replaced as in Login, so it reaches
			// Trim and throws NullReferenceException.
			set
			{
				m_server = value.Trim();
			}
		}
		/// <summary>
		/// Initial Database
		/// </summary>
		public string Database
		{
			get
			{
				return m_database;
			}
			set
			{
				m_database = value.Trim();
			}
		}
		/// <summary>
		/// DB user name
		/// </summary>
		public string Login
		{
			get
			{
				return m_login;
			}
			set
			{
				if (value==null)
				{
					value = string.Empty;
				}
				m_login = value.Trim();
			}
		}
		/// <summary>
		/// Windows authentication
		/// </summary>
		public bool NTAuth
		{
			get
			{
				return m_ntAuth;
			}
			set
			{
				m_ntAuth = value;
			}
		}
		/// <summary>
		/// Category
		/// </summary>
		public ConnectMediatorCategory Category
		{
			get
			{
				return m_category;
			}
			// Stores the reference as given; only Copy makes a separate category object.
			set
			{
				m_category = value;
			}
		}

		public bool ConnectOnStartup
		{
			get
			{
				return m_connectOnStartup;
			}
			set
			{
				m_connectOnStartup = value;
			}
		}



		#region ICloneable Members

		/// <summary>
		/// Starts from a default instance and lets Copy overwrite every field, so the clone matches
		/// this one except that it holds its own category object.
		/// </summary>
		public object Clone()
		{
			ConnectParams cp = new ConnectParams();
			cp.Copy(this);
			return cp;

		}

		#endregion
	}
}
