// Stand-in for the host's service manager: IService, ServiceStatus, WindowsServiceFactory
// (Quest.Toad.ServiceManager) and WindowsService, Service (Quest.Toad.ServiceManager.WindowsService).
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml;

namespace Quest.Toad.ServiceManager
{
	public enum ServiceStatus
	{
		Unknown,
		Stopped,
		Running,
		Manual
	}

	public interface IService
	{
		string Name { get; }
		ServiceStatus Status { get; }
	}

	public abstract class WindowsServiceFactory
	{
		public abstract Control GetServiceDefinitionControl(IService service);
		public abstract bool CreateServiceXml(Control control, XmlElement elemRoot);
	}
}

namespace Quest.Toad.ServiceManager.WindowsService
{
	public class Service
	{
		/// <summary>host null means this computer.</summary>
		public Service(string name, string host, string displayName)
		{
			Name = name;
			Host = host;
			DisplayName = displayName;
		}

		public string Name { get; private set; }
		public string Host { get; private set; }
		public string DisplayName { get; private set; }
	}

	public class WindowsService : IService
	{
		public WindowsService(string name, List<Service> services)
		{
			Name = name;
			Services = services;
		}

		public string Name { get; private set; }
		public List<Service> Services { get; private set; }

		/// <summary>Running when every service runs; Unknown when one cannot be found.</summary>
		public ServiceStatus Status
		{
			get
			{
				foreach (Service service in Services)
					using (ServiceController controller = service.Host == null ? new ServiceController(service.Name) : new ServiceController(service.Name, service.Host))
					{
						try
						{
							if (controller.Status != ServiceControllerStatus.Running)
								return ServiceStatus.Stopped;
						}
						catch (InvalidOperationException)
						{
							return ServiceStatus.Unknown;
						}
					}
				return ServiceStatus.Running;
			}
		}
	}
}
