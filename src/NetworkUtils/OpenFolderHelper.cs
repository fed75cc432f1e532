using System.Collections.Specialized;
using System.Data.SqlClient;

namespace Quest.Toad.SqlServer.NetworkUtils
{
	/// <summary>
	/// This class provides a few methods with server folders.
	/// </summary>
    internal sealed class OpenFolderHelper
    {
        private ConnectParams m_connParam;

        public ConnectParams ConnParam
        {
            get { return m_connParam; }
            set { m_connParam = value; }
        }

		/// <summary>
		/// Class constructor.
		/// </summary>
        internal OpenFolderHelper( ConnectParams connParam )
        {
            m_connParam = connParam;
        }

        /// <summary>
        /// This private class constructor doesn't allow default system constructors requires.
        /// </summary>
        private OpenFolderHelper()
        {
        }

		/// <summary>
		/// This method gets all folders in the specified disk
		/// </summary>
		/// <param name="diskName">A disk name</param>
		/// <returns>Folders name list</returns>
		public StringCollection GetFolders( string diskName )
		{
			// The depth argument 1 lists only immediate children, and the second 1 includes files,
			// which is why rows are filtered on the file column.
			string procName = "EXECUTE master.dbo.xp_dirtree @diskName, 1, 1";
			StringCollection folders = new StringCollection();

			// The connection and reader are closed on every path, an exception included.
			using( SqlConnection conn = new SqlConnection( m_connParam.GetConnectionString() ) )
			{
				SqlCommand cmd = new SqlCommand( procName, conn );
				// A null disk name is sent as an empty string, so the parameter value is never DBNull.
				cmd.Parameters.AddWithValue( "@diskName", diskName ?? string.Empty );
				conn.Open();
				using( SqlDataReader reader = cmd.ExecuteReader() )
				{
					while( reader.Read() )
					{
						// xp_dirtree marks folders with 0 in the file column; files are skipped.
						if( reader["file"].ToString() == "0" )
						{
							folders.Add( reader["subdirectory"].ToString() );
						}
					}
				}
			}
			return folders;
		}
		
		/// <summary>
		/// Returns all disks from the server
		/// </summary>
		/// <returns>A list of disks</returns>
		public StringCollection GetDisks()
		{
			StringCollection disks = new StringCollection();
			using( SqlConnection conn = new SqlConnection( m_connParam.GetConnectionString() ) )
			{
				// Argument 2 limits xp_availablemedia to fixed disks; each row's name column holds a
				// drive root.
				SqlCommand cmd = new SqlCommand( "exec xp_availablemedia 2", conn );
				conn.Open();
				using( SqlDataReader reader = cmd.ExecuteReader() )
				{
					while( reader.Read() )
					{
						disks.Add( reader["name"].ToString() );
					}
				}
			}
			return disks;
		}
    }
}
