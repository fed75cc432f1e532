using System;

namespace Quest.Toad.SqlServer.NetworkUtils
{
	/// <summary>
	/// An error met while enumerating servers or instances.
	/// </summary>
	public sealed class EnumErrorEventArgs : EventArgs
	{
		private readonly string m_message;

		public EnumErrorEventArgs(string message)
		{
			m_message = message;
		}

		public string Message
		{
			get { return m_message; }
		}
	}
}
