using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FtpSamples
{
	/// <summary>
	/// Keeps settings as values of the application's per-user registry key
	/// (Application.UserAppDataRegistry).
	/// </summary>
	internal static class Util
	{
		/// <summary>
		/// Stores the value under the name; a null value removes the name, so loading gives the
		/// default again.
		/// </summary>
		public static void SaveProperty(string name, object value)
		{
			using (RegistryKey key = Application.UserAppDataRegistry)
			{
				if (value == null)
				{
					key.DeleteValue(name, false);
				}
				else
				{
					key.SetValue(name, value);
				}
			}
		}

		/// <summary>
		/// Returns the stored value, or defaultValue when the name is not stored.
		/// </summary>
		public static object GetProperty(string name, object defaultValue)
		{
			using (RegistryKey key = Application.UserAppDataRegistry)
			{
				return key.GetValue(name, defaultValue);
			}
		}

		public static int GetIntProperty(string name, int defaultValue)
		{
			return Convert.ToInt32(GetProperty(name, defaultValue));
		}
	}
}
