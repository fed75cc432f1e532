// Stand-in for the host's connection settings: ConnectMediator (Quest.Toad.ConnectionManager),
// IConnectMediator and ConnectMediatorCategory (Quest.Toad.Db), Encryption and XmlUtil (Quest.Toad.Util).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml;
using Quest.Toad.Db;
using Quest.Toad.Util;

namespace Quest.Toad.Db
{
	public interface IConnectMediator
	{
		string DescriptionShort { get; }
	}

	public class ConnectMediatorCategory
	{
		private readonly string name;

		public ConnectMediatorCategory(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}
}

namespace Quest.Toad.ConnectionManager
{
	public abstract class ConnectMediator : IConnectMediator
	{
		public const string DatabaseDefault = "<default>";
		private string name;
		private string password;
		private bool allowConfigure = true;

		public bool UseCustomName { get; set; }
		public string HostName { get; set; }
		public string UserName { get; set; }
		public bool SavePassword { get; set; }
		public string Database { get; set; }
		public bool WindowsAuthentication { get; set; }
		public bool AutoConnect { get; set; }
		public ConnectMediatorCategory Category { get; set; }
		public Dictionary<string, string> ExtraParameters { get; } = new Dictionary<string, string>();
		public bool Notification { get; set; } = true;
		public string GroupPath { get; set; }

		public string Name
		{
			get { return UseCustomName && !string.IsNullOrEmpty(name) ? name : DescriptionShort; }
			set { name = value; }
		}

		public string TrueUserName
		{
			get { return WindowsAuthentication ? WindowsIdentity.GetCurrent().Name : UserName; }
		}

		/// <summary>Kept encrypted; text that is already encrypted is stored as given.</summary>
		public string Password
		{
			get { return password; }
			set { password = value == null || Encryption.Decrypt(value) != null ? value : Encryption.Encrypt(value); }
		}

		public virtual bool AllowConfigure
		{
			get { return allowConfigure; }
			set { allowConfigure = value; }
		}

		public abstract string ProviderType { get; }
		public abstract string DescriptionShort { get; }
		public abstract string DescriptionLong { get; }
		public abstract bool UsesPassword { get; }
		public abstract string HostNameDefault { get; }
		protected abstract bool CanConnectInternal { get; }
		protected abstract bool IsEqualInternal(ConnectMediator mediator);
		protected abstract void CopyInternal(ConnectMediator source);

		public bool CanConnect
		{
			get { return CanConnectInternal; }
		}

		public bool IsEqual(ConnectMediator mediator)
		{
			return mediator != null && IsEqualInternal(mediator);
		}

		public void Copy(ConnectMediator source)
		{
			name = source.name;
			UseCustomName = source.UseCustomName;
			HostName = source.HostName;
			UserName = source.UserName;
			password = source.password;
			SavePassword = source.SavePassword;
			Database = source.Database;
			WindowsAuthentication = source.WindowsAuthentication;
			AutoConnect = source.AutoConnect;
			Category = source.Category;
			Notification = source.Notification;
			GroupPath = source.GroupPath;
			ExtraParameters.Clear();
			foreach (KeyValuePair<string, string> p in source.ExtraParameters)
				ExtraParameters.Add(p.Key, p.Value);
			CopyInternal(source);
		}

		public static ConnectMediator CreateInstance(Type type)
		{
			return (ConnectMediator)Activator.CreateInstance(type);
		}

		public static ConnectMediator CreateInstance(ConnectMediator source)
		{
			ConnectMediator copy = CreateInstance(source.GetType());
			copy.Copy(source);
			return copy;
		}

		/// <summary>Builds the mediator of the registered provider named by the XML's ProviderType.</summary>
		public static ConnectMediator CreateInstance(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			string type = null;
			XmlUtil.TryGetElement(doc, "/*/ProviderType", ref type);
			Provider provider = ProviderRegistry.Find(type);
			if (provider == null)
				throw new ArgumentException("No provider registered for type '" + type + "'.");
			ConnectMediator mediator = CreateInstance(provider.ConnectMediatorType);
			mediator.InitFromXmlDocument(doc);
			return mediator;
		}

		/// <summary>The &lt;Connection&gt; element the host keeps for this connection.</summary>
		public string Xml
		{
			get { return GenerateXmlDocument().DocumentElement.OuterXml; }
		}

		protected virtual XmlDocument GenerateXmlDocument()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("Connection"));
			XmlUtil.SetElement(root, "ProviderType", ProviderType);
			XmlUtil.SetElement(root, "Name", UseCustomName ? name : null);
			XmlUtil.SetElement(root, "Host", HostName);
			XmlUtil.SetElement(root, "User", UserName);
			XmlUtil.SetElement(root, "Password", SavePassword ? password : null);
			XmlUtil.SetElement(root, "SavePassword", SavePassword.ToString());
			XmlUtil.SetElement(root, "Database", Database);
			XmlUtil.SetElement(root, "WinAuth", WindowsAuthentication.ToString());
			XmlUtil.SetElement(root, "AutoConnect", AutoConnect.ToString());
			XmlUtil.SetElement(root, "Category", Category == null ? null : Category.ToString());
			foreach (KeyValuePair<string, string> p in ExtraParameters)
			{
				XmlElement e = doc.CreateElement("ExtraParameter");
				e.SetAttribute("Key", p.Key);
				e.SetAttribute("Value", p.Value);
				root.AppendChild(e);
			}
			return doc;
		}

		protected virtual void InitFromXmlDocument(XmlDocument doc)
		{
			Func<string, string> get = n => { string v = null; return XmlUtil.TryGetElement(doc, "/*/" + n, ref v) ? v : null; };
			Func<string, bool> flag = n => "True".Equals(get(n), StringComparison.OrdinalIgnoreCase);
			name = get("Name");
			UseCustomName = name != null;
			HostName = get("Host");
			UserName = get("User");
			Password = get("Password");
			SavePassword = flag("SavePassword");
			Database = get("Database");
			WindowsAuthentication = flag("WinAuth");
			AutoConnect = flag("AutoConnect");
			string category = get("Category");
			Category = category == null ? null : new ConnectMediatorCategory(category);
			ExtraParameters.Clear();
			foreach (XmlElement e in doc.DocumentElement.SelectNodes("ExtraParameter"))
				ExtraParameters[e.GetAttribute("Key")] = e.GetAttribute("Value");
		}
	}
}

namespace Quest.Toad.Util
{
	/// <summary>AES with a host key; Decrypt gives null for text it did not produce.</summary>
	public static class Encryption
	{
		private const string Marker = "~E1~";
		private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("host stand-in password key"));

		public static string Encrypt(string text)
		{
			if (text == null)
				return null;
			using (Aes aes = Aes.Create())
			{
				aes.Key = Key;
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(text);
				byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
				byte[] all = new byte[aes.IV.Length + cipher.Length];
				aes.IV.CopyTo(all, 0);
				cipher.CopyTo(all, aes.IV.Length);
				return Marker + Convert.ToBase64String(all);
			}
		}

		public static string Decrypt(string text)
		{
			if (text == null || !text.StartsWith(Marker, StringComparison.Ordinal))
				return null;
			try
			{
				byte[] all = Convert.FromBase64String(text.Substring(Marker.Length));
				using (Aes aes = Aes.Create())
				{
					aes.Key = Key;
					byte[] iv = new byte[16];
					Array.Copy(all, iv, 16);
					aes.IV = iv;
					return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(all, 16, all.Length - 16));
				}
			}
			catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentException)
			{
				return null;
			}
		}
	}

	public static class XmlUtil
	{
		/// <summary>Sets the text of the child element, creating it; a null value removes it.</summary>
		public static void SetElement(XmlElement parent, string name, string value)
		{
			XmlElement e = parent[name];
			if (value == null)
			{
				if (e != null)
					parent.RemoveChild(e);
				return;
			}
			if (e == null)
				e = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
			e.InnerText = value;
		}

		public static bool TryGetElement(XmlDocument doc, string xpath, ref string value)
		{
			XmlNode node = doc.SelectSingleNode(xpath);
			if (node == null)
				return false;
			value = node.InnerText;
			return true;
		}
	}
}
