// Stand-in for the maker's SSH core library (not the maker's code): an SSH session channel used as a
// byte pipe (e.g. the "sftp" subsystem). It hands on to SSH.NET 2025.1.0's internal channel, reached
// by reflection: BaseClient.Session -> ISession.CreateChannelSession() -> IChannelSession.Open(),
// SendSubsystemRequest, SendData and the DataReceived/Closed events.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Dalratra.SecureShell;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Dalratra.Net
{
	internal class ShellChannel
	{
		private static readonly Assembly SshNet = typeof(SshClient).Assembly;
		private static readonly Type ISessionType = SshNet.GetType("Renci.SshNet.ISession");
		private static readonly Type IChannelType = SshNet.GetType("Renci.SshNet.Channels.IChannel");
		private static readonly Type IChannelSessionType = SshNet.GetType("Renci.SshNet.Channels.IChannelSession");
		private static readonly PropertyInfo DataProperty = SshNet.GetType("Renci.SshNet.Common.ChannelDataEventArgs").GetProperty("Data");

		private readonly SftpClientSession session;
		private readonly object channel;
		private readonly object sync = new object();
		private readonly Queue<byte[]> received = new Queue<byte[]>();
		private int headOffset;
		private bool closed;
		private Exception error;

		internal ShellChannel(SftpClientSession session, object sshSession)
		{
			this.session = session;
			try
			{
				channel = ISessionType.GetMethod("CreateChannelSession").Invoke(sshSession, null);
				AddHandler("DataReceived", "OnDataReceived");
				AddHandler("Closed", "OnClosed");
				IChannelType.GetEvent("Exception").AddEventHandler(channel, new EventHandler<ExceptionEventArgs>(OnException));
				IChannelSessionType.GetMethod("Open").Invoke(channel, null);
			}
			catch (Exception e)
			{
				throw SshException.Wrap(e);
			}
		}

		/// <summary>
		/// Starts a subsystem (e.g. "sftp") on the channel.
		/// </summary>
		public void AddSubsystem(string name)
		{
			bool accepted;
			try
			{
				accepted = (bool)IChannelSessionType.GetMethod("SendSubsystemRequest").Invoke(channel, new object[] { name });
			}
			catch (Exception e)
			{
				throw SshException.Wrap(e);
			}
			if (!accepted)
				throw new SshException("The server refused the subsystem '" + name + "'.", SshExceptionStatus.ProtocolError);
		}

		/// <summary>
		/// Reads what has arrived (at least one byte), waiting up to the session's timeout; a closed
		/// channel throws.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count)
		{
			lock (sync)
			{
				while (received.Count == 0 && !closed)
				{
					if (!Monitor.Wait(sync, session.Timeout))
						throw new SshException("Timed out waiting for data from the server.", SshExceptionStatus.Timeout);
				}
				if (received.Count == 0)
					throw error != null ? SshException.Wrap(error) : new SshException("The server has closed the channel.", SshExceptionStatus.ConnectionClosed);

				byte[] head = received.Peek();
				int n = Math.Min(count, head.Length - headOffset);
				Buffer.BlockCopy(head, headOffset, buffer, offset, n);
				headOffset += n;
				if (headOffset == head.Length)
				{
					received.Dequeue();
					headOffset = 0;
				}
				return n;
			}
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			try
			{
				IChannelType.GetMethod("SendData", new Type[] { typeof(byte[]), typeof(int), typeof(int) }).Invoke(channel, new object[] { buffer, offset, count });
			}
			catch (Exception e)
			{
				throw SshException.Wrap(e);
			}
		}

		public void Close()
		{
			((IDisposable)channel).Dispose();
			OnClosed(this, null);
		}

		// The channel's event argument types are internal to SSH.NET: the handlers take EventArgs.
		private void AddHandler(string eventName, string methodName)
		{
			EventInfo info = IChannelType.GetEvent(eventName);
			MethodInfo method = typeof(ShellChannel).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
			info.AddEventHandler(channel, Delegate.CreateDelegate(info.EventHandlerType, this, method));
		}

		private void OnDataReceived(object sender, EventArgs e)
		{
			ArraySegment<byte> segment = (ArraySegment<byte>)DataProperty.GetValue(e, null);
			byte[] data = new byte[segment.Count];
			Buffer.BlockCopy(segment.Array, segment.Offset, data, 0, data.Length);
			lock (sync)
			{
				received.Enqueue(data);
				Monitor.PulseAll(sync);
			}
		}

		private void OnClosed(object sender, EventArgs e)
		{
			lock (sync)
			{
				closed = true;
				Monitor.PulseAll(sync);
			}
		}

		private void OnException(object sender, ExceptionEventArgs e)
		{
			lock (sync)
			{
				error = e.Exception;
				closed = true;
				Monitor.PulseAll(sync);
			}
		}
	}
}
