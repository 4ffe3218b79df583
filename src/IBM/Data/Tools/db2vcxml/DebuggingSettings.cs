using System;
using System.Xml;

namespace IBM.Data.Tools.db2vcxml
{
	/// <summary>
	/// What the caller hands a debugger session: the connection XML and where the debugger daemon listens.
	/// </summary>
	public class DebuggingSettings
	{
		private XmlNode connectionXml;
		private string daemonHost;
		private ushort daemonPort;

		public DebuggingSettings(XmlNode connectionXml, string daemonHost, ushort daemonPort)
		{
			this.connectionXml = connectionXml;
			this.daemonHost = daemonHost;
			this.daemonPort = daemonPort;
		}

		public DebuggingSettings(XmlNode connectionXml) : this(connectionXml, null, 0)
		{
		}

		public XmlNode getConnectionXml()
		{
			return connectionXml;
		}

		public bool hasDebuggerDaemonHost()
		{
			return NameValidator.IsValid(daemonHost);
		}

		public bool hasDebuggerDaemonPort()
		{
			return daemonPort != 0;
		}

		public string getDebuggerDaemonHost()
		{
			return daemonHost;
		}

		public ushort getDebuggerDaemonPort()
		{
			return daemonPort;
		}
	}

	/// <summary>
	/// The connection's platform or version has no debugger support.
	/// </summary>
	public class DebugNotSupportedException : Exception
	{
		public DebugNotSupportedException() : base(IBM.Data.Tools.Utilities.Common.CNLS.loadString("DebugNotSupported"))
		{
		}
	}
}
