/*
 * Keeps wizard-wide static state: one images container, built lazily and shared by every caller,
 * and two read-only option flags that start as false and have no setters.
 */
using System;
using Quest.Toad.SqlServer.ImportRegisteredServersWizard.Controls;

namespace Quest.Toad.SqlServer.ImportRegisteredServersWizard
{
	internal sealed class Settings
	{
		#region Images

		private static ImagesContainer s_imagesContainer = null;
		public static ImagesContainer Images
		{
			get
			{
				// The first read builds the container, and every later read returns that same
				// instance.
				if (s_imagesContainer == null)
				{
					s_imagesContainer = new ImagesContainer();
				}
				return s_imagesContainer;
			}
		}

		#endregion Images

		#region Options

		#region Flags

		private static bool allowMoveGroups = false;
		public static bool AllowMoveGroups
		{
			get
			{
				return allowMoveGroups;
			}
		}
		
		private static bool loadSubgroups = false;
		public static bool LoadSubgroups
		{
			get
			{
				return loadSubgroups;
			}
		}

		#endregion Flags

		#endregion Options
	}
}
