using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using Dalratra.Net;
using Xunit;

namespace Dalratra.Tests.Ftp
{
	/// <summary>
	/// FTP through the proxies that .ci/proxy-server.sh starts on 127.0.0.1.
	/// </summary>
	public class ProxyTests : FtpTestBase
	{
		static readonly string ProxyHost = Setting("PROXY_HOST", "127.0.0.1");
		static readonly int SocksPort = int.Parse(Setting("SOCKS_PORT", "1080"));
		static readonly int SocksAuthPort = int.Parse(Setting("SOCKS_AUTH_PORT", "1081"));
		static readonly int Socks4APort = int.Parse(Setting("SOCKS4A_PORT", "1082"));
		static readonly NetworkCredential SocksUser = new NetworkCredential(Setting("SOCKS_USER", "sockstest"), Setting("SOCKS_PASS", "sockstest"));
		static readonly int HttpPort = int.Parse(Setting("HTTP_PROXY_PORT", "8888"));
		static readonly NetworkCredential HttpUser = new NetworkCredential(Setting("HTTP_PROXY_USER", "proxy"), Setting("HTTP_PROXY_PASS", "proxy"));
		static readonly int FtpProxyPort = int.Parse(Setting("FTP_PROXY_PORT", "2100"));

		private static string Setting(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		/// <summary>
		/// Connects to the test server through the proxy, logs in, and moves a file both ways in
		/// a new folder (the base class removes it through the same proxy).
		/// </summary>
		private void Transfer(FtpProxy proxy, string host, bool passive)
		{
			Ftp = NewFtp();
			Ftp.Proxy = proxy;
			Ftp.Passive = passive;
			Ftp.Connect(host, Port);
			Ftp.Authenticate(User, Pass);
			Folder = "p" + Guid.NewGuid().ToString("N").Substring(0, 12);
			Ftp.CreateDirectory(Folder);
			Ftp.SetCurrentDirectory(Folder);
			Upload("p.txt", "through " + proxy);
			Assert.Equal("through " + proxy, Download("p.txt"));
			Assert.Contains("p.txt", Ftp.ListName());
		}

		[Fact]
		public void Socks4()
		{
			Transfer(new FtpProxy(FtpProxyType.Socks4, ProxyHost, SocksPort), Host, true);
		}

		[Fact]
		public void Socks4A()
		{
			// The proxy resolves the name (ssh -D; dante has no SOCKS4A names).
			Transfer(new FtpProxy(FtpProxyType.Socks4A, ProxyHost, Socks4APort), "localhost", true);
		}

		[Fact]
		public void Socks5WithPasswordPassiveAndActive()
		{
			Transfer(new FtpProxy(FtpProxyType.Socks5, ProxyHost, SocksAuthPort, SocksUser), Host, true);
			// Active mode: the data connection comes in through the proxy's BIND.
			Ftp.Passive = false;
			Upload("a.txt", "active");
			Assert.Equal("active", Download("a.txt"));
		}

		[Fact]
		public void HttpConnectWithBasicAuthentication()
		{
			// HTTP CONNECT cannot accept connections, so the transfer goes passive even when
			// active mode is asked for.
			Transfer(new FtpProxy(FtpProxyType.HttpConnect, FtpProxyHttpConnectAuthMethod.Basic, ProxyHost, HttpPort, false, HttpUser), Host, false);
		}

		/// <summary>
		/// The server itself is reachable, so only a connect that goes through the proxy fails when
		/// nothing listens on the proxy's port.
		/// </summary>
		[Theory]
		[InlineData(FtpProxyType.Socks4)]
		[InlineData(FtpProxyType.Socks4A)]
		[InlineData(FtpProxyType.Socks5)]
		[InlineData(FtpProxyType.HttpConnect)]
		public void AClosedProxyPortFailsTheConnect(FtpProxyType type)
		{
			Ftp = NewFtp();
			Ftp.Proxy = new FtpProxy(type, ProxyHost, 1);
			Assert.Throws<FtpException>(() => Ftp.Connect(Host, Port));
		}

		[Fact]
		public void AWrongProxyPasswordFailsTheConnect()
		{
			Ftp = NewFtp();
			Ftp.Proxy = new FtpProxy(FtpProxyType.HttpConnect, ProxyHost, HttpPort, new NetworkCredential(HttpUser.UserName, "wrong"));
			Assert.Throws<FtpException>(() => Ftp.Connect(Host, Port));
			Ftp.Proxy = new FtpProxy(FtpProxyType.Socks5, ProxyHost, SocksAuthPort, new NetworkCredential(SocksUser.UserName, "wrong"));
			Assert.Throws<FtpException>(() => Ftp.Connect(Host, Port));
			Assert.False(Ftp.IsConnected);
		}

		[Fact]
		public void UserTypeFtpProxy()
		{
			// Debian's ftp-proxy takes the target in the login name: USER user@host:port.
			Transfer(new FtpProxy(FtpProxyType.User, ProxyHost, FtpProxyPort), Host, true);
		}

		[Fact]
		public void SettingsRoundTripThroughSerialization()
		{
			FtpProxy proxy = new FtpProxy(FtpProxyType.HttpConnect, FtpProxyHttpConnectAuthMethod.Ntlm, "proxy.example", 3128, true,
				new NetworkCredential("u", "p", "d"));
			proxy.BypassList = new string[] { "intra\\..*" };
			FtpProxy copy = Clone(proxy);
			Assert.Equal(proxy.ToString(), copy.ToString());
			Assert.Equal(FtpProxyHttpConnectAuthMethod.Ntlm, copy.AuthenticationMethod);
			Assert.Equal("u|p|d", copy.UserName + "|" + copy.Password + "|" + copy.Domain);
			Assert.True(copy.BypassProxyOnLocal);
			Assert.Equal(proxy.BypassList, copy.BypassList);

			copy = Clone(new FtpProxy(FtpProxyType.Socks4, "h", 1080));
			Assert.Null(copy.Credentials);
			Assert.Equal("SOCKS4 h:1080", copy.ToString());
		}

		private static FtpProxy Clone(FtpProxy proxy)
		{
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			formatter.Serialize(stream, proxy);
			stream.Position = 0;
			return (FtpProxy)formatter.Deserialize(stream);
		}
	}
}
