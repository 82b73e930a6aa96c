using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Dalratra.Net;

/// <summary>
/// Control connection of an FTP session.
/// </summary>
internal partial class FtpControlChannel:IDisposable
{
	/// <summary>
	/// Telnet interrupt and synch sequence followed by the ABOR command.
	/// </summary>
	private static readonly byte[] abortCommand=new byte[]{255,244,255,242,65,66,79,82,13,10};
	/// <summary>
	/// Whether the first server response was read.
	/// </summary>
	private bool firstResponseRead;
	/// <summary>
	/// Data received from the server.
	/// </summary>
	private readonly byte[] receiveBuffer=new byte[4096];
	/// <summary>
	/// Received text not yet split into lines.
	/// </summary>
	private string pendingData="";
	/// <summary>
	/// Text that ends a multi-line response.
	/// </summary>
	private string multilineTerminator;
	/// <summary>
	/// Whether the objects associated to this session are disposed.
	/// </summary>
	private bool disposed;
	/// <summary>
	/// FTP session.
	/// </summary>
	private readonly FtpFileSystem fileSystem=null;
	/// <summary>
	/// NOOP command.
	/// </summary>
	private static readonly byte[] noopCommand=(new byte[]{78,79,79,80,13,10});
	/// <summary>
	/// Position of the end of the first response line.
	/// </summary>
	private int firstLineEnd=0;
	/// <summary>
	/// Text of the response being read.
	/// </summary>
	private string responseText;
	/// <summary>
	/// Response being read.
	/// </summary>
	private readonly FtpResponse response=new FtpResponse();
	/// <summary>
	/// Whether the control connection is encrypted.
	/// If <c>false</c>, data is sent directly to the underlying socket.
	/// If <c>true</c>, data is sent through the security session.
	/// </summary>
	private bool secured;
	/// <summary>
	/// State of the response reading: 0 none, 1 first line read, 2 reading a multi-line response.
	/// </summary>
	private int readState=0;
	/// <summary>
	/// Security session of the control connection.
	/// </summary>
	private ChannelSession session;
	private DataSocket socket;
	/// <summary>
	/// Callback registered while a response handler is set.
	/// </summary>
	private CertificateCallback certificateCallback;
	/// <summary>
	/// Callback to the client application.
	/// </summary>
	private TransferBlockEventHandler responseHandler;
	/// <summary>
	/// Protection level of the security session.
	/// </summary>
	private ProtectionLevel protectionLevel=ProtectionLevel.Private;
	/// <summary>
	/// Creates a new control connection.
	/// </summary>
	/// <param name="ftp">FTP session.</param>
	/// <param name="factory">Factory that creates the socket, or null to use the session's proxy.</param>
	/// <param name="host">Remote host to connect.</param>
	/// <param name="port">Remote port to connect.</param>
	public FtpControlChannel(FtpFileSystem ftp,FtpCommand factory,string host,int port)
	{
		DataSocket newSocket;
		if(factory!=null)
			newSocket=factory.CreateSocket();
		else
			newSocket=ftp.connectionProxy.Connect(null);
		socket=newSocket;
		fileSystem=ftp;
		string server=ftp.connectionProxy.Server;
		int serverPort=ftp.connectionProxy.Port;
		// With Site, User and Open proxies the connection goes to the proxy server, which is later
		// told the real host. Every other type connects to host and port directly.
		switch(ftp.connectionProxy.ProxyType)
		{
			case FtpProxyType.Site:
			case FtpProxyType.User:
			case FtpProxyType.Open:
				break;
			default:
				server=host;
				serverPort=port;
				break;
		}
		ftp.RestartTimeout();
		IAsyncResult asyncResult=socket.BeginConnect(server,serverPort,null,null);
		try
		{
			// This polls every millisecond. WaitForOperationTimeout is what ends a connect that
			// never completes.
			WaitForCompletion(asyncResult);
			socket.EndConnect(asyncResult);
		}
		catch
		{
			// The socket is closed on any connect failure so it does not leak; the exception is
			// rethrown unchanged.
			socket.Close();
			throw;
		}
		fileSystem.TraceMessage(TraceEventType.Verbose,LogCategory.Info,"Connection established.");
	}
	/// <summary>
	/// Sends the ABOR command, preceded by the Telnet interrupt sequence if requested.
	/// </summary>
	/// <param name="urgent">Whether to send the Telnet interrupt sequence as urgent data.</param>
	public void AbortTransfer(bool urgent)
	{
		if(secured)
		{
			// Over TLS only the six bytes from offset 4 are sent, encrypted. The first four bytes
			// are left out because out-of-band data cannot go through the security session.
			session.SendEncrypted(abortCommand,4,6,SocketFlags.None);
			return;
		}
		if(urgent)
			socket.Send(abortCommand,0,4,SocketFlags.OutOfBand);
		socket.Send(abortCommand,4,6,SocketFlags.None);
	}
	/// <summary>
	/// Passes data of the security session to the client application.
	/// </summary>
	/// <param name="sender">Sender.</param>
	/// <param name="source">Received data.</param>
	private void OnCertificateRequest(object sender,ByteSource source)
	{
		TransferBlockEventHandler handler=responseHandler;
		if(handler==null) return;
		byte[] data=source.GetData();
		ContextualTransferBlock block;
		if(data==null)
			block=new ContextualTransferBlock(SslMode.Explicit,source);
		else
			block=new ContextualTransferBlock(SslMode.Explicit,source,data);
		handler(fileSystem,block);
	}
	/// <summary>
	/// Closes the control connection.
	/// </summary>
	public void Dispose()
	{
		// This is safe to call more than once. When secured, closing the session also closes the
		// socket, so the socket is not closed a second time.
		if(disposed) return;
		if(secured)
		{
			session.Close();
			disposed=true;
			secured=false;
			GC.SuppressFinalize(this);
			return;
		}
		socket.Close();
		disposed=true;
		GC.SuppressFinalize(this);
	}
	/// <summary>
	/// Removes encryption from the control connection.
	/// </summary>
	public void UnsecureConnection()
	{
		fileSystem.TraceMessage(TraceEventType.Verbose,LogCategory.Info,"Unsecuring the connection...");
		secured=false;
		// The timeout must be set before Unsecure, because that exchange with the server can
		// block.
		session.SetTimeout(fileSystem.Timeout);
		session.Unsecure();
		session=null;
		fileSystem.TraceMessage(TraceEventType.Verbose,LogCategory.Info,"Connection unsecured.");
	}
	/// <summary>
	/// Reads and logs all data that is already waiting on the control connection.
	/// </summary>
	public void ProcessIncomingData()
	{
		while(true)
		{
			// The 1 µs poll only drains data that has already arrived. The loop stops as soon as
			// the socket has nothing readable.
			int count=ReceiveData(receiveBuffer,1);
			if(count==0) return;
			fileSystem.LogResponse(fileSystem.GetEncoding().GetString(receiveBuffer,0,count));
		}
	}
	/// <summary>
	/// Returns a copy of the current response.
	/// </summary>
	public FtpResponse GetResponse()
	{
		return response.Clone();
	}
	/// <summary>
	/// Whether data from the server is available.
	/// </summary>
	/// <param name="timeout">Time to wait, in microseconds.</param>
	public bool HasDataAvailable(int timeout)
	{
		// Text already buffered but not yet split counts as available, even when the socket itself
		// has nothing to read.
		if(pendingData.Length<=0)
		{
			return PollReadable(timeout);
		}
		return true;
	}
	/// <summary>
	/// Sends a NOOP command to the server.
	/// </summary>
	public void SendNoOp()
	{
		if(secured)
		{
			session.SendEncrypted(noopCommand,0,6,SocketFlags.None);
			return;
		}
		socket.Send(noopCommand,0,6,SocketFlags.None);
	}
	/// <summary>
	/// Whether the connection can be read within the given time.
	/// </summary>
	/// <param name="timeout">Time to wait, in microseconds.</param>
	public bool PollReadable(int timeout)
	{
		DataSocket target=socket;
		if(secured)
			target=session;
		return target.Poll(timeout,SelectMode.SelectRead);
	}
	/// <summary>
	/// Reads a response from the server.
	/// </summary>
	/// <returns>The response, or null if the server did not respond.</returns>
	public FtpResponse ReadResponse()
	{
		// readState persists across calls. If ReadLine gives up partway through a multi-line
		// reply, the next call resumes with the text already gathered instead of starting over.
		if(readState==0)
		{
			responseText="";
			firstLineEnd=0;
			multilineTerminator=null;
			response.Reset();
		}
		while(true)
		{
			if(!ReadLine(ref responseText))
				return null;
			if(readState==1)
			{
				firstLineEnd=responseText.IndexOf("\r\n");
				// The first line needs at least a 3-digit code plus a separator before the CRLF.
				// For example, "220 Ready\r\n" gives firstLineEnd 9, while "22\r\n" is rejected.
				if(firstLineEnd<4)
					throw new FtpException(string.Format("Invalid FTP response ({0}).","B"+firstLineEnd),FtpExceptionStatus.InvalidResponse);
				// The SSH banner check runs only on the very first reply of the connection.
				if(firstResponseRead==false)
				{
					firstResponseRead=true;
					if(responseText.StartsWith("SSH-"))
						throw new FtpException("You are trying to connect to an SSH server that is not supported by BelroRo. Please use" +
							" DalratraSftp or DalratraSshShellTelnet instead. It is available at http://www.vendor.example/sftp.aspx",
							FtpExceptionStatus.InvalidResponse);
				}
				response.ParseResponse(responseText,firstLineEnd);
				// A space after the code means a single-line reply. A dash means more lines
				// follow. Anything else is rejected.
				char separator=responseText[3];
				if(separator==' ')
				{
					readState=0;
					return response.Clone();
				}
				if(separator!='-')
					throw new FtpException(string.Format("Invalid FTP response ({0}).","A"),FtpExceptionStatus.InvalidResponse);
				// For code 211 the terminator is "\r\n211 ". Searching from firstLineEnd keeps the
				// first line from matching its own code.
				multilineTerminator="\r\n"+response.Code+" ";
				readState=2;
			}
			if(readState==2)
			{
				int end=responseText.IndexOf(multilineTerminator,firstLineEnd);
				if(end>=0)
				{
					readState=0;
					// end+2 points past the CRLF, at the start of the closing line.
					response.SetRawResponse(responseText,end+2);
					return response.Clone();
				}
			}
		}
	}
	/// <summary>
	/// Reads one line from the server and appends it to the given text.
	/// </summary>
	/// <param name="text">Text the line is appended to.</param>
	/// <returns>Whether a line was read.</returns>
	private bool ReadLine(ref string text)
	{
		while(true)
		{
			if(pendingData.Length>0)
			{
				int index=pendingData.IndexOf("\n");
				if(index>=0)
				{
					string line;
					// A bare LF is accepted as well as CRLF, and every stored line is normalized
					// to end in CRLF. This keeps the IndexOf("\r\n") checks in ReadResponse valid.
					if(index==0)
						line="";
					else if(pendingData[index-1]=='\r')
						line=pendingData.Substring(0,index-1);
					else
						line=pendingData.Substring(0,index);
					fileSystem.LogResponse(line);
					text=text+line+"\r\n";
					pendingData=pendingData.Substring(index+1);
					// The first line read for a fresh reply moves the state to 1, so ReadResponse
					// parses the code exactly once.
					if(readState==0)
						readState=1;
					return true;
				}
			}
			// Each poll waits 1000000 µs (1 second). If nothing arrives in that time, the read
			// ends with null rather than an exception.
			int count=ReceiveData(receiveBuffer,1000000);
			if(count==0)
			{
				fileSystem.TraceMessage(TraceEventType.Transfer,LogCategory.Info,"No response from the server.");
				return false;
			}
			pendingData+=fileSystem.GetEncoding().GetString(receiveBuffer,0,count);
			// Buffered unsplit text is capped at 65536 characters, so a server that never sends a
			// newline cannot grow it without bound.
			if(pendingData.Length>65536)
				throw new FtpException("Invalid FTP response. Response is too long.",FtpExceptionStatus.InvalidResponse);
		}
	}
	/// <summary>
	/// Receives data from the server into the receive buffer.
	/// </summary>
	/// <param name="buffer">Buffer.</param>
	/// <param name="timeout">Time to wait, in microseconds.</param>
	/// <returns>Number of bytes received, or 0 if no data arrived in time.</returns>
	private int ReceiveData(byte[] buffer,int timeout)
	{
		if(!PollReadable(timeout))
			return 0;
		int count;
		if(secured)
			count=session.Receive(receiveBuffer);
		else
			count=socket.Receive(receiveBuffer,0,receiveBuffer.Length,SocketFlags.None);
		// Zero bytes after a successful poll means the server closed the connection, as opposed to
		// a timeout, which returns 0 before the receive is attempted.
		if(count==0)
			throw new FtpException("The connection has been closed by the server.",FtpExceptionStatus.ConnectionClosed);
		return count;
	}
	/// <summary>
	/// Discards the response being read.
	/// </summary>
	public void ResetResponse()
	{
		readState=0;
		response.Reset();
	}
	/// <summary>
	/// Sets the protection level and the callback to the client application.
	/// </summary>
	/// <param name="level">Protection level.</param>
	/// <param name="handler">Callback to the client application.</param>
	public void ConfigureSecurity(ProtectionLevel level,TransferBlockEventHandler handler)
	{
		responseHandler=handler;
		protectionLevel=level;
		// The level and handler are stored even when not secured, so that EnableTls applies them
		// once the session exists.
		if(secured==false) return;
		if(certificateCallback!=null)
		{
			if(handler!=null)
			{
				session.SetProtectionLevel(level);
				return;
			}
			certificateCallback=null;
			session.CertificateRequested=null;
			session.SetProtectionLevel(ProtectionLevel.Unspecified);
		}
		else if(handler!=null)
		{
			certificateCallback=new CertificateCallback(OnCertificateRequest);
			// The session tells of a certificate request through the callback.
			session.CertificateRequested=delegate(string host){certificateCallback(session,new ByteSource(0,host,session));};
			session.SetProtectionLevel(level);
		}
	}
	/// <summary>
	/// Secures the control connection.
	/// </summary>
	/// <param name="settings">Security settings.</param>
	public void EnableTls(ClientCertificate settings)
	{
		fileSystem.TraceMessage(TraceEventType.Verbose,LogCategory.Info,"Securing the connection...");
		session=new ChannelSession(socket);
		// secured must be true before ConfigureSecurity, or that call returns early without
		// touching the new session.
		secured=true;
		ConfigureSecurity(protectionLevel,responseHandler);
		session.Certificate=settings;
		session.SetTimeout(fileSystem.Timeout);
		try
		{
			session.Authenticate();
		}
		catch
		{
			// On a failed handshake, secured is cleared so later sends do not go through the
			// closed session.
			secured=false;
			session.Close();
			throw;
		}
		fileSystem.TraceMessage(TraceEventType.Verbose,LogCategory.Info,"Connection secured.");
	}
	/// <summary>
	/// Waits until the asynchronous operation completes, checking the session's timeout meanwhile.
	/// </summary>
	/// <param name="asyncResult">Asynchronous result.</param>
	private void WaitForCompletion(IAsyncResult asyncResult)
	{
		while(true)
		{
			if(asyncResult.IsCompleted) break;
			fileSystem.WaitForOperationTimeout();
			Thread.Sleep(1);
		}
	}
	/// <summary>
	/// Sends data to the server.
	/// </summary>
	/// <param name="data">Data to send.</param>
	public void SendBytes(byte[] data)
	{
		// Stale data waiting on the connection is drained and logged before sending, so it is not
		// mistaken for the reply to this command.
		if(fileSystem.capabilities.RequiresDrain())
			ProcessIncomingData();
		if(secured==false)
		{
			socket.Send(data,0,data.Length,SocketFlags.None);
			fileSystem.TraceBytes(TraceEventType.Transfer,LogCategory.Info,"Writing data: ",data,0,data.Length);
			return;
		}
		session.Send(data);
		fileSystem.TraceBytes(TraceEventType.Transfer,LogCategory.Info,"Writing data: ",data,0,data.Length);
	}
	/// <summary>
	/// Socket of the control connection.
	/// </summary>
	public DataSocket ControlSocket
	{
		get{return socket;}
	}
	/// <summary>
	/// Remote endpoint of the control connection.
	/// </summary>
	public EndPoint RemoteEndPoint
	{
		get{return socket.RemoteEndPoint;}
	}
	/// <summary>
	/// Local endpoint of the control connection.
	/// </summary>
	public EndPoint LocalEndPoint
	{
		get{return socket.LocalEndPoint;}
	}
	/// <summary>
	/// Security session of the control connection.
	/// </summary>
	public ChannelSession Session
	{
		get{return session;}
	}
}
