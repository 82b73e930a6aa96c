/*
 * Exercises connecting an FtpFileSystem to a live test server in plain, explicit-TLS and
 * implicit-TLS modes, along with login failure, bad endpoints and the private members reached by
 * reflection. Each test builds its own client through NewFtp and stores it in the inherited Ftp
 * member. It then calls Connect, then Authenticate, then other commands; commands after Disconnect
 * throw. Event handlers are attached before Connect so they see the handshake and the login.
 * Several tests pin private field and method names, so renaming those inside FtpFileSystem breaks
 * these tests.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dalratra.IO;
using Dalratra.Net;
using Dalratra.Security;
using Dalratra.Security.Certificates;
using Xunit;

namespace Dalratra.Tests.Ftp
{
	public class ConnectTests : FtpTestBase
	{
		[Fact]
		public void PlainConnectLoginAndDisconnect()
		{
			// Only events with a non-null Command are recorded, so events that carry just a
			// response are skipped and the list holds the command lines as the client reported
			// them.
			List<string> commands = new List<string>();
			Ftp = NewFtp();
			Ftp.CommandResponse += delegate(object s, CommandResponseEventArgs e) { if (e.Command != null) commands.Add(e.Command); };
			Ftp.Connect(Host, Port);
			Assert.True(Ftp.IsConnected);
			Assert.False(Ftp.IsConnectionSecured);
			Ftp.Authenticate(User, Pass);
			Assert.Equal(ServerType.VsFtpd, Ftp.ServerType);
			Assert.StartsWith("/", Ftp.GetCurrentDirectory());
			// The reported PASS line is masked with one asterisk per password character, so a
			// six-character password must appear as "PASS ******"; Find returns null when no PASS
			// line was recorded, which also fails this assertion.
			Assert.Equal("PASS " + new string('*', Pass.Length), commands.Find(c => c.StartsWith("PASS")));
			Ftp.Disconnect();
			Assert.Equal(RemoteFileSystemState.Disconnected, Ftp.State);
			// After Disconnect the client refuses further commands with InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => Ftp.GetCurrentDirectory());
		}

		[Fact]
		public void ExplicitTlsAsksForTheCertificateDecision()
		{
			// Starting from CERT_IS_VALID makes the later NotEqual assertion fail if the handler
			// never runs, so the test also proves the event was raised.
			CertificateVerificationStatus status = CertificateVerificationStatus.CERT_IS_VALID;
			Ftp = NewFtp();
			Ftp.CertificateReceived += delegate(object s, CertificateReceivedEventArgs e)
			{
				status = e.Status;
				// Accepting here lets the handshake go on with the self-signed certificate; the
				// implicit test below shows that rejecting it makes Connect throw.
				e.Accept = true;
			};
			Ftp.Connect(Host, Port, SecurityMode.Explicit);
			Ftp.Authenticate(User, Pass);
			// The test server's certificate is self-signed, so it is not valid but was accepted.
			Assert.NotEqual(CertificateVerificationStatus.CERT_IS_VALID, status);
			Assert.True(Ftp.IsConnectionSecured);
			Assert.NotNull(Ftp.ListName());
			Ftp.Disconnect();
		}

		[Fact]
		public void ImplicitTlsObeysTheCertificateDecision()
		{
			Ftp = NewFtp();
			int asked = 0;
			// Rejecting the certificate must abort Connect, raise the event exactly once and leave
			// the client disconnected.
			Ftp.CertificateReceived += delegate(object s, CertificateReceivedEventArgs e) { asked++; e.Accept = false; };
			Assert.ThrowsAny<Exception>(() => Ftp.Connect(Host, ImplicitPort, SecurityMode.Implicit));
			Assert.Equal(1, asked);
			Assert.False(Ftp.IsConnected);
			// The rejected client is disposed before Open is called for a second, accepted
			// connection in implicit mode.
			Ftp.Dispose();

			Open(SecurityMode.Implicit);
			Assert.True(Ftp.IsConnectionSecured);
			Upload("a.txt", "implicit");
			Assert.Equal("implicit", Download("a.txt"));
		}

		[Fact]
		public void WrongPasswordIsLoginFailed()
		{
			Ftp = NewFtp();
			Ftp.Connect(Host, Port);
			// Assert.Throws matches the exact type, so a subclass of FtpException thrown here
			// would fail the test; the server's 530 reply is kept on the exception.
			FtpException ex = Assert.Throws<FtpException>(() => Ftp.Authenticate(User, "wrong-" + Pass));
			Assert.Equal(FtpExceptionStatus.LoginFailed, ex.Status);
			Assert.Equal(530, ex.Response.Code);

			// vsftpd answers a wrong password after a second: Flush waits for it in seconds.
			Ftp.SendCommand("USER " + User);
			// The control connection stays usable after the failed login: a raw USER must still
			// get the 331 reply before PASS is sent.
			Assert.Equal(331, Ftp.ReadResponse().Code);
			Ftp.SendCommand("PASS wrong-" + Pass);
			FtpResponse late = Ftp.Flush(10);
			Assert.Equal(530, late.Code);
		}

		[Fact]
		public void ExplicitTlsWithoutACertificateObjectStillNegotiates()
		{
			Ftp = NewFtp();
			List<string> commands = new List<string>();
			Ftp.CommandResponse += delegate(object s, CommandResponseEventArgs e) { if (e.Command != null) commands.Add(e.Command); };
			// Nobody accepts the self-signed certificate here, so the handshake may fail.
			Exception ex = Record.Exception(() => Ftp.ConnectCore(Host, Port, null, SecurityMode.Explicit));
			// Record.Exception returns null when the call succeeds, so both success and a
			// handshake failure pass; only a NullReferenceException fails, and its full text
			// becomes the assertion message.
			Assert.False(ex is NullReferenceException, ex == null ? null : ex.ToString());
			// AUTH TLS must have been sent whatever the handshake outcome, which shows explicit
			// mode starts negotiating even with a null certificate argument.
			Assert.Contains("AUTH TLS", commands);
		}

		[Fact]
		public void TheControlChannelHandlerHearsOfCertificateRequests()
		{
			Ftp = NewFtp();
			Ftp.Connect(Host, Port);
			// GetField returns null when no private field of that name exists, so a rename
			// surfaces here as a NullReferenceException rather than as an assertion failure.
			FtpControlChannel channel = (FtpControlChannel)typeof(FtpFileSystem).GetField("controlChannel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Ftp);
			int told = 0;
			channel.ConfigureSecurity(ProtectionLevel.Private, delegate(object s, ContextualTransferBlock b) { told++; });
			// vsftpd asks for a client certificate in the handshake (ssl_request_cert).
			ClientCertificate certificate = new ClientCertificate();
			certificate.SetListener(new CertificateReceivedProxy(Ftp, delegate(object s, CertificateReceivedEventArgs e) { e.Accept = true; }));
			// MethodInfo.Invoke wraps any exception from NegotiateSecurity in a
			// TargetInvocationException, so a failed handshake shows up as that type.
			typeof(FtpFileSystem).GetMethod("NegotiateSecurity", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Ftp, new object[] { certificate, AccessFlags.ReadWrite });
			Assert.True(Ftp.IsConnectionSecured);
			// told being exactly 1 shows the handler given to ConfigureSecurity was called once
			// during NegotiateSecurity.
			Assert.Equal(1, told);
		}

		[Fact]
		public void BadHostOrPortIsRefused()
		{
			Ftp = NewFtp();
			// A host containing spaces or punctuation, and a blank host, are refused with
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => Ftp.Connect("bad host!", Port));
			Assert.Throws<ArgumentException>(() => Ftp.Connect("  ", Port));
			// 70000 is above 65535, the largest TCP port, so it is refused as out of range.
			Assert.Throws<ArgumentOutOfRangeException>(() => Ftp.Connect(Host, 70000));
			// Nothing listens on port 1 of the loopback address.
			FtpException ex = Assert.Throws<FtpException>(() => Ftp.Connect(Host, 1));
			// A refused connection is reported as FtpException with SocketError status, and the
			// client is left disconnected.
			Assert.Equal(FtpExceptionStatus.SocketError, ex.Status);
			Assert.False(Ftp.IsConnected);
		}

		[Fact]
		public void EveryMethodLookedUpByReflectionExists()
		{
			// Any text returned by ValidateMethods fails this assertion, and xUnit prints that
			// text as the actual value.
			Assert.Equal("", FtpFileSystem.ValidateMethods());
		}
	}
}
