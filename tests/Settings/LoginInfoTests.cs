using System;
using System.Reflection;
using System.Windows.Forms;
using Dalratra.Net;
using Dalratra.Security;
using FtpSamples;
using Microsoft.Win32;
using Xunit;

namespace Dalratra.Tests.Settings
{
	public class LoginInfoTests
	{
		// The store is this process's Application.UserAppDataRegistry key; it is emptied before
		// and after so the test starts from a fresh store and leaves nothing behind.
		private static void ClearStore()
		{
			using (RegistryKey key = Application.UserAppDataRegistry)
			{
				foreach (string name in key.GetValueNames())
				{
					key.DeleteValue(name);
				}
			}
		}

		[Fact]
		public void FreshStoreGivesDefaultsAndSavedSettingsLoadBack()
		{
			ClearStore();
			try
			{
				LoginInfo fresh = LoginInfo.LoadConfig();
				Assert.Equal(21, fresh.FtpPort);
				Assert.Equal(1080, fresh.ProxyPort);
				Assert.True(fresh.PasvMode);
				Assert.False(fresh.ClearCommandChannel);
				Assert.Equal("*.*", fresh.SearchPattern);
				Assert.Equal(string.Empty, fresh.FtpServer);
				Assert.Equal(AppDomain.CurrentDomain.BaseDirectory, fresh.LocalFile);
				Assert.True(fresh.Tls && fresh.Ssl && fresh.Recursive && fresh.UploadEmptyDir);

				// Every value differs from its default, so a key read back under the wrong name
				// shows up as a mismatch.
				LoginInfo saved = new LoginInfo
				{
					FtpServer = "ftp.test", FtpPort = 2121, UserName = "user", Password = "pass",
					RemoteDir = "/up", LocalFile = "/tmp/file.txt", PasvMode = false, Encoding = 65001,
					SearchPattern = "*.txt", Recursive = false, UploadEmptyDir = false,
					ProxyServer = "proxy.test", ProxyPort = 8888, ProxyUser = "puser",
					ProxyPassword = "ppass", ProxyDomain = "dom", ProxyType = FtpProxyType.Socks5,
					ProxyMethod = FtpProxyHttpConnectAuthMethod.Ntlm, SecurityMode = SecurityMode.Implicit,
					Tls = false, Ssl = false, Suites = 3, Certificate = "cert", ClearCommandChannel = true,
				};
				saved.SaveConfig();
				LoginInfo loaded = LoginInfo.LoadConfig();

				foreach (PropertyInfo property in typeof(LoginInfo).GetProperties())
				{
					Assert.Equal(property.GetValue(saved, null), property.GetValue(loaded, null));
				}
			}
			finally
			{
				ClearStore();
			}
		}
	}
}
