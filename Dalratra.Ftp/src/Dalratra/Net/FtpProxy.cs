/*
 * Holds FTP proxy settings (kind, HTTP CONNECT auth method, server, port, credentials) and exposes
 * them as an IWebProxy by rebuilding an inner WebProxy's address from those settings. Connect maps
 * the settings onto the lower-level ProxyType and ProxyHttpConnectAuthMethod and hands a
 * WebProxyEx, used as an FtpCommand, the job of opening a DataSocket. IsBypassed rewrites the
 * inner proxy's Address before every check, so GetProxy depends on IsBypassed having run first.
 * The bypass list and local-bypass flag live only in the inner WebProxy. ISerializable support
 * writes and reads the same named keys.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Collections;

namespace Dalratra.Net
{
	[Serializable]
	public class FtpProxy : IWebProxy, ISerializable
	{
		FtpProxyType proxyType;
		FtpProxyHttpConnectAuthMethod authenticationMethod = FtpProxyHttpConnectAuthMethod.Basic;
		NetworkCredential credentials;
		string host;
		int port = 21;
		/// <summary>
		/// Keeps the bypass list and BypassProxyOnLocal. Its Address is not a stored setting:
		/// SetWebProxyAddress overwrites it on each IsBypassed call.
		/// </summary>
		readonly WebProxy webProxy = new WebProxy();

		public FtpProxy() { }

		/// <summary>
		/// Deserialization constructor. A null "userName" entry, which GetObjectData writes when
		/// there are no credentials, leaves credentials null. Fields are assigned directly, so the
		/// range checks in the property setters are not applied here.
		/// </summary>
		public FtpProxy(SerializationInfo info, StreamingContext context)
		{
			string userName = info.GetString("userName");
			if (userName != null)
			{
				credentials = new NetworkCredential(userName, info.GetString("password"), info.GetString("domain"));
			}
			proxyType = (FtpProxyType)info.GetValue("type", typeof(FtpProxyType));
			authenticationMethod = (FtpProxyHttpConnectAuthMethod)info.GetValue("authentication", typeof(FtpProxyHttpConnectAuthMethod));
			host = info.GetString("host");
			port = info.GetInt32("port");
			webProxy = (WebProxy)info.GetValue("proxy", typeof(WebProxy));
		}

		public FtpProxy(FtpProxyType proxyType, string host, int port) : this()
		{
			ProxyType = proxyType;
			Server = host;
			Port = port;
		}

		public FtpProxy(FtpProxyType proxyType, string host, int port, NetworkCredential credentials) : this()
		{
			ProxyType = proxyType;
			Server = host;
			Port = port;
			Credentials = credentials;
		}

		public FtpProxy(FtpProxyType proxyType, string host, int port, string username) : this()
		{
			ProxyType = proxyType;
			Server = host;
			Port = port;
			// Only a user name is given, so the password is stored as an empty string.
			Credentials = new NetworkCredential(username, "");
		}

		public FtpProxy(FtpProxyType proxyType, string host, int port, bool bypassOnLocal, NetworkCredential credentials)
			: this()
		{
			ProxyType = proxyType;
			Server = host;
			Port = port;
			BypassProxyOnLocal = bypassOnLocal;
			Credentials = credentials;
		}

		public FtpProxy(FtpProxyType proxyType, FtpProxyHttpConnectAuthMethod authenticationMethod, string host, int port, bool bypassOnLocal, NetworkCredential credentials)
			: this()
		{
			ProxyType = proxyType;
			AuthenticationMethod = authenticationMethod;
			Server = host;
			Port = port;
			BypassProxyOnLocal = bypassOnLocal;
			Credentials = credentials;
		}

		public FtpProxy(FtpProxyType proxyType, string host, int port, bool bypassOnLocal, string[] bypassList, NetworkCredential credentials)
			: this()
		{
			ProxyType = proxyType;
			Server = host;
			Port = port;
			BypassProxyOnLocal = bypassOnLocal;
			BypassList = bypassList;
			Credentials = credentials;
		}

		/// <summary>
		/// Copies through the property setters. The clone shares the same NetworkCredential object,
		/// so setting UserName, Password or Domain on either instance changes both.
		/// </summary>
		internal FtpProxy Clone()
		{
			FtpProxy proxy = new FtpProxy();
			proxy.ProxyType = this.ProxyType;
			proxy.AuthenticationMethod = AuthenticationMethod;
			proxy.Server = Server;
			proxy.Port = Port;
			proxy.BypassProxyOnLocal = BypassProxyOnLocal;
			proxy.BypassList = BypassList;
			proxy.Credentials = Credentials;
			return proxy;
		}

		internal DataSocket Connect(ConnectRequest portRange)
		{
			// Site, User, Open and any unlisted kind are not handled by the switch, so they leave
			// type as None and connect without a proxy.
			Dalratra.Net.ProxyType type = Dalratra.Net.ProxyType.None;

			switch (proxyType)
			{
				case FtpProxyType.None:
					type = Dalratra.Net.ProxyType.None;
					break;
				case FtpProxyType.HttpConnect:
					type = Dalratra.Net.ProxyType.HttpConnect;
					break;
				case FtpProxyType.Socks4:
					type = Dalratra.Net.ProxyType.Socks4;
					break;
				case FtpProxyType.Socks4A:
					type = Dalratra.Net.ProxyType.Socks4A;
					break;
				case FtpProxyType.Socks5:
					type = Dalratra.Net.ProxyType.Socks5;
					break;
			}

			string username = null;
			string password = null;
			string domain = null;
			// Credentials are forwarded only for a real proxy kind. Otherwise the
			// NetworkCredential built below has null user name, password and domain.
			if (type != Dalratra.Net.ProxyType.None && credentials != null)
			{
				username = credentials.UserName;
				password = credentials.Password;
				domain = credentials.Domain;
			}

			ProxyHttpConnectAuthMethod authMethod = ProxyHttpConnectAuthMethod.Basic;
			// Any auth method other than Ntlm is sent as Basic.
			if (authenticationMethod == FtpProxyHttpConnectAuthMethod.Ntlm)
			{
				authMethod = ProxyHttpConnectAuthMethod.Ntlm;
			}

			WebProxyEx internalProxy = new WebProxyEx(type, authMethod, host, port, new NetworkCredential(username, password, domain));
			// The ConnectRequest is applied to the proxy before connecting, so the socket opened
			// below uses that port range.
			internalProxy.SetPortRange(portRange);
			FtpCommand command = internalProxy;
			return command.Connect();
		}

		/// <summary>
		/// The key names must match those read by the serialization constructor. A null "userName"
		/// is the marker for "no credentials", and in that case password and domain are not
		/// written.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (credentials != null)
			{
				info.AddValue("userName", credentials.UserName);
				info.AddValue("password", credentials.Password);
				info.AddValue("domain", credentials.Domain);
			}
			else
			{
				info.AddValue("userName", null);
			}

			info.AddValue("type", proxyType);
			info.AddValue("authentication", authenticationMethod);
			info.AddValue("host", host);
			info.AddValue("port", port);
			info.AddValue("proxy", webProxy);
		}

		/// <summary>
		/// Returns the destination itself when it is bypassed, which includes kind None. Otherwise
		/// it returns the address that IsBypassed has just rebuilt.
		/// </summary>
		public Uri GetProxy(Uri destination)
		{
			if (destination == null)
				throw new ArgumentNullException("destination");

			if (IsBypassed(destination))
				return destination;

			return webProxy.Address;
		}

		public bool IsBypassed(Uri host)
		{
			if (host == null)
				throw new ArgumentNullException("host");

			SetWebProxyAddress();

			// A null Address means kind None, so every host is treated as bypassed.
			if (webProxy.Address == null)
				return true;

			// When both the proxy and the target are loopback, only the BypassProxyOnLocal flag
			// decides. The inner WebProxy's own bypass check is not consulted in that case.
			if (webProxy.Address.IsLoopback && host.IsLoopback)
				return webProxy.BypassProxyOnLocal;

			return webProxy.IsBypassed(host);
		}

		public bool IsBypassed(string hostName, int port)
		{
			System.Net.IPEndPoint addr = HostNameValidator.ExtractIPAddress(hostName, port);
			Uri address;
			if (addr == null)
			{
				//Could not extract ip address. Try the hostname.
				address = new Uri("ftp://" + hostName + ":" + port);
			}
			else
			{
				if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					address = new Uri("ftp://" + hostName + ":" + port);
				}
				else
				{
					address = new Uri("ftp://[" + hostName + "]:" + port);
				}
			}

			return IsBypassed(address);
		}

		void SetWebProxyAddress()
		{
			string protocol = null;

			switch (proxyType)
			{
				case FtpProxyType.None:
					webProxy.Address = null;
					return;
				case FtpProxyType.HttpConnect:
					protocol = "http";
					break;
				case FtpProxyType.Socks4:
					protocol = "socks4";
					break;
				case FtpProxyType.Socks4A:
					protocol = "socks4a";
					break;
				case FtpProxyType.Socks5:
					protocol = "socks5";
					break;
				default:
					protocol = "ftp";
					break;
			}

			System.Net.IPEndPoint addr = HostNameValidator.ExtractIPAddress(this.host, port);

			if (addr == null || addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
			{
				webProxy.Address = new Uri(protocol + "://" + host + ":" + port);
				return;
			}

			webProxy.Address = new Uri(protocol + "://[" + host + "]:" + port);
		}

		/// <summary>
		/// Kind None returns "NONE" without host or port. Every other kind is formatted as "NAME
		/// host:port", for example Socks4 on host "proxy" port 1080 gives "SOCKS4 proxy:1080".
		/// </summary>
		public override string ToString()
		{
			string strTypeName = null;
			switch (proxyType)
			{
				case FtpProxyType.None:
					return "NONE";
				case FtpProxyType.HttpConnect:
					strTypeName = "HTTP CONNECT";
					break;
				case FtpProxyType.Site:
					strTypeName = "FTP SITE";
					break;
				case FtpProxyType.Socks4A:
					strTypeName = "SOCKS4A";
					break;
				case FtpProxyType.Socks4:
					strTypeName = "SOCKS4";
					break;
				case FtpProxyType.Socks5:
					strTypeName = "SOCKS5";
					break;
				case FtpProxyType.User:
					strTypeName = "FTP USER";
					break;
				case FtpProxyType.Open:
					strTypeName = "FTP OPEN";
					break;
				default:
					strTypeName = "UNKNOWN";
					break;
			}

			return string.Format("{0} {1}:{2}", strTypeName, host, port);
		}

		public FtpProxyHttpConnectAuthMethod AuthenticationMethod
		{
			get { return authenticationMethod; }
			set
			{
				// Enum.IsDefined rejects integers cast to the enum that match none of its named
				// values.
				if (!Enum.IsDefined(typeof(FtpProxyHttpConnectAuthMethod), value))
					throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");

				authenticationMethod = value;
			}
		}

		public ArrayList BypassArrayList
		{
			get { return webProxy.BypassArrayList; }
		}

		public string[] BypassList
		{
			get { return webProxy.BypassList; }
			set
			{
				// Null is rejected, but an empty array is accepted.
				if (value == null)
					throw new ArgumentNullException("value");

				webProxy.BypassList = value;
			}
		}

		public bool BypassProxyOnLocal
		{
			get { return webProxy.BypassProxyOnLocal; }
			set { webProxy.BypassProxyOnLocal = value; }
		}

		public ICredentials Credentials
		{
			get { return credentials; }
			set
			{
				// Only NetworkCredential or null is accepted, because Connect and GetObjectData
				// read its UserName, Password and Domain directly.
				if (value == null || value is NetworkCredential)
				{
					credentials = (NetworkCredential)value;
				}
				else
				{
					throw new NotSupportedException("Unsupported credential type.");
				}
			}
		}

		public string Server
		{
			get { return host; }
			set { host = value; }
		}

		public string Password
		{
			get
			{
				if (credentials == null) return null;
				return credentials.Password;
			}
			set
			{
				// The first write to Password, UserName or Domain creates an empty
				// NetworkCredential. After that, credentials is non-null and Connect forwards them
				// for proxy kinds other than None.
				if (credentials == null) credentials = new NetworkCredential();
				credentials.Password = value;
			}
		}

		public int Port
		{
			get { return port; }
			set
			{
				// Accepts ports 1 to 65535. The field starts at 21.
				if (value < 1 || value > 65535)
					throw new ArgumentOutOfRangeException("value", value, "Port is out of range of valid values.");
				port = value;
			}
		}

		public FtpProxyType ProxyType
		{
			get { return proxyType; }
			set
			{
				if (!Enum.IsDefined(typeof(FtpProxyType), value))
					throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
				proxyType = value;
			}
		}

		public string UserName
		{
			get
			{
				if (credentials == null) return null;
				return credentials.UserName;
			}
			set
			{
				if (credentials == null) credentials = new NetworkCredential();
				credentials.UserName = value;
			}
		}

		public string Domain
		{
			get
			{
				if (credentials == null) return null;
				return credentials.Domain;
			}
			set
			{
				if (credentials == null) credentials = new NetworkCredential();
				credentials.Domain = value;
			}
		}
	}
}
