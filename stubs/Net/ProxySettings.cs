// Stand-in for the maker's networking library (which can't be had); this is not the maker's code.
// It hands the work on to System.Net.Sockets.
using System;
using System.Net;

namespace Dalratra.Net
{
	/// <summary>
	/// Kind of proxy a socket goes through.
	/// </summary>
	public enum ProxyType
	{
		None=0,
		HttpConnect=1,
		Socks4=2,
		Socks4A=3,
		Socks5=4,
	}

	/// <summary>
	/// Authentication sent to an HTTP CONNECT proxy.
	/// </summary>
	public enum ProxyHttpConnectAuthMethod
	{
		Basic=0,
		Ntlm=1,
	}

	/// <summary>
	/// Proxy settings of an SSH connection; the SSH part (Connect) is in stubs/Ssh.
	/// </summary>
	public partial class ProxySettings:FtpCommand
	{
		internal ProxySettings()
		{
		}

		/// <summary>Kind of proxy.</summary>
		internal ProxyType ProxyType{get{return proxyType;}}
		/// <summary>Proxy host.</summary>
		internal string Host{get{return proxyHost;}}
		/// <summary>Proxy port.</summary>
		internal int Port{get{return proxyPort;}}
		/// <summary>Proxy credentials (may be null).</summary>
		internal NetworkCredential Credential{get{return credential;}}
	}

	/// <summary>
	/// A proxy: none, SOCKS4, SOCKS4A, SOCKS5 or HTTP CONNECT.
	/// </summary>
	public class WebProxyEx:ProxySettings
	{
		/// <summary>
		/// No proxy: sockets connect directly.
		/// </summary>
		public WebProxyEx()
		{
		}

		/// <summary>
		/// A proxy of the given type at host:port.
		/// </summary>
		public WebProxyEx(ProxyType type,ProxyHttpConnectAuthMethod method,string host,int port,NetworkCredential credential)
		{
			proxyType=type;
			authMethod=method;
			proxyHost=host;
			proxyPort=port;
			this.credential=credential;
		}

		/// <summary>
		/// Sets the local port range of the sockets this proxy makes.
		/// </summary>
		internal void SetPortRange(ConnectRequest range)
		{
			portRange=range;
		}

		/// <summary>
		/// Whether connections to host:port go around the proxy: only when there is no proxy (this
		/// proxy has no bypass list).
		/// </summary>
		public bool IsBypassed(string host,int port)
		{
			return proxyType==ProxyType.None;
		}
	}

	/// <summary>
	/// Why a proxy connection failed.
	/// </summary>
	public enum ProxySocketExceptionStatus
	{
		ConnectionFailed=0,
		ConnectionClosed=1,
		HostNotFound=2,
	}

	/// <summary>
	/// A proxy refused or broke the connection.
	/// </summary>
	public class ProxySocketException:Exception
	{
		private readonly ProxySocketExceptionStatus status;

		internal ProxySocketException(string message,ProxySocketExceptionStatus status):base(message)
		{
			this.status=status;
		}

		internal ProxySocketException(string message,Exception inner,ProxySocketExceptionStatus status):base(message,inner)
		{
			this.status=status;
		}

		/// <summary>Why the connection failed.</summary>
		public ProxySocketExceptionStatus Status
		{
			get{return status;}
		}
	}
}
