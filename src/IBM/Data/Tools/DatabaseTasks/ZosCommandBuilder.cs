/*
 * Builds DB2 stored-procedure commands that carry a debugger daemon's host and port: one creates a
 * session, one sends a command, one fetches a report and one destroys the session. The host and
 * port are read once in the constructor and bound as fixed input values on every command built
 * afterwards. Reset rebuilds a cached set of six commands, and SetConnection calls Reset and then
 * attaches a connection to the four that exist. The set-session and cleanup builders return null,
 * so those cached slots and their properties stay null. The IDbCommandSource methods return fresh,
 * unconnected commands on each call and never touch the cached ones.
 */
namespace IBM.Data.Tools.DatabaseTasks {
    using System;
    using System.Data;
    using IBM.Data.DB2;
    using IBM.Data.Tools;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using IBM.Data.Tools.db2vcxml;
    using IBM.Data.Tools.db2vutlx;

    /// <summary>
    /// ComVisible(false) keeps this public class from being exposed to COM clients.
    /// </summary>
    [ComVisible(false)]
    public class ZosCommandBuilder : IDbCommandSource {
        /// <summary>
        /// The facility, source name and probe level are passed to every TraceEntry call below, so
        /// each trace record here is tagged the same way.
        /// </summary>
        private const TraceLogger.TraceLevel TRACE_FACILITY = TraceLogger.TraceLevel.TRACE_FACILITY_DEBUG_MANAGER;
        private const string SOURCE_FILE = "DBCommandBuilder.cs";
        private const int TRACE_PROBE_LEVEL = 4;

        /// <summary>
        /// Host and port are copied into fields once, so every command built later by this instance
        /// carries these two values.
        /// </summary>
        public ZosCommandBuilder(DebuggingSettings configParams){
            m_DebuggerDaemonHost = configParams.getDebuggerDaemonHost();
            m_DebuggerDaemonPort = configParams.getDebuggerDaemonPort();
        }

        /// <summary>
        /// Each call replaces all six cached commands with new instances, so any connection or
        /// parameter values set on the earlier ones are dropped.
        /// </summary>
        public void Reset(){
            // #trace logging
            s_resetTracer.TraceEntry("DBCommandBuilder.build()", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 1);
            // end trace logging

            m_initSessionCmd = BuildInitSession();
            // BuildSetSession always returns null, so this slot is null after every Reset.
            m_setSessionCmd = BuildSetSession();
            m_sendCmd = BuildSendCommand();
            m_getReportCmd = BuildGetReport();
            // CreateCleanupCommand also returns null, so the cleanup slot is null as well.
            m_cleanupCmd = CreateCleanupCommand();
            m_killSessionCmd = BuildKillSession();

            // #trace logging
            s_resetTracer.TraceExit(2, 0);
            // end trace logging
        }

        /// <summary>
        /// Reset runs first so the connection always goes onto freshly built commands.
        /// </summary>
        public void SetConnection(DB2Connection conn){
            // #trace logging
            s_setConnectionTracer.TraceEntry("DBCommandBuilder.build(String, DB2Connection)", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 3);
            // end trace logging

            Reset();
            // Only the four non-null commands get the connection; assigning Connection on the null
            // set-session or cleanup slot would throw NullReferenceException.
            m_getReportCmd.Connection = conn;
            m_sendCmd.Connection = conn;
            m_initSessionCmd.Connection = conn;
            m_killSessionCmd.Connection = conn;

            // #trace logging
            s_setConnectionTracer.TraceExit(4, 0);
            // end trace logging
        }

        /// <summary>
        /// Returns the cached command, which is null until Reset or SetConnection has run because
        /// the backing field starts as null; the trace exit code is 1 when a command is present and
        /// 0 otherwise.
        /// </summary>
        public DB2Command GetReportCommand {
            get {
                // #trace logging
                s_getReportCommandTracer.TraceEntry("DBCommandBuilder.GetReportCommand", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 5);
                s_getReportCommandTracer.TraceExit(6, m_getReportCmd != null ? 1 : 0);
                // end trace logging
                return m_getReportCmd;
            }
        }


        /// <summary>
        /// Same cached pattern: null before the first Reset.
        /// </summary>
        public DB2Command InitSessionCommand {
            get {
                 // #trace logging
                s_initSessionCommandTracer.TraceEntry("DBCommandBuilder.InitSessionCommand", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 9);
                s_initSessionCommandTracer.TraceExit(10, m_initSessionCmd != null ? 1 : 0);
                // end trace logging
                return m_initSessionCmd;
           }
        }


        /// <summary>
        /// Returns the cached send command; it has a connection only if SetConnection was used
        /// rather than Reset alone.
        /// </summary>
        public DB2Command SendCommand {
            get {
                 // #trace logging
                s_sendCommandTracer.TraceEntry("DBCommandBuilder.SendCommand", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 11);
                s_sendCommandTracer.TraceExit(12, m_sendCmd != null ? 1 : 0);
                // end trace logging
                return m_sendCmd;
           }
        }


        /// <summary>
        /// Always null after Reset, because BuildSetSession returns null.
        /// </summary>
        public DB2Command SetSessionCommand {
            get {
                // #trace logging
                s_setSessionCommandTracer.TraceEntry("DBCommandBuilder.SetSessionCommand", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 13);
                s_setSessionCommandTracer.TraceExit(14, m_setSessionCmd != null ? 1 : 0);
                // end trace logging
                return m_setSessionCmd;
            }
        }


        /// <summary>
        /// Always null after Reset, because CreateCleanupCommand returns null.
        /// </summary>
        public DB2Command CleanupCommand {
            get {
                // #trace logging
                s_cleanupCommandTracer.TraceEntry("DBCommandBuilder.CleanupCommand", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 15);
                s_cleanupCommandTracer.TraceExit(16, m_cleanupCmd != null ? 1 : 0);
                // end trace logging
                return m_cleanupCmd;
            }
        }


        /// <summary>
        /// Cached kill-session command, connected by SetConnection.
        /// </summary>
        public DB2Command KillSessionCommand {
            get {
                // #trace logging
                s_killSessionCommandTracer.TraceEntry("DBCommandBuilder.KillSessionCommand", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 17);
                s_killSessionCommandTracer.TraceExit(18, m_killSessionCmd != null ? 1 : 0);
                // end trace logging
                return m_killSessionCmd;
            }
        }


        // builds the won't ever change commands
        public DB2Command BuildInitSession() {
            // #trace logging
            s_buildInitSessionTracer.TraceEntry("DBCommandBuilder.buildInitSession()", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 19);
            // end trace logging

            DB2Command cmd = new DB2Command();
            // With CommandType.StoredProcedure, CommandText holds the procedure name rather than
            // an SQL statement.
            cmd.CommandText = initSessionProcedure;
            cmd.CommandType = CommandType.StoredProcedure;

            // The DB2Parameter arguments are name, type, size, direction, nullable flag,
            // precision, scale, source column, row version and value. SESSIONID has no value here,
            // so the caller must set it before executing. HOST and PORT already carry the
            // constructor's values, and RESULT is an output that can be read after execution.
            cmd.Parameters.Add(new DB2Parameter("SESSIONID", DB2Type.Integer,4, ParameterDirection.Input, true, 0, 0, "SESSIONID", DataRowVersion.Current, null));
            cmd.Parameters.Add(new DB2Parameter("HOST", DB2Type.VarChar, 128, ParameterDirection.Input, false, 0, 0, "HOST", DataRowVersion.Current, m_DebuggerDaemonHost));
            cmd.Parameters.Add(new DB2Parameter("PORT", DB2Type.Integer, 4, ParameterDirection.Input, false, 0, 0, "PORT", DataRowVersion.Current, m_DebuggerDaemonPort));
            cmd.Parameters.Add(new DB2Parameter("RESULT", DB2Type.Integer, 4, ParameterDirection.Output, true, 0, 0, "RESULT", DataRowVersion.Current, null));

            // #trace logging
            s_buildInitSessionTracer.TraceExit(20, cmd != null ? 1 : 0);
            // end trace logging
            return cmd;
        }

        /// <summary>
        /// This explicit interface implementation builds a new command on every call, so the caller
        /// gets one without a connection that is separate from the cached field.
        /// </summary>
        DB2Command IDbCommandSource.CreateReportCommand() {
            return BuildGetReport();
        }

        // builds the won't ever change (until we build more functionality into the debugger daemon!) commands
        public DB2Command BuildSetSession() {
            // #trace logging
            s_buildSetSessionTracer.TraceEntry("DBCommandBuilder.buildSetSession()", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 21);
            // Trace exit code 0 matches the null that is returned.
            s_buildSetSessionTracer.TraceExit(22, 0);
            // end trace logging

            return null;
        }

        /// <summary>
        /// Delegates to BuildInitSession, so each call yields a new, unconnected instance.
        /// </summary>
        DB2Command IDbCommandSource.CreateInitSessionCommand() {
            return BuildInitSession();
        }

        public DB2Command BuildSendCommand() {
            // #trace logging
            s_buildSendCommandTracer.TraceEntry("DBCommandBuilder.buildSendCommand()", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 23);
            // end trace logging

            DB2Command cmd = new DB2Command();
            // The send command's parameter layout matches init-session, with XMLDATA and BINDATA
            // inserted between PORT and RESULT.
            cmd.CommandText = sendCommandProcedure;
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add(new DB2Parameter("SESSIONID", DB2Type.Double, 8, ParameterDirection.Input, true, 0, 0, "SESSIONID", DataRowVersion.Current, null));
            cmd.Parameters.Add(new DB2Parameter("HOST", DB2Type.VarChar, 128, ParameterDirection.Input, false, 0, 0, "HOST", DataRowVersion.Current, m_DebuggerDaemonHost));
            cmd.Parameters.Add(new DB2Parameter("PORT", DB2Type.Integer, 4, ParameterDirection.Input, false, 0, 0, "PORT", DataRowVersion.Current, m_DebuggerDaemonPort));
            // XMLDATA and BINDATA are nullable inputs sized Int16.MaxValue, which is 32767. Both
            // start null, so the caller fills whichever payload it sends.
            cmd.Parameters.Add(new DB2Parameter("XMLDATA", DB2Type.LongVarChar, Int16.MaxValue, ParameterDirection.Input, true, 0, 0, "XMLDATA", DataRowVersion.Current, null));
            cmd.Parameters.Add(new DB2Parameter("BINDATA", DB2Type.LongVarBinary, Int16.MaxValue, ParameterDirection.Input, true, 0, 0, "BINDATA", DataRowVersion.Current, null));
            cmd.Parameters.Add(new DB2Parameter("RESULT", DB2Type.Integer, 4, ParameterDirection.Output, true, 0, 0, "RESULT", DataRowVersion.Current, null));

            // #trace logging
            s_buildSendCommandTracer.TraceExit(24, cmd != null ? 1 : 0);
            // end trace logging
            return cmd;
        }

        /// <summary>
        /// Returns a new send command on each call, separate from m_sendCmd.
        /// </summary>
        DB2Command IDbCommandSource.CreateSendCommand() {
            return BuildSendCommand();
        }

        /// <summary>
        /// The report command sends SESSIONID and WAITTIME and receives XMLDATA, BINDATA, MOREDATA
        /// and RESULT after execution.
        /// </summary>
        public DB2Command BuildGetReport() {
             // #trace logging
            s_buildGetReportTracer.TraceEntry("DBCommandBuilder.buildGetReport()", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 25);
            // end trace logging

            DB2Command cmd = new DB2Command();
            cmd.CommandText = getReportProcedure;
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add(new DB2Parameter("SESSIONID", DB2Type.Double, 8, ParameterDirection.Input, true, 0, 0, null, DataRowVersion.Current, null));
            cmd.Parameters.Add(new DB2Parameter("HOST", DB2Type.VarChar, 128, ParameterDirection.Input, false, 0, 0, "HOST", DataRowVersion.Current, m_DebuggerDaemonHost));
            cmd.Parameters.Add(new DB2Parameter("PORT", DB2Type.Integer, 4, ParameterDirection.Input, false, 0, 0, "PORT", DataRowVersion.Current, m_DebuggerDaemonPort));
            // These output parameters are sized Int16.MaxValue (32767) for the text and binary
            // report data.
            cmd.Parameters.Add(new DB2Parameter("XMLDATA", DB2Type.LongVarChar, Int16.MaxValue, ParameterDirection.Output, true, 0, 0, null, DataRowVersion.Current, null));
            cmd.Parameters.Add(new DB2Parameter("BINDATA", DB2Type.LongVarBinary, Int16.MaxValue, ParameterDirection.Output, true, 0, 0, null, DataRowVersion.Current, null));
            // WAITTIME is a nullable input with no value, so the caller sets it before each
            // execution.
            cmd.Parameters.Add(new DB2Parameter("WAITTIME", DB2Type.Integer, 4, ParameterDirection.Input, true, 0, 0, null, DataRowVersion.Current, null));
            // MOREDATA is an integer output filled by the procedure, alongside RESULT.
            cmd.Parameters.Add(new DB2Parameter("MOREDATA", DB2Type.Integer, 4, ParameterDirection.Output, true, 0, 0, null, DataRowVersion.Current, null));
            cmd.Parameters.Add(new DB2Parameter("RESULT", DB2Type.Integer, 4, ParameterDirection.Output, true, 0, 0, null, DataRowVersion.Current, null));

            // #trace logging
            s_buildGetReportTracer.TraceExit(26, cmd != null ? 1 : 0);
            // end trace logging

            return cmd;
        }

        /// <summary>
        /// Always yields null, because BuildSetSession does.
        /// </summary>
        DB2Command IDbCommandSource.CreateSetSessionCommand() {
            return BuildSetSession();
        }

        /// <summary>
        /// Returns null without building anything; the trace exit code 0 records the null result.
        /// </summary>
        public DB2Command CreateCleanupCommand() {
            //  #trace logging
            s_buildCleanupSessionTracer.TraceEntry("DBCommandBuilder.buildCleanupSession()", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 27);
            s_buildCleanupSessionTracer.TraceExit(28, 0);
            // end trace logging

            return null;
        }

        /// <summary>
        /// Uses the same four-parameter layout as init-session: SESSIONID, HOST and PORT as inputs
        /// and RESULT as an output.
        /// </summary>
        public DB2Command BuildKillSession() {
             // #trace logging
            s_buildKillSessionTracer.TraceEntry("DBCommandBuilder.buildKillSession()", TRACE_FACILITY, TRACE_PROBE_LEVEL, SOURCE_FILE, 29);
            // end trace logging

            DB2Command cmd = new DB2Command();
            // The procedure name comes from a protected field, so a derived class can replace it
            // before the commands are built.
            cmd.CommandText = killSessionProcedure;
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add(new DB2Parameter("SESSIONID", DB2Type.Double, 8, ParameterDirection.Input, true, 0, 0, "SESSIONID", DataRowVersion.Current, null));
            cmd.Parameters.Add(new DB2Parameter("HOST", DB2Type.VarChar, 128, ParameterDirection.Input, false, 0, 0, "HOST", DataRowVersion.Current, m_DebuggerDaemonHost));
            cmd.Parameters.Add(new DB2Parameter("PORT", DB2Type.Integer, 4, ParameterDirection.Input, false, 0, 0, "PORT", DataRowVersion.Current, m_DebuggerDaemonPort));
            cmd.Parameters.Add(new DB2Parameter("RESULT", DB2Type.Integer, 4, ParameterDirection.Output, true, 0, 0, "RESULT", DataRowVersion.Current, null));

            // #trace logging
            s_buildKillSessionTracer.TraceExit(30, cmd != null ? 1 : 0);
            // end trace logging

            return cmd;
        }

        /// <summary>
        /// Each call returns a new, unconnected kill-session command.
        /// </summary>
        DB2Command IDbCommandSource.CreateKillSessionCommand() {
            return BuildKillSession();
        }

        /// <summary>
        /// The cached commands are filled only by Reset, directly or through SetConnection, and are
        /// null before that.
        /// </summary>
        DB2Command m_initSessionCmd;
        DB2Command m_sendCmd;
        DB2Command m_setSessionCmd;
        DB2Command m_cleanupCmd;
        DB2Command m_killSessionCmd;
        DB2Command m_getReportCmd;

        /// <summary>
        /// These are protected instance fields rather than constants, so a subclass can assign
        /// other procedure names before the Build methods read them.
        /// </summary>
        protected string getReportProcedure = "DB2DEBUG.GET_REPORT";
        protected string sendCommandProcedure = "DB2DEBUG.PUT_COMMAND";
        protected string initSessionProcedure = "DB2DEBUG.CREATE_SESSION";

        protected string killSessionProcedure = "DB2DEBUG.DESTROY_SESSION";

        protected string setSessionProcedure;
        protected string cleanupProcedure;

        // debugger daemon infrastructure stuff
        string m_DebuggerDaemonHost;
        /// <summary>
        /// Stored as ushort, so the port lies in 0 to 65535, and it is bound to a DB2 Integer
        /// parameter in each builder.
        /// </summary>
        ushort m_DebuggerDaemonPort;

        /// <summary>
        /// Each traced member has its own static TraceLogger, and that logger is shared by all
        /// instances of this class.
        /// </summary>
        private static TraceLogger s_resetTracer = new TraceLogger();
        private static TraceLogger s_setConnectionTracer = new TraceLogger();
        private static TraceLogger s_getReportCommandTracer = new TraceLogger();
        private static TraceLogger s_initSessionCommandTracer = new TraceLogger();
        private static TraceLogger s_sendCommandTracer = new TraceLogger();
        private static TraceLogger s_setSessionCommandTracer = new TraceLogger();
        private static TraceLogger s_cleanupCommandTracer = new TraceLogger();
        private static TraceLogger s_killSessionCommandTracer = new TraceLogger();
        private static TraceLogger s_buildInitSessionTracer = new TraceLogger();
        private static TraceLogger s_buildSetSessionTracer = new TraceLogger();
        private static TraceLogger s_buildSendCommandTracer = new TraceLogger();
        private static TraceLogger s_buildGetReportTracer = new TraceLogger();
        private static TraceLogger s_buildCleanupSessionTracer = new TraceLogger();
        private static TraceLogger s_buildKillSessionTracer = new TraceLogger();
    }
}
