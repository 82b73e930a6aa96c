/*
 * Builds single-line SCP control messages. Each instance holds one command kind and, for file and
 * directory creation, a mode, a length and a path. ToString renders the message text from the
 * kind, and ToBytes appends a newline and encodes the result for sending. FormatCode turns a
 * command kind into a printable form.
 */
using System;
using System.Text;

using Dalratra.Net;


internal class ScpCommand
{
	#region Fields

	private const uint _ChunkSize = 0;

	/// <summary>
	/// Fills both time fields of the SetTime line, so that line always reads "T0 0 0 0 ".
	/// </summary>
	private const uint _TimeStamp = 0;

	private readonly long _length;

	private readonly string _path;

	private readonly byte[] _mode;

	private readonly ScpCommandKind _command;

	#endregion

	#region Constructors

	public ScpCommand(ScpCommandKind cmd)
	{
		// Only the default kind and FinishDirectory are accepted here; every other kind throws
		// ArgumentException.
		if (cmd != default(ScpCommandKind) && cmd != ScpCommandKind.FinishDirectory)
		{
			throw new ArgumentException("command");
		}
		_command = cmd;
	}

	/// <summary>
	/// Only CreateFile and CreateDirectory are accepted. Both require a non-null mode and path, and
	/// the length is not checked.
	/// </summary>
	public ScpCommand(ScpCommandKind cmd, byte[] mode, long length, string path)
	{
		if ((cmd == ScpCommandKind.CreateFile)
			|| (cmd == ScpCommandKind.CreateDirectory))
		{
			if (mode == null)
			{
				throw new ArgumentNullException("mode");
			}
			if (path == null)
			{
				throw new ArgumentNullException("filename", "Path cannot be null.");
			}
		}
		else
		{
			throw new ArgumentException("command");
		}

		_command = cmd;
		_mode = mode;
		_length = length;
		_path = path;
	}

	public byte[] ToBytes(Encoding encoding)
	{
		// The trailing newline ends the message line. The given encoding applies to the whole
		// text, including the path, although the mode bytes were already read as ASCII in
		// ToString.
		string text = ToString() + '\n';
		return encoding.GetBytes(text);
	}
	#endregion

	public override string ToString()
	{
		switch (_command)
		{
			case ScpCommandKind.CreateFile:
				{
					// Produces "C", the mode bytes read as ASCII, then the length and the path,
					// separated by spaces.
					return "C" + System.Text.Encoding.ASCII.GetString(_mode, 0, _mode.Length) + " " + _length + " " + _path;
				}
			case ScpCommandKind.SetTime:
				{
					return "T" + _TimeStamp + " 0 " + _TimeStamp + " 0 ";
				}
			case ScpCommandKind.CreateDirectory:
				{
					return "D" + System.Text.Encoding.ASCII.GetString(_mode, 0, _mode.Length) + " 0 " + _path;
				}
			case ScpCommandKind.FinishDirectory:
				{
					return "E";
				}
		}
		// Any kind not matched above renders as "X".
		return "X";
	}

	public static string FormatCode(ScpCommandKind kind)
	{
		// The cast keeps only the low byte of the kind's value.
		int charval = (byte)kind;

		// Space, control codes and values of 127 and above are shown as two hex digits in
		// parentheses, so 10 gives "(0A)", while a value of 67 gives "C".
		if ((charval <= 32)
			|| (charval >= 127))
		{
			return string.Format("({0:X2})", charval);
		}

		return ((char)charval).ToString();
	}

	#region Properties

	public ScpCommandKind Command
	{
		get
		{
			return _command;
		}
	}

	public long Length
	{
		get
		{
			return _length;
		}
	}
	#endregion
}
