using System;
using System.Collections.Generic;
using System.Text;

namespace FtpSamples
{
	/// <summary>
	/// Console helpers for the FTP console client: command line splitting and coloured output.
	/// </summary>
	internal static class ConsoleUtil
	{
		/// <summary>
		/// Splits a command line into words at spaces and tabs. Double quotes keep spaces in one
		/// word and are dropped. An empty line gives one empty word.
		/// </summary>
		public static string[] ParseParams(string s)
		{
			List<string> words = new List<string>();
			StringBuilder word = new StringBuilder();
			bool quoted = false;
			bool inWord = false;

			foreach (char c in s)
			{
				if (c == '"')
				{
					quoted = !quoted;
					inWord = true;
				}
				else if (!quoted && (c == ' ' || c == '\t'))
				{
					if (inWord)
					{
						words.Add(word.ToString());
						word.Length = 0;
						inWord = false;
					}
				}
				else
				{
					word.Append(c);
					inWord = true;
				}
			}

			if (inWord || words.Count == 0)
			{
				words.Add(word.ToString());
			}

			return words.ToArray();
		}

		public static void WriteError(string message)
		{
			WriteLine(ConsoleColor.Red, message);
		}

		public static void WriteInfo(string message)
		{
			WriteLine(ConsoleColor.Yellow, message);
		}

		public static void WriteInfo(string format, params object[] args)
		{
			WriteLine(ConsoleColor.Yellow, string.Format(format, args));
		}

		/// <summary>
		/// Writes a line in the given colour, then resets the console colours.
		/// </summary>
		public static void WriteLine(ConsoleColor color, string text)
		{
			Console.ForegroundColor = color;
			Console.WriteLine(text);
			Console.ResetColor();
		}
	}
}
