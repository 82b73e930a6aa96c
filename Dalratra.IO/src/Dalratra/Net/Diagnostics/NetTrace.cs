using System;
using System.Diagnostics;

namespace Dalratra.Net.Diagnostics
{
	/// <summary>
	/// Writes the library's trace messages to the "Dalratra.Net" trace source (off unless
	/// switched on in the application configuration).
	/// </summary>
	internal static class NetTrace
	{
		private static readonly TraceSource traceSource = new TraceSource("Dalratra.Net", SourceLevels.Off);

		public static void WriteLine(TraceEventCache cache, object source, TraceEventType type, int id, string message, string category)
		{
			if (!traceSource.Switch.ShouldTrace(type))
				return;

			traceSource.TraceEvent(type, id, "[{0}] {1}: {2}", category, source, message);
		}

		public static void WriteLine(TraceEventCache cache, object source, TraceEventType type, int id, string message, string category, byte[] buffer, int offset, int count)
		{
			if (!traceSource.Switch.ShouldTrace(type))
				return;

			WriteLine(cache, source, type, id, message + " " + BitConverter.ToString(buffer, offset, count), category);
		}
	}
}
