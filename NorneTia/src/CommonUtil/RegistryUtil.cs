/*
 * Wraps values under HKEY_LOCAL_MACHINE: each method opens the given subkey, acts on one named
 * value or lists the value names, and disposes the key. Except for Write, which creates the
 * subkey, a missing subkey gives false or null, or is ignored, rather than throwing.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using NorneTia;

namespace CommonUtil
{
	public static class RegistryUtil
	{
		//指定した要素があるかどうか
		public static bool Exist(string subkey, string name)
		{
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(subkey))
			{
				// False when either the subkey or the named value is missing.
				if (rk?.GetValue(name) == null)
				{
					return false;
				}
			}
			return true;
		}

		//指定した要素の書き込み
		public static void Write(string subkey, string name, object val)
		{
			using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(subkey))
			{
				if (rk == null) { return; }

				rk.SetValue(name, val);
			}
		}

		//指定した要素の読み込み
		public static void Read(string subkey, string name, out object val)
		{
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(subkey))
			{
				// val is null when the subkey or the value is missing.
				val = rk?.GetValue(name);
			}
		}

		public static void Delete(string subkey, string name)
		{
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(subkey, true))
			{
				if (rk == null) { return; }

				// The key is opened writable above because deletion needs write access. This
				// DeleteValue overload throws when the value doesn't exist.
				rk.DeleteValue(name);
			}
		}

		public static void List(string subkey, out string[] keys)
		{
			using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(subkey))
			{
				keys = rk?.GetValueNames();
			}
		}
	}
}
