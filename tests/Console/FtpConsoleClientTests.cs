using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Dalratra.Licensing.Ftp;
using Microsoft.CSharp;
using Xunit;

namespace Dalratra.Tests.Console
{
	/// <summary>
	/// Drives the console client as a user types. Commands that need no server run the client's
	/// Main in this process with redirected console streams; sessions against the local vsftpd run
	/// it through a pseudo-terminal (script), because the password prompt reads keys
	/// (Console.ReadKey), which Mono answers only from a terminal.
	/// </summary>
	[Collection("Console")]
	public class FtpConsoleClientTests
	{
		private static readonly string Host = Env("FTP_HOST", "127.0.0.1");
		private static readonly string Port = Env("FTP_PORT", "2121");
		private static readonly string ImplicitPort = Env("FTP_IMPLICIT_PORT", "9990");
		private static readonly string User = Env("FTP_USER", "ftptest");
		private static readonly string Pass = Env("FTP_PASS", "ftptest");
		private static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

		private static string Env(string name, string value)
		{
			return Environment.GetEnvironmentVariable(name) ?? value;
		}

		private static void PassLicence()
		{
			typeof(DalratraLicenseManager).GetField("keyCheckedResult", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 1);
		}

		/// <summary>Runs Main in this process with the typed lines; returns what it printed.</summary>
		private static string Run(string typed, params string[] args)
		{
			PassLicence();
			MethodInfo main = Type.GetType("FtpSamples.FtpConsoleClient, FtpConsoleClient").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
			TextReader oldIn = System.Console.In;
			TextWriter oldOut = System.Console.Out;
			StringWriter output = new StringWriter();
			System.Console.SetIn(new StringReader(typed.Replace("|", "\n") + "\n"));
			System.Console.SetOut(output);
			try
			{
				Assert.True(Task.Run(() => main.Invoke(null, new object[] { args })).Wait(30000), "client did not quit");
			}
			finally
			{
				System.Console.SetIn(oldIn);
				System.Console.SetOut(oldOut);
			}
			return output.ToString();
		}

		private static int Count(string text, string part)
		{
			int count = 0;
			for (int i = text.IndexOf(part); i != -1; i = text.IndexOf(part, i + part.Length))
			{
				count++;
			}
			return count;
		}

		[Fact]
		public void HelpUnknownModesAndQuitWords()
		{
			string output = Run("|help|?|foo bar|active|passive|quit");
			Assert.Equal(2, Count(output, "ascii     help"));
			Assert.Contains("'foo' is not recognized as a supported command.", output);
			Assert.Contains("Passive mode is off.", output);
			Assert.Contains("Passive mode is on.", output);
			Assert.Equal(7, Count(output, "Ftp> "));
			foreach (string word in new[] { "exit", "bye", "!" })
			{
				Assert.Contains("Thanks for using DalratraFtp .NET", Run(word));
			}
		}

		[Fact]
		public void CommandsBeforeOpenSayNotConnected()
		{
			string[] commands = { "pwd", "cd x", "cd..", "cd/", "cd\\", "dir", "ls", "ls -l", "mkdir d", "rmdir d", "del f",
				"ren a b", "get f", "put f", "rget f", "rput f", "getdir d", "putdir d", "chmod 644 f", "calc f", "timedif",
				"ascii", "binary", "ccc", "user u", "close", "disconnect" };
			string output = Run(string.Join("|", commands) + "|quit");
			Assert.Equal(commands.Length, Count(output, "Not connected."));
		}

		[Fact]
		public void OpenRefusesEmptyHostBadPortAndTooManyWords()
		{
			string output = Run("open|| |h 0|open h x|open h 70000|open a b c d|quit", Host, "port");
			Assert.Contains("Connect to: ", output);
			Assert.Equal(2, Count(output, "Host name cannot be empty"));
			Assert.Equal(4, Count(output, "Invalid port number."));
			Assert.Equal(2, Count(output, "Usage: hostname [port] [security]"));
			Assert.Contains("Usage: hostname", Run("quit", "a", "b", "c", "d"));
		}

		[Fact]
		public void StartedWithoutTestCodeStopsAtTheLicence()
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, "FtpConsoleClient.exe") + "\"")
			{
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
			};
			using (Process process = Process.Start(info))
			{
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				Assert.True(process.WaitForExit(30000));
				Assert.NotEqual(0, process.ExitCode);
				Assert.Contains("DalratraFtp Console Client Demo", output);
				Assert.Contains("Your trial BelroRo is expired.", output);
			}
		}

		[Fact]
		public void OpenAskingForHostThenUserPasswordAndClose()
		{
			using (Session s = new Session())
			{
				s.Expect("Ftp> ");
				s.Send("open");
				s.Expect("Connect to: ");
				s.Send(Host + " " + Port);
				string login = s.Login();
				Assert.Contains(new string('*', Pass.Length) + "\r\n", login);
				Assert.Contains("230", login);
				Assert.Contains("Already connected. Disconnect first.", s.Do("open " + Host + " " + Port));
				Assert.Contains("Disconnecting...", s.Do("close"));
				s.Send("open " + Host + " " + Port);
				s.Expect("User: ");
				s.Send(User);
				s.Expect("Password: ");
				s.Send("wrong");
				Assert.Contains("530", s.Expect("Ftp> "));
				s.Send("user " + User);
				s.Expect("Password: ");
				s.Send(Pass);
				Assert.Contains("230", s.Expect("Ftp> "));
				s.Do("close");
				Assert.Contains("Not connected.", s.Do("disconnect"));
				s.Quit();
			}
		}

		[Fact]
		public void DirectoryCommands()
		{
			using (Session s = Session.LoggedIn())
			{
				s.Do("mkdir sub");
				s.Do("mkdir tree");
				s.Do("mkdir tree/deep");
				s.Put("a.txt", "hello");
				Assert.Contains("3 ftp file(s) found", s.Do("dir"));
				Assert.Contains("1 ftp file(s) found", s.Do("dir tree"));
				Assert.Contains(s.Dir + "\"", s.Do("pwd"));
				string names = s.Do("ls");
				Assert.Contains("\na.txt\r\n", names);
				Assert.Contains("\ntree\r\n", names);
				Assert.DoesNotContain("-rw", names);
				Assert.Contains("-rw", s.Do("ls -l"));
				s.Do("rmdir sub");
				s.Do("rmdir -r tree");
				Assert.Contains("1 ftp file(s) found", s.Do("dir"));
				Assert.Contains("\"/\"", s.Do("cd/"));
				s.Do("cd " + s.RemotePath);
				Assert.DoesNotContain(s.Dir, s.Do("cd.."));
				s.Do("cd " + s.RemotePath);
				Assert.Contains("\"/\"", s.Do("cd\\"));
				s.Quit();
			}
		}

		[Fact]
		public void FileCommandsAndDeleteQuestion()
		{
			using (Session s = Session.LoggedIn())
			{
				s.Put("a.txt", "hello");
				s.Do("ren a.txt b.txt");
				File.Delete(Path.Combine(s.LocalDir, "a.txt"));
				s.Do("get b.txt");
				Assert.Equal("hello", File.ReadAllText(Path.Combine(s.LocalDir, "b.txt")));
				s.Do("del b.txt");
				s.Do("mkdir sub");
				s.Put("c.txt", "c");
				s.Put("d.dat", "d");
				s.Put("sub/e.txt", "e");
				s.Do("del *.txt");
				Assert.Contains("Total size: 2 B", s.Do("calc -r ."));
				s.Send("del -r sub");
				s.Expect("Are you sure you want to delete all files [y/n]?");
				s.Send("maybe");
				s.Expect("Are you sure you want to delete all files [y/n]?");
				s.Send("n");
				s.Expect("Ftp> ");
				Assert.Contains("Total size: 2 B", s.Do("calc -r ."));
				s.Send("del -r sub");
				s.Expect("[y/n]?");
				s.Send("y");
				s.Expect("Ftp> ");
				Assert.Contains("Total size: 1 B", s.Do("calc -r ."));

				Directory.CreateDirectory(Path.Combine(s.LocalDir, "up", "in"));
				File.WriteAllText(Path.Combine(s.LocalDir, "up", "in", "x.txt"), "xyz");
				s.Do("putdir " + Path.Combine(s.LocalDir, "up"));
				Directory.Delete(Path.Combine(s.LocalDir, "up"), true);
				s.Do("getdir up");
				Assert.Equal("xyz", File.ReadAllText(Path.Combine(s.LocalDir, "up", "in", "x.txt")));
				Assert.Contains("Path does not exist.", s.Do("putdir nowhere"));
				s.Quit();
			}
		}

		[Fact]
		public void ResumeCommandsGiveTheirThreeAnswers()
		{
			using (Session s = Session.LoggedIn())
			{
				s.Put("r.txt", "0123456789");
				File.WriteAllText(Path.Combine(s.LocalDir, "r.txt"), "0123");
				Assert.Contains("6 byte(s) downloaded", s.Do("rget r.txt"));
				Assert.Equal("0123456789", File.ReadAllText(Path.Combine(s.LocalDir, "r.txt")));
				Assert.Contains("File has been already downloaded", s.Do("rget r.txt"));
				File.WriteAllText(Path.Combine(s.LocalDir, "r.txt"), "0123456789AB");
				Assert.Contains("Local file is larger than remote file", s.Do("rget r.txt"));

				Assert.Contains("2 byte(s) uploaded", s.Do("rput r.txt"));
				Assert.Contains("File has been already uploaded", s.Do("rput r.txt"));
				File.WriteAllText(Path.Combine(s.LocalDir, "r.txt"), "01");
				Assert.Contains("Remote file is larger than local file", s.Do("rput r.txt"));
				s.Quit();
			}
		}

		[Fact]
		public void ChmodCalcTimeTypeAndModes()
		{
			using (Session s = Session.LoggedIn())
			{
				s.Do("mkdir sub");
				s.Put("a.txt", "hello");
				s.Put("sub/b.txt", "abc");
				s.Do("chmod 600 a.txt");
				Assert.Contains("-rw-------", s.Do("dir"));
				s.Do("chmod -r 640 .");
				Assert.Contains("-rw-r-----", s.Do("dir sub"));
				Assert.Contains("Total size: 5 B", s.Do("calc *.txt"));
				Assert.Contains("Total size: 8 B", s.Do("calc -r ."));
				Assert.Contains("Time difference between the client PC and the FTP server: ", s.Do("timedif"));
				Assert.Contains("Transfer type is switched to ASCII.", s.Do("ascii"));
				Assert.Contains("TYPE A", s.Do("get a.txt"));
				Assert.Contains("Transfer type is switched to BINARY.", s.Do("binary"));
				Assert.Contains("Passive mode is off.", s.Do("active"));
				Assert.Contains("PORT", s.Do("dir"));
				Assert.Contains("Passive mode is on.", s.Do("passive"));
				Assert.Contains("PASV", s.Do("ls"));
				Assert.Contains("The control connection is not secured.", s.Do("ccc"));
				s.Quit();
			}
		}

		[Fact]
		public void SecuredConnectionsAskAboutTheCertificate()
		{
			using (Session s = new Session(Host, Port, "ex"))
			{
				s.Expect("[a,y,n]?");
				s.Send("n");
				Assert.Contains("failed", s.Expect("Ftp> "));
				s.Send("open " + Host + " " + Port + " ex");
				Assert.Contains("Subject: CN=localhost", s.Expect("[a,y,n]?"));
				s.Send("y");
				s.Login();
				Assert.Contains("257", s.Do("pwd"));
				Assert.Contains("CCC\r\n", s.Do("ccc"));
				s.Do("close");
				s.Send("open " + Host + " " + ImplicitPort + " im");
				s.Expect("[a,y,n]?");
				s.Send("a");
				s.Login();
				Assert.Contains("257", s.Do("pwd"));
				// "a" put the certificate among the trusted roots: the next connection trusts it
				// without asking (a prompt would stop Login from seeing "User: ").
				s.Do("close");
				s.Send("open " + Host + " " + ImplicitPort + " im");
				s.Login();
				s.Quit();
			}
		}

		/// <summary>
		/// The client in a pseudo-terminal, started through a launcher compiled here that passes the
		/// licence check (as the in-process tests do) and then calls the client's Main.
		/// </summary>
		private sealed class Session : IDisposable
		{
			private static readonly object CompileLock = new object();
			private static string _launcher;
			private readonly Process _process;
			private readonly StringBuilder _output = new StringBuilder();
			private int _mark;
			private bool _made;
			public readonly string LocalDir = Path.Combine(Path.GetTempPath(), "ftpcc-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			public readonly string Dir = "cc" + Guid.NewGuid().ToString("N").Substring(0, 8);
			public string RemotePath;

			public Session(params string[] args)
			{
				Directory.CreateDirectory(Path.Combine(LocalDir, "home"));
				ProcessStartInfo info = new ProcessStartInfo("script", "-qfec \"mono '" + Launcher() + "' " + string.Join(" ", args) + "\" /dev/null")
				{
					UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = LocalDir,
				};
				info.EnvironmentVariables["TERM"] = "xterm";
				info.EnvironmentVariables["HOME"] = Path.Combine(LocalDir, "home");
				_process = Process.Start(info);
				new Thread(ReadOutput) { IsBackground = true }.Start();
			}

			public static Session LoggedIn()
			{
				Session s = new Session(Host, Port);
				s.Login();
				s.RemotePath = Regex.Match(s.Do("pwd"), "257 \"([^\"]*)\"").Groups[1].Value.TrimEnd('/') + "/" + s.Dir;
				s.Do("mkdir " + s.RemotePath + "|cd " + s.RemotePath);
				s._made = true;
				return s;
			}

			private static string Launcher()
			{
				lock (CompileLock)
				{
					if (_launcher == null)
					{
						string path = Path.Combine(BinDir, "FtpConsoleClient.TestLauncher.exe");
						CompilerResults result = new CSharpCodeProvider().CompileAssemblyFromSource(
							new CompilerParameters { GenerateExecutable = true, OutputAssembly = path },
							"using System.Reflection; static class L { static void Main(string[] a) {" +
							" BindingFlags f = BindingFlags.NonPublic | BindingFlags.Static;" +
							" Assembly.Load(\"Dalratra.Ftp\").GetType(\"Dalratra.Licensing.Ftp.DalratraLicenseManager\").GetField(\"keyCheckedResult\", f).SetValue(null, 1);" +
							" Assembly.Load(\"FtpConsoleClient\").GetType(\"FtpSamples.FtpConsoleClient\").GetMethod(\"Main\", f).Invoke(null, new object[] { a }); } }");
						Assert.False(result.Errors.HasErrors, "launcher did not compile");
						_launcher = path;
					}
					return _launcher;
				}
			}

			private void ReadOutput()
			{
				char[] buffer = new char[4096];
				int read;
				while ((read = _process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
				{
					lock (_output)
					{
						_output.Append(buffer, 0, read);
					}
				}
			}

			/// <summary>Waits for the text; returns the output since the last wait, terminal codes removed.</summary>
			public string Expect(string text)
			{
				DateTime end = DateTime.Now.AddSeconds(30);
				while (true)
				{
					lock (_output)
					{
						string all = _output.ToString();
						int index = all.IndexOf(text, _mark, StringComparison.Ordinal);
						if (index != -1)
						{
							string part = all.Substring(_mark, index + text.Length - _mark);
							_mark = index + text.Length;
							return Regex.Replace(part, "\x1b(\\[[0-9;?]*[A-Za-z]|[=>])", string.Empty);
						}
						Assert.True(DateTime.Now < end, "no \"" + text + "\" in:\n" + all.Substring(_mark));
					}
					Thread.Sleep(50);
				}
			}

			public void Send(string line)
			{
				_process.StandardInput.Write(line + "\r");
				_process.StandardInput.Flush();
			}

			/// <summary>Types each '|'-separated command and returns the output up to the last prompt.</summary>
			public string Do(string lines)
			{
				StringBuilder output = new StringBuilder();
				foreach (string line in lines.Split('|'))
				{
					Send(line);
					output.Append(Expect("Ftp> "));
				}
				return output.ToString();
			}

			public string Login()
			{
				Expect("User: ");
				Send(User);
				Expect("Password: ");
				Send(Pass);
				return Expect("Ftp> ");
			}

			public void Put(string name, string text)
			{
				File.WriteAllText(Path.Combine(LocalDir, Path.GetFileName(name)), text);
				Do("put " + Path.GetFileName(name));
				if (name.Contains("/"))
				{
					Do("ren " + Path.GetFileName(name) + " " + name);
				}
			}

			public void Quit()
			{
				if (_made)
				{
					Do("rmdir -r " + RemotePath);
				}
				Send("quit");
				Expect("Thanks for using DalratraFtp .NET");
				Assert.True(_process.WaitForExit(10000));
			}

			public void Dispose()
			{
				if (!_process.HasExited)
				{
					_process.Kill();
				}
				_process.WaitForExit(5000);
				try
				{
					Directory.Delete(LocalDir, true);
				}
				catch (IOException)
				{
				}
			}
		}
	}
}
