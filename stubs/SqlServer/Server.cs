// Stand-in for SQL Server: serves one instance described by an XML data file over TDS 7.x (TCP)
// and answers SQL Browser requests (UDP). Enough for Mono's SqlClient with Encrypt=False.
// It listens on every local address, as SQL Server does: Mono resolves this machine's own name to
// its interface address, not to 127.0.0.1, and the module asks the SQL Browser there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace SqlServerStandIn
{
	public class Server
	{
		class Table { public string[] Names; public char[] Types; public List<object[]> Rows = new List<object[]>(); }

		// Latin1_General_CI_AS
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		readonly string host, instance, version;
		readonly Dictionary<string, string[]> logins = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
		readonly HashSet<string> databases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Table> tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
		readonly List<TcpClient> clients = new List<TcpClient>();
		TcpListener listener;
		UdpClient browser;

		public int Port { get; private set; }

		public Server(string path) : this(Load(path)) { }

		public Server(XmlDocument data)
		{
			XmlElement root = data.DocumentElement;
			host = Attr(root, "host", Environment.MachineName);
			instance = Attr(root, "instance", "MSSQLSERVER");
			version = root.GetAttribute("version");
			foreach (XmlElement e in root.SelectNodes("login"))
				logins[e.GetAttribute("name")] = new[] { e.GetAttribute("password"), Attr(e, "database", "master") };
			foreach (XmlElement e in root.SelectNodes("database"))
				databases.Add(e.GetAttribute("name"));
			foreach (XmlElement e in root.SelectNodes("table"))
			{
				string[][] cols = e.GetAttribute("columns").Split(',').Select(c => c.Trim().Split(' ')).ToArray();
				Table t = new Table { Names = cols.Select(c => c[0]).ToArray(), Types = cols.Select(c => c[c.Length - 1][0]).ToArray() };
				foreach (XmlElement r in e.SelectNodes("row"))
					t.Rows.Add(r.InnerText.Split('|').Select((s, i) => s == "NULL" ? null : t.Types[i] == 'n' ? s : (object)int.Parse(s)).ToArray());
				// a table may answer to several names, e.g. master.dbo.sysdatabases and sys.databases
				foreach (string name in e.GetAttribute("name").Split(' '))
					tables[name] = t;
			}
		}

		static XmlDocument Load(string path) { XmlDocument d = new XmlDocument(); d.Load(path); return d; }

		static string Attr(XmlElement e, string name, string otherwise) { return e.HasAttribute(name) ? e.GetAttribute(name) : otherwise; }

		// Port 0 picks a free port; browserPort < 0 starts no SQL Browser.
		public void Start(int port, int browserPort = 1434)
		{
			listener = new TcpListener(IPAddress.Any, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			Run(() => { while (true) { TcpClient c = listener.AcceptTcpClient(); lock (clients) clients.Add(c); Run(() => Serve(c)); } });
			if (browserPort >= 0)
			{
				browser = new UdpClient(new IPEndPoint(IPAddress.Any, browserPort));
				Run(Browse);
			}
		}

		public void Stop()
		{
			listener?.Stop();
			browser?.Close();
			lock (clients) { clients.ForEach(c => c.Close()); clients.Clear(); }
		}

		static void Run(ThreadStart f)
		{
			new Thread(() =>
			{
				try { f(); }
				catch (Exception e) when (!(e is IOException || e is SocketException || e is ObjectDisposedException)) { Console.Error.WriteLine(e); }
				catch { }
			}) { IsBackground = true }.Start();
		}

		// SQL Browser: 0x02/0x03 ask for all instances, 0x04 + name for one; the answer is 0x05, length, text.
		void Browse()
		{
			while (true)
			{
				IPEndPoint from = null;
				byte[] q = browser.Receive(ref from);
				if (q.Length == 0 || !(q[0] == 2 || q[0] == 3 || q[0] == 4 && Encoding.ASCII.GetString(q, 1, q.Length - 1).TrimEnd('\0').Equals(instance, StringComparison.OrdinalIgnoreCase)))
					continue;
				byte[] text = Encoding.ASCII.GetBytes(string.Format("ServerName;{0};InstanceName;{1};IsClustered;No;Version;{2};tcp;{3};;", host, instance, version, Port));
				byte[] a = new byte[text.Length + 3];
				a[0] = 5;
				a[1] = (byte)text.Length;
				a[2] = (byte)(text.Length >> 8);
				text.CopyTo(a, 3);
				browser.Send(a, a.Length, from);
			}
		}

		void Serve(TcpClient c)
		{
			NetworkStream s = c.GetStream();
			int size = 4096;
			uint tds = 0x74000004;
			string db = null;
			byte[] m;
			byte type;
			while ((m = Read(s, out type)) != null)
			{
				MemoryStream o = new MemoryStream();
				BinaryWriter w = new BinaryWriter(o, Encoding.Unicode);
				bool close = false;
				if (type == 0x12)
				{
					// PRELOGIN: VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte) = not supported
					w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF });
					// The ENCRYPTION option is answered as not supported whatever the client asks,
					// whereas a real SQL Server can negotiate TLS at this point and carry the
					// login inside it.
					w.Write(ProgVersion());
					w.Write((short)0);
					w.Write((byte)2);
				}
				else if (type == 0x10)
				{
					// LOGIN7
					tds = BitConverter.ToUInt32(m, 4);
					string user = Field(m, 40), password = Field(m, 44, true), want = Field(m, 68);
					string[] login;
					if (!logins.TryGetValue(user, out login) || login[0] != password)
						close = Error(w, 18456, 14, "Login failed for user '" + user + "'.");
					else if (!databases.Contains(db = want.Length > 0 ? want : login[1]))
						close = Error(w, 4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
					else
					{
						// The client's requested packet size only gets a lower bound of 512 here,
						// while SQL Server also caps it at 32767.
						size = Math.Max(512, BitConverter.ToInt32(m, 8));
						EnvChange(w, 1, db);
						Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(Collation); t.Write((byte)0); });
						EnvChange(w, 4, size.ToString());
						Token(w, 0xAD, t => { t.Write((byte)1); t.Write(BitConverter.GetBytes(tds).Reverse().ToArray()); BVar(t, "SQL Server"); t.Write(ProgVersion()); });
					}
					Done(w, 0xFD, close ? 2 : 0, 0, 0);
				}
				else if (type == 0x01 || type == 0x03)
				{
					// SQL batch or RPC (sp_executesql), both after ALL_HEADERS; an RPC's statement may sit at either byte parity
					int skip = tds >= 0x72000000 ? BitConverter.ToInt32(m, 0) : 0;
					// An RPC's procedure name and parameters are not decoded as SQL Server does:
					// the payload is read as text at both byte alignments and only searched for
					// FROM, so parameter values take no effect.
					string sql = Encoding.Unicode.GetString(m, skip, m.Length - skip);
					if (type == 0x03)
						sql += Encoding.Unicode.GetString(m, skip + 1, m.Length - skip - 1);
					byte done = type == 0x01 ? (byte)0xFD : (byte)0xFE;
					// Only the first name after FROM is used, and the whole table comes back
					// whatever the statement's columns, WHERE or joins say; a statement without
					// FROM gets a bare DONE token, where SQL Server would run it and return its
					// result.
					Match from = Regex.Match(sql, @"\bFROM\s+([^\s,;()\0]+)", RegexOptions.IgnoreCase);
					string name = from.Groups[1].Value.Replace("[", "").Replace("]", "");
					Table table;
					if (!from.Success)
						Done(w, done, 0, 0, 0);
					else if (!tables.TryGetValue(name, out table) && !tables.TryGetValue(db + "." + (name.Contains(".") ? name : "dbo." + name), out table))
					{
						Error(w, 208, 16, "Invalid object name '" + from.Groups[1].Value + "'.");
						Done(w, done, 2, 0xC1, 0);
					}
					else
					{
						Rows(w, table);
						Done(w, done, 0x10, 0xC1, table.Rows.Count);
					}
				}
				else if (type == 0x06)
					Done(w, 0xFD, 0x20, 0, 0);
				else
					break;
				Send(s, o.ToArray(), size);
				if (close)
					break;
			}
			// A packet type this stub does not handle, such as a transaction manager request, also
			// ends here and closes the connection, where SQL Server would answer it.
			c.Close();
		}

		byte[] ProgVersion()
		{
			int[] v = version.Split('.').Select(int.Parse).ToArray();
			return new[] { (byte)v[0], (byte)v[1], (byte)(v[2] >> 8), (byte)v[2] };
		}

		// a LOGIN7 field by its offset/length pair; the password is unmasked (XOR 0xA5, then swap nibbles)
		static string Field(byte[] m, int at, bool password = false)
		{
			byte[] b = new byte[BitConverter.ToUInt16(m, at + 2) * 2];
			Array.Copy(m, BitConverter.ToUInt16(m, at), b, 0, b.Length);
			for (int i = 0; password && i < b.Length; i++)
			{
				int x = b[i] ^ 0xA5;
				b[i] = (byte)(x << 4 | x >> 4);
			}
			return Encoding.Unicode.GetString(b);
		}

		static void Rows(BinaryWriter w, Table t)
		{
			w.Write((byte)0x81);
			w.Write((ushort)t.Names.Length);
			for (int i = 0; i < t.Names.Length; i++)
			{
				w.Write(0);
				w.Write((ushort)1);
				if (t.Types[i] == 'n')
				{
					w.Write((byte)0xE7);
					w.Write((ushort)8000);
					w.Write(Collation);
				}
				else
				{
					w.Write((byte)(t.Types[i] == 'i' ? 0x26 : 0x68));
					w.Write((byte)(t.Types[i] == 'i' ? 4 : 1));
				}
				BVar(w, t.Names[i]);
			}
			foreach (object[] r in t.Rows)
			{
				w.Write((byte)0xD1);
				for (int i = 0; i < r.Length; i++)
				{
					if (t.Types[i] == 'n' && r[i] == null)
						w.Write((ushort)0xFFFF);
					else if (t.Types[i] == 'n')
					{
						w.Write((ushort)(((string)r[i]).Length * 2));
						w.Write(((string)r[i]).ToCharArray());
					}
					else if (r[i] == null)
						w.Write((byte)0);
					else if (t.Types[i] == 'i')
					{
						w.Write((byte)4);
						w.Write((int)r[i]);
					}
					else
					{
						w.Write((byte)1);
						w.Write((byte)(int)r[i]);
					}
				}
			}
		}

		bool Error(BinaryWriter w, int number, byte severity, string message)
		{
			Token(w, 0xAA, t =>
			{
				t.Write(number);
				t.Write((byte)1);
				t.Write(severity);
				t.Write((ushort)message.Length);
				t.Write(message.ToCharArray());
				BVar(t, instance == "MSSQLSERVER" ? host : host + "\\" + instance);
				BVar(t, "");
				t.Write(1);
			});
			return true;
		}

		static void EnvChange(BinaryWriter w, byte type, string value)
		{
			Token(w, 0xE3, t => { t.Write(type); BVar(t, value); BVar(t, ""); });
		}

		static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
		{
			MemoryStream b = new MemoryStream();
			body(new BinaryWriter(b, Encoding.Unicode));
			w.Write(token);
			w.Write((ushort)b.Length);
			w.Write(b.ToArray());
		}

		static void BVar(BinaryWriter w, string s)
		{
			w.Write((byte)s.Length);
			w.Write(s.ToCharArray());
		}

		static void Done(BinaryWriter w, byte token, int status, int command, long count)
		{
			w.Write(token);
			w.Write((ushort)status);
			w.Write((ushort)command);
			w.Write(count);
		}

		static byte[] Read(Stream s, out byte type)
		{
			MemoryStream o = new MemoryStream();
			byte[] h = new byte[8];
			type = 0;
			do
			{
				if (!Fill(s, h))
					return null;
				type = h[0];
				byte[] d = new byte[(h[2] << 8 | h[3]) - 8];
				if (!Fill(s, d))
					return null;
				o.Write(d, 0, d.Length);
			}
			while ((h[1] & 1) == 0);
			return o.ToArray();
		}

		static bool Fill(Stream s, byte[] b)
		{
			for (int n = 0, k; n < b.Length; n += k)
				if ((k = s.Read(b, n, b.Length - n)) == 0)
					return false;
			return true;
		}

		// responses go out as tabular-result packets of at most the negotiated size
		static void Send(Stream s, byte[] data, int size)
		{
			for (int at = 0, id = 1; at < data.Length; at += size - 8, id++)
			{
				int n = Math.Min(size - 8, data.Length - at);
				byte[] p = new byte[n + 8];
				p[0] = 4;
				p[1] = (byte)(at + n == data.Length ? 1 : 0);
				p[2] = (byte)((n + 8) >> 8);
				p[3] = (byte)(n + 8);
				p[6] = (byte)id;
				Array.Copy(data, at, p, 8, n);
				s.Write(p, 0, p.Length);
			}
		}

		// SqlServerStandIn [data.xml] [--port N]: data.xml defaults to sample-data.xml beside the program.
		public static void Main(string[] args)
		{
			int i = Array.IndexOf(args, "--port");
			string path = args.Where((a, k) => i < 0 || k != i && k != i + 1).FirstOrDefault() ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-data.xml");
			Server server = new Server(path);
			server.Start(i < 0 ? 1433 : int.Parse(args[i + 1]));
			Console.WriteLine("SQL Server stand-in on TCP port {0}, SQL Browser on UDP port 1434", server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
