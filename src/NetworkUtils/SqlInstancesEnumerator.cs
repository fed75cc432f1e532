/*
 * Probes SQL Server hosts over UDP for their instances and reports each one through events. A
 * Start overload picks the hosts, clears earlier state through Stop, opens one socket and calls
 * start for each host; start arms an asynchronous receive and sends a one-byte request to c_port.
 * onReceive parses the reply text, raises InstanceFound for each instance and InstanceNotFound
 * when the default instance is absent, then drops that host from m_serverInfos. A one-shot timer
 * re-probes the hosts still left each second until all have replied or Stop runs. The table,
 * socket and timer are shared under lock(this).
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Timers;
using System.Threading;
using System.Text;

namespace Quest.Toad.SqlServer.NetworkUtils
{
	/// <summary>
	/// Summary description for GetServerList.
	/// </summary>
	internal class SqlInstancesEnumerator
	{
		private const int c_port = 1434;
		private const int c_bufsize = 512;
		private const double c_repeatInterval = 1000.0;
		private const string c_mainInstanceName = "MSSQLSERVER";

		private Socket m_socket;
		private System.Timers.Timer m_repeatTimer;
		/// <summary>
		/// Hosts still awaiting a reply, keyed by lowercased name. Null means stopped, and
		/// onReceive and the timer check for that before doing anything.
		/// </summary>
		private Hashtable m_serverInfos;

		public event InstanceEnumEventHandler InstanceFound;
		public event InstanceEnumEventHandler InstanceNotFound;
		public event EnumErrorEventHandler EnumError;

		protected virtual void OnInstanceFound(InstanceEnumEventArgs e) 
		{
            if (InstanceFound != null)
			{
				InstanceFound(this, e);
			}
		}
		protected virtual void OnInstanceNotFound(InstanceEnumEventArgs e) 
		{
            if (InstanceNotFound != null)
			{
				InstanceNotFound(this, e);
			}
		}
		protected virtual void OnEnumError(EnumErrorEventArgs e) 
		{
            if (EnumError != null)
			{
				EnumError(this, e);
			}
		}
		/// <summary>
		/// Hosts come from ServerInfo.FindServers. Each one is reported at once as found, with an
		/// empty instance name and port "1433", before any reply arrives. A null list raises
		/// EnumError and leaves the enumerator stopped.
		/// </summary>
		public void Start()
		{
			Stop();

			try
			{
				ServerInfo[] servers = ServerInfo.FindServers(ServerInfo.ServerType.SQLSERVER);
				if(servers==null)
				{
					OnEnumError(new EnumErrorEventArgs("Servers not found."));
					return;
				}

				this.m_serverInfos = new Hashtable();
			
				this.m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				// Binding to port 0 lets the system choose a local port, and replies from every
				// host come back to this one socket.
				this.m_socket.Bind(new IPEndPoint(IPAddress.Any, 0));

                foreach (ServerInfo server in servers)
				{
					OnInstanceFound(new InstanceEnumEventArgs(server, string.Empty, string.Empty, "1433"));

					m_serverInfos[server.Name.ToLower()] = server;

                    start(server);
				}

				// AutoReset is false and the handler restarts the timer itself, so ticks never
				// overlap, even when a pass takes longer than c_repeatInterval.
				this.m_repeatTimer = new System.Timers.Timer(c_repeatInterval);
				this.m_repeatTimer.AutoReset = false;
				this.m_repeatTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_repeatTimer_Elapsed);
				this.m_repeatTimer.Start();
			}
			catch(Exception ex)
			{
				Stop();

				OnEnumError(new EnumErrorEventArgs(ex.Message));
			}
		}

		/// <summary>
		/// Runs the same probing as Start() for the given hosts, without the early found events. A
		/// null array throws inside the try and comes back as EnumError.
		/// </summary>
		public void Start(ServerInfo[] servers)
		{
			Stop();

			try
			{
				this.m_serverInfos = new Hashtable();
			
				this.m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				this.m_socket.Bind(new IPEndPoint(IPAddress.Any, 0));

                foreach (ServerInfo server in servers)
				{
					m_serverInfos[server.Name.ToLower()] = server;

                    start(server);
				}

				this.m_repeatTimer = new System.Timers.Timer(c_repeatInterval);
				this.m_repeatTimer.AutoReset = false;
				this.m_repeatTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_repeatTimer_Elapsed);
				this.m_repeatTimer.Start();
			}
			catch(Exception ex)
			{
				Stop();

				OnEnumError(new EnumErrorEventArgs(ex.Message));
			}
		}

		/// <summary>
		/// Probes a single host once. No repeat timer is created, so a lost reply is never retried.
		/// </summary>
		public void Start(string serverName)
		{
			Stop();

			try
			{
				ServerInfo server = ServerInfo.GetServerInfo(serverName);
				if(server==null)
				{
					OnEnumError(new EnumErrorEventArgs("Server not found."));
					return;
				}

				this.m_serverInfos = new Hashtable();

                m_serverInfos[server.Name.ToLower()] = server;

                this.m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				this.m_socket.Bind(new IPEndPoint(IPAddress.Any, 0));

                start(server);
			}
			catch(Exception ex)
			{
				Stop();

				OnEnumError(new EnumErrorEventArgs(ex.Message));
			}
		}

		/// <summary>
		/// Clearing the table first, under the lock, makes later receive callbacks and timer ticks
		/// return at once. Callbacks fired by closing the socket therefore exit before
		/// EndReceiveFrom instead of reporting the close as an error. Errors from shutdown, close
		/// and timer stop are ignored, so Stop can always be called, including from Start's error
		/// paths.
		/// </summary>
		public void Stop()
		{
			lock(this)
			{
				this.m_serverInfos = null;
			}

			if(this.m_socket!=null)
			{
				try
				{
					this.m_socket.Shutdown(SocketShutdown.Both);
				}
				catch {}
				try 
				{
					this.m_socket.Close();
				}
				catch{}
				this.m_socket = null;
			}
			if(this.m_repeatTimer!=null)
			{
				try
				{
					this.m_repeatTimer.Stop();
				}
				catch{}
				this.m_repeatTimer = null;
			}
		}

        /// <summary>
        /// Resolves the host address if it has none, then arms a receive before sending. Each call
        /// arms its own receive with a fresh buffer, so several hosts mean several pending receives
        /// on one socket. Any of them may take any reply, which is why replies are matched by the
        /// server name in the text, not by sender.
        /// </summary>
        private void start(ServerInfo server)
        {
            lock (this)
            {
                try
                {
                    if (server.IPAddress == null)
                    {
                        server.GetIPAddress();
                    }

                    EndPoint remoteEndPoint = new IPEndPoint(server.IPAddress, c_port);
                    byte[] buf = new byte[c_bufsize];

                    try
                    {
                        // At most buf.Length - 1 = 511 bytes are read, so the last byte stays zero
                        // and the terminator search in onReceive always finds an end.
                        m_socket.BeginReceiveFrom(buf, 0, buf.Length - 1, SocketFlags.None, ref remoteEndPoint, new AsyncCallback(this.onReceive), buf);
                    }
                    catch (Exception ex)
                    {
                        OnEnumError(new EnumErrorEventArgs(ex.Message));
                    }

                    try
                    {
                        // Receive setup and send report their errors separately, so a failed send
                        // still leaves the receive armed.
                        m_socket.SendTo(new byte[] { 0x02 }, 0, 1, SocketFlags.None, remoteEndPoint);
                    }
                    catch (Exception ex)
                    {
                        OnEnumError(new EnumErrorEventArgs(ex.Message));
                    }
                }
                catch (Exception ex)
                {
                    OnEnumError(new EnumErrorEventArgs(ex.Message));
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread for each completed receive. The reply text starts at offset 3 and
        /// ends at the first zero byte; a dataEnd of 3 means there is no text, and nothing is
        /// reported.
        /// </summary>
        private void onReceive(IAsyncResult ar)
        {
            lock (this)
            {
                if (this.m_serverInfos == null)
                {
                    return;
                }

                try
                {
                    // Completes the receive; its errors go to EnumError below.
                    EndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    this.m_socket.EndReceiveFrom(ar, ref remoteEndPoint);

                    byte[] buf = (byte[])ar.AsyncState;

                    int dataEnd = Array.IndexOf<byte>(buf, 0, 3);

                    bool mainInstanceAvailable = false;

                    if (dataEnd > 3)
                    {
                        string data = Encoding.ASCII.GetString(buf, 3, dataEnd - 3);

                        int startPos = 0;
                        ServerInfo server = null;

                        // Instance records are separated by ";;", and inside one record the fields
                        // alternate name;value. Example:
                        // "ServerName;SRV;InstanceName;MSSQLSERVER;tcp;1433;;ServerName;SRV;InstanceName;SQLEXPRESS;tcp;1500;;"
                        // yields the default instance with an empty instance name on port 1433,
                        // then SQLEXPRESS on port 1500. After the last ";;", startPos equals the
                        // length and the loop ends.
                        do
                        {
                            int pos = data.IndexOf(";;", startPos);
                            if (pos < 0)
                            {
                                pos = data.Length;
                            }

                            string instDesc = data.Substring(startPos, pos - startPos);

                            string[] instInfo = instDesc.Split(';');

                            string serverName = string.Empty;
                            string instanceName = string.Empty;
                            string version = string.Empty;
                            string port = string.Empty;

                            bool hasPropName = true;
                            string lastPropName = string.Empty;

                            foreach (string s in instInfo)
                            {
                                if (hasPropName)
                                {
                                    lastPropName = s;

                                    hasPropName = false;
                                }
                                else
                                {
                                    // Names are matched in lower case; any other name is read and
                                    // ignored.
                                    switch (lastPropName.ToLower())
                                    {
                                        case "servername":
                                            serverName = s;
                                            break;
                                        case "instancename":
                                            instanceName = s;
                                            break;
                                        case "version":
                                            version = s;
                                            break;
                                        case "tcp":
                                            port = s;
                                            break;
                                    }

                                    lastPropName = string.Empty;

                                    hasPropName = true;
                                }
                            }

                            // The host is looked up from the first record that names one and
                            // reused for later records. A name not in the table reports nothing,
                            // and that host stays queued for the next tick.
                            if (serverName.Length > 0 && server == null)
                            {
                                server = (ServerInfo)m_serverInfos[serverName.ToLower()];
                            }

                            if (server != null && instanceName.Length > 0)
                            {
                                // The instance named c_mainInstanceName is reported with an empty
                                // instance name, marking it as the host's default. Exceptions from
                                // InstanceFound handlers are swallowed, so one handler cannot stop
                                // the remaining records.
                                if (instanceName.ToUpper() == c_mainInstanceName.ToUpper())
                                {
                                    mainInstanceAvailable = true;

                                    try
                                    {
                                        OnInstanceFound(new InstanceEnumEventArgs(server, string.Empty, version, port));
                                    }
                                    catch { }
                                }
                                else
                                {
                                    try
                                    {
                                        OnInstanceFound(new InstanceEnumEventArgs(server, instanceName, version, port));
                                    }
                                    catch { }
                                }
                            }

                            startPos = pos + 2;
                        }
                        while (startPos < data.Length);

                        // Removing the host ends its re-probing. An exception from an
                        // InstanceNotFound handler is not swallowed: it skips the removal and is
                        // reported as EnumError.
                        if (server != null)
                        {
                            if (!mainInstanceAvailable)
                            {
                                OnInstanceNotFound(new InstanceEnumEventArgs(server, c_mainInstanceName, string.Empty, "1433"));
                            }

                            m_serverInfos.Remove(server.Name.ToLower());
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnEnumError(new EnumErrorEventArgs(ex.Message));
                }
            }
        }

        /// <summary>
        /// Re-sends the request to every host that has not yet answered, then re-arms the one-shot
        /// timer. Running under the lock keeps this pass from interleaving with onReceive's
        /// removals.
        /// </summary>
        private void m_repeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (this)
            {
                // A tick that waited on the lock while Stop ran finds the table cleared.
                if (this.m_serverInfos == null)
                {
                    return;
                }

                foreach (ServerInfo server in m_serverInfos.Values)
                {
                    start(server);
                }

                this.m_repeatTimer.Start();
            }
        }
    }
}
