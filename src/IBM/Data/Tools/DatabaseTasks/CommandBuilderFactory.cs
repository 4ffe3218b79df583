/*
 * Chooses a command builder from the server platform and version found in a debugging session's
 * connection XML. CreateCommandBuilder rejects null settings and reads the connection node. It
 * parses that node through XmlHelper.ReadConnection, then switches first on platform and then on
 * version. DB2 LUW and the ODBC and OLE DB DB2 variants map to LuwCommandBuilder, and DB2 z/OS
 * maps to ZosCommandBuilder, each for V8 or V9 only. Every other combination throws
 * DebugNotSupportedException. The trace loggers are static, so every call shares them.
 */
using System;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.db2vutlx;

namespace IBM.Data.Tools.DatabaseTasks
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class CommandBuilderFactory
	{

		private static TraceLogger m_utlTrace = new TraceLogger();
		private static TraceLogger m_utlValidate = new TraceLogger();
		private static TraceLogger.TraceLevel m_dbgctx = TraceLogger.TraceLevel.DBCOMMANDBUILDERFACTORY;
		private static string s_sourceFile = "DBCommandBuilder.cs";



		// --------------------------------------------------------------------------
		// CreateCommandBuilder
		// --------------------------------------------------------------------------
		public static IDbCommandSource CreateCommandBuilder(DebuggingSettings debuggingSettings)
		{

			// declare variables
			IDbCommandSource DBCmdBld = null;
			DbPlatformName type;
			DbPlatformVersion version;
			System.Xml.XmlNode connectionXml;
			CatalogOptions serverinfo;

			m_utlTrace.TraceEntry( "DBCommandBuilderFactory.createDBCommandBuilder(DebuggingSettings)", m_dbgctx, 4, s_sourceFile, TraceIds.TraceSourceId );

		// check arguments
			if (null == debuggingSettings)
			{
				m_utlTrace.TraceError( 0, "debuggingSettings == null", 0 );
				// The error is traced before the throw so the failure shows in the log.
				throw new ArgumentException("debuggingSettings");
			}


			// set variables
			DBCmdBld = null;
			// Zero stays the value when the XML or its server info is missing, and the switch
			// below then reaches its default and throws unless zero equals a listed platform.
			type = 0;
			version = 0;
			connectionXml = debuggingSettings.getConnectionXml();

	if (connectionXml != null)
	{
		serverinfo = XmlHelper.ReadConnection( connectionXml );

		if (serverinfo != null)
		{
			type = serverinfo.GetPlatformName();
			m_utlTrace.TraceInfo( 0, string.Format("server type is {0}", type.ToString()) );

			version = serverinfo.GetPlatformVersion();
			m_utlTrace.TraceInfo( 0, string.Format("serverVersion is {0}", version.ToString()) );
		}
	}

	// For example, a z/OS server reporting V9 gets a ZosCommandBuilder, while a z/OS server
	// reporting any other version throws before any builder is made.
	switch ( type )
     {

	case DbPlatformName.IBMDATA_DB2LUW:
	case DbPlatformName.IBMDATA_ODBCDB2NT:
	case DbPlatformName.IBMDATA_ODBCDB2UNIX:
	case DbPlatformName.IBMDATA_ODBCDB2WIN:
	case DbPlatformName.IBMDATA_OLEDB:
		switch ( version )
		{
		case DbPlatformVersion.IBMDATA_V8:
		case DbPlatformVersion.IBMDATA_V9:


			// create command builder based on current version of server
			DBCmdBld = new LuwCommandBuilder(debuggingSettings);
			break;
		default:
			throw new DebugNotSupportedException();
		}
		break;
	case DbPlatformName.IBMDATA_DB2ZOS:
		switch ( version )
		{
		case DbPlatformVersion.IBMDATA_V8:
		case DbPlatformVersion.IBMDATA_V9:

			// create command builder based on current version of server

			DBCmdBld = new ZosCommandBuilder(debuggingSettings);
			break;
		default:
			throw new DebugNotSupportedException();
		}
		break;

	default:
		throw new DebugNotSupportedException();
	}
	

	// Only reached after a builder was assigned, since every other path throws, so this always
	// logs true.
	m_utlTrace.TraceExit( TraceIds.TraceEventId, DBCmdBld != null );

	return DBCmdBld;

		}


		/// <summary>
		/// Fixed identifiers handed to TraceEntry and TraceExit.
		/// </summary>
		private struct TraceIds
		{
			public static int TraceSourceId = 1;
			public static int TraceEventId = 2;
		}


	} // class

} // namespace
