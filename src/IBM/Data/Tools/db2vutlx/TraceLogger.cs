using System.Diagnostics;
using IBM.Data.Tools.db2vcxml;

namespace IBM.Data.Tools.db2vutlx
{
	/// <summary>
	/// Writes trace lines through System.Diagnostics.Trace when "trace = on" is in the settings.
	/// </summary>
	public class TraceLogger
	{
		public enum TraceLevel { ALL, Entry, Function, Verbose, DBCOMMANDBUILDERFACTORY, TRACE_FACILITY_DEBUG_MANAGER }

		/// <summary>
		/// Set by TraceEntry and used by every later line; before the first entry they print as
		/// empty.
		/// </summary>
		private string method;
		private string sourceFile;

		/// <summary>
		/// The level is printed only in this entry line, e.g. "Verbose entry 3 (a.cs:10)".
		/// </summary>
		public void TraceEntry(string methodName, TraceLevel level, int probe, string file, int line)
		{
			method = methodName;
			sourceFile = file;
			Write(level + " entry " + probe + " (" + file + ":" + line + ")");
		}

		public void TraceExit(int probe, int returnCode)
		{
			Write("exit " + probe + " rc " + returnCode);
		}

		public void TraceExit(int probe, bool result)
		{
			Write("exit " + probe + " " + result);
		}

		public void TraceInfo(int probe, string text)
		{
			Write(probe + ": " + text);
		}

		// a message when the condition does not hold
		public void TraceAssert(bool condition, int probe, string text)
		{
			if (!condition)
				Write("assert " + probe + ": " + text);
		}

		// a message with its return code
		public void TraceError(int probe, string text, int returnCode)
		{
			Write(probe + ": " + text + " rc " + returnCode);
		}

		private void Write(string text)
		{
			// The text is built even when trace is off; only the write is skipped.
			if (DbConfig.IsTraceOn())
				Trace.WriteLine("db2vdbax " + sourceFile + " " + method + ": " + text);
		}
	}
}
