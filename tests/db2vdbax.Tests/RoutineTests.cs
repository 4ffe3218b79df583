/*
 * Runs a stored procedure, a table function and a scalar function through the routine tasks, and
 * runs the procedure under the debugger session commands. xUnit builds a new instance for each
 * test, so Setup runs before every test: it empties rt_log and sysproc.psmd_sessions and replaces
 * the three routines. rt_order writes to rt_log and Log reads the table back, which shows which
 * scripts and calls were kept by the commit or rollback. Debug tests also read
 * sysproc.psmd_sessions and take the task's connection by reflection to check what the session
 * left on it. The last tests check which commands each platform's builder hands out and which
 * platforms the debugger refuses.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Xml;
using IBM.Data.DB2;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.DatabaseTasks;
using IBM.Data.Tools.db2vcxml;
using Xunit;

namespace IBM.Data.Tools.Tests
{
	public class RoutineTests
	{
		// the routines under test: a procedure that logs its call, a table function and a scalar function
		private const string Setup = @"CREATE TABLE IF NOT EXISTS rt_log (seq serial, entry varchar(40));
TRUNCATE rt_log;
DELETE FROM sysproc.psmd_sessions;
CREATE OR REPLACE PROCEDURE rt_order(qty integer, price double precision, label varchar,
    OUT total double precision, OUT note varchar) LANGUAGE plpgsql AS $$
BEGIN
    IF qty <= 0 THEN RAISE EXCEPTION 'quantity % is not positive', qty; END IF;
    INSERT INTO rt_log (entry) VALUES ('order ' || label);
    total := qty * price;
    note := label || ' x' || qty;
END $$;
CREATE OR REPLACE FUNCTION rt_series(n integer, word varchar) RETURNS TABLE (pos integer, item varchar)
    LANGUAGE sql AS $$ SELECT g, word || g FROM generate_series(1, n) g $$;
CREATE OR REPLACE FUNCTION rt_repeat(n integer, word varchar) RETURNS varchar
    LANGUAGE sql AS $$ SELECT repeat(word, n) $$;";

		public RoutineTests()
		{
			// rt_order raises when qty is not positive; otherwise e.g. qty 4 and price 2.5 give
			// total 10 and note "pen x4" and log "order pen".
			TestServer.Sql(Setup);
		}

		private static DB2Parameter Parm(string name, DB2Type type, ParameterDirection direction, object value)
		{
			DB2Parameter parm = new DB2Parameter(name, type);
			parm.Direction = direction;
			parm.Value = value;
			return parm;
		}

		private static ArrayList OrderParms(int qty)
		{
			// Parameters follow rt_order's order: three inputs, then TOTAL and NOTE as outputs
			// that start null and are filled by the call.
			return new ArrayList(new DB2Parameter[] {
				Parm("QTY", DB2Type.Integer, ParameterDirection.Input, qty),
				Parm("PRICE", DB2Type.Double, ParameterDirection.Input, 2.5),
				Parm("LABEL", DB2Type.VarChar, ParameterDirection.Input, "pen"),
				Parm("TOTAL", DB2Type.Double, ParameterDirection.Output, null),
				Parm("NOTE", DB2Type.VarChar, ParameterDirection.Output, null) });
		}

		private static string Log()
		{
			ArrayList entries = new ArrayList();
			// The serial seq column keeps entries in insertion order; an empty log joins to "".
			foreach (DataRow row in TestServer.Sql("SELECT entry FROM rt_log ORDER BY seq").Rows)
				entries.Add(row[0]);
			return string.Join(",", (string[])entries.ToArray(typeof(string)));
		}

		[Theory]
		[InlineData(DbCommitRollback.Commit, "pre,order pen,post")]
		[InlineData(DbCommitRollback.Rollback, "")]
		public void ProcedureRunsBetweenItsScriptsAndHandsBackItsOutput(DbCommitRollback mode, string logLeft)
		{
			Recorder recorder = new Recorder();
			ArrayList parms = OrderParms(4);
			// With Commit the pre script, the procedure's own insert and the post script all stay,
			// giving "pre,order pen,post"; with Rollback the log ends up empty, so the scripts and
			// the call share one transaction ended by the mode.
			RoutineTask task = new TaskDbAccess().CreateConnectTask("PUBLIC.RT_ORDER", ObjectType.SPROC,
				new ScriptSettings("INSERT INTO RT_LOG (ENTRY) VALUES ('pre')", "INSERT INTO RT_LOG (ENTRY) VALUES ('post')", parms, mode),
				recorder, null, TestServer.Options());
			TestServer.Run(task);

			Assert.Equal(1, recorder.Code);
			// Output parameters arrive as rows of an OUTPUT table in parameter order, TOTAL first
			// as the text "10" (4 x 2.5).
			Assert.Equal("10", recorder.Rows("OUTPUT")[0]["OUTPUT"]);
			Assert.Equal("pen x4", recorder.Rows("OUTPUT")[1]["OUTPUT"]);
			// The output value is also written back into the DB2Parameter object that was passed
			// in.
			Assert.Equal("pen x4", ((DB2Parameter)parms[4]).Value);
			Assert.Equal(logLeft, Log());
		}

		[Theory]
		[InlineData(ObjectType.TableFunction, "PUBLIC.RT_SERIES", "", 3, "ab3")]
		[InlineData(ObjectType.ScalarFunction, "PUBLIC.RT_REPEAT", "", 1, "ababab")]
		[InlineData(ObjectType.ScalarFunction, "PUBLIC.RT_REPEAT", "platform=\"ZOS\"", 1, "ababab")]
		public void FunctionsTakeTheirArgumentsAsCastFunctions(ObjectType type, string name, string platform, int rows, string last)
		{
			// Traced: RT_SERIES(3, 'ab') gives three rows ending in ab3 in the last column, and
			// RT_REPEAT(3, 'ab') gives one row ababab; the ZOS connection must give the same.
			ArrayList parms = new ArrayList(new DB2Parameter[] {
				Parm("N", DB2Type.Integer, ParameterDirection.Input, 3),
				Parm("WORD", DB2Type.VarChar, ParameterDirection.Input, "ab") });
			RoutineTask task = new TaskDbAccess().CreateConnectTaskNamed(name, type,
				new ScriptSettings(null, null, parms, DbCommitRollback.NONE), new Recorder(), null, TestServer.ConnectionXml(platform));
			string messages;
			// GetMessages runs the task and returns the result sets, with the rows in the first
			// DataSet's RESULTSET table.
			ArrayList results = task.GetMessages(out messages);

			DataTable result = ((DataSet)results[0]).Tables["RESULTSET"];
			Assert.Null(messages);
			Assert.Equal(rows, result.Rows.Count);
			Assert.Equal(last, result.Rows[rows - 1][result.Columns.Count - 1]);
		}

		[Theory]
		[InlineData(ObjectType.SPROC, "PUBLIC.RT_ORDER", 0, "quantity 0 is not positive")]
		[InlineData(ObjectType.TableFunction, "PUBLIC.RT_SERIES", "3 OR 1=1", "Invalid numeric parameter value: 3 OR 1=1")]
		public void RoutineErrorCompletesWithCodeTwoAndLeavesNothing(ObjectType type, string name, object qty, string error)
		{
			Recorder recorder = new Recorder();
			ArrayList parms = OrderParms(0);
			((DB2Parameter)parms[0]).Value = qty;
			// The first case fails inside the procedure; the second passes "3 OR 1=1" as the
			// numeric argument, which must be refused with an invalid numeric parameter message.
			RoutineTask task = new TaskDbAccess().CreateConnectTask(name, type,
				new ScriptSettings("INSERT INTO RT_LOG (ENTRY) VALUES ('pre')", null, parms, DbCommitRollback.Commit),
				recorder, null, TestServer.Options());
			TestServer.Run(task);

			Assert.Equal(2, recorder.Code);
			Assert.Contains(error, recorder.AllMessages());
			// The log is empty although the mode is Commit, so a failing routine also undoes the
			// pre script.
			Assert.Equal("", Log());

			Recorder sync = new Recorder();
			// A second task over the same parameters, run with RunSync, must report the same error
			// in its own recorder.
			new TaskDbAccess().CreateConnectTask(name, type, new ScriptSettings(null, null, parms, DbCommitRollback.Commit),
				sync, null, TestServer.Options()).RunSync();
			Assert.Contains(error, sync.AllMessages());
		}

		private static XmlNode ConnectionNode(string attributes)
		{
			// Hands back the root element of the connection XML, which DebuggingSettings takes as
			// a node.
			XmlDocument document = new XmlDocument();
			document.LoadXml(TestServer.ConnectionXml(attributes));
			return document.DocumentElement;
		}

		[Theory]
		[InlineData("platform=\"IBMDATA_DB2LUW\" version=\"IBMDATA_V9\"", 1)]
		[InlineData("platform=\"IBMDATA_DB2ZOS\" version=\"IBMDATA_V9\"", 0)]
		public void DebugTaskRunsTheRoutineInTheDebuggerSession(string platform, int sessions)
		{
			Recorder recorder = new Recorder();
			TaskExecuteRoutine task = new TaskDbAccess().CreateDebugTask("PUBLIC.RT_ORDER",
				new SessionSettings("77", OrderParms(2), DbCommitRollback.Commit), recorder, null,
				new DebuggingSettings(ConnectionNode(platform), "dbghost", 8001));
			// The non-public DbConnection property is read before the run, so the same connection
			// can be checked after the task has finished.
			DB2Connection connection = ((Db2Connector)typeof(DbAccessTask).GetProperty("DbConnection",
				BindingFlags.NonPublic | BindingFlags.Instance).GetValue(task)).AdoConn;
			string messages;
			ArrayList results = task.GetMessages(out messages);

			Assert.Null(messages);
			Assert.Equal(1, recorder.Code);
			// The OUTPUT row holds TOTAL, here 2 x 2.5 = 5.
			Assert.Equal("5", ((DataSet)results[0]).Tables["OUTPUT"].Rows[0]["OUTPUT"]);
			DataTable session = TestServer.Sql("SELECT application_name, client_workstation, cleared_at FROM sysproc.psmd_sessions WHERE sessionid = 77");
			// Only the LUW V9 connection leaves a session row; the z/OS one leaves none.
			Assert.Equal(sessions, session.Rows.Count);
			if (sessions != 0)
			{
				// The session row records the debugger host and port as application name and the
				// session id as workstation, and cleared_at must be set once the run ends.
				Assert.Equal("DB2DEBUGD-dbghost:8001", session.Rows[0][0]);
				Assert.Equal("SESSION-77", session.Rows[0][1]);
				Assert.NotEqual(DBNull.Value, session.Rows[0][2]);
			}
			// The client information set for the session must be null again on the connection
			// afterwards.
			Assert.Null(connection.ClientApplicationInformation);
			Assert.Null(connection.ClientWorkStation);
		}

		[Fact]
		public void DebugRoutineErrorCompletesWithCodeTwoAndEndsTheSession()
		{
			Recorder recorder = new Recorder();
			TaskExecuteRoutine task = new TaskDbAccess().CreateDebugTaskWithId("PUBLIC.RT_ORDER",
				new SessionSettings("78", OrderParms(0), DbCommitRollback.Commit), 60, recorder, null,
				new DebuggingSettings(ConnectionNode(""), "dbghost", 8001));
			string messages;
			task.GetMessages(out messages);

			Assert.Equal(2, recorder.Code);
			Assert.Contains("quantity 0 is not positive", messages);
			Assert.Equal(1, TestServer.Sql("SELECT 1 FROM sysproc.psmd_sessions WHERE sessionid = 78 AND cleared_at IS NOT NULL").Rows.Count);
		}

		[Theory]
		[InlineData("IBMDATA_DB2LUW", "SYSPROC.PSMD_GET_REPORT", "SYSPROC.PSMD_INIT_SESSION", "SYSPROC.PSMD_SET_SESSION")]
		[InlineData("IBMDATA_DB2ZOS", "DB2DEBUG.GET_REPORT", "DB2DEBUG.CREATE_SESSION", null)]
		public void CommandBuildersHandOutTheCommandsTheirInterfaceNames(string platform, string report, string initSession, string setSession)
		{
			// The factory picks the builder from the platform in the connection node; on z/OS no
			// set-session command exists, hence the null-conditional access.
			IDbCommandSource source = CommandBuilderFactory.CreateCommandBuilder(
				new DebuggingSettings(ConnectionNode("platform=\"" + platform + "\" version=\"IBMDATA_V9\""), "dbghost", 8001));

			Assert.Equal(report, source.CreateReportCommand().CommandText);
			Assert.Equal(initSession, source.CreateInitSessionCommand().CommandText);
			Assert.Equal(setSession, source.CreateSetSessionCommand()?.CommandText);
			// With no debugging settings the factory method returns null instead of a task.
			Assert.Null(new TaskDbAccess().CreateDebugTask("PUBLIC.RT_ORDER",
				new SessionSettings("80", OrderParms(1), DbCommitRollback.Commit), new Recorder(), null, null));
		}

		[Theory]
		[InlineData("platform=\"AS400\" version=\"IBMDATA_V9\"")]
		[InlineData("platform=\"IBMDATA_DB2LUW\" version=\"V7\"")]
		[InlineData("platform=\"IBMDATA_DB2ZOS\" version=\"UDB390V8\"")]
		public void DebuggerRefusesUnsupportedPlatforms(string platform)
		{
			// AS400, LUW at version V7 and z/OS at UDB390V8 are all refused with
			// DebugNotSupportedException when the task is created, before anything runs.
			Assert.Throws<DebugNotSupportedException>(() => new TaskDbAccess().CreateDebugTask("PUBLIC.RT_ORDER",
				new SessionSettings("79", OrderParms(1), DbCommitRollback.Commit), new Recorder(), null,
				new DebuggingSettings(ConnectionNode(platform), "dbghost", 8001)));
		}
	}
}
