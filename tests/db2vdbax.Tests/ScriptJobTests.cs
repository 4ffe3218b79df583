/*
 * Runs scripts through the script task and checks what depends on them: options comments, the
 * connection's current schema, drop tasks, the connection test, batches of scripts, XML queries,
 * assembly install and, on z/OS connections, the procedure build utility. Most tests go through
 * Run, which builds the task from strings with an XML connection carrying extra attributes, and
 * Returned, which searches every cell of every result set. Build tests pass BuildOptions as
 * config: CREATE and DROP PROCEDURE then go to the utility, and the test server records each
 * request in SYSPROC.DSNTPSMP_LOG. Return codes the utility should give are seeded in
 * SYSPROC.DSNTPSMP_RETURNCODES under the qualified procedure name.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using IBM.Data.DB2;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.DatabaseTasks;
using IBM.Data.Tools.db2vcxml;
using Xunit;

namespace IBM.Data.Tools.Tests
{
	/// <summary>
	/// Scripts and what rides on them: options, current schema, drop, connection test, batch, XML,
	/// assembly install and the z/OS build utility.
	/// </summary>
	public class ScriptJobTests
	{
		/// <summary>
		/// Its bind options reach the BINDOPTIONS column of the utility log.
		/// </summary>
		private const string BuildOptions = "<SP_BUILD><OPTIONS390><BIND_OPTIONS>ISOLATION(CS)</BIND_OPTIONS></OPTIONS390></SP_BUILD>";
		/// <summary>
		/// The leading space lets it be appended straight after other attributes.
		/// </summary>
		private const string Zos = " platform=\"UDB390\"";

		// runs a script as the caller does, on a connection with the given extra attributes
		private static Recorder Run(string script, string config, string connection)
		{
			Recorder recorder = new Recorder();
			// The script and its config go in as strings, along with a connection XML built from
			// the extra attributes.
			TestServer.Run(new TaskDbAccess().CreateExecuteScriptTaskFromStrings(script, config, recorder, null,
				TestServer.ConnectionXml(connection), null));
			return recorder;
		}

		// true when a row of any result set holds the value
		private static bool Returned(Recorder recorder, string value)
		{
			// Array.IndexOf compares by Equals, so only a string cell with the same text matches.
			foreach (DataSet resultSet in recorder.ResultSets)
				foreach (DataTable table in resultSet.Tables)
					foreach (DataRow row in table.Rows)
						if (Array.IndexOf(row.ItemArray, value) >= 0)
							return true;
			return false;
		}

		[Theory]
		[InlineData("errors=\"off\"", "", 1, true, true)]
		[InlineData("", "errors=\"off\"", 1, true, true)]
		[InlineData("", "", 2, false, true)]
		[InlineData("errors=\"off\"", "errors=\"Enabled\"", 2, false, true)]
		[InlineData("errors=\"off\"", "displayGrid=\"off\"", 1, false, true)]
		[InlineData("", "platformLUW=\"off\"", 1, false, false)]
		public void OptionsCommentForScriptAndStatementRulesErrorsGridAndPlatform(string scriptOptions, string statementOptions,
			int code, bool afterShown, bool failed)
		{
			// The first options comment sets "@" and the script-wide options; the second sits
			// directly before the failing SELECT and applies to that statement.
			Recorder recorder = Run("--<ScriptOptions statementSeparator=\"@\" " + scriptOptions + "/>\nVALUES 'before'@--<ScriptOptions "
				+ statementOptions + "/>\nSELECT * FROM NO_SUCH_TABLE@VALUES 'after'", null, "");

			// Traced: errors off in either place lets the script reach 'after' with code 1; no
			// option stops at the failure with code 2; a statement "Enabled" overrides the
			// script's off. With displayGrid off or platformLUW off, 'after' is missing from the
			// results too, and platformLUW off also keeps the failing SELECT from running, so no
			// 42P01 appears.
			Assert.Equal(code, recorder.Code);
			Assert.True(Returned(recorder, "before"));
			Assert.Equal(afterShown, Returned(recorder, "after"));
			Assert.Equal(failed, recorder.AllMessages().Contains("42P01"));
		}

		[Fact]
		public void OptionsCommentThatIsNotWellFormedIsReported()
		{
			// errors=off without quotes is not valid XML, and the parse error must reach the
			// messages.
			Recorder recorder = Run("--<ScriptOptions statementSeparator=\"@\" errors=off/>\nVALUES 'before'", null, "");

			Assert.Contains("An error occurred: 'off'", recorder.AllMessages());
		}

		[Theory]
		[InlineData("")]
		[InlineData(Zos)]
		public void ScriptRunsInTheConnectionsSchemaAndAFailingStatementFailsIt(string platform)
		{
			// CREATE SCHEMA sits in the script itself, and VALUES CURRENT SCHEMA must show the
			// schema from the connection attribute on both LUW and z/OS connections; the last
			// statement then fails the script with code 2.
			Recorder recorder = Run("CREATE SCHEMA SCRIPT_SCHEMA;VALUES CURRENT SCHEMA;SELECT * FROM NO_SUCH_TABLE", null,
				"schema=\"SCRIPT_SCHEMA\"" + platform);

			Assert.Equal(2, recorder.Code);
			Assert.True(Returned(recorder, "SCRIPT_SCHEMA"));
			Assert.Contains("42P01", recorder.AllMessages());
		}

		[Fact]
		public void DropObjectTaskDropsTableViewProcedureAndFunction()
		{
			// errors off lets the leading drops fail when the objects do not exist yet; the
			// mixed-case view name is quoted, and the drop task below takes it unquoted.
			Assert.Equal(1, Run("--<ScriptOptions statementSeparator=\";\" errors=\"off\"/>\nDROP VIEW \"Drop View\";DROP TABLE DROP_T;"
				+ "DROP PROCEDURE DROP_P;DROP FUNCTION DROP_F;CREATE TABLE DROP_T (A INT);CREATE VIEW \"Drop View\" AS SELECT A FROM DROP_T;"
				+ "CREATE PROCEDURE DROP_P() LANGUAGE SQL AS 'SELECT 1';CREATE FUNCTION DROP_F() RETURNS INT LANGUAGE SQL AS 'SELECT 1'", null, "").Code);
			object[][] objects = {
				new object[] { ObjectType.View, "Drop View", 1 }, new object[] { ObjectType.Table, "DROP_T", 1 },
				new object[] { ObjectType.Procedure, "DROP_P", 1 }, new object[] { ObjectType.Function, "DROP_F", 1 },
				new object[] { ObjectType.Table, "DROP_T", 2 } };
			// The table is dropped twice: the second drop finds nothing and must give code 2, and
			// every drop completes exactly once.
			foreach (object[] dropped in objects)
			{
				Recorder recorder = new Recorder();
				TestServer.Run(new TaskDbAccess().CreateDeleteObjectTask("PUBLIC", (string)dropped[1], (ObjectType)dropped[0], "test",
					DbPlatformName.LUW, IntPtr.Zero, "drop", recorder, null, TestServer.Options()));

				Assert.Equal((int)dropped[2], recorder.Code);
				Assert.Equal(1, recorder.Completions);
			}
		}

		[Theory]
		[InlineData("db2admin", 0)]
		[InlineData("wrong password", -30082)]
		public void ConnectionTestGivesTheServersVersionOrTheErrorAndANegativeCode(string password, int returnCode)
		{
			CatalogOptions options = TestServer.Options();
			Recorder recorder = new Recorder();
			DbConnectTask task = new TaskDbAccess().CreateScriptTask(TestServer.ConnectionXml(""),
				"server=" + options.GetServer() + ";database=" + options.GetDatabase(), "db2admin", password, recorder, null);
			// Execute runs the test directly; the recorder sees code 1 whether or not the
			// connection succeeds.
			task.Execute();

			Assert.Equal(1, recorder.Code);
			// Success gives ReturnCode 0 and server information starting with DB2; the rejected
			// login gives -30082 and an error carrying SQLSTATE 28P01.
			Assert.Equal(returnCode, task.ReturnCode);
			Assert.Equal(returnCode == 0, task.ServerInfo != null && task.ServerInfo.StartsWith("DB2"));
			Assert.Equal(returnCode != 0, task.ErrorMessage != null && task.ErrorMessage.Contains("28P01"));
		}

		[Fact]
		public void BatchRunsItsScriptsInOrder()
		{
			TaskDbAccess factory = new TaskDbAccess();
			Recorder first = new Recorder(), second = new Recorder(), batch = new Recorder();
			ArrayList scripts = new ArrayList();
			scripts.Add(factory.CreateExecuteScriptTask("--<ScriptOptions statementSeparator=\";\" errors=\"off\"/>\nDROP TABLE BATCH_T;CREATE TABLE BATCH_T (A INT);INSERT INTO BATCH_T VALUES (7)", null, first, null, TestServer.Options()));
			scripts.Add(factory.CreateExecuteScriptTask("SELECT A FROM BATCH_T;DROP TABLE BATCH_T", null, second, null, TestServer.Options()));
			// Each script keeps its own recorder, and the batch reports through its own.
			TestServer.Run(factory.CreateListTask(scripts, batch, null));

			Assert.Equal(1, batch.Code);
			// The second script can read 7 only if the first has already created and filled
			// BATCH_T.
			Assert.Equal(7, second.Rows("RESULTSET")[0]["a"]);
		}

		[Fact]
		public void BatchStopsAtTheFirstFailingScriptAndSaysWhy()
		{
			TaskDbAccess factory = new TaskDbAccess();
			Recorder last = new Recorder(), batch = new Recorder();
			ArrayList scripts = new ArrayList();
			scripts.Add(factory.CreateExecuteScriptTask("VALUES 1", null, new Recorder(), null, TestServer.Options()));
			scripts.Add(factory.CreateExecuteScriptTask("SELECT * FROM NO_SUCH_TABLE", null, new Recorder(), null, TestServer.Options()));
			scripts.Add(factory.CreateExecuteScriptTask("VALUES 3", null, last, null, TestServer.Options()));
			string errors;
			// The second script fails on a missing table, so the batch must end with code 2 and
			// 42P01 in its errors.
			factory.CreateListTask(scripts, batch, null).GetMessages(out errors);

			Assert.Equal(2, batch.Code);
			Assert.Contains("42P01", errors);
			// The third script never completes once the batch stops.
			Assert.Equal(0, last.Completions);
		}

		[Fact]
		public void QueryXmlHandsBackTheResultAsXml()
		{
			Db2Connector connector = new Db2Connector(TestServer.Options());
			connector.Open();
			try
			{
				// Result columns become lower-case elements, here answer holding 6 x 7.
				Assert.Contains("<answer>42</answer>", connector.QueryXml("SELECT 6 * 7 AS ANSWER FROM SYSIBM.SYSDUMMY1"));
				DB2Parameter parameter = new DB2Parameter("N", DB2Type.Integer);
				parameter.Value = 41;
				Assert.Contains("<n>42</n>", connector.QueryXmlWithParams("SELECT CAST(? AS INTEGER) + 1 AS N FROM SYSIBM.SYSDUMMY1",
					new ArrayList(new object[] { parameter })));
				connector.QueryXml("CREATE TEMPORARY TABLE XML_T (N INTEGER)");
				// A statement without rows reports its row count instead, here 1 inserted row.
				Assert.Contains("<SQLROWSAFFECTED>1</SQLROWSAFFECTED>", connector.QueryXmlWithParams("INSERT INTO XML_T VALUES (?)",
					new ArrayList(new object[] { parameter })));
				// The temporary table is seen only because every call shares the one connection
				// opened above.
				Assert.Contains("<n>41</n>", connector.QueryXml("SELECT N FROM XML_T"));
			}
			finally
			{
				connector.Close();
			}
		}

		[Fact]
		public void InstallAssemblySendsTheBytesToTheServerAndChecksTheFileFirst()
		{
			string file = Path.GetTempFileName(), empty = Path.GetTempFileName();
			// GetTempFileName has already created empty as a zero-length file; only file receives
			// these bytes.
			byte[] bytes = { 77, 90, 144, 0 };
			File.WriteAllBytes(file, bytes);
			Db2Connector connector = new Db2Connector(TestServer.Options());
			connector.Open();
			try
			{
				string external, message;
				int code;
				connector.InstallAssembly(file, "ASM_DIR", "Test.Asm.dll", "guid-1", out external, out message, out code);
				Assert.Equal(0, code);
				Assert.Equal("ASM_DIR/Test.Asm.dll", external);
				// On success the external name is the directory and file joined by "/", and the
				// message is the lower-case hex MD5 of the file's bytes.
				Assert.Equal(Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(), message);
				// Installing the same file again under a different id must still give 0.
				connector.InstallAssembly(file, "ASM_DIR", "Test.Asm.dll", "guid-2", out external, out message, out code);
				Assert.Equal(0, code);
				connector.InstallAssembly(file + ".missing", "ASM_DIR", "Test.Asm.dll", "guid-1", out external, out message, out code);
				// A missing file gives -2 and an empty file -4.
				Assert.Equal(-2, code);
				connector.InstallAssembly(empty, "ASM_DIR", "Test.Asm.dll", "guid-1", out external, out message, out code);
				Assert.Equal(-4, code);
			}
			finally
			{
				connector.Close();
				File.Delete(file);
				File.Delete(empty);
			}
		}

		[Fact]
		public void InstallAssemblyOptionCallsTheServersInstallRoutine()
		{
			string file = Path.GetTempFileName();
			try
			{
				// The installAssembly and targetDirectory options make the script install the file
				// before its statements; the query then finds its row by directory and file name
				// and removes it.
				Recorder recorder = Run("--<ScriptOptions statementSeparator=\";\" installAssembly=\"" + file + "\" targetDirectory=\"CLR_DIR\"/>\n"
					+ "SELECT SOURCEASSEMBLY FROM SYSPROC.CLR_ASSEMBLIES WHERE TARGETDIRECTORY = 'CLR_DIR' AND ASSEMBLYFILE = '"
					+ Path.GetFileName(file) + "';DELETE FROM SYSPROC.CLR_ASSEMBLIES WHERE TARGETDIRECTORY = 'CLR_DIR'", null, "");

				Assert.Equal(1, recorder.Code);
				// The row must hold the full path of the installed file.
				Assert.True(Returned(recorder, file));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void ZosScriptBuildsAndDropsAProcedureThroughTheBuildUtility()
		{
			// On this z/OS connection with BuildOptions, CREATE goes to the utility as BUILD and
			// DROP as DESTROY; SEQ DESC puts the newer DESTROY row first.
			Recorder recorder = Run("--<ScriptOptions statementSeparator=\"@\"/>\nCREATE PROCEDURE ZOS_P (IN A INT) LANGUAGE SQL BEGIN END@DROP PROCEDURE ZOS_P@"
				+ "SELECT FUNCTION, PROCNAME, SOURCE, BINDOPTIONS, BUILDOWNER FROM SYSPROC.DSNTPSMP_LOG ORDER BY SEQ DESC FETCH FIRST 2 ROWS ONLY",
				BuildOptions, "schema=\"ZOS_S\"" + Zos);

			Assert.Equal(1, recorder.Code);
			DataRowCollection log = recorder.Rows("RESULTSET");
			Assert.Equal("DESTROY", log[0]["function"]);
			Assert.Equal("BUILD", log[1]["function"]);
			// The name is qualified with the connection's schema, the source is the statement text
			// without its separator, and the build owner is that schema too.
			Assert.Equal("ZOS_S.ZOS_P", log[1]["procname"]);
			Assert.Equal("CREATE PROCEDURE ZOS_P (IN A INT) LANGUAGE SQL BEGIN END", log[1]["source"]);
			Assert.Equal("ISOLATION(CS)", log[1]["bindoptions"]);
			Assert.Equal("ZOS_S", log[1]["buildowner"]);
		}

		[Fact]
		public void ZosScriptWithoutBuildOptionsRunsProcedureStatementsItselfAndTheUtilityGetsNoOptions()
		{
			// Without config the script runs the procedure statements itself, so the routine shows
			// up in SYSCAT.ROUTINES.
			Recorder recorder = Run("--<ScriptOptions statementSeparator=\"@\"/>\nCREATE PROCEDURE ZOS_PLAIN() LANGUAGE SQL AS 'SELECT 1'@"
				+ "SELECT ROUTINENAME FROM SYSCAT.ROUTINES WHERE ROUTINENAME = 'ZOS_PLAIN'@DROP PROCEDURE ZOS_PLAIN", null, Zos);

			Assert.Equal(1, recorder.Code);
			Assert.True(Returned(recorder, "ZOS_PLAIN"));

			Db2Connector connector = new Db2Connector(TestServer.Options());
			connector.Open();
			try
			{
				// A direct DESTROY call with null options must log empty strings, not nulls, for
				// bind and link options.
				connector.BuildProcedureCall(null, "ZOS_S.NO_OPTIONS", null, SPBuildOptions.DESTROY);
			}
			finally
			{
				connector.Close();
			}
			DataRow logged = TestServer.Sql("SELECT BINDOPTIONS, LINKOPTIONS FROM SYSPROC.DSNTPSMP_LOG WHERE PROCNAME = 'ZOS_S.NO_OPTIONS' ORDER BY SEQ DESC").Rows[0];
			Assert.Equal("", logged[0]);
			Assert.Equal("", logged[1]);
		}

		[Theory]
		[InlineData("0", 1)]
		[InlineData("4", 1)]
		[InlineData("1.15", 1)]
		[InlineData("1.18", 1)]
		[InlineData("1.20", 1)]
		[InlineData("1.14", 2)]
		[InlineData("1.21", 2)]
		[InlineData("8", 2)]
		public void BuildUtilityReturnCodeDecidesWhetherTheScriptGoesOn(string returnCode, int code)
		{
			// The seeded return code is looked up under RC_S.RC_P, the name the CREATE is sent
			// under on this connection.
			Recorder recorder = Run("--<ScriptOptions statementSeparator=\"@\"/>\nINSERT INTO SYSPROC.DSNTPSMP_RETURNCODES VALUES ('RC_S.RC_P', '" + returnCode
				+ "')@CREATE PROCEDURE RC_P () LANGUAGE SQL BEGIN END@DELETE FROM SYSPROC.DSNTPSMP_RETURNCODES WHERE PROCNAME = 'RC_S.RC_P'",
				BuildOptions, "schema=\"RC_S\"" + Zos);

			// Traced: 0, 4 and 1.15 to 1.20 let the script go on with code 1; 1.14, 1.21 and 8
			// stop it with code 2 and "OUTPUT : " followed by the code in the messages.
			Assert.Equal(code, recorder.Code);
			Assert.Equal(code == 2, recorder.AllMessages().Contains("OUTPUT : " + returnCode));
		}

		[Theory]
		[InlineData("CREATE PROCEDURE RM_P (IN A INT) BEGIN END", "DROP PROCEDURE RM_P", "RM_P", "DB2ADMIN.RM_P")]
		[InlineData("create procedure RM_S.RM_Q(IN A INT) BEGIN END", "drop   procedure RM_S.RM_Q", "RM_Q", "RM_S.RM_Q")]
		[InlineData("CREATE PROCEDURE RM_R\n(IN A INT) BEGIN END", "DROP PROCEDURE RM_R", "RM_R", "DB2ADMIN.RM_R")]
		[InlineData("CREATE TABLE RM_T (A INT)", "DROP TABLE RM_T", "RM_T", null)]
		public void OnlyCreateAndDropProcedureGoToTheBuildUtilityUnderTheirQualifiedName(string create, string drop, string name, string sent)
		{
			// Lower-case keywords, extra spaces after DROP and a line break after the name must
			// still be recognized; CREATE TABLE is not sent at all.
			Recorder recorder = Run("--<ScriptOptions statementSeparator=\"@\"/>\n" + create + "@" + drop
				+ "@SELECT FUNCTION, UPPER(PROCNAME) AS PROCNAME FROM SYSPROC.DSNTPSMP_LOG WHERE PROCNAME LIKE '%" + name
				+ "' ORDER BY SEQ DESC FETCH FIRST 2 ROWS ONLY", BuildOptions, Zos);

			Assert.Equal(1, recorder.Code);
			DataRowCollection log = recorder.Rows("RESULTSET");
			Assert.Equal(sent == null ? 0 : 2, log.Count);
			if (sent != null)
			{
				Assert.Equal("DESTROY", log[0]["function"]);
				Assert.Equal("BUILD", log[1]["function"]);
				// Unqualified names are sent with DB2ADMIN as qualifier on this connection, which
				// has no schema attribute, and qualified ones keep their own schema.
				Assert.Equal(sent, log[1]["procname"]);
			}
		}
	}
}
