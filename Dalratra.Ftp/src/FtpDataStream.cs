using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Net;

using Dalratra.Net;
using Dalratra.IO;

/// <summary>
/// Base class for data streams.
/// </summary>
internal abstract partial class FtpDataStream:Stream
{
	/// <summary>
	/// Length of the transfer buffer.
	/// </summary>
	protected const int BufferSize=16384;
	/// <summary>
	/// Transfer buffer.
	/// </summary>
	protected byte[] transferBuffer;
	/// <summary>
	/// Command that started the transfer.
	/// </summary>
	protected string command;
	/// <summary>
	/// Whether the data connection is closed.
	/// </summary>
	protected bool isClosed;
	/// <summary>
	/// FTP session.
	/// </summary>
	protected FtpFileSystem fileSystem;
	/// <summary>
	/// Tick count used to find out how long the data connection has been open.
	/// </summary>
	protected int connectStartTick;
	/// <summary>
	/// Whether the transferred data is protected.
	/// </summary>
	protected bool dataSecured;
	/// <summary>
	/// Remote path of the transfer.
	/// </summary>
	protected string remotePath;
	/// <summary>
	/// Response given by the server after the transfer is completed.
	/// </summary>
	protected FtpResponse finalResponse;
	/// <summary>
	/// Security associated with the connection.
	/// </summary>
	protected ChannelSession secureChannel;
	protected DataSocket dataSocket;
	/// <summary>
	/// Total length of the data being transferred.
	/// </summary>
	protected long totalLength;
	/// <summary>
	/// Information about the secured data connection.
	/// </summary>
	private string connectionInfo;
	/// <summary>
	/// Offset from the beginning of the file where the file transfer starts.
	/// </summary>
	protected long startOffset;
	/// <summary>
	/// Transfer mode (stream, blocks).
	/// </summary>
	protected FtpTransferMode transferMode;
	/// <summary>
	/// Number of bytes transferred.
	/// </summary>
	protected long transferredBytes;
	/// <summary>
	/// Protection of the data channel (PROT P or C).
	/// </summary>
	protected DataChannelMode dataProtection;
	/// <summary>
	/// Initializes the data stream, taking over the open data connection of a previous stream if possible.
	/// </summary>
	/// <param name="ftp">FTP session.</param>
	/// <param name="cloneStream">Stream whose connection is taken over.</param>
	/// <param name="command">Command that starts the transfer.</param>
	/// <param name="rangeStart">Start of the data range.</param>
	/// <param name="length">Length of the file.</param>
	/// <param name="remotePath">Remote path of the transfer.</param>
	public FtpDataStream(FtpFileSystem ftp,FtpDataStream cloneStream,string command,long rangeStart,long length,string remotePath)
	{
		fileSystem=ftp;
		if(cloneStream!=null)
		{
			if(cloneStream.dataSocket!=null && cloneStream.dataSocket.State==ConnectionState.Connected)
			{
				connectStartTick=cloneStream.connectStartTick;
				transferMode=cloneStream.transferMode;
				transferBuffer=cloneStream.transferBuffer;
				dataProtection=cloneStream.dataProtection;
				// Nulling the clone's fields and marking it closed hands ownership to this stream.
				// Without it, the clone's CloseConnection or Dispose would close the socket this
				// stream now uses.
				dataSocket=cloneStream.dataSocket;cloneStream.dataSocket=null;
				secureChannel=cloneStream.secureChannel;cloneStream.secureChannel=null;
				cloneStream.isClosed=true;
			}
			else
			{
				// A clone whose socket is not connected is closed instead of reused. This stream
				// then has no socket until TryOpenChannel creates one.
				cloneStream.CloseConnection();
			}
		}
		//Read the properties from the parameters.
		totalLength=length;
		this.command=command;
		startOffset=rangeStart;
		this.remotePath=remotePath;
	}
	/// <summary>
	/// Begins accepting the data connection.
	/// </summary>
	/// <returns>Asynchronous result.</returns>
	public IAsyncResult BeginAccept()
	{
		return dataSocket.BeginAccept(null,null);
	}
	/// <summary>
	/// Connects the underlying data connection.
	/// </summary>
	/// <param name="localEP">Endpoint to connect to.</param>
	public void Connect(EndPoint localEP)
	{
		connectStartTick=fileSystem.RestartTimeout();
		IAsyncResult asyncResult=dataSocket.BeginConnect(localEP,null,null);
		try
		{
			// This polls every millisecond. WaitForOperationTimeout is what ends a connect that
			// stalls.
			WaitForCompletion(asyncResult,1);
			dataSocket.EndConnect(asyncResult);
		}
		catch(ProxySocketException exception)
		{
			// The socket is closed on any failure. Proxy errors are rethrown as FtpException with
			// ConnectionFailed status.
			dataSocket.Close();
			throw new FtpException(exception.Message,exception,FtpExceptionStatus.ConnectionFailed);
		}
		catch
		{
			dataSocket.Close();
			throw;
		}
	}
	/// <summary>
	/// Releases unmanaged and - optionally - managed resources
	/// </summary>
	/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
	protected override void Dispose(bool disposing)
	{
		// Dispose can run after CloseConnection, because CloseConnection is idempotent through
		// isClosed.
		base.Dispose (disposing);
		if(disposing) CloseConnection();
	}
	/// <summary>
	/// Finishes accepting the data connection.
	/// </summary>
	/// <param name="asyncResult">Asynchronous result to end.</param>
	/// <param name="abort">Whether to close the listening socket instead of accepting the connection.</param>
	public void FinishAccept(IAsyncResult asyncResult,bool abort)
	{
		try
		{
			if(abort==false)
			{
				// The accepted socket replaces the listening socket. The listener is closed
				// because only one data connection is expected.
				DataSocket accepted=dataSocket.EndAccept(asyncResult);
				dataSocket.Close();
				dataSocket=accepted;
			}
			else
			{
				dataSocket.Close();
			}
		}
		catch
		{
			dataSocket.Close();
			throw;
		}
	}
	/// <summary>
	/// This stream will not flush the data it contains.
	/// </summary>
	public override void Flush()
	{
	}
	/// <summary>
	/// Starts listening for the data connection.
	/// </summary>
	/// <param name="controlSocket">Control connection socket.</param>
	/// <returns>Endpoint the data connection listens at.</returns>
	public EndPoint Listen(DataSocket controlSocket)
	{
		fileSystem.TraceMessage(TraceEventType.Verbose,LogCategory.Info,"Listening.");
		connectStartTick=fileSystem.RestartTimeout();
		EndPoint result;
		IAsyncResult asyncResult=dataSocket.BeginListen(controlSocket,null,null);
		try
		{
			// Listening goes through the control socket, so a proxy can set up the listener; the
			// wait uses the same timeout polling as Connect.
			WaitForCompletion(asyncResult,1);
			result=dataSocket.EndListen(asyncResult);
		}
		catch(ProxySocketException exception)
		{
			dataSocket.Close();
			throw new FtpException(exception.Message,exception,FtpExceptionStatus.ConnectionFailed);
		}
		catch
		{
			dataSocket.Close();
			throw;
		}
		return result;
	}
	/// <summary>
	/// This stream doesn't supports reading.
	/// </summary>
	/// <param name="buffer">Bytes to read.</param>
	/// <param name="offset">Offset into the buffer.</param>
	/// <param name="count">Count.</param>
	/// <returns>Bytes read.</returns>
	public override int Read(byte[] buffer,int offset,int count)
	{
		throw(new NotSupportedException("This stream does not support reading."));
	}
	/// <summary>
	/// This stream doesn't supports seeking.
	/// </summary>
	/// <param name="offset">Offset.</param>
	/// <param name="origin">Origin.</param>
	/// <returns>Returns the position where the head is placed.</returns>
	public override long Seek(long offset,SeekOrigin origin)
	{
		throw(new NotSupportedException("This stream does not support seek operations."));
	}
	/// <summary>
	/// This stream doesn't supports setting the length.
	/// </summary>
	/// <param name="newLength">New length.</param>
	public override void SetLength(long newLength)
	{
		throw(new NotSupportedException("This stream does not support seek operations."));
	}
	/// <summary>
	/// Stores the response given by the server after the transfer has completed.
	/// </summary>
	/// <param name="result">Response.</param>
	internal void SetResponse(FtpResponse result)
	{
		finalResponse=result;
	}
	/// <summary>
	/// Closes the data connection.
	/// </summary>
	internal void CloseConnection()
	{
		if(isClosed==false)
		try
		{
			// Only one of the two is closed, because closing the secure channel closes its socket
			// as well.
			if(secureChannel!=null) secureChannel.Close();
			else if(dataSocket!=null) dataSocket.Close();
		}
		finally
		{
			// This is set in finally, so a second call does nothing even if the first close threw.
			isClosed=true;
			fileSystem.TraceMessage(TraceEventType.Verbose,LogCategory.Info,"Data connection closed.");
		}
	}
	/// <summary>
	/// Reuses the open data connection or prepares a new one.
	/// </summary>
	/// <param name="mode">Transfer mode.</param>
	/// <param name="factory">Factory that creates the data socket, or null to use the session's proxy.</param>
	/// <param name="protection">Protection of the data channel.</param>
	/// <returns>Whether the open data connection can be reused.</returns>
	public bool TryOpenChannel(FtpTransferMode mode,FtpCommand factory,DataChannelMode protection)
	{
		// A connection is reused only in block mode, and only with the same mode and channel
		// settings. In stream mode the end of the data is marked by closing the connection, so it
		// cannot carry a second transfer.
		if(transferMode==mode && dataProtection==protection && transferMode==FtpTransferMode.Block)
		{
			// The idle limit is 300000 ms (5 minutes). Subtracting tick counts still gives the
			// elapsed time after Environment.TickCount wraps around.
			int idleTime=Environment.TickCount-connectStartTick;
			if(dataSocket.State==ConnectionState.Connected && idleTime<300000)
				return true;
		}
		// Closing the secure channel also closes its socket, so the socket is only closed directly
		// when there is no channel.
		if(secureChannel!=null)
		{
			secureChannel.Close();
			secureChannel=null;
			dataSocket=null;
		}
		else if(dataSocket!=null)
		{
			dataSocket.Close();
			dataSocket=null;
		}
		transferMode=mode;
		dataProtection=protection;
		if(factory!=null)
			dataSocket=factory.CreateSocket();
		else
			dataSocket=fileSystem.connectionProxy.Connect(fileSystem.portRange);
		if(transferMode==FtpTransferMode.Block && transferBuffer==null)
			transferBuffer=new byte[BufferSize+3];
		return false;
	}
	/// <summary>
	/// Secures the data connection.
	/// </summary>
	/// <param name="settings">Security settings for the data connection.</param>
	/// <param name="previousSessionInfo">Security information of the previous secured data connection.</param>
	/// <param name="options">Options.</param>
	/// <param name="state">Transfer state.</param>
	public void SecureDataChannel(ClientCertificate settings,string previousSessionInfo,ListingOptions options,TransferState state)
	{
		secureChannel=new ChannelSession(dataSocket);
		secureChannel.Certificate=settings;
		secureChannel.Certificate.SetPreviousSessionInfo(previousSessionInfo);
		switch(fileSystem.ServerType)
		{
			case ServerType.Servu:
				ClientCertificate servuSettings=secureChannel.Certificate;
				// For Serv-U the session is not resumed on the data connection.
				servuSettings.Flags=servuSettings.Flags|ChannelFlags.NoSessionReuse;
				break;
			case ServerType.VsFtpd:
				// The full-duplex flag is applied to vsftpd only when ServerVersion is 20 or lower.
				if(fileSystem.ServerVersion<=20)
				{
					ClientCertificate vsFtpdSettings=secureChannel.Certificate;
					vsFtpdSettings.Flags=vsFtpdSettings.Flags|ChannelFlags.UseFullDuplexConnection;
				}
				break;
		}
		secureChannel.SetTimeout(fileSystem.Timeout);
		try
		{
			secureChannel.Authenticate();
			connectionInfo=secureChannel.SecurityInfo;
			// Only for an upload is dataSecured updated and the server-specific pause
			// applied.
			if(state==TransferState.Uploading)
			{
				dataSecured=options.IsDataProtected();
				ServerType serverType=fileSystem.ServerType;
				if(serverType==ServerType.GlobalScape || serverType==ServerType.Nofeel)
					Thread.Sleep(500);
			}
		}
		catch
		{
			// On failure the channel is dropped, so CloseConnection falls back to closing the
			// plain socket.
			secureChannel.Close();
			secureChannel=null;
			throw;
		}
		fileSystem.TraceMessage(TraceEventType.Verbose,LogCategory.Info,"Data connection secured.");
	}
	/// <summary>
	/// Waits until the asynchronous operation completes, checking the session's timeout meanwhile.
	/// </summary>
	/// <param name="asyncResult">Asynchronous result.</param>
	/// <param name="milliseconds">Milliseconds.</param>
	protected void WaitForCompletion(IAsyncResult asyncResult,int milliseconds)
	{
		while(true)
		{
			if(asyncResult.IsCompleted) break;
			// This gives the session's timeout check a chance to throw while the operation is
			// pending.
			fileSystem.WaitForOperationTimeout();
			Thread.Sleep(milliseconds);
		}
	}
	/// <summary>
	/// This stream doesn't support writing.
	/// </summary>
	/// <param name="buffer">Bytes to write.</param>
	/// <param name="offset">Offset into the buffer.</param>
	/// <param name="count">Count.</param>
	public override void Write(byte[] buffer,int offset,int count)
	{
		throw(new NotSupportedException("This stream does not support writing."));
	}
	/// <summary>
	/// This stream doesn't allow reading.
	/// </summary>
	public override bool CanRead
	{
		get{return false;}
	}
	/// <summary>
	/// This stream doesn't allow seeking.
	/// </summary>
	public override bool CanSeek
	{
		get{return false;}
	}
	/// <summary>
	/// This stream doesn't allow writing.
	/// </summary>
	public override bool CanWrite
	{
		get{return false;}
	}
	/// <summary>
	/// Length of the stream.
	/// </summary>
	public override long Length
	{
		get{return totalLength;}
	}
	/// <summary>
	/// This stream doesn't allow seeking, so the current position and setting the position
	/// are unavailable.
	/// </summary>
	public override long Position
	{
		get{throw(new NotSupportedException("This stream does not support seek operations."));}
		set{throw(new NotSupportedException("This stream does not support seek operations."));}
	}
	/// <summary>
	/// Response given by the server after the transfer is completed.
	/// </summary>
	public FtpResponse Response
	{
		get{return finalResponse;}
	}
	/// <summary>
	/// Information about the secured data connection.
	/// </summary>
	public string ConnectionInfo
	{
		get{return connectionInfo;}
	}
}
