// Stand-in for the maker's networking library (which can't be had); this is not the maker's code.
// It hands the work on to System.Net.Sockets.
using System;
using System.Net;

using Dalratra.Net;

/// <summary>
/// Socket factory: makes sockets that connect directly or through a SOCKS4/4A/5 or HTTP CONNECT proxy.
/// </summary>
public class FtpCommand
{
	internal ProxyType proxyType=ProxyType.None;
	internal ProxyHttpConnectAuthMethod authMethod=ProxyHttpConnectAuthMethod.Basic;
	internal string proxyHost;
	internal int proxyPort;
	internal NetworkCredential credential;
	/// <summary>
	/// Local port range of the sockets made (null: any port).
	/// </summary>
	internal ConnectRequest portRange;

	internal FtpCommand()
	{
	}

	/// <summary>
	/// Makes a socket, not yet connected, that goes through this proxy.
	/// </summary>
	internal DataSocket Connect()
	{
		return new DataSocket(this);
	}

	/// <summary>
	/// Makes a socket, not yet connected, that goes through this proxy.
	/// </summary>
	internal DataSocket CreateSocket()
	{
		return new DataSocket(this);
	}

	/// <summary>
	/// Describes the proxy, for the connection log.
	/// </summary>
	public override string ToString()
	{
		if(proxyType==ProxyType.None)
			return "None";
		return string.Format("{0} {1}:{2}",proxyType,proxyHost,proxyPort);
	}
}
