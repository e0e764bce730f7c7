/*
 * Reports the .NET Framework and OS versions as strings, returning "Unknown" when reading either
 * throws. The framework version is the highest four-part version among Active Setup registry
 * components whose default value contains ".NET Framework".
 */
using System;
using Microsoft.Win32;

namespace TORLAFEN.API
{
	class SystemInfo
	{
		public static string FrameworkVersion
		{
			get
			{
				try
				{
					return GetHighestVersion();
				}
				catch
				{
					return "Unknown";
				}
			}
		}

		public static string OSVersion
		{
			get
			{
				try
				{
					return GetOSVersion();
				}
				catch
				{
					return "Unknown";
				}
			}
		}

		private static string GetHighestVersion()
		{
			RegistryKey componentsKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Active Setup\Installed Components");
			string[] subKeyNames = componentsKey.GetSubKeyNames();
			int[] verValues = null;
			foreach (string subKeyName in subKeyNames)
			{
				RegistryKey subKey = componentsKey.OpenSubKey(subKeyName);
				string name = (string)subKey.GetValue(null);

				if (name == null || name.IndexOf(".NET Framework") < 0)
					continue;

				string ver = (string)subKey.GetValue("Version");

				if (string.IsNullOrEmpty(ver))
					continue;

				// The registry value is comma-separated, e.g. "2,0,50727,42" becomes
				// [2,0,50727,42] and is later joined as "2.0.50727.42". A non-numeric part throws,
				// which FrameworkVersion turns into "Unknown".
				int[] vs = Array.ConvertAll(ver.Split(new char[] { ',' }), int.Parse);

				// Install values that don't have the full four-part format are
				// essentially invalid and are ignored.
				if (vs.Length < 4)
				{
					continue;
				}

				if (verValues == null)
					verValues = vs;
				else
				{
					if (IsNewVersionHigher(vs, verValues))
						verValues = vs;
				}
			}

			// If no component qualified, verValues is still null, so ConvertAll throws and the
			// caller reports "Unknown".
			return string.Join(".", Array.ConvertAll(verValues, i => i.ToString()));
		}

		private static string GetOSVersion()
		{
			string servicePack;
			try
			{
				// Shortens "Service Pack 1" to "SP1". If this throws, the unmodified ServicePack
				// value is used.
				servicePack = (Environment.OSVersion.ServicePack.Replace("Service Pack ", "SP"));
			}
			catch
			{
				servicePack = Environment.OSVersion.ServicePack; // could be Vista, but mono does not support SP-strings like "Service Pack 1".
			}
			return String.Format("{0} {1}", Environment.OSVersion.Version, servicePack);
		}

		/// <summary>
		/// The first differing part decides, e.g. [4,0,1,0] beats [3,5,9,9]; when one array is a
		/// prefix of the other, the longer one wins.
		/// </summary>
		private static bool IsNewVersionHigher(int[] newVersion, int[] current)
		{
			for (int ix = 0; ix < newVersion.Length && ix < current.Length; ix++)
				if (newVersion[ix] != current[ix])
					return newVersion[ix] > current[ix];
			return (newVersion.Length > current.Length);
		}
	}
}
