// Stand-in for the maker's networking library (which can't be had); this is not the maker's code.
// The certificate events of a TLS handshake made with SslStream (see ChannelSession).
using System;
using System.Security.Cryptography.X509Certificates;

using Dalratra.Security.Certificates;

namespace Dalratra.Security.Certificates
{
	/// <summary>
	/// Problems found with a server certificate (flags; 0 means none).
	/// </summary>
	[Flags]
	public enum CertificateVerificationStatus
	{
		CERT_IS_VALID=0,
		CERT_IS_REVOKED=1,
		CERT_IS_SIGNER_NOT_FOUND=2,
		CERT_IS_SIGNER_NOT_CA=4,
		CERT_IS_NOT_TRUSTED=8,
		CERT_UNEXPECTED_OWNER=16,
		CERT_MISSING_OR_CORRUPT=32,
		/// <summary>Any other problem; the event's ErrorCode holds its X509ChainStatusFlags.</summary>
		X509_CERT_VERIFY_FAILED=64,
	}
}

namespace Dalratra.Security
{
	/// <summary>
	/// The server's certificate arrived; the handler decides whether to accept it.
	/// </summary>
	public class CertificateReceivedEventArgs:EventArgs
	{
		private readonly X509Certificate2 serverCertificate;
		private readonly CertificateVerificationStatus status;
		private readonly int errorCode;

		internal CertificateReceivedEventArgs(X509Certificate2 serverCertificate,CertificateVerificationStatus status,int errorCode)
		{
			this.serverCertificate=serverCertificate;
			this.status=status;
			this.errorCode=errorCode;
		}

		/// <summary>Whether to accept the certificate; initially false (a valid one is not asked about).</summary>
		public bool Accept{get;set;}

		/// <summary>Add the certificate to the current user's trusted root store (and accept it).</summary>
		public bool AddToTrustedRoot{get;set;}

		/// <summary>X509ChainStatusFlags of the problems <see cref="Status"/> has no flag for.</summary>
		public int ErrorCode
		{
			get{return errorCode;}
		}

		public X509Certificate2 ServerCertificate
		{
			get{return serverCertificate;}
		}

		public CertificateVerificationStatus Status
		{
			get{return status;}
		}
	}

	public delegate void CertificateReceivedEventHandler(object sender,CertificateReceivedEventArgs e);

	/// <summary>
	/// The server asks for a client certificate; the handler gives one (or leaves it null).
	/// </summary>
	public class CertificateRequiredEventArgs:EventArgs
	{
		internal CertificateRequiredEventArgs()
		{
		}

		/// <summary>Certificate (with private key) to send, or null for none.</summary>
		public X509Certificate2 Certificate{get;set;}
	}

	public delegate void CertificateRequiredEventHandler(object sender,CertificateRequiredEventArgs e);
}
