// Stand-in for the host's provider framework: Provider, ProviderRegistry, Connection, IConnection,
// ConnectionImporter (Quest.Toad.Db), ConnectionFacade (Quest.Toad.ConnectionManager) and
// FacilityFactory/FacilityAttribute (Quest.Toad.Util).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Controls;
using Quest.Toad.Db;
using Quest.Toad.ServiceManager;
using Quest.Toad.Util;

namespace Quest.Toad.Db
{
	public abstract class Provider
	{
		public abstract string Type { get; }
		public abstract string DisplayName { get; }
		public abstract string Scheme { get; }
		public abstract int ImageIndex { get; }
		public abstract int ImageOverlayIndex { get; }
		public abstract string ConnectionIDName { get; }
		public abstract Type ConnectMediatorType { get; }
		public abstract BaseConnectionPropertiesPanel CreateConnectionPanel();
		public abstract string ConnectString(ConnectMediator mediator);
		public abstract ConnectMediator ConnectStringToMediator(string connectString);
		public abstract string Trl(ConnectMediator mediator);
		protected abstract Connection CreateProviderConnection(ConnectMediator mediator);
		protected abstract IService DefaultService(ConnectMediator options);

		public Connection CreateConnection(ConnectMediator mediator)
		{
			return CreateProviderConnection(mediator);
		}

		public IService GetDefaultService(ConnectMediator mediator)
		{
			return DefaultService(mediator);
		}

		public virtual ServiceStatus DefaultServiceStatus(ConnectMediator mediator)
		{
			IService service = DefaultService(mediator);
			return service == null ? ServiceStatus.Unknown : service.Status;
		}

		/// <summary>The provider icon, with its overlay while connected.</summary>
		public virtual int GetConnectionIcon(ConnectMediator options, bool connected, bool active)
		{
			return connected ? CompositeImageManager.CompositeImageIndex(new int[] { ImageIndex, ImageOverlayIndex }) : ImageIndex;
		}

		public virtual ConnectionImporter CreateImporter(ConnectMediator connOptions)
		{
			return new ConnectionImporter(this, connOptions);
		}
	}

	public class ConnectionImporter
	{
		public ConnectionImporter(Provider provider, ConnectMediator connectOptions)
		{
			Provider = provider;
			ConnectOptions = connectOptions;
		}

		public Provider Provider { get; private set; }
		public ConnectMediator ConnectOptions { get; private set; }
	}

	/// <summary>Where the Shell registers providers and their service factories.</summary>
	public static class ProviderRegistry
	{
		private static readonly List<Provider> providers = new List<Provider>();
		private static readonly Dictionary<Provider, WindowsServiceFactory> factories = new Dictionary<Provider, WindowsServiceFactory>();

		public static IList<Provider> Providers
		{
			get { return providers.AsReadOnly(); }
		}

		/// <summary>Adds the provider (and its root group in Global.ConnHierarchy).</summary>
		public static void Register(Provider provider, WindowsServiceFactory serviceFactory = null)
		{
			providers.Add(provider);
			if (serviceFactory != null)
				factories[provider] = serviceFactory;
			Global.ConnHierarchy.AddRootGroup(provider);
		}

		public static Provider Find(string providerType)
		{
			return providers.Find(p => p.Type == providerType);
		}

		public static Provider Find(Type mediatorType)
		{
			return providers.Find(p => p.ConnectMediatorType == mediatorType);
		}

		public static WindowsServiceFactory GetServiceFactory(Provider provider)
		{
			WindowsServiceFactory factory;
			factories.TryGetValue(provider, out factory);
			return factory;
		}
	}

	public interface IConnection
	{
		DbConnection DbConnection { get; }
		string TypeTrlPath { get; }
	}

	public abstract class Connection : IConnection, IDisposable
	{
		public const string IsCMSConnectionsInitialized = "IsCMSConnectionsInitialized";
		public const string ODBCDriverName = "ODBCDriverName";

		protected Connection(Provider provider, ConnectMediator mediator)
		{
			Provider = provider;
			ConnectMediator = mediator;
		}

		public Provider Provider { get; private set; }
		public ConnectMediator ConnectMediator { get; private set; }
		public abstract DbConnection DbConnection { get; }

		/// <summary>The connection's TRL, e.g. sqlserver://user@instance.</summary>
		public string TypeTrlPath
		{
			get { return Provider.Trl(ConnectMediator); }
		}

		public virtual void Open()
		{
			DbConnection.Open();
		}

		public void Dispose()
		{
			ConnectionFacade.Forget(this);
			DbConnection.Dispose();
		}
	}
}

namespace Quest.Toad.ConnectionManager
{
	public static class ConnectionFacade
	{
		private static readonly List<Connection> open = new List<Connection>();

		/// <summary>An open connection equal to the mediator (when reuse is allowed), else a new one opened
		/// through the mediator's provider.</summary>
		public static Connection GetConnection(ConnectMediator mediator, out bool isExistingConnection, bool reuseOpen, bool interactive, bool track, object owner)
		{
			lock (open)
			{
				Connection found = reuseOpen ? open.Find(c => c.DbConnection.State == ConnectionState.Open && c.ConnectMediator.IsEqual(mediator)) : null;
				isExistingConnection = found != null;
				if (found != null)
					return found;
			}
			Provider provider = ProviderRegistry.Find(mediator.GetType());
			if (provider == null)
				throw new InvalidOperationException("No provider registered for " + mediator.GetType().Name);
			Connection connection = provider.CreateConnection(mediator);
			try
			{
				connection.Open();
			}
			catch
			{
				connection.Dispose();
				throw;
			}
			lock (open)
				open.Add(connection);
			return connection;
		}

		internal static void Forget(Connection connection)
		{
			lock (open)
				open.Remove(connection);
		}
	}
}

namespace Quest.Toad.Util
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class FacilityAttribute : Attribute
	{
		public FacilityAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public sealed class Facility
	{
		public Type ImplementationType { get; internal set; }
	}

	public static class FacilityFactory
	{
		/// <summary>The type marked [Facility(name)] in the loaded assemblies.</summary>
		public static Facility GetFacility(string name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				foreach (Type type in types)
					foreach (FacilityAttribute a in type.GetCustomAttributes(typeof(FacilityAttribute), false))
						if (a.Name == name)
							return new Facility { ImplementationType = type };
			}
			throw new KeyNotFoundException("No facility registered as '" + name + "'.");
		}
	}
}
