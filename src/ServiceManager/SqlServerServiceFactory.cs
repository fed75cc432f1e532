using System.Windows.Forms;
using System.Xml;
using Quest.Toad.ServiceManager;

namespace Quest.Toad.SqlServer.ServiceManager
{
	/// <summary>
	/// Provide UI to manage Windows Services from Toad for SQL Server
	/// </summary>
	public sealed class SqlServerServiceFactory : WindowsServiceFactory
	{
		public override Control GetServiceDefinitionControl(IService service)
		{
			SqlServerServiceControl control = new SqlServerServiceControl();
			// A null service leaves the new control without a service.
			if(service!=null)
				control.Service = service;
			return control;
		}
		public override bool CreateServiceXml(Control control, System.Xml.XmlElement elemRoot)
		{
			
			// The control must come from GetServiceDefinitionControl; any other Control type makes
			// the cast throw.
			return ((SqlServerServiceControl)control).SaveServices(elemRoot);
		}
	}
}
