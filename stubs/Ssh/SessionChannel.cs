// Stand-in for the maker's SSH core library (not the maker's code): the network channel an SSH session
// runs over. SSH.NET 2025.1.0 opens the TCP connection of an SSH session itself (directly or through
// the proxy of ProxySettings), so this class carries the end point, proxy and timeout to it; used on
// its own, Send and Receive run over the proxy's plain socket (DataSocket, System.Net.Sockets).
using System;
using System.Net.Sockets;
using Dalratra.Net;
using Dalratra.SecureShell;
using Renci.SshNet;

namespace Dalratra.Proxy
{
	internal static class SshProxy
	{
		/// <summary>
		/// SSH.NET's proxy kind for a ProxyType: SOCKS4A goes as SOCKS4 (name resolved locally),
		/// HTTP CONNECT with basic authentication only.
		/// </summary>
		internal static ProxyTypes ToProxyTypes(ProxyType type)
		{
			switch (type)
			{
				case ProxyType.HttpConnect:
					return ProxyTypes.Http;
				case ProxyType.Socks4:
				case ProxyType.Socks4A:
					return ProxyTypes.Socks4;
				case ProxyType.Socks5:
					return ProxyTypes.Socks5;
				default:
					return ProxyTypes.None;
			}
		}
	}
}

namespace Dalratra.Net
{
	public partial class ProxySettings
	{
		/// <summary>
		/// Makes a channel, not yet connected, that goes through this proxy.
		/// </summary>
		internal new SessionChannel Connect()
		{
			return new SessionChannel(this);
		}
	}

	internal class SessionChannel
	{
		private readonly ProxySettings proxy;
		private string host;
		private int port;
		private int timeout = 60000;
		private DataSocket socket;

		internal SessionChannel(ProxySettings proxy)
		{
			this.proxy = proxy;
		}

		/// <summary>Milliseconds; Int32.MaxValue means no timeout.</summary>
		public int Timeout
		{
			get { return timeout; }
			set { timeout = value; }
		}

		internal string Host
		{
			get { return host; }
		}

		/// <summary>
		/// Sets the server the channel leads to. The connection is made by the SSH session (or by
		/// the first Send/Receive).
		/// </summary>
		public void Connect(string host, int port)
		{
			this.host = host;
			this.port = port;
		}

		/// <summary>
		/// SSH.NET's connection settings for this channel.
		/// </summary>
		internal ConnectionInfo CreateConnectionInfo(string userName, params AuthenticationMethod[] methods)
		{
			ProxyTypes type = Dalratra.Proxy.SshProxy.ToProxyTypes(proxy.ProxyType);
			if (type == ProxyTypes.None)
				return new ConnectionInfo(host, port, userName, methods);
			string proxyUser = proxy.Credential == null ? null : proxy.Credential.UserName;
			string proxyPassword = proxy.Credential == null ? null : proxy.Credential.Password;
			return new ConnectionInfo(host, port, userName, type, proxy.Host, proxy.Port, proxyUser, proxyPassword, methods);
		}

		public void Send(byte[] buffer, int offset, int count, SocketFlags flags)
		{
			GetSocket().Send(buffer, offset, count, flags);
		}

		/// <summary>
		/// Reads what has arrived (at least one byte), waiting up to Timeout; a closed connection
		/// throws.
		/// </summary>
		public int Receive(byte[] buffer, int offset, int count, SocketFlags flags)
		{
			DataSocket s = GetSocket();
			if (!s.Poll(timeout == int.MaxValue || timeout > int.MaxValue / 1000 ? -1 : timeout * 1000, SelectMode.SelectRead))
				throw new SshException("Timed out waiting for data from the server.", SshExceptionStatus.Timeout);
			int received = s.Receive(buffer, offset, count, flags);
			if (received == 0)
				throw new SshException("The server has closed the connection.", SshExceptionStatus.ConnectionClosed);
			return received;
		}

		public void Close()
		{
			DataSocket s = socket;
			socket = null;
			if (s != null)
				s.Close();
		}

		private DataSocket GetSocket()
		{
			if (socket == null)
			{
				DataSocket s = proxy.CreateSocket();
				IAsyncResult ar = s.BeginConnect(host, port, null, null);
				if (!ar.AsyncWaitHandle.WaitOne(timeout))
				{
					s.Close();
					throw new SshException("Connection timed out.", SshExceptionStatus.Timeout);
				}
				s.EndConnect(ar);
				socket = s;
			}
			return socket;
		}
	}
}
