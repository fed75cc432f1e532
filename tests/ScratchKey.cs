// Registry keys made for one test and removed after it.
using System;
using System.Linq;
using Microsoft.Win32;

namespace Tests
{
	/// <summary>Creates the key; disposing deletes the topmost key that did not exist before.</summary>
	internal sealed class ScratchKey : IDisposable
	{
		private readonly RegistryKey hive;
		private readonly string created;
		public readonly RegistryKey Key;

		public ScratchKey(RegistryKey hive, string path)
		{
			this.hive = hive;
			string[] parts = path.Split('\\');
			for (int i = 1; i <= parts.Length && created == null; i++)
			{
				string part = string.Join("\\", parts.Take(i));
				using (RegistryKey k = hive.OpenSubKey(part))
					if (k == null)
						created = part;
			}
			Key = hive.CreateSubKey(path);
		}

		public void Dispose()
		{
			Key.Close();
			if (created != null)
				hive.DeleteSubKeyTree(created);
		}
	}
}
