// Stand-in for the host's globals and settings: Global and ToadEnvironment (Quest.Toad.Util),
// ModuleSettings and HostSettings (Quest.Toad.Settings), MapValidation (Quest.Toad.Map), ToadImages (Quest.Toad.UI),
// InformationException (Quest.Toad.Exceptions) and the Confirmations keys (Quest.Toad.Gui.Confirmations).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quest.Toad.ConnectionManager.ConnectionHierarchy;
using Quest.Toad.Gui.Confirmations;
using Quest.Toad.Settings;

namespace Quest.Toad.Util
{
	public static class Global
	{
		private static ImageList imageList;
		private static readonly ConnHierarchy hierarchy = new ConnHierarchy();

		/// <summary>The English text, formatted with args when there are any.</summary>
		public static string GetString(Type type, string text, params object[] args)
		{
			return args == null || args.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, args);
		}

		public static HostSettings Settings
		{
			get { return (HostSettings)ModuleSettings.GetInstance(typeof(HostSettings)); }
		}

		public static ConnHierarchy ConnHierarchy
		{
			get { return hierarchy; }
		}

		/// <summary>The Shell's main window; Invoke/BeginInvoke run on its thread (directly while it is not set).</summary>
		public static Control MainWindow { get; set; }

		public static string ApplicationTitle { get; set; } = "Database IDE";

		public static bool InvokeRequired
		{
			get { return MainWindow != null && MainWindow.InvokeRequired; }
		}

		public static object Invoke(Delegate method, params object[] args)
		{
			return InvokeRequired ? MainWindow.Invoke(method, args) : Run(method, args);
		}

		public static IAsyncResult BeginInvoke(Delegate method, params object[] args)
		{
			if (MainWindow != null && MainWindow.IsHandleCreated)
				return MainWindow.BeginInvoke(method, args);
			Run(method, args);
			return null;
		}

		private static object Run(Delegate method, object[] args)
		{
			try
			{
				return method.DynamicInvoke(args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		/// <summary>Blank placeholder images; composite images are appended.</summary>
		public static ImageList ImageList
		{
			get
			{
				if (imageList == null)
				{
					imageList = new ImageList();
					for (int i = 0; i < 700; i++)
						imageList.Images.Add(new Bitmap(16, 16));
				}
				return imageList;
			}
		}

		public static bool CompareStrings(string first, string second)
		{
			return string.Equals(first ?? string.Empty, second ?? string.Empty, StringComparison.OrdinalIgnoreCase);
		}
	}

	public static class ToadEnvironment
	{
		public static bool IsOS64Bit()
		{
			return Environment.Is64BitOperatingSystem;
		}

		public static bool IsApp64Bit()
		{
			return Environment.Is64BitProcess;
		}
	}
}

namespace Quest.Toad.Settings
{
	/// <summary>One instance per type, kept as XML of its public properties in Folder/&lt;type&gt;.xml.</summary>
	[Serializable]
	public abstract class ModuleSettings
	{
		private static readonly Dictionary<Type, ModuleSettings> instances = new Dictionary<Type, ModuleSettings>();

		public static string Folder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ProviderHost");

		protected ModuleSettings()
		{
		}

		protected ModuleSettings(SerializationInfo info, StreamingContext context)
		{
		}

		public static ModuleSettings GetInstance(Type type)
		{
			lock (instances)
			{
				ModuleSettings settings;
				if (!instances.TryGetValue(type, out settings))
				{
					string file = FileOf(type);
					if (File.Exists(file))
						using (Stream stream = File.OpenRead(file))
							settings = (ModuleSettings)new XmlSerializer(type).Deserialize(stream);
					else
						settings = (ModuleSettings)Activator.CreateInstance(type);
					instances[type] = settings;
				}
				return settings;
			}
		}

		/// <summary>Writes every instance handed out; the Shell calls it at exit.</summary>
		public static void SaveAll()
		{
			lock (instances)
			{
				Directory.CreateDirectory(Folder);
				foreach (ModuleSettings settings in instances.Values)
					using (Stream stream = File.Create(FileOf(settings.GetType())))
						new XmlSerializer(settings.GetType()).Serialize(stream, settings);
			}
		}

		private static string FileOf(Type type)
		{
			return Path.Combine(Folder, type.FullName + ".xml");
		}
	}

	public class IntSetting
	{
		public int CurrentValue { get; set; }
	}

	public class HostSettings : ModuleSettings
	{
		public int ConnectionTimeout { get; set; } = 15;
		/// <summary>Milliseconds.</summary>
		public IntSetting SearchInstancesTimeout { get; set; } = new IntSetting { CurrentValue = 30000 };
		public bool AnalystsApp { get; set; }
	}
}

namespace Quest.Toad.Map
{
	public static class MapValidation
	{
		public static bool IsAnalystsApp()
		{
			return Quest.Toad.Util.Global.Settings.AnalystsApp;
		}
	}
}

namespace Quest.Toad.UI
{
	/// <summary>Indexes into Global.ImageList.</summary>
	public enum ToadImages
	{
		Default = 0,
		Database = 1,
		Folder_closed = 2,
		Folder_opened = 3,
		RedLock = 4,
		Server_Node = 5
	}
}

namespace Quest.Toad.Gui.Confirmations
{
	public enum Confirmations
	{
		None
	}
}

namespace Quest.Toad.Exceptions
{
	/// <summary>An error meant for the user, shown with its icon.</summary>
	public class InformationException : Exception
	{
		public InformationException(MessageBoxIcon icon, string message) : this(icon, Confirmations.None, message, null)
		{
		}

		public InformationException(MessageBoxIcon icon, Confirmations confirmation, string message, Exception innerException) : base(message, innerException)
		{
			Icon = icon;
		}

		public MessageBoxIcon Icon { get; private set; }
	}
}
