namespace Quest.Toad.SqlServer.Common
{
	/// <summary>
	/// Class for constants strings
	/// </summary>
	public static class ConstantStrings
	{
		/// <summary>
		/// Trigger event column query: triggerID
		/// </summary>
		public static readonly string SqlTrlColumnName_Id = "Id";

		/// <summary>
		/// Trigger event column query: triggerParentId
		/// </summary>
		public static readonly string SqlTrlColumnName_ParentId = "ParentId";

		/// <summary>
		/// Trigger event column query: TriggerNodeId
		/// </summary>
		public static readonly string SqlTrlColumnName_NodeId = "NodeId";

		/// <summary>
		/// Trigger event column query: triggerName
		/// </summary>
		public static readonly string SqlTrlColumnName_Name = "Name";

		/// <summary>
		/// Trigger event column query: triggerServerName
		/// </summary>
		public static readonly string SqlTrlColumnName_ServerName = "ServerName";

		/// <summary>
		/// Trigger event column query: triggerDescription
		/// </summary>
		public static readonly string SqlTrlColumnName_Description = "Description";
	}
}
