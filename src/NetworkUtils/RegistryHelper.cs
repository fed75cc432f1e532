using System;

using Microsoft.Win32;

namespace Quest.Toad.SqlServer.NetworkUtils
{
	/// <summary>
	/// Provides static methods to have access to the system registry.
	/// </summary>
	internal sealed class RegistryHelper
	{
		#region static methods

		/// <summary>
		/// Returns the value of specified value within the specified registry key.
		/// </summary>
		/// <param name="Key">Registry key.</param>
		/// <param name="ValueName">Value within the registry key whose value is to be retrieved.</param>
		/// <returns>Registry value.</returns>
		public static object GetValue(string Key, string ValueName)
		{
			// The key must be a full path such as "HKEY_LOCAL_MACHINE\Software\X"; the text before
			// the first backslash picks the hive and the rest is opened read-only.
			Microsoft.Win32.RegistryKey regKey =
				ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key));
			// A missing key or value is reported with an ApplicationException.
			if (regKey == null) throw new ApplicationException("Wrong registry key '" + Key + "'");
			if (regKey.ValueCount == 0) 
			{
				regKey.Close();
				throw new ApplicationException("Wrong value name '" + ValueName + "'");
			}
			// The value is always returned as a string, so DWORD and multi-string values come back
			// as their text form rather than their native type.
			object tmp = regKey.GetValue(ValueName);
			regKey.Close();
			if (tmp == null)
				throw new ApplicationException("Wrong value name '" + ValueName + "'");
			return tmp.ToString();
		}
		
		/// <summary>
		/// Sets the given value to the given value
		/// </summary>
		/// <param name="Key">Registry key</param>
		/// <param name="ValueName">Name of the value.</param>
		/// <param name="Value">Registry value</param>
		/// <param name="CreateKey">if <see langword="true"/> create key if not exists</param>
		public static void SetValue(string Key, string ValueName, object Value, bool CreateKey)
		{
      string baseKey = RegistryHelper.baseKey(Key);
			Microsoft.Win32.RegistryKey regBaseKey = ConvertStringToRegistryKey(baseKey);
			// The key is opened writable; without the true flag SetValue would throw on a
			// read-only handle.
			Microsoft.Win32.RegistryKey regKey = ConvertStringToRegistryKey(baseKey).OpenSubKey(subKey(Key), true);
			if (regKey == null)
			{
				// When CreateKey is false and the key is absent, that is reported as in GetValue.
				if (CreateKey)// создадим новый ключ
				{
					regBaseKey.CreateSubKey(subKey(Key)).Close();
					regBaseKey.Close();
					// The key is opened again after creation because the handle from CreateSubKey
					// is closed and the base handle was closed just above.
					regKey = ConvertStringToRegistryKey(baseKey).OpenSubKey(subKey(Key), true);
				}
				else
					throw new ApplicationException("Wrong registry key '" + Key + "'");
			}			
			
			regKey.SetValue(ValueName, Value);
			regKey.Close();
		}

    /// <summary>
    /// Sets the given value to the given value
    /// </summary>
    /// <param name="Key">Registry key</param>
    /// <param name="ValueName">Name of the value.</param>
    /// <param name="Value">Registry value</param>
    public static void SetValue(string Key, string ValueName, object Value)
    {
      SetValue(Key, ValueName, Value, false);
    }

		/// <summary>
		/// Creates the given registry key.
		/// </summary>
		/// <param name="Key">Registry key.</param>
		public static void CreateKey(string Key)
		{
			Microsoft.Win32.RegistryKey regBaseKey = ConvertStringToRegistryKey(baseKey(Key));
			regBaseKey.CreateSubKey(subKey(Key)).Close();
		}

		/// <summary>
		/// Deletes the given registry key.
		/// </summary>
		/// <param name="Key">Registry key.</param>
		/// <param name="IsDeleteSubTree"><see langword="true"/> to delete registry sub tree.</param>
		public static void DeleteKey(string Key, bool IsDeleteSubTree)
		{
			Microsoft.Win32.RegistryKey regBaseKey = ConvertStringToRegistryKey(baseKey(Key));
			// DeleteSubKey throws if the key still has subkeys, so IsDeleteSubTree must be true
			// for a non-empty key.
			if (IsDeleteSubTree)
				regBaseKey.DeleteSubKeyTree(subKey(Key));
			else
				regBaseKey.DeleteSubKey(subKey(Key));
			regBaseKey.Close();
		}

		/// <summary>
		/// Deletes the specified value within the specified registry key.
		/// </summary>
		/// <param name="Key">Registry key.</param>
		/// <param name="ValueName">Value within the registry key to be deleted.</param>
		public static void DeleteValue(string Key, string ValueName)
		{
			Microsoft.Win32.RegistryKey regKey = ConvertStringToRegistryKey(baseKey(Key)).
				OpenSubKey(subKey(Key), true);
			regKey.DeleteValue(ValueName);
			regKey.Close();
		}

        /// <summary>
        /// Deletes subKeys and values from the specified key, but does not delete the specified key.
        /// </summary>
        /// <param name="key"></param>
        public static void ClearKey(string key)
        {
            // удаляем все подключи
            string[] subKeys = RegistryHelper.GetSubKeyNames(key);
            // Subkeys are deleted before values; each name is appended to the parent path, so
            // "HKEY_CURRENT_USER\A" with child "B" deletes "HKEY_CURRENT_USER\A\B".
            foreach (string s in subKeys)
            {
                RegistryHelper.DeleteKey(key + '\\' + s, true);
            }

            // убиваем все поля
            string[] valueNames = RegistryHelper.GetValueNames(key);
            // Value names are read once up front, so deleting them inside the loop does not
            // disturb the enumeration.
            foreach (string s in valueNames)
            {
                RegistryHelper.DeleteValue(key, s);
            }

        }


        /// <summary>
        /// проверяет существование ключа
        /// </summary>
        /// <param name="Key">ключ</param>
        /// <returns>если ключ существует - <see langword="true"/></returns>
        public static bool KeyExists(string Key)
        {
            // A null result from OpenSubKey means the key is absent or cannot be opened; either
            // way the result is false.
            Microsoft.Win32.RegistryKey regKey =
                ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key), false);
            if (regKey != null)
            {
                regKey.Close();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Retrieves an array of strings that contains the names of the subkeys for the specified key.
        /// </summary>
        /// <param name="Key">Registry key.</param>
        /// <returns>An array of strings that contains the names of the subkeys.</returns>
        public static string[] GetSubKeyNames(string Key)
        {
            Microsoft.Win32.RegistryKey regKey =
                ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key), false);
            // There is no null check, so a missing key throws a NullReferenceException here rather
            // than returning an empty array.
            string[] tmp = regKey.GetSubKeyNames();
            regKey.Close();
            return tmp;
        }
        /// <summary>
        /// Retrieves an array of strings that contains all the value names for the specified key
        /// </summary>
        /// <param name="Key">Registry key.</param>
        /// <returns>An array of strings that contains all the value names for the specified key</returns>
        public static string[] GetValueNames(string Key)
        {
            Microsoft.Win32.RegistryKey regKey =
                ConvertStringToRegistryKey(baseKey(Key)).OpenSubKey(subKey(Key), false);
            string[] tmp = regKey.GetValueNames();
            regKey.Close();
            return tmp;
        }

        /// <summary>
        /// Splits the first part of the specified registry key.
        /// </summary>
        /// <param name="Key">Registry key</param>
        /// <returns>A first part of registry key.</returns>
        private static string baseKey(string Key)
		{
			// The index is taken from the untrimmed key, so leading spaces shift the cut; a key
			// without a backslash gives -1 and Substring throws.
			return Key.Trim().Substring(0, Key.IndexOf(@"\"));
		}

		/// <summary>
		/// Splits the last part of the specified registry key.
		/// </summary>
		/// <param name="Key">Registry key.</param>
		/// <returns>A last part of registry key.</returns>
		private static string subKey(string Key)
		{
			// Same split as baseKey; for "HKEY_USERS\S-1\Env" this returns "S-1\Env", everything
			// after the first backslash.
			string basekey = Key.Trim().Substring(0, Key.IndexOf(@"\"));
			return Key.Trim().Substring(basekey.Length+1);
		}

		/// <summary>
		/// Converts the given string to the <see cref="Microsoft.Win32.RegistryKey"/> class.
		/// </summary>
		/// <param name="BaseKey"><see cref="Microsoft.Win32.RegistryKey"/> class field name.</param>
		/// <returns><see cref="Microsoft.Win32.RegistryKey"/> class field.</returns>
		private static Microsoft.Win32.RegistryKey ConvertStringToRegistryKey(string BaseKey)
		{
			Microsoft.Win32.RegistryKey ret;
			// Hive names match case-insensitively; short forms such as "HKLM" are not accepted and
			// fall to the default branch.
			switch (BaseKey.ToUpper())
			{
				case ("HKEY_CLASSES_ROOT"):
					ret = Microsoft.Win32.Registry.ClassesRoot;
					break;
				case ("HKEY_CURRENT_CONFIG"):
					ret = Microsoft.Win32.Registry.CurrentConfig;
					break;
				case ("HKEY_CURRENT_USER"):
					ret = Microsoft.Win32.Registry.CurrentUser;
					break;
				case ("HKEY_DYN_DATA"):
					ret = Microsoft.Win32.Registry.DynData;
					break;
				case ("HKEY_LOCAL_MACHINE"):
					ret = Microsoft.Win32.Registry.LocalMachine;
					break;
				case ("HKEY_PERFORMANCE_DATA"):
					ret = Microsoft.Win32.Registry.PerformanceData;
					break;
				case ("HKEY_USERS"):
					ret = Microsoft.Win32.Registry.Users;
					break;
				default:
					throw new ApplicationException("Wrong base registry key.");					
			}
			return ret;
		}
		#endregion
	}
}
