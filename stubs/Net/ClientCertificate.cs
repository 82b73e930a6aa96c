// Stand-in for the maker's networking library (which can't be had); this is not the maker's code.
// The TLS settings of a connection, handed on to SslStream by ChannelSession.
using System;
using System.Security.Cryptography.X509Certificates;

using Dalratra.Security;
using Dalratra.Security.Certificates;

namespace Dalratra.Net
{
	/// <summary>
	/// How a connection is secured with TLS/SSL.
	/// </summary>
	public enum SecurityMode
	{
		/// <summary>Not secured.</summary>
		None=0,
		/// <summary>TLS is negotiated on the plain connection (AUTH TLS).</summary>
		Explicit=1,
		/// <summary>TLS starts as soon as the connection is made.</summary>
		Implicit=2,
	}

	/// <summary>
	/// Decision on the server certificate of the last handshake.
	/// </summary>
	internal enum ValidationResult
	{
		None=0,
		Accepted=1,
		Rejected=2,
	}

	/// <summary>
	/// Passes a received server certificate to a handler, with the given sender.
	/// </summary>
	internal class CertificateReceivedProxy
	{
		private readonly object sender;
		private readonly CertificateReceivedEventHandler handler;

		internal CertificateReceivedProxy(object sender,CertificateReceivedEventHandler handler)
		{
			this.sender=sender;
			this.handler=handler;
		}

		internal void Raise(CertificateReceivedEventArgs e)
		{
			if(handler!=null) handler(sender,e);
		}
	}

	/// <summary>
	/// Asks a handler for the client certificate, with the given sender.
	/// </summary>
	internal class CertificateRequestProxy
	{
		private readonly object sender;
		private readonly CertificateRequiredEventHandler handler;

		internal CertificateRequestProxy(object sender,CertificateRequiredEventHandler handler)
		{
			this.sender=sender;
			this.handler=handler;
		}

		internal void Raise(CertificateRequiredEventArgs e)
		{
			if(handler!=null) handler(sender,e);
		}
	}

	/// <summary>
	/// TLS settings of a connection: the names the server is checked against, who decides on the
	/// server certificate and who gives the client certificate, and the session flags.
	/// </summary>
	internal class ClientCertificate
	{
		private string targetHost;
		private string serverName;
		private string previousSessionInfo;
		private ChannelFlags flags;
		private CertificateReceivedProxy listener;
		private CertificateRequestProxy requestSink;
		private ValidationResult validationResult;
		/// <summary>Server certificate already accepted with these settings (raw data).</summary>
		private byte[] acceptedCertificate;

		internal ClientCertificate Clone()
		{
			return (ClientCertificate)MemberwiseClone();
		}

		internal ChannelFlags Flags
		{
			get{return flags;}
			set{flags=value;}
		}

		internal ChannelFlags GetFlags()
		{
			return flags;
		}

		internal void SetFlags(ChannelFlags flags)
		{
			this.flags=flags;
		}

		/// <summary>
		/// Name sent in the handshake and checked against the certificate (first choice).
		/// </summary>
		internal string GetTargetHost()
		{
			return targetHost;
		}

		internal void SetTargetHost(string host)
		{
			targetHost=host;
		}

		/// <summary>
		/// Name of the server, used when no target host is set.
		/// </summary>
		internal string GetServerName()
		{
			return serverName;
		}

		internal void SetServerName(string name)
		{
			serverName=name;
		}

		/// <summary>
		/// Description of the previous secured data connection (its SecurityInfo), which the
		/// maker's layer used to resume that TLS session. This stand-in does not resume sessions.
		/// </summary>
		internal void SetPreviousSessionInfo(string info)
		{
			previousSessionInfo=info;
		}

		/// <summary>
		/// Whether the server certificate of the last handshake was accepted.
		/// </summary>
		internal ValidationResult GetValidationResult()
		{
			return validationResult;
		}

		internal void SetListener(CertificateReceivedProxy listener)
		{
			this.listener=listener;
		}

		internal void SetRequestSink(CertificateRequestProxy sink)
		{
			requestSink=sink;
		}

		/// <summary>
		/// The name the server certificate is checked against.
		/// </summary>
		internal string GetCheckedName()
		{
			return !string.IsNullOrEmpty(targetHost) ? targetHost : serverName;
		}

		/// <summary>
		/// Decides on a server certificate: one that verifies, or one accepted before with these
		/// settings, is accepted without asking; otherwise the listener decides (default: reject).
		/// Adding it to the trusted roots also accepts it.
		/// </summary>
		internal bool Decide(X509Certificate2 certificate,CertificateVerificationStatus status,int errorCode)
		{
			byte[] raw=certificate==null ? null : certificate.RawData;
			if(status==CertificateVerificationStatus.CERT_IS_VALID || raw!=null && acceptedCertificate!=null && Convert.ToBase64String(raw)==Convert.ToBase64String(acceptedCertificate))
			{
				validationResult=ValidationResult.Accepted;
				return true;
			}
			CertificateReceivedEventArgs e=new CertificateReceivedEventArgs(certificate,status,errorCode);
			if(listener!=null) listener.Raise(e);
			if(e.AddToTrustedRoot && certificate!=null)
			{
				X509Store store=new X509Store(StoreName.Root,StoreLocation.CurrentUser);
				store.Open(OpenFlags.ReadWrite);
				store.Add(certificate);
				store.Close();
			}
			bool accepted=e.Accept || e.AddToTrustedRoot;
			validationResult=accepted ? ValidationResult.Accepted : ValidationResult.Rejected;
			acceptedCertificate=accepted ? raw : null;
			return accepted;
		}

		/// <summary>
		/// Asks the request sink for a client certificate; null when there is none.
		/// </summary>
		internal X509Certificate2 RequestCertificate()
		{
			CertificateRequiredEventArgs e=new CertificateRequiredEventArgs();
			if(requestSink!=null) requestSink.Raise(e);
			return e.Certificate;
		}
	}

	/// <summary>
	/// A TLS/SSL handshake or transfer failed.
	/// </summary>
	public class SecureSocketException:Exception
	{
		/// <summary>Text the server sent before the handshake failed.</summary>
		private readonly string received;

		public SecureSocketException(string message,SecureSocketException inner):base(message,inner)
		{
			if(inner!=null) received=inner.received;
		}

		internal SecureSocketException(string message,Exception inner,string received):base(message,inner)
		{
			this.received=received;
		}

		/// <summary>
		/// With a null key, the text the server sent before the handshake failed (null if none);
		/// otherwise the item of <see cref="Exception.Data"/>.
		/// </summary>
		public object GetData(object key)
		{
			return key==null ? received : Data[key];
		}
	}
}
