/*
 * Keeps one set of FTP connection settings (server, login, transfer options, proxy and TLS/SSL
 * choices) and writes them to or reads them back from a key/value store through Util. SaveConfig
 * writes each setting under a fixed string key. The static LoadConfig builds a fresh instance by
 * reading those same keys, each with a fallback value. The key names in the two methods must match
 * exactly, or a saved value is never read back and its fallback is used instead.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Dalratra.Net;

namespace FtpSamples
{
	public class LoginInfo
	{
		private string _server;
		public string FtpServer { get { return _server; } set { _server = value; } }

		private int _port;
		public int FtpPort { get { return _port; } set { _port = value; } }

		private string _username;
		public string UserName { get { return _username; } set { _username = value; } }

		private string _password;
		public string Password { get { return _password; } set { _password = value; } }

		private string _remoteDir;
		public string RemoteDir { get { return _remoteDir; } set { _remoteDir = value; } }

		private string _localFile;
		public string LocalFile { get { return _localFile; } set { _localFile = value; } }

		private bool _pasvMode;
		public bool PasvMode { get { return _pasvMode; } set { _pasvMode = value; } }

		private int _encoding;
		/// <summary>
		/// Kept as a plain integer code, saved as is and loaded with a fallback of 0.
		/// </summary>
		public int Encoding { get { return _encoding; } set { _encoding = value; } }

		private string _searchPattern;
		public string SearchPattern { get { return _searchPattern; } set { _searchPattern = value; } }

		private bool _recursive;
		public bool Recursive { get { return _recursive; } set { _recursive = value; } }

		private bool _uploadEmptyDir;
		public bool UploadEmptyDir { get { return _uploadEmptyDir; } set { _uploadEmptyDir = value; } }

		// proxy
		private string _proxyServer;
		public string ProxyServer { get { return _proxyServer; } set { _proxyServer = value; } }

		private int _proxyPort;
		public int ProxyPort { get { return _proxyPort; } set { _proxyPort = value; } }

		private string _proxyUser;
		public string ProxyUser { get { return _proxyUser; } set { _proxyUser = value; } }

		private string _proxyPassword;
		public string ProxyPassword { get { return _proxyPassword; } set { _proxyPassword = value; } }

		private string _proxyDomain;
		public string ProxyDomain { get { return _proxyDomain; } set { _proxyDomain = value; } }

		/// <summary>
		/// The enum properties here and below are saved as ints and cast back from ints in
		/// LoadConfig.
		/// </summary>
		private FtpProxyType _proxyType;
		public FtpProxyType ProxyType { get { return _proxyType; } set { _proxyType = value; } }

		private FtpProxyHttpConnectAuthMethod _proxyMethod;
		public FtpProxyHttpConnectAuthMethod ProxyMethod { get { return _proxyMethod; } set { _proxyMethod = value; } }

		private SecurityMode _securityMode;
		public SecurityMode SecurityMode { get { return _securityMode; } set { _securityMode = value; } }

		private bool _tls;
		public bool Tls { get { return _tls; } set { _tls = value; } }

		private bool _ssl;
		public bool Ssl { get { return _ssl; } set { _ssl = value; } }

		private int _suites;
		public int Suites { get { return _suites; } set { _suites = value; } }

		private string _certificate;
		public string Certificate { get { return _certificate; } set { _certificate = value; } }

		private bool _ccc;
		public bool ClearCommandChannel { get { return _ccc; } set { _ccc = value; } }

		/// <summary>
		/// Several keys differ from the property names: PASVMode, Security, TLS, SSL and CCC.
		/// Renaming a key here without also renaming it in LoadConfig loses that setting on the
		/// next load. Bools are passed as bool, and enums are cast to int so LoadConfig can cast
		/// them back.
		/// </summary>
		public void SaveConfig()
		{
			Util.SaveProperty("FtpServer", FtpServer);
			Util.SaveProperty("FtpPort", FtpPort);
			Util.SaveProperty("UserName", UserName);
			Util.SaveProperty("Password", Password);
			Util.SaveProperty("RemoteDir", RemoteDir);
			Util.SaveProperty("LocalFile", LocalFile); 
			Util.SaveProperty("PASVMode", PasvMode);
			Util.SaveProperty("Encoding", Encoding);
			Util.SaveProperty("ProxyServer", ProxyServer);
			Util.SaveProperty("ProxyPort", ProxyPort);
			Util.SaveProperty("ProxyUser", ProxyUser);
			Util.SaveProperty("ProxyPassword", ProxyPassword);
			Util.SaveProperty("ProxyDomain", ProxyDomain);
			Util.SaveProperty("ProxyType", (int)ProxyType);
			Util.SaveProperty("ProxyMethod", (int)ProxyMethod);
			Util.SaveProperty("Certificate", Certificate);
			Util.SaveProperty("Security", (int)SecurityMode);
			Util.SaveProperty("TLS", Tls);
			Util.SaveProperty("SSL", Ssl);
			Util.SaveProperty("Suites", Suites);
			Util.SaveProperty("CCC", ClearCommandChannel);
			// These three read the backing fields directly; the accessors are plain, so they give
			// the same values as the properties.
			Util.SaveProperty("SearchPattern", _searchPattern);
			Util.SaveProperty("Recursive", _recursive);
			Util.SaveProperty("UploadEmptyDir", _uploadEmptyDir);
		}

		/// <summary>
		/// Each Util call receives the key and a fallback value. Strings are cast straight to
		/// string, ints come through GetIntProperty, and bools are rebuilt from text.
		/// </summary>
		public static LoginInfo LoadConfig()
		{
			LoginInfo config = new LoginInfo();
			config.FtpServer = (string)Util.GetProperty("FtpServer", string.Empty);
			// The FTP port falls back to FtpFileSystem.DefaultPort, while the proxy port further
			// down falls back to 1080.
			config.FtpPort = Util.GetIntProperty("FtpPort", FtpFileSystem.DefaultPort);
			config.UserName = (string)Util.GetProperty("UserName", string.Empty);
			config.Password = (string)Util.GetProperty("Password", string.Empty);
			config.RemoteDir = (string)Util.GetProperty("RemoteDir", string.Empty);
			// With no saved value, the local path starts at the application's base directory.
			config.LocalFile = (string)Util.GetProperty("LocalFile", AppDomain.CurrentDomain.BaseDirectory);
			// The stored value is turned to text and compared with "True". bool.ToString gives
			// "True" or "False", so a saved true round-trips, but any other text, such as
			// lowercase "true", loads as false. The "True" fallback turns PASV mode on when
			// nothing is stored.
			config.PasvMode = Util.GetProperty("PASVMode", "True").ToString() == "True";
			config.Encoding = Util.GetIntProperty("Encoding", 0);
			config.ProxyServer = (string)Util.GetProperty("ProxyServer", string.Empty);
			config.ProxyPort = Util.GetIntProperty("ProxyPort", 1080);
			config.ProxyUser = (string)Util.GetProperty("ProxyUser", string.Empty);
			config.ProxyPassword = (string)Util.GetProperty("ProxyPassword", string.Empty);
			config.ProxyDomain = (string)Util.GetProperty("ProxyDomain", string.Empty);
			// Casting an int to an enum does not check it, so a stored number with no matching
			// member still loads without error.
			config.ProxyType = (FtpProxyType)Util.GetIntProperty("ProxyType", 0);
			config.ProxyMethod = (FtpProxyHttpConnectAuthMethod)Util.GetIntProperty("ProxyMethod", 0);
			config.Certificate = (string)Util.GetProperty("Certificate", string.Empty);
			config.SecurityMode = (SecurityMode)Util.GetIntProperty("Security", 0);
			config.Tls = Util.GetProperty("TLS", "True").ToString() == "True";
			config.Ssl = Util.GetProperty("SSL", "True").ToString() == "True";
			config.Suites = Util.GetIntProperty("Suites", 0);
			// Unlike the other flags, this one falls back to "False", so it stays off unless it
			// has been saved as true.
			config.ClearCommandChannel = Util.GetProperty("CCC", "False").ToString() == "True";
			// With no saved value the pattern falls back to "*.*".
			config.SearchPattern = (string)Util.GetProperty("SearchPattern", "*.*");
			config.Recursive = Util.GetProperty("Recursive", "True").ToString() == "True";
			config.UploadEmptyDir = Util.GetProperty("UploadEmptyDir", "True").ToString() == "True";
			return config;
		}
	}
}
