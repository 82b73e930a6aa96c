// Stand-in for the maker's networking library (which can't be had); this is not the maker's code.
// It hands the work on to System.Net.Sockets (plain TCP; proxies through ProxyProtocol).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using Dalratra.Net;

/// <summary>
/// State of a socket.
/// </summary>
internal enum ConnectionState
{
	Idle=0,
	Connecting=1,
	Connected=2,
	Closed=3,
}

/// <summary>
/// TCP socket that connects directly or through a proxy, and listens for one incoming connection
/// (directly, or through a SOCKS proxy's BIND).
/// </summary>
internal class DataSocket
{
	/// <summary>The socket; null until connecting or listening, and after an accept through a proxy.</summary>
	protected Socket socket;
	/// <summary>The proxy, or null for direct connections.</summary>
	private readonly FtpCommand proxy;
	private readonly ConnectRequest portRange;
	/// <summary>The far end of a connection made through a proxy.</summary>
	private EndPoint target;
	private ConnectionState state=ConnectionState.Idle;

	/// <summary>
	/// A socket, not yet connected, for the given socket factory's proxy and port range.
	/// </summary>
	internal DataSocket(FtpCommand factory)
	{
		if(factory.proxyType!=ProxyType.None)
			proxy=factory;
		portRange=factory.portRange;
	}

	private DataSocket(Socket connected,EndPoint target)
	{
		socket=connected;
		this.target=target;
		state=ConnectionState.Connected;
	}

	/// <summary>
	/// A socket over the same connection as <paramref name="inner"/>.
	/// </summary>
	protected DataSocket(DataSocket inner)
	{
		socket=inner.socket;
		proxy=inner.proxy;
		portRange=inner.portRange;
		target=inner.target;
		state=inner.state;
	}

	public IAsyncResult BeginConnect(string host,int port,AsyncCallback callback,object asyncState)
	{
		return Run(delegate{Connect(host,port);return null;},callback,asyncState);
	}

	public IAsyncResult BeginConnect(EndPoint remoteEP,AsyncCallback callback,object asyncState)
	{
		IPEndPoint ip=remoteEP as IPEndPoint;
		if(ip!=null)
			return BeginConnect(ip.Address.ToString(),ip.Port,callback,asyncState);
		DnsEndPoint dns=(DnsEndPoint)remoteEP;
		return BeginConnect(dns.Host,dns.Port,callback,asyncState);
	}

	public void EndConnect(IAsyncResult asyncResult)
	{
		End(asyncResult);
	}

	/// <summary>
	/// Starts listening for one connection from the host that <paramref name="controlSocket"/> is
	/// connected to: on the control connection's local address, or through the proxy.
	/// </summary>
	public IAsyncResult BeginListen(DataSocket controlSocket,AsyncCallback callback,object asyncState)
	{
		return Run(delegate{return Listen(controlSocket);},callback,asyncState);
	}

	/// <summary>
	/// The endpoint the remote host must connect to.
	/// </summary>
	public EndPoint EndListen(IAsyncResult asyncResult)
	{
		return (EndPoint)End(asyncResult);
	}

	public IAsyncResult BeginAccept(AsyncCallback callback,object asyncState)
	{
		return Run(delegate{return Accept();},callback,asyncState);
	}

	/// <summary>
	/// The accepted connection. Through a proxy, it takes this socket's connection over.
	/// </summary>
	public DataSocket EndAccept(IAsyncResult asyncResult)
	{
		return (DataSocket)End(asyncResult);
	}

	public virtual void Close()
	{
		state=ConnectionState.Closed;
		if(socket!=null)
			socket.Close();
	}

	/// <summary>
	/// Connected, or not: a connection the peer has closed is no longer connected.
	/// </summary>
	public ConnectionState State
	{
		get
		{
			// Readable with nothing to read means the peer has closed the connection.
			if(state==ConnectionState.Connected && socket!=null && socket.Poll(0,SelectMode.SelectRead) && socket.Available==0)
				state=ConnectionState.Closed;
			return state;
		}
	}

	/// <summary>
	/// 1 while connected, 0 once the connection is closed (by either side).
	/// </summary>
	public int GetState()
	{
		return State==ConnectionState.Connected ? 1 : 0;
	}

	public EndPoint LocalEndPoint
	{
		get{return socket.LocalEndPoint;}
	}

	/// <summary>
	/// The far end; through a proxy, the host the proxy connected to.
	/// </summary>
	public EndPoint RemoteEndPoint
	{
		get{return target ?? socket.RemoteEndPoint;}
	}

	public virtual bool Poll(int microSeconds,SelectMode mode)
	{
		return socket.Poll(microSeconds,mode);
	}

	public virtual int Receive(byte[] buffer,int offset,int count,SocketFlags flags)
	{
		return socket.Receive(buffer,offset,count,flags);
	}

	public virtual void Send(byte[] buffer,int offset,int count,SocketFlags flags)
	{
		while(count>0)
		{
			int sent=socket.Send(buffer,offset,count,flags);
			offset+=sent;
			count-=sent;
		}
	}

	public void Shutdown(SocketShutdown how)
	{
		socket.Shutdown(how);
	}

	public IAsyncResult BeginSend(byte[] buffer,int offset,int count,SocketFlags flags,AsyncCallback callback,object asyncState)
	{
		return socket.BeginSend(buffer,offset,count,flags,callback,asyncState);
	}

	public void EndSend(IAsyncResult asyncResult)
	{
		socket.EndSend(asyncResult);
	}

	private void Connect(string host,int port)
	{
		state=ConnectionState.Connecting;
		if(proxy==null)
		{
			ConnectDirect(Dns.GetHostAddresses(host),port,portRange);
		}
		else
		{
			ConnectProxy();
			ProxyProtocol.Request(socket,proxy,host,port,false);
			IPAddress address;
			target=IPAddress.TryParse(host,out address) ? (EndPoint)new IPEndPoint(address,port) : new DnsEndPoint(host,port);
		}
		state=ConnectionState.Connected;
	}

	private EndPoint Listen(DataSocket controlSocket)
	{
		state=ConnectionState.Connecting;
		if(proxy==null)
		{
			IPAddress local=((IPEndPoint)controlSocket.LocalEndPoint).Address;
			socket=new Socket(local.AddressFamily,SocketType.Stream,ProtocolType.Tcp);
			ConnectRequest.Bind(portRange,socket,local);
			socket.Listen(1);
			return socket.LocalEndPoint;
		}
		// SOCKS BIND: the proxy listens for a connection from the server the control socket goes to.
		EndPoint server=controlSocket.RemoteEndPoint;
		IPEndPoint serverIP=server as IPEndPoint;
		DnsEndPoint serverName=server as DnsEndPoint;
		ConnectProxy();
		IPEndPoint bound=serverIP!=null
			? ProxyProtocol.Request(socket,proxy,serverIP.Address.ToString(),serverIP.Port,true)
			: ProxyProtocol.Request(socket,proxy,serverName.Host,serverName.Port,true);
		// A proxy that answers 0.0.0.0 listens on the address it was reached at.
		if(bound==null || bound.Address.Equals(IPAddress.Any) || bound.Address.Equals(IPAddress.IPv6Any))
			bound=new IPEndPoint(((IPEndPoint)socket.RemoteEndPoint).Address,bound==null ? 0 : bound.Port);
		return bound;
	}

	private DataSocket Accept()
	{
		if(proxy==null)
			return new DataSocket(socket.Accept(),null);
		IPEndPoint from=ProxyProtocol.BindReply(socket,proxy);
		Socket connection=socket;
		socket=null;
		state=ConnectionState.Closed;
		return new DataSocket(connection,from);
	}

	private void ConnectProxy()
	{
		IPAddress[] addresses;
		try
		{
			addresses=Dns.GetHostAddresses(proxy.proxyHost);
		}
		catch(SocketException ex)
		{
			throw new ProxySocketException("Proxy host not found: "+proxy.proxyHost,ex,ProxySocketExceptionStatus.HostNotFound);
		}
		try
		{
			ConnectDirect(addresses,proxy.proxyPort,null);
		}
		catch(SocketException ex)
		{
			throw new ProxySocketException(string.Format("Cannot connect to the proxy {0}:{1}. {2}",proxy.proxyHost,proxy.proxyPort,ex.Message),ex,ProxySocketExceptionStatus.ConnectionFailed);
		}
	}

	/// <summary>
	/// Connects to the first address that answers.
	/// </summary>
	private void ConnectDirect(IPAddress[] addresses,int port,ConnectRequest range)
	{
		SocketException last=null;
		foreach(IPAddress address in addresses)
		{
			socket=new Socket(address.AddressFamily,SocketType.Stream,ProtocolType.Tcp);
			try
			{
				if(range!=null && range!=ConnectRequest.Empty)
					ConnectRequest.Bind(range,socket,address.AddressFamily==AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any);
				socket.Connect(address,port);
				return;
			}
			catch(SocketException ex)
			{
				socket.Close();
				last=ex;
			}
		}
		throw last ?? new SocketException((int)SocketError.HostNotFound);
	}

	private static IAsyncResult Run(Func<object> work,AsyncCallback callback,object asyncState)
	{
		Task<object> task=Task.Factory.StartNew(delegate(object s){return work();},asyncState,CancellationToken.None,TaskCreationOptions.LongRunning,TaskScheduler.Default);
		if(callback!=null)
			task.ContinueWith(delegate(Task<object> t){callback(t);});
		return task;
	}

	private static object End(IAsyncResult asyncResult)
	{
		return ((Task<object>)asyncResult).GetAwaiter().GetResult();
	}
}
