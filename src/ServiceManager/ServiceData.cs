/*
 * Describes a SQL Server service on a machine and derives its instance and agent service names.
 * GetSqlServerServices lists the services on a machine and keeps only MSSQLSERVER and services
 * named with the MSSQL$ prefix. It wraps each one with its display name as the caption, which
 * ToString returns for list display.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace Quest.Toad.SqlServer.ServiceManager
{
  internal sealed class ServiceData
  {
    private string serviceName;
    private string caption;
    private string machineName;

    public ServiceData(string serviceName, string caption, string machineName)
    {
      this.serviceName = serviceName;
      this.caption = caption;
      this.machineName = machineName;
    }

    public override string ToString()
    {
      return caption;
    }

    public string ServiceName
    {
      get { return serviceName; }
      set { serviceName = value; }
    }

    public string Caption
    {
      get { return caption; }
      set { caption = value; }
    }

    public string MachineName
    {
      get { return machineName; }
      set { machineName = value; }
    }
    
    /// <summary>
    /// Named services start with the six-character "MSSQL$" prefix, so "MSSQL$SQLEXPRESS" on HOST
    /// gives "HOST\SQLEXPRESS". MSSQLSERVER gives just the machine name.
    /// </summary>
    public string InstanceName
    {
      get 
      {
        if (String.IsNullOrEmpty(serviceName) || String.IsNullOrEmpty(machineName)) return null;

        if (serviceName == "MSSQLSERVER") 
          return machineName;
        else
          return machineName + "\\" + serviceName.Substring(6);
      }
    }

    /// <summary>
    /// Same prefix rule: "MSSQL$SQLEXPRESS" gives "SQLAgent$SQLEXPRESS", and MSSQLSERVER gives
    /// "SQLSERVERAGENT".
    /// </summary>
    public string AgentName
    {
      get
      {
        if (String.IsNullOrEmpty(serviceName))
          return null;

        if (serviceName == "MSSQLSERVER")
          return "SQLSERVERAGENT";
        else
          return "SQLAgent$" + serviceName.Substring(6);
      }
    }

    public static List<ServiceData> GetSqlServerServices(string machineName)
    {
      List<ServiceData> result = new List<ServiceData>();

      // A null or empty name means the local machine.
      if (String.IsNullOrEmpty(machineName))
        machineName = Environment.MachineName;

      ServiceController[] scServices = ServiceController.GetServices(machineName);
      foreach (ServiceController scTemp in scServices)
      {
        // Matching is ordinal and case-sensitive. This filter is what lets the Substring(6) calls
        // above assume the "MSSQL$" prefix for services it returns.
        if (scTemp.ServiceName.Equals("MSSQLSERVER", StringComparison.Ordinal) || scTemp.ServiceName.StartsWith("MSSQL$", StringComparison.Ordinal))
          result.Add(new ServiceData(scTemp.ServiceName, scTemp.DisplayName, scTemp.MachineName));
      }

      return result;
    }
  }
}
