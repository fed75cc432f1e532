// Stand-in for System.ServiceProcess (ServiceController, ServiceControllerStatus): Mono does not implement the
// Windows Service Control Manager on Linux. Each computer's services are read from services.xml beside this
// assembly; an unknown computer or service gives InvalidOperationException, as on Windows.
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace System.ServiceProcess
{
	/// <summary>The statuses services.xml uses, with their Windows values.</summary>
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		Running = 4
	}

	/// <summary>A Component, as on Windows: callers compiled against the framework call Component.Dispose.</summary>
	public class ServiceController : Component
	{
		static readonly string DataFile = Path.Combine(Path.GetDirectoryName(typeof(ServiceController).Assembly.Location), "services.xml");

		public ServiceController(string name) : this(name, ".")
		{
		}

		public ServiceController(string name, string machineName)
		{
			ServiceName = name;
			MachineName = machineName;
		}

		public string ServiceName { get; private set; }
		public string MachineName { get; private set; }
		public string DisplayName => Entry().GetAttribute("displayName");
		public ServiceControllerStatus Status => (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), Entry().GetAttribute("status"));

		public static ServiceController[] GetServices(string machineName)
		{
			return Services(machineName).Select(s => new ServiceController(s.GetAttribute("name"), machineName)).ToArray();
		}

		static XmlElement[] Services(string machineName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(DataFile);
			string name = string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? "." : machineName;
			XmlElement computer = doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => string.Equals(c.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase));
			if (computer == null)
				throw new InvalidOperationException("Cannot open Service Control Manager on computer '" + machineName + "'.");
			return computer.ChildNodes.OfType<XmlElement>().ToArray();
		}

		XmlElement Entry()
		{
			XmlElement service = Services(MachineName).FirstOrDefault(s => string.Equals(s.GetAttribute("name"), ServiceName, StringComparison.OrdinalIgnoreCase));
			if (service == null)
				throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '" + MachineName + "'.");
			return service;
		}
	}
}
