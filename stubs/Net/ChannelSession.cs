// Stand-in for the maker's networking library (which can't be had); this is not the maker's code.
// It hands the work on to the framework's SslStream (client side) over a connected DataSocket.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Dalratra.Net;
using Dalratra.Security.Certificates;

/// <summary>
/// Session flags of a TLS connection.
/// </summary>
[Flags]
internal enum ChannelFlags
{
	None=0,
	/// <summary>Do not resume an earlier TLS session (this stand-in never does).</summary>
	NoSessionReuse=1,
	/// <summary>Data may flow both ways at once (SslStream always allows it).</summary>
	UseFullDuplexConnection=2,
	/// <summary>The command channel is being returned to clear text (CCC).</summary>
	ClearingChannel=4,
	/// <summary>End the TLS session without the close_notify exchange.</summary>
	SkipCloseNotify=8,
}

/// <summary>
/// Protection asked for on a TLS connection.
/// </summary>
internal enum ProtectionLevel
{
	Unspecified=0,
	Private=1,
}

/// <summary>
/// TLS client session over a connected socket. Sends and receives go through TLS; the socket's
/// Poll also reports data already decrypted and waiting.
/// </summary>
internal class ChannelSession:DataSocket
{
	private SslStream ssl;
	private HandshakeStream handshakeStream;
	/// <summary>Decrypted data not yet returned: at least one whole TLS record fits.</summary>
	private readonly byte[] readBuffer=new byte[16384+2048];
	private int readOffset;
	private int readCount;
	private ProtectionLevel protectionLevel=ProtectionLevel.Unspecified;
	private bool clientCertificateAsked;
	private X509Certificate2 clientCertificate;

	static ChannelSession()
	{
		// Under Mono, SslStream sends close_notify only when its TLS settings (an internal property
		// of Mono.Security) say so; FTP servers need it to tell the end of an upload from a broken
		// connection. The .NET Framework has no such type and always sends it.
		Type settings=Type.GetType("Mono.Security.Interface.MonoTlsSettings, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
		if(settings==null) return;
		PropertyInfo sendCloseNotify=settings.GetProperty("SendCloseNotify",BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
		if(sendCloseNotify!=null)
			sendCloseNotify.SetValue(settings.GetProperty("DefaultSettings").GetValue(null,null),true,null);
	}

	public ChannelSession(DataSocket socket):base(socket)
	{
	}

	/// <summary>TLS settings: names, certificate decision, client certificate, flags.</summary>
	public ClientCertificate Certificate{get;set;}

	/// <summary>
	/// Told, with the name the server is checked against, when the server asks for a client
	/// certificate; null for nobody.
	/// </summary>
	public Action<string> CertificateRequested{get;set;}

	public ClientCertificate GetCertificate()
	{
		return Certificate;
	}

	/// <summary>
	/// Kept only: SslStream always encrypts and signs (Private).
	/// </summary>
	public void SetProtectionLevel(ProtectionLevel level)
	{
		protectionLevel=level;
	}

	/// <summary>
	/// Send and receive timeout of the socket in milliseconds (-1 or 0: none); bounds the
	/// handshake and the close exchange.
	/// </summary>
	public void SetTimeout(int timeout)
	{
		socket.ReceiveTimeout=timeout>0 ? timeout : 0;
		socket.SendTimeout=timeout>0 ? timeout : 0;
	}

	/// <summary>
	/// TLS handshake as a client. The server certificate goes to the Certificate's listener for a
	/// decision; a client certificate is asked from its request sink when the server wants one.
	/// </summary>
	public void Authenticate()
	{
		if(Certificate==null)
			Certificate=new ClientCertificate();
		string host=Certificate.GetCheckedName();
		if(string.IsNullOrEmpty(host))
		{
			IPEndPoint remote=RemoteEndPoint as IPEndPoint;
			host=remote!=null ? remote.Address.ToString() : ((DnsEndPoint)RemoteEndPoint).Host;
		}
		handshakeStream=new HandshakeStream(socket);
		ssl=new SslStream(handshakeStream,true,CheckServerCertificate,SelectClientCertificate);
		try
		{
			ssl.AuthenticateAsClient(host,new X509CertificateCollection(),SslProtocols.Tls|SslProtocols.Tls11|SslProtocols.Tls12,false);
		}
		catch(Exception ex)
		{
			if(!(ex is IOException || ex is AuthenticationException || ex is SocketException))
				throw;
			ssl.Dispose();
			ssl=null;
			throw new SecureSocketException("TLS/SSL handshake failed: "+ex.Message,ex,handshakeStream.Received);
		}
	}

	/// <summary>
	/// Protocol and cipher of the session.
	/// </summary>
	public string SecurityInfo
	{
		get
		{
			if(ssl==null) return null;
			return string.Format("{0}, {1} {2} bits, {3}, {4}",ssl.SslProtocol,ssl.CipherAlgorithm,ssl.CipherStrength,ssl.HashAlgorithm,ssl.KeyExchangeAlgorithm);
		}
	}

	public override bool Poll(int microSeconds,SelectMode mode)
	{
		if(mode==SelectMode.SelectRead && readCount>0)
			return true;
		return base.Poll(microSeconds,mode);
	}

	/// <summary>
	/// Receives decrypted data; 0 when the TLS session or the connection has ended.
	/// </summary>
	public override int Receive(byte[] buffer,int offset,int count,SocketFlags flags)
	{
		if(readCount==0)
		{
			readOffset=0;
			try
			{
				readCount=ssl.Read(readBuffer,0,readBuffer.Length);
			}
			catch(IOException ex)
			{
				throw Failed(ex);
			}
			if(readCount==0)
				return 0;
		}
		int received=Math.Min(count,readCount);
		Buffer.BlockCopy(readBuffer,readOffset,buffer,offset,received);
		readOffset+=received;
		readCount-=received;
		return received;
	}

	public int Receive(byte[] buffer)
	{
		return Receive(buffer,0,buffer.Length,SocketFlags.None);
	}

	/// <summary>
	/// Sends data encrypted.
	/// </summary>
	public override void Send(byte[] buffer,int offset,int count,SocketFlags flags)
	{
		try
		{
			ssl.Write(buffer,offset,count);
		}
		catch(IOException ex)
		{
			throw Failed(ex);
		}
	}

	public void Send(byte[] data)
	{
		Send(data,0,data.Length,SocketFlags.None);
	}

	public void SendEncrypted(byte[] buffer,int offset,int count,SocketFlags flags)
	{
		Send(buffer,offset,count,flags);
	}

	/// <summary>
	/// Ends the TLS session and leaves the socket open in clear text (CCC): close_notify is sent
	/// and the server's close_notify awaited, unless SkipCloseNotify is set.
	/// </summary>
	public void Unsecure()
	{
		if((Certificate.Flags&ChannelFlags.SkipCloseNotify)==0)
		{
			try
			{
				ssl.ShutdownAsync().GetAwaiter().GetResult();
				while(ssl.Read(readBuffer,0,readBuffer.Length)>0)
				{
				}
			}
			catch(IOException ex)
			{
				throw Failed(ex);
			}
		}
		readCount=0;
		ssl.Dispose();
		ssl=null;
	}

	/// <summary>
	/// Ends the TLS session (close_notify unless SkipCloseNotify is set) and closes the socket.
	/// </summary>
	public override void Close()
	{
		if(ssl!=null)
		{
			if((Certificate.Flags&ChannelFlags.SkipCloseNotify)==0)
			{
				try
				{
					ssl.ShutdownAsync().Wait();
				}
				catch(Exception)
				{
					// The peer may have closed the connection already; closing goes on.
				}
			}
			ssl.Dispose();
			ssl=null;
		}
		base.Close();
	}

	/// <summary>Bytes waiting on the socket, not yet decrypted.</summary>
	public int Available
	{
		get{return socket.Available;}
	}

	/// <summary>
	/// A socket error under a TLS stream is passed on as it is; anything else as SecureSocketException.
	/// </summary>
	private Exception Failed(IOException ex)
	{
		SocketException socketError=ex.InnerException as SocketException;
		if(socketError!=null)
			return socketError;
		return new SecureSocketException(ex.Message,ex,null);
	}

	private bool CheckServerCertificate(object sender,X509Certificate certificate,X509Chain chain,SslPolicyErrors errors)
	{
		X509Certificate2 serverCertificate=certificate==null ? null : certificate as X509Certificate2 ?? new X509Certificate2(certificate);
		int errorCode;
		CertificateVerificationStatus status=Verify(chain,errors,out errorCode);
		// A certificate added to the user's trusted roots (CertificateReceivedEventArgs.AddToTrustedRoot)
		// is trusted from then on; Mono's chain does not consult that store.
		if((status&CertificateVerificationStatus.CERT_IS_NOT_TRUSTED)!=0 && serverCertificate!=null && IsTrustedRoot(serverCertificate))
			status&=~CertificateVerificationStatus.CERT_IS_NOT_TRUSTED;
		return Certificate.Decide(serverCertificate,status,errorCode);
	}

	private static bool IsTrustedRoot(X509Certificate2 certificate)
	{
		X509Store store=new X509Store(StoreName.Root,StoreLocation.CurrentUser);
		store.Open(OpenFlags.ReadOnly);
		try
		{
			return store.Certificates.Contains(certificate);
		}
		finally
		{
			store.Close();
		}
	}

	/// <summary>
	/// Asks for the client certificate once per handshake.
	/// </summary>
	private X509Certificate SelectClientCertificate(object sender,string targetHost,X509CertificateCollection localCertificates,X509Certificate remoteCertificate,string[] acceptableIssuers)
	{
		if(!clientCertificateAsked)
		{
			clientCertificateAsked=true;
			Action<string> requested=CertificateRequested;
			if(requested!=null) requested(targetHost);
			clientCertificate=Certificate.RequestCertificate();
		}
		return clientCertificate;
	}

	/// <summary>
	/// The verification status from SslStream's policy errors and chain.
	/// </summary>
	internal static CertificateVerificationStatus Verify(X509Chain chain,SslPolicyErrors errors,out int errorCode)
	{
		CertificateVerificationStatus status=CertificateVerificationStatus.CERT_IS_VALID;
		errorCode=0;
		if((errors&SslPolicyErrors.RemoteCertificateNotAvailable)!=0)
			status|=CertificateVerificationStatus.CERT_MISSING_OR_CORRUPT;
		if((errors&SslPolicyErrors.RemoteCertificateNameMismatch)!=0)
			status|=CertificateVerificationStatus.CERT_UNEXPECTED_OWNER;
		if((errors&SslPolicyErrors.RemoteCertificateChainErrors)!=0)
		{
			X509ChainStatusFlags flags=X509ChainStatusFlags.NoError;
			if(chain!=null)
				foreach(X509ChainStatus chainStatus in chain.ChainStatus)
					flags|=chainStatus.Status;
			if((flags&X509ChainStatusFlags.Revoked)!=0)
				status|=CertificateVerificationStatus.CERT_IS_REVOKED;
			if((flags&X509ChainStatusFlags.PartialChain)!=0)
				status|=CertificateVerificationStatus.CERT_IS_SIGNER_NOT_FOUND;
			if((flags&X509ChainStatusFlags.InvalidBasicConstraints)!=0)
				status|=CertificateVerificationStatus.CERT_IS_SIGNER_NOT_CA;
			// A chain error without details is reported as an untrusted chain.
			if((flags&X509ChainStatusFlags.UntrustedRoot)!=0 || flags==X509ChainStatusFlags.NoError)
				status|=CertificateVerificationStatus.CERT_IS_NOT_TRUSTED;
			if((flags&X509ChainStatusFlags.NotSignatureValid)!=0)
				status|=CertificateVerificationStatus.CERT_MISSING_OR_CORRUPT;
			X509ChainStatusFlags other=flags&~(X509ChainStatusFlags.Revoked|X509ChainStatusFlags.PartialChain|X509ChainStatusFlags.InvalidBasicConstraints|X509ChainStatusFlags.UntrustedRoot|X509ChainStatusFlags.NotSignatureValid);
			if(other!=X509ChainStatusFlags.NoError)
			{
				status|=CertificateVerificationStatus.X509_CERT_VERIFY_FAILED;
				errorCode=(int)other;
			}
		}
		return status;
	}

	/// <summary>
	/// The socket as SslStream's transport. If the server's first bytes are not a TLS record (a
	/// plain FTP greeting, an SSH banner), the handshake fails at once and keeps that text.
	/// </summary>
	private sealed class HandshakeStream:Stream
	{
		private readonly Socket socket;
		private readonly NetworkStream stream;
		private bool first=true;

		internal HandshakeStream(Socket socket)
		{
			this.socket=socket;
			stream=new NetworkStream(socket,false);
		}

		/// <summary>Text the server sent instead of a TLS record, or null.</summary>
		internal string Received{get;private set;}

		public override int Read(byte[] buffer,int offset,int count)
		{
			int received=stream.Read(buffer,offset,count);
			if(first && received>0)
			{
				first=false;
				// 22: handshake record, 21: alert record.
				if(buffer[offset]!=22 && buffer[offset]!=21)
				{
					MemoryStream text=new MemoryStream();
					text.Write(buffer,offset,received);
					byte[] more=new byte[1024];
					while(text.Length<1024 && Array.IndexOf(text.ToArray(),(byte)'\n')<0 && socket.Poll(500000,SelectMode.SelectRead))
					{
						int n=socket.Receive(more);
						if(n==0) break;
						text.Write(more,0,n);
					}
					Received=Encoding.UTF8.GetString(text.ToArray());
					throw new IOException("The server did not start a TLS/SSL session.");
				}
			}
			return received;
		}

		public override void Write(byte[] buffer,int offset,int count)
		{
			stream.Write(buffer,offset,count);
		}

		public override void Flush()
		{
			stream.Flush();
		}

		public override bool CanRead{get{return true;}}
		public override bool CanWrite{get{return true;}}
		public override bool CanSeek{get{return false;}}
		public override long Length{get{throw new NotSupportedException();}}
		public override long Position{get{throw new NotSupportedException();}set{throw new NotSupportedException();}}
		public override long Seek(long offset,SeekOrigin origin){throw new NotSupportedException();}
		public override void SetLength(long value){throw new NotSupportedException();}
	}
}
