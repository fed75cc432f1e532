/*
 * Settings for the SQL Server provider module, obtained through ModuleSettings.GetInstance keyed
 * by this type. It holds two flags for the import registered servers wizard and a default ODBC
 * driver name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using Quest.Toad.Settings;

namespace Quest.Toad.SqlServer
{
	/// <summary>
	/// SqlServerProviderSettings
	/// </summary>
	[Serializable()]
	public sealed class SqlServerProviderSettings : ModuleSettings
	{
		/// <summary>
		/// SettingId
		/// </summary>
		public const string SettingId = "SqlServerProvider";
        /// <summary>
        /// The field initializers give the real starting values. The DefaultValue attributes below
        /// only describe them, so they must stay in step with them (false and true).
        /// </summary>
        private bool hideWelcomePageImportServerWizard;
        private bool importRegisteredWizardAllowAutoInvoke = true;
        /// <summary>
        /// Starts null and carries no DefaultValue attribute.
        /// </summary>
        private string defaultOdbcDriver;
	    
        [DefaultValue(false)]
        public bool HideWelcomePageImportServersWizard
        {
            get { return hideWelcomePageImportServerWizard; }
            set { hideWelcomePageImportServerWizard = value; }
        }

        [DefaultValue(true)]
        public bool ImportRegisteredWizardAllowAutoInvoke
        {
            get { return importRegisteredWizardAllowAutoInvoke; }
            set { importRegisteredWizardAllowAutoInvoke = value; }
        }

        public string DefaultOdbcDriver
        {
            get { return defaultOdbcDriver; }
            set { defaultOdbcDriver = value; }
        }


        /// <summary>
		/// SqlServerProviderSettings
		/// </summary>
		public SqlServerProviderSettings()
			: base()
		{
		}

		/// <summary>
		/// SqlServerProviderSettings
		/// </summary>
		/// <param name="sinfo">sinfo</param>
		/// <param name="sc">sc</param>
		public SqlServerProviderSettings(SerializationInfo sinfo, StreamingContext sc)
			: base(sinfo, sc)
		{
		}
		
		/// <summary>
		/// Instance
		/// </summary>
		public static SqlServerProviderSettings Instance
		{
			get
			{
                // Casts whatever ModuleSettings.GetInstance returns for this type; a result of any
                // other type makes the cast throw InvalidCastException.
                return (SqlServerProviderSettings)(ModuleSettings.GetInstance(typeof(SqlServerProviderSettings)));
			}
		}
	}

}
