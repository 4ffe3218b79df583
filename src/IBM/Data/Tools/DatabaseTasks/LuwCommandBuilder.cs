/*
 * Builds and caches six DB2 stored-procedure commands that create, select, feed, read from, clear
 * and end a session on the server, each keyed by a SESSIONID parameter. Reset builds every command
 * fresh through the Build and Create methods, and SetConnection runs Reset and then binds all six
 * to one connection. The getter properties hand out those cached instances, while the explicit
 * IDbCommandSource methods return new commands that have no connection. Every builder and getter
 * writes a trace entry and exit through its own static TraceLogger.
 */
namespace IBM.Data.Tools.DatabaseTasks
{
    using System;
    using System.Data;
    using System.Runtime.InteropServices;
    using IBM.Data.DB2;
    using IBM.Data.Tools.db2vcxml;
    using IBM.Data.Tools.db2vutlx;

    /// <summary>
    /// The cached command fields stay null until Reset or SetConnection has run, so callers that
    /// read the properties first get null back.
    /// </summary>
    [ComVisible(false)]
    public class LuwCommandBuilder : IDbCommandSource
    {
        /// <summary>
        /// One shared level passed to every TraceEntry call in this class, so changing it moves all
        /// of this class's trace output together.
        /// </summary>
        private const TraceLogger.TraceLevel ComponentLevel = (TraceLogger.TraceLevel)9;
        private const string SourceFile = "DBCommandBuilder.cs";
        /// <summary>
        /// Cached commands are replaced as a set by Reset, and a command handed out earlier keeps
        /// its old connection and parameter values because it is never reused.
        /// </summary>
        private DB2Command reportCommand = null;
        private DB2Command sendCommand = null;
        private DB2Command initSessionCommand = null;
        private DB2Command setSessionCommand = null;
        private DB2Command cleanupCommand = null;
        private DB2Command killSessionCommand = null;
        /// <summary>
        /// Each operation has its own static logger, shared by every instance of the class, pairing
        /// one TraceEntry with one TraceExit.
        /// </summary>
        private static TraceLogger resetTrace = new TraceLogger();
        private static TraceLogger setConnectionTrace = new TraceLogger();
        private static TraceLogger reportCommandTrace = new TraceLogger();
        private static TraceLogger reservedTrace = new TraceLogger();
        private static TraceLogger initSessionCommandTrace = new TraceLogger();
        private static TraceLogger sendCommandTrace = new TraceLogger();
        private static TraceLogger setSessionCommandTrace = new TraceLogger();
        private static TraceLogger cleanupCommandTrace = new TraceLogger();
        private static TraceLogger killSessionCommandTrace = new TraceLogger();
        private static TraceLogger buildInitSessionTrace = new TraceLogger();
        private static TraceLogger buildSetSessionTrace = new TraceLogger();
        private static TraceLogger buildSendCommandTrace = new TraceLogger();
        private static TraceLogger buildGetReportTrace = new TraceLogger();
        private static TraceLogger buildCleanupSessionTrace = new TraceLogger();
        private static TraceLogger buildKillSessionTrace = new TraceLogger();
        /// <summary>
        /// These names are instance fields read only when a command is built, so a subclass that
        /// assigns other procedure names in its constructor changes every command built afterwards.
        /// </summary>
        protected string ReportProcedure = "SYSPROC.PSMD_GET_REPORT";
        protected string SendProcedure = "SYSPROC.PSMD_PUT_COMMAND";
        protected string InitSessionProcedure = "SYSPROC.PSMD_INIT_SESSION";
        protected string SetSessionProcedure = "SYSPROC.PSMD_SET_SESSION";
        protected string CleanupProcedure = "SYSPROC.PSMD_CLEAR_SESSION";
        protected string KillSessionProcedure = "SYSPROC.PSMD_TERM_SESSION";

        public LuwCommandBuilder(DebuggingSettings debuggingSettings)
        {
        }

        /// <summary>
        /// Rebuilding discards whatever parameter values and connection the old commands held, and
        /// the new commands start with Connection unset.
        /// </summary>
        public void Reset()
        {
            // The trace method name and file string are fixed text and do not have to match this
            // member's name.
            resetTrace.TraceEntry("DBCommandBuilder.build()", ComponentLevel, 4, "DBCommandBuilder.cs", 1);
            // Each builder makes its own DB2Command, so no two cached fields ever point at the
            // same object.
            initSessionCommand = BuildInitSession();
            setSessionCommand = BuildSetSession();
            sendCommand = BuildSendCommand();
            reportCommand = BuildGetReport();
            cleanupCommand = CreateCleanupCommand();
            killSessionCommand = BuildKillSession();
            resetTrace.TraceExit(2, 0);
        }

        /// <summary>
        /// Calling this again with another connection rebuilds all commands rather than moving the
        /// existing ones, so commands taken from the getters before the call stay on the old
        /// connection.
        /// </summary>
        public void SetConnection(DB2Connection connection)
        {
            setConnectionTrace.TraceEntry("DBCommandBuilder.build(String, DB2Connection)", ComponentLevel, 4, "DBCommandBuilder.cs", 3);
            // Reset must come first, because before any build the six fields are null and the
            // assignments below would throw NullReferenceException.
            Reset();
            // All six commands share the same connection object, so opening or closing it affects
            // every one of them.
            reportCommand.Connection = connection;
            sendCommand.Connection = connection;
            initSessionCommand.Connection = connection;
            setSessionCommand.Connection = connection;
            cleanupCommand.Connection = connection;
            killSessionCommand.Connection = connection;
            setConnectionTrace.TraceExit(4, 0);
        }

        /// <summary>
        /// Getters only return the cached instance and never build one on demand, so a null result
        /// means neither Reset nor SetConnection has run yet.
        /// </summary>
        public DB2Command GetReportCommand
        {
            get
            {
                reportCommandTrace.TraceEntry("DBCommandBuilder.GetReportCommand", ComponentLevel, 4, "DBCommandBuilder.cs", 5);
                // The exit code written to the trace is 1 when a command is cached and 0 when the
                // field is still null.
                reportCommandTrace.TraceExit(6, (reportCommand != null) ? 1 : 0);
                return reportCommand;
            }
        }


        public DB2Command InitSessionCommand
        {
            get
            {
                initSessionCommandTrace.TraceEntry("DBCommandBuilder.InitSessionCommand", ComponentLevel, 4, "DBCommandBuilder.cs", 9);
                initSessionCommandTrace.TraceExit(10, (initSessionCommand != null) ? 1 : 0);
                return initSessionCommand;
            }
        }


        public DB2Command SendCommand
        {
            get
            {
                sendCommandTrace.TraceEntry("DBCommandBuilder.SendCommand", ComponentLevel, 4, "DBCommandBuilder.cs", 11);
                sendCommandTrace.TraceExit(12, (sendCommand != null) ? 1 : 0);
                return sendCommand;
            }
        }


        public DB2Command SetSessionCommand
        {
            get
            {
                setSessionCommandTrace.TraceEntry("DBCommandBuilder.SetSessionCommand", ComponentLevel, 4, "DBCommandBuilder.cs", 13);
                setSessionCommandTrace.TraceExit(14, (setSessionCommand != null) ? 1 : 0);
                return setSessionCommand;
            }
        }


        public DB2Command CleanupCommand
        {
            get
            {
                cleanupCommandTrace.TraceEntry("DBCommandBuilder.CleanupCommand", ComponentLevel, 4, "DBCommandBuilder.cs", 15);
                cleanupCommandTrace.TraceExit(16, (cleanupCommand != null) ? 1 : 0);
                return cleanupCommand;
            }
        }


        public DB2Command KillSessionCommand
        {
            get
            {
                killSessionCommandTrace.TraceEntry("DBCommandBuilder.KillSessionCommand", ComponentLevel, 4, "DBCommandBuilder.cs", 17);
                killSessionCommandTrace.TraceExit(18, (killSessionCommand != null) ? 1 : 0);
                return killSessionCommand;
            }
        }


        /// <summary>
        /// The command is returned with no connection and with null parameter values, so the caller
        /// sets SESSIONID and a connection before executing and reads RESULT afterwards.
        /// </summary>
        public DB2Command BuildInitSession()
        {
            buildInitSessionTrace.TraceEntry("DBCommandBuilder.buildInitSession()", ComponentLevel, 4, "DBCommandBuilder.cs", 19);
            DB2Command db2Command = new DB2Command();
            db2Command.CommandText = InitSessionProcedure;
            db2Command.CommandType = System.Data.CommandType.StoredProcedure;
            // DB2Parameter arguments run as name, type, size, direction, nullable, precision,
            // scale, source column, row version and value, so this input is an 8-byte Double that
            // starts with a null value.
            db2Command.Parameters.Add(new DB2Parameter("SESSIONID", DB2Type.Double, 8, System.Data.ParameterDirection.Input, true, 0, 0, "SESSIONID", System.Data.DataRowVersion.Current, null));
            // RESULT is an Output parameter, so its Value is filled in by the provider after the
            // call and not by the caller.
            db2Command.Parameters.Add(new DB2Parameter("RESULT", DB2Type.Integer, 4, System.Data.ParameterDirection.Output, true, 0, 0, "RESULT", System.Data.DataRowVersion.Current, null));
            buildInitSessionTrace.TraceExit(20, (db2Command != null) ? 1 : 0);
            return db2Command;
        }

        /// <summary>
        /// Unlike GetReportCommand, this explicit interface member returns a new report command on
        /// every call, with no connection bound.
        /// </summary>
        DB2Command IDbCommandSource.CreateReportCommand()
        {
            return BuildGetReport();
        }

        /// <summary>
        /// Same SESSIONID and RESULT pair as BuildInitSession, but the parameters are created with
        /// a null source column, which only matters when values come from a DataRow.
        /// </summary>
        public DB2Command BuildSetSession()
        {
            buildSetSessionTrace.TraceEntry("DBCommandBuilder.buildSetSession()", ComponentLevel, 4, "DBCommandBuilder.cs", 21);
            DB2Command db2Command = new DB2Command();
            db2Command.CommandText = SetSessionProcedure;
            db2Command.CommandType = System.Data.CommandType.StoredProcedure;
            // The null source column means no DataRow column is mapped to this parameter, unlike
            // the commands built with "SESSIONID".
            db2Command.Parameters.Add(new DB2Parameter("SESSIONID", DB2Type.Double, 8, System.Data.ParameterDirection.Input, true, 0, 0, null, System.Data.DataRowVersion.Current, null));
            db2Command.Parameters.Add(new DB2Parameter("RESULT", DB2Type.Integer, 4, System.Data.ParameterDirection.Output, true, 0, 0, null, System.Data.DataRowVersion.Current, null));
            buildSetSessionTrace.TraceExit(22, (db2Command != null) ? 1 : 0);
            return db2Command;
        }

        DB2Command IDbCommandSource.CreateInitSessionCommand()
        {
            return BuildInitSession();
        }

        /// <summary>
        /// Sends one request to the session: the caller fills SESSIONID, XMLDATA and BINDATA before
        /// executing, then reads RESULT.
        /// </summary>
        public DB2Command BuildSendCommand()
        {
            buildSendCommandTrace.TraceEntry("DBCommandBuilder.buildSendCommand()", ComponentLevel, 4, "DBCommandBuilder.cs", 23);
            DB2Command db2Command = new DB2Command();
            db2Command.CommandText = SendProcedure;
            db2Command.CommandType = System.Data.CommandType.StoredProcedure;
            db2Command.Parameters.Add(new DB2Parameter("SESSIONID", DB2Type.Double, 8, System.Data.ParameterDirection.Input, true, 0, 0, "SESSIONID", System.Data.DataRowVersion.Current, null));
            // XMLDATA is a LongVarChar input with size 32767, so the text put into Value is sent
            // as a long character string.
            db2Command.Parameters.Add(new DB2Parameter("XMLDATA", DB2Type.LongVarChar, 32767, System.Data.ParameterDirection.Input, true, 0, 0, "XMLDATA", System.Data.DataRowVersion.Current, null));
            // BINDATA carries binary input of size 32767 next to the XML text, and both are
            // declared nullable, so either may be left null.
            db2Command.Parameters.Add(new DB2Parameter("BINDATA", DB2Type.LongVarBinary, 32767, System.Data.ParameterDirection.Input, true, 0, 0, "BINDATA", System.Data.DataRowVersion.Current, null));
            db2Command.Parameters.Add(new DB2Parameter("RESULT", DB2Type.Integer, 4, System.Data.ParameterDirection.Output, true, 0, 0, "RESULT", System.Data.DataRowVersion.Current, null));
            buildSendCommandTrace.TraceExit(24, (db2Command != null) ? 1 : 0);
            return db2Command;
        }

        DB2Command IDbCommandSource.CreateSendCommand()
        {
            return BuildSendCommand();
        }

        /// <summary>
        /// Reading a report uses six parameters: the caller supplies SESSIONID and WAITTIME, and
        /// after the call XMLDATA, BINDATA, MOREDATA and RESULT hold the returned values.
        /// </summary>
        public DB2Command BuildGetReport()
        {
            buildGetReportTrace.TraceEntry("DBCommandBuilder.buildGetReport()", ComponentLevel, 4, "DBCommandBuilder.cs", 25);
            DB2Command db2Command = new DB2Command();
            db2Command.CommandText = ReportProcedure;
            db2Command.CommandType = System.Data.CommandType.StoredProcedure;
            db2Command.Parameters.Add(new DB2Parameter("SESSIONID", DB2Type.Double, 8, System.Data.ParameterDirection.Input, true, 0, 0, null, System.Data.DataRowVersion.Current, null));
            // Here XMLDATA and BINDATA are Output parameters, the reverse of the send command, so
            // the caller reads their Value after executing instead of setting it.
            db2Command.Parameters.Add(new DB2Parameter("XMLDATA", DB2Type.LongVarChar, 32767, System.Data.ParameterDirection.Output, true, 0, 0, null, System.Data.DataRowVersion.Current, null));
            db2Command.Parameters.Add(new DB2Parameter("BINDATA", DB2Type.LongVarBinary, 32767, System.Data.ParameterDirection.Output, true, 0, 0, null, System.Data.DataRowVersion.Current, null));
            // WAITTIME is the only input besides SESSIONID and is an Integer, so it must be set on
            // each command before it runs.
            db2Command.Parameters.Add(new DB2Parameter("WAITTIME", DB2Type.Integer, 4, System.Data.ParameterDirection.Input, true, 0, 0, null, System.Data.DataRowVersion.Current, null));
            db2Command.Parameters.Add(new DB2Parameter("MOREDATA", DB2Type.Integer, 4, System.Data.ParameterDirection.Output, true, 0, 0, null, System.Data.DataRowVersion.Current, null));
            db2Command.Parameters.Add(new DB2Parameter("RESULT", DB2Type.Integer, 4, System.Data.ParameterDirection.Output, true, 0, 0, null, System.Data.DataRowVersion.Current, null));
            buildGetReportTrace.TraceExit(26, (db2Command != null) ? 1 : 0);
            return db2Command;
        }

        DB2Command IDbCommandSource.CreateSetSessionCommand()
        {
            return BuildSetSession();
        }

        /// <summary>
        /// Uses the Create prefix instead of Build but follows the same pattern: SESSIONID in,
        /// RESULT out, no connection bound.
        /// </summary>
        public DB2Command CreateCleanupCommand()
        {
            buildCleanupSessionTrace.TraceEntry("DBCommandBuilder.buildCleanupSession()", ComponentLevel, 4, "DBCommandBuilder.cs", 27);
            DB2Command db2Command = new DB2Command();
            db2Command.CommandText = CleanupProcedure;
            db2Command.CommandType = System.Data.CommandType.StoredProcedure;
            db2Command.Parameters.Add(new DB2Parameter("SESSIONID", DB2Type.Double, 8, System.Data.ParameterDirection.Input, true, 0, 0, "SESSIONID", System.Data.DataRowVersion.Current, null));
            db2Command.Parameters.Add(new DB2Parameter("RESULT", DB2Type.Integer, 4, System.Data.ParameterDirection.Output, true, 0, 0, "RESULT", System.Data.DataRowVersion.Current, null));
            buildCleanupSessionTrace.TraceExit(28, (db2Command != null) ? 1 : 0);
            return db2Command;
        }

        /// <summary>
        /// Identical in shape to the cleanup command and differs only in the procedure name taken
        /// from KillSessionProcedure.
        /// </summary>
        public DB2Command BuildKillSession()
        {
            buildKillSessionTrace.TraceEntry("DBCommandBuilder.buildKillSession()", ComponentLevel, 4, "DBCommandBuilder.cs", 29);
            DB2Command db2Command = new DB2Command();
            db2Command.CommandText = KillSessionProcedure;
            db2Command.CommandType = System.Data.CommandType.StoredProcedure;
            db2Command.Parameters.Add(new DB2Parameter("SESSIONID", DB2Type.Double, 8, System.Data.ParameterDirection.Input, true, 0, 0, "SESSIONID", System.Data.DataRowVersion.Current, null));
            db2Command.Parameters.Add(new DB2Parameter("RESULT", DB2Type.Integer, 4, System.Data.ParameterDirection.Output, true, 0, 0, "RESULT", System.Data.DataRowVersion.Current, null));
            buildKillSessionTrace.TraceExit(30, (db2Command != null) ? 1 : 0);
            return db2Command;
        }

        /// <summary>
        /// Returns a new command on each call, so closing a session through the interface never
        /// touches the cached KillSessionCommand.
        /// </summary>
        DB2Command IDbCommandSource.CreateKillSessionCommand()
        {
            return BuildKillSession();
        }

        /// <summary>
        /// These constants hold the same numbers passed as literals to TraceEntry and TraceExit
        /// above, and the calls do not read them, so changing a value here changes no trace output.
        /// </summary>
        private struct TraceIds
        {
            public const int ResetEntry = 1;
            public const int ResetExit = 2;
            public const int SetConnectionEntry = 3;
            public const int SetConnectionExit = 4;
            public const int ReportCommandEntry = 5;
            public const int ReportCommandExit = 6;
            public const int ReservedEntry = 7;
            public const int ReservedExit = 8;
            public const int InitSessionCommandEntry = 9;
            public const int InitSessionCommandExit = 10;
            public const int SendCommandEntry = 11;
            public const int SendCommandExit = 12;
            public const int SetSessionCommandEntry = 13;
            public const int SetSessionCommandExit = 14;
            public const int CleanupCommandEntry = 15;
            public const int CleanupCommandExit = 16;
            public const int KillSessionCommandEntry = 17;
            public const int KillSessionCommandExit = 18;
            public const int BuildInitSessionEntry = 19;
            public const int BuildInitSessionExit = 20;
            public const int BuildSetSessionEntry = 21;
            public const int BuildSetSessionExit = 22;
            public const int BuildSendCommandEntry = 23;
            public const int BuildSendCommandExit = 24;
            public const int BuildGetReportEntry = 25;
            public const int BuildGetReportExit = 26;
            public const int BuildCleanupSessionEntry = 27;
            public const int BuildCleanupSessionExit = 28;
            public const int BuildKillSessionEntry = 29;
            public const int BuildKillSessionExit = 30;
        }

        [ComVisible(false)]
        private struct ReturnCodes
        {
            public const int Level10 = 10;
            public const int Level9 = 9;
            public const int Level8 = 8;
            public const int Level7 = 7;
            public const int Level4 = 4;
            public const int Level3 = 3;
            public const int Level2 = 2;
            public const int Level1 = 1;
        }
    }
}
