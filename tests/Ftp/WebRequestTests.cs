/*
 * Drives the library's FtpWebRequest through the standard WebRequest API against the live test
 * server. It covers a download with events, the Begin/End forms, an upload through the request
 * stream, and error replies. The static constructor registers the creator once, before any test in
 * the class runs, so WebRequest.Create returns this FtpWebRequest type. Each test calls Open and
 * uploads with the base helpers. It then builds requests with Request, whose URI points into the
 * folder returned by Ftp.GetCurrentDirectory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Dalratra.IO;
using Dalratra.Net;
using Xunit;
using FtpWebRequest = Dalratra.Net.FtpWebRequest;

namespace Dalratra.Tests.Ftp
{
	/// <summary>
	/// FtpWebRequest through WebRequest.Create, once its creator is registered for ftp URIs.
	/// </summary>
	public class WebRequestTests : FtpTestBase
	{
		static WebRequestTests()
		{
			// The framework's own "ftp:" creator is the longer prefix, so "ftp" alone would lose
			// to it; "ftp://" wins for every ftp URI.
			WebRequest.RegisterPrefix("ftp://", FtpWebRequest.Creator);
		}

		/// <summary>
		/// A request for a file of the test folder, with the test credentials and a timeout.
		/// </summary>
		private FtpWebRequest Request(string name, string method)
		{
			NewFtp().Dispose();
			// TrimEnd drops a trailing slash so only one slash goes before the name; a current
			// directory of "/" becomes "" and the URI path is "/d d.txt".
			string dir = Ftp.GetCurrentDirectory().TrimEnd('/');
			WebRequest request = WebRequest.Create("ftp://" + Host + ":" + Port + dir + "/" + name);
			// This type check fails if the prefix registration did not take effect.
			Assert.IsType<FtpWebRequest>(request);
			request.Credentials = new NetworkCredential(User, Pass);
			request.Method = method;
			// Timeout is in milliseconds, 15 seconds here.
			request.Timeout = 15000;
			return (FtpWebRequest)request;
		}

		private static string Read(WebResponse response)
		{
			// The two usings dispose the reader and the response even when reading throws.
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.ASCII))
				return reader.ReadToEnd();
		}

		[Fact]
		public void DownloadsAFileAndRaisesTheEvents()
		{
			Open();
			Upload("d d.txt", "downloaded through WebRequest");
			FtpWebRequest request = Request("d d.txt", WebRequestMethods.Ftp.DownloadFile);
			List<string> commands = new List<string>();
			List<RemoteFileSystemState> states = new List<RemoteFileSystemState>();
			int progress = 0;
			request.CommandResponse += delegate(object s, CommandResponseEventArgs e)
			{
				// The request raises CommandResponse with itself as the sender.
				Assert.Same(request, s);
				if (e.Command != null) commands.Add(e.Command);
			};
			request.StateChanged += delegate(object s, RemoteFileSystemStateChangedEventArgs e) { states.Add(e.State); };
			request.Progress += delegate(object s, FileSystemProgressEventArgs e) { progress++; };
			// The file name contains a space, so the download also shows it passes through the URI
			// path intact.
			Assert.Equal("downloaded through WebRequest", Read(request.GetResponse()));
			Assert.Contains("USER " + User, commands);
			Assert.Contains(commands, c => c.StartsWith("RETR "));
			Assert.Contains(RemoteFileSystemState.Connecting, states);
			Assert.True(progress > 0);

			request = Request("d d.txt", WebRequestMethods.Ftp.DownloadFile);
			// With no callback, EndGetResponse waits for the response and must give the same
			// content as the synchronous call.
			Assert.Equal("downloaded through WebRequest", Read(request.EndGetResponse(request.BeginGetResponse(null, null))));
		}

		[Fact]
		public void UploadsAFile()
		{
			Open();
			FtpWebRequest request = Request("u.txt", WebRequestMethods.Ftp.UploadFile);
			// The request stream is disposed before GetResponse is called, and the upload's
			// response body must be empty.
			using (Stream stream = request.GetRequestStream())
			{
				byte[] data = Encoding.ASCII.GetBytes("uploaded through WebRequest");
				stream.Write(data, 0, data.Length);
			}
			Assert.Equal("", Read(request.GetResponse()));
			Assert.Equal("uploaded through WebRequest", Download("u.txt"));
		}

		[Fact]
		public void AnErrorReplyIsAWebException()
		{
			Open();
			FtpWebRequest request = Request("missing.txt", WebRequestMethods.Ftp.DownloadFile);
			WebException ex = Assert.Throws<WebException>(() => request.GetResponse());
			Assert.Equal(WebExceptionStatus.ProtocolError, ex.Status);
			// The 550 reply is kept on the FtpException inside the WebException; the cast throws
			// InvalidCastException if another type is inside.
			Assert.Equal(550, ((FtpException)ex.InnerException).Response.Code);
			request = Request("missing/u.txt", WebRequestMethods.Ftp.UploadFile);
			// For an upload into a missing folder, the error already comes when the request stream
			// is obtained.
			ex = Assert.Throws<WebException>(() => request.EndGetRequestStream(request.BeginGetRequestStream(null, null)));
			Assert.Equal(WebExceptionStatus.ProtocolError, ex.Status);

			request = Request("d.txt", WebRequestMethods.Ftp.DownloadFile);
			request.Credentials = new NetworkCredential(User, "wrong-" + Pass);
			ex = Assert.Throws<WebException>(() => request.GetResponse());
			// Wrong credentials surface as a WebException whose inner FtpException has LoginFailed
			// status.
			Assert.Equal(FtpExceptionStatus.LoginFailed, ((FtpException)ex.InnerException).Status);
		}
	}
}
