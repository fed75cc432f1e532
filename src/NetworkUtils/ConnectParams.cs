/*
 * Keeps server, login, password and authentication mode for network utilities and turns them into
 * a connection string. Server reads "." or empty as "(local)", and the string is built from the
 * properties, so that mapping carries into it.
 */
using System;

namespace Quest.Toad.SqlServer.NetworkUtils
{
	/// <summary>
	/// Summary description for ConnectParams.
	/// </summary>
	internal sealed class ConnectParams
	{
		private string m_server="(local)";
		private string m_database=string.Empty;
		private string m_login=string.Empty;
		private string m_pwd=string.Empty;
		private bool m_ntAuth=true;

		internal ConnectParams()
		{
		}

		public string Password
		{
			get
			{
				return m_pwd;
			}
			set
			{
				m_pwd = value;
			}
		}
		/// <summary>
		/// Server Name
		/// </summary>
		public string Server
		{
			get
			{
				if(m_server=="." || string.IsNullOrEmpty(m_server))
				{
					return "(local)";
				}
				return m_server;
			}
			set
			{
				this.m_server = value.Trim();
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
				this.m_database = value.Trim();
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
				this.m_login = value.Trim();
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
        /// Windows authentication adds integrated security; otherwise the login and a quoted
        /// password are added, and pooling is always disabled. Example: server "srv", login "sa"
        /// and password a'b give "server=srv;user id=sa;password='a''b';pooling=false;". Only the
        /// password is quoted and has its quotes doubled; a null password becomes empty.
        /// </summary>
        public string GetConnectionString()
        {
            string connStr = "server=" + Server + ";";
            if (NTAuth)
            {
                connStr += "integrated security=SSPI;";
            }
            else
            {
                connStr += "user id=" + Login + ";";
                connStr += "password='" + (Password ?? "").Replace("'", "''") + "';";
            }

            connStr += "pooling=false;";

            return connStr;
        }
	}
}
