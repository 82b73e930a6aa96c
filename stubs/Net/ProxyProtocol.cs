// Stand-in for the maker's networking library (which can't be had); this is not the maker's code.
// It hands the work on to System.Net.Sockets: the SOCKS4, SOCKS4A, SOCKS5 (RFC 1928/1929) and
// HTTP CONNECT handshakes on a socket already connected to the proxy.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

using Dalratra.Net;

/// <summary>
/// Proxy handshakes.
/// </summary>
internal static class ProxyProtocol
{
	/// <summary>
	/// Asks the proxy to connect to host:port (or, with <paramref name="bind"/>, to listen for a
	/// connection from host) and reads its (first) reply.
	/// </summary>
	/// <returns>The address the proxy reports: for BIND, where it listens; may be null.</returns>
	internal static IPEndPoint Request(Socket socket,FtpCommand proxy,string host,int port,bool bind)
	{
		switch(proxy.proxyType)
		{
			case ProxyType.HttpConnect:
				if(bind)
					throw new ProxySocketException("An HTTP CONNECT proxy cannot accept incoming connections.",ProxySocketExceptionStatus.ConnectionFailed);
				HttpConnect(socket,proxy,host,port);
				return null;
			case ProxyType.Socks4:
			case ProxyType.Socks4A:
				Socks4Request(socket,proxy,host,port,bind);
				return Socks4Reply(socket);
			case ProxyType.Socks5:
				Socks5Greeting(socket,proxy);
				Socks5Request(socket,host,port,bind);
				return Socks5Reply(socket);
			default:
				throw new ArgumentOutOfRangeException("proxy",proxy.proxyType,"Unknown proxy type.");
		}
	}

	/// <summary>
	/// Reads the second reply of a SOCKS BIND, which comes when the remote host has connected.
	/// </summary>
	internal static IPEndPoint BindReply(Socket socket,FtpCommand proxy)
	{
		if(proxy.proxyType==ProxyType.Socks5)
			return Socks5Reply(socket);
		return Socks4Reply(socket);
	}

	private static string UserName(FtpCommand proxy)
	{
		return proxy.credential==null ? "" : proxy.credential.UserName ?? "";
	}

	private static string Password(FtpCommand proxy)
	{
		return proxy.credential==null ? "" : proxy.credential.Password ?? "";
	}

	private static void Socks4Request(Socket socket,FtpCommand proxy,string host,int port,bool bind)
	{
		MemoryStream request=new MemoryStream();
		request.WriteByte(4);
		request.WriteByte((byte)(bind ? 2 : 1));
		request.WriteByte((byte)(port>>8));
		request.WriteByte((byte)port);
		IPAddress address;
		bool literal=IPAddress.TryParse(host,out address) && address.AddressFamily==AddressFamily.InterNetwork;
		// SOCKS4A: the address 0.0.0.1 tells the proxy to resolve the name sent after the user id.
		bool remoteName=!literal && proxy.proxyType==ProxyType.Socks4A;
		if(remoteName)
			address=new IPAddress(new byte[]{0,0,0,1});
		else if(!literal)
			address=ResolveIPv4(host);
		request.Write(address.GetAddressBytes(),0,4);
		WriteString(request,UserName(proxy));
		request.WriteByte(0);
		if(remoteName)
		{
			WriteString(request,host);
			request.WriteByte(0);
		}
		SendAll(socket,request.ToArray());
	}

	private static IPEndPoint Socks4Reply(Socket socket)
	{
		byte[] reply=ReadExact(socket,8);
		if(reply[1]!=90)
			throw new ProxySocketException(string.Format("The SOCKS4 proxy refused the request (code {0}).",reply[1]),ProxySocketExceptionStatus.ConnectionFailed);
		byte[] address=new byte[4];
		Array.Copy(reply,4,address,0,4);
		return new IPEndPoint(new IPAddress(address),reply[2]<<8|reply[3]);
	}

	private static void Socks5Greeting(Socket socket,FtpCommand proxy)
	{
		string user=UserName(proxy);
		bool withPassword=user.Length>0;
		SendAll(socket,withPassword ? new byte[]{5,2,0,2} : new byte[]{5,1,0});
		byte[] reply=ReadExact(socket,2);
		if(reply[0]!=5)
			throw new ProxySocketException("The proxy does not speak SOCKS5.",ProxySocketExceptionStatus.ConnectionFailed);
		if(reply[1]==0)
			return;
		if(reply[1]!=2 || !withPassword)
			throw new ProxySocketException("The SOCKS5 proxy accepts none of the offered authentication methods.",ProxySocketExceptionStatus.ConnectionFailed);
		// RFC 1929 user name and password.
		MemoryStream request=new MemoryStream();
		request.WriteByte(1);
		byte[] name=Encoding.UTF8.GetBytes(user);
		byte[] password=Encoding.UTF8.GetBytes(Password(proxy));
		request.WriteByte((byte)name.Length);
		request.Write(name,0,name.Length);
		request.WriteByte((byte)password.Length);
		request.Write(password,0,password.Length);
		SendAll(socket,request.ToArray());
		reply=ReadExact(socket,2);
		if(reply[1]!=0)
			throw new ProxySocketException("The SOCKS5 proxy rejected the user name or password.",ProxySocketExceptionStatus.ConnectionFailed);
	}

	private static void Socks5Request(Socket socket,string host,int port,bool bind)
	{
		MemoryStream request=new MemoryStream();
		request.WriteByte(5);
		request.WriteByte((byte)(bind ? 2 : 1));
		request.WriteByte(0);
		IPAddress address;
		if(IPAddress.TryParse(host,out address))
		{
			byte[] bytes=address.GetAddressBytes();
			request.WriteByte((byte)(bytes.Length==4 ? 1 : 4));
			request.Write(bytes,0,bytes.Length);
		}
		else
		{
			byte[] name=Encoding.ASCII.GetBytes(host);
			request.WriteByte(3);
			request.WriteByte((byte)name.Length);
			request.Write(name,0,name.Length);
		}
		request.WriteByte((byte)(port>>8));
		request.WriteByte((byte)port);
		SendAll(socket,request.ToArray());
	}

	private static IPEndPoint Socks5Reply(Socket socket)
	{
		byte[] header=ReadExact(socket,4);
		if(header[1]!=0)
		{
			// 4: host unreachable, which is how proxies report a name they cannot resolve.
			ProxySocketExceptionStatus status=header[1]==4 ? ProxySocketExceptionStatus.HostNotFound : ProxySocketExceptionStatus.ConnectionFailed;
			throw new ProxySocketException(string.Format("The SOCKS5 proxy refused the request (code {0}).",header[1]),status);
		}
		IPAddress address=null;
		switch(header[3])
		{
			case 1:
				address=new IPAddress(ReadExact(socket,4));
				break;
			case 4:
				address=new IPAddress(ReadExact(socket,16));
				break;
			case 3:
				ReadExact(socket,ReadExact(socket,1)[0]);
				break;
			default:
				throw new ProxySocketException("Invalid SOCKS5 reply.",ProxySocketExceptionStatus.ConnectionFailed);
		}
		byte[] port=ReadExact(socket,2);
		return address==null ? null : new IPEndPoint(address,port[0]<<8|port[1]);
	}

	private static void HttpConnect(Socket socket,FtpCommand proxy,string host,int port)
	{
		IPAddress address;
		string target=(IPAddress.TryParse(host,out address) && address.AddressFamily==AddressFamily.InterNetworkV6 ? "["+host+"]" : host)+":"+port;
		StringBuilder request=new StringBuilder();
		request.Append("CONNECT ").Append(target).Append(" HTTP/1.1\r\n");
		request.Append("Host: ").Append(target).Append("\r\n");
		string user=UserName(proxy);
		if(user.Length>0 && proxy.authMethod==ProxyHttpConnectAuthMethod.Basic)
		{
			string token=Convert.ToBase64String(Encoding.UTF8.GetBytes(user+":"+Password(proxy)));
			request.Append("Proxy-Authorization: Basic ").Append(token).Append("\r\n");
		}
		request.Append("\r\n");
		SendAll(socket,Encoding.ASCII.GetBytes(request.ToString()));

		// The reply head is read byte by byte so that nothing after it is taken from the socket.
		StringBuilder head=new StringBuilder();
		while(!head.ToString().EndsWith("\r\n\r\n"))
		{
			if(head.Length>65536)
				throw new ProxySocketException("Invalid HTTP proxy reply.",ProxySocketExceptionStatus.ConnectionFailed);
			head.Append((char)ReadExact(socket,1)[0]);
		}
		string statusLine=head.ToString(0,head.ToString().IndexOf("\r\n"));
		string[] parts=statusLine.Split(' ');
		int code;
		if(parts.Length<2 || !parts[0].StartsWith("HTTP/") || !int.TryParse(parts[1],out code))
			throw new ProxySocketException("Invalid HTTP proxy reply: "+statusLine,ProxySocketExceptionStatus.ConnectionFailed);
		// 407 asks for proxy credentials; some proxies answer 401 to wrong ones.
		if(code==407 || code==401)
		{
			string message=proxy.authMethod==ProxyHttpConnectAuthMethod.Ntlm
				? "The HTTP proxy requires authentication; NTLM is not available in this build."
				: "The HTTP proxy requires authentication: "+statusLine;
			throw new ProxySocketException(message,ProxySocketExceptionStatus.ConnectionFailed);
		}
		if(code<200 || code>299)
			throw new ProxySocketException("The HTTP proxy refused the connection: "+statusLine,ProxySocketExceptionStatus.ConnectionFailed);
	}

	/// <summary>
	/// The first IPv4 address of host (SOCKS4 carries IPv4 addresses only).
	/// </summary>
	private static IPAddress ResolveIPv4(string host)
	{
		try
		{
			foreach(IPAddress address in Dns.GetHostAddresses(host))
				if(address.AddressFamily==AddressFamily.InterNetwork)
					return address;
		}
		catch(SocketException ex)
		{
			throw new ProxySocketException("Host not found: "+host,ex,ProxySocketExceptionStatus.HostNotFound);
		}
		throw new ProxySocketException("Host has no IPv4 address: "+host,ProxySocketExceptionStatus.HostNotFound);
	}

	private static void WriteString(MemoryStream stream,string text)
	{
		byte[] bytes=Encoding.ASCII.GetBytes(text);
		stream.Write(bytes,0,bytes.Length);
	}

	private static void SendAll(Socket socket,byte[] data)
	{
		int offset=0;
		while(offset<data.Length)
			offset+=socket.Send(data,offset,data.Length-offset,SocketFlags.None);
	}

	private static byte[] ReadExact(Socket socket,int count)
	{
		byte[] buffer=new byte[count];
		int offset=0;
		while(offset<count)
		{
			int received=socket.Receive(buffer,offset,count-offset,SocketFlags.None);
			if(received==0)
				throw new ProxySocketException("The proxy closed the connection.",ProxySocketExceptionStatus.ConnectionClosed);
			offset+=received;
		}
		return buffer;
	}
}
