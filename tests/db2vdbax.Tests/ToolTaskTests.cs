/*
 * Drives tool tasks built by TaskDbAccess through TestServer.Run and checks what their Recorder or
 * Primary requestor gets. The tasks cover grid fetch and write-back through a DB2DataAdapter, row
 * limits, a failed write, server and database listings, database creation and drop, external
 * commands and the batch tool. Grid tests share GRID_ROWS, which WithGridRows creates with three
 * rows before each test and drops after it. The static constructor sets DB2PATH before any test
 * runs, so the batch tool can be found.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using IBM.Data.DB2;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.DatabaseTasks;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.TaskFramework;
using Xunit;

namespace IBM.Data.Tools.Tests
{
	/// <summary>
	/// External command, grid editing, database report, batch-tool script, server listing.
	/// </summary>
	public class ToolTaskTests
	{
		/// <summary>
		/// Runs once, before the class's first test. A DB2PATH already set is kept; otherwise the
		/// loop climbs from the output directory through each parent until it finds stubs/db2path
		/// or passes the root, where GetDirectoryName gives null.
		/// </summary>
		static ToolTaskTests()
		{
			// the stand-in batch tool, unless DB2PATH names a DB2 client already
			string dir = AppContext.BaseDirectory;
			while (Environment.GetEnvironmentVariable("DB2PATH") == null && dir != null)
			{
				if (Directory.Exists(Path.Combine(dir, "stubs", "db2path")))
					Environment.SetEnvironmentVariable("DB2PATH", Path.Combine(dir, "stubs", "db2path"));
				dir = Path.GetDirectoryName(dir);
			}
		}

		private static DB2Connection Connect()
		{
			CatalogOptions options = TestServer.Options();
			DB2Connection connection = new DB2Connection();
			// Server and database come from the same connection XML the tasks use, and the
			// credentials match the ones ConnectionXml writes. The connection is only handed to
			// the adapter's commands; it is not opened here.
			connection.ConnectionString = "server=" + options.GetServer() + ";database=" + options.GetDatabase() + ";user id=db2admin;password=db2admin";
			return connection;
		}

		private static DB2Parameter Column(string name, DB2Type type)
		{
			DB2Parameter parameter = new DB2Parameter(name, type);
			// SourceColumn makes the adapter fill this parameter, for each changed row, from the
			// row's column of the same name.
			parameter.SourceColumn = name;
			return parameter;
		}

		// the adapter an IDE builds for a table's grid
		private static DB2DataAdapter Adapter(DB2Connection connection)
		{
			DB2DataAdapter adapter = new DB2DataAdapter();
			adapter.SelectCommand = new DB2Command("SELECT ID, NAME FROM GRID_ROWS ORDER BY ID", connection);
			adapter.InsertCommand = new DB2Command("INSERT INTO GRID_ROWS (ID, NAME) VALUES (?, ?)", connection);
			adapter.InsertCommand.Parameters.Add(Column("id", DB2Type.Integer));
			adapter.InsertCommand.Parameters.Add(Column("name", DB2Type.VarChar));
			// The '?' markers are positional, so parameters go in the order they appear in the
			// SQL: name for SET before id for WHERE.
			adapter.UpdateCommand = new DB2Command("UPDATE GRID_ROWS SET NAME = ? WHERE ID = ?", connection);
			adapter.UpdateCommand.Parameters.Add(Column("name", DB2Type.VarChar));
			adapter.UpdateCommand.Parameters.Add(Column("id", DB2Type.Integer));
			adapter.DeleteCommand = new DB2Command("DELETE FROM GRID_ROWS WHERE ID = ?", connection);
			adapter.DeleteCommand.Parameters.Add(Column("id", DB2Type.Integer));
			return adapter;
		}

		private static Recorder Grid(DB2DataAdapter adapter, DataSet edited, TaskStage stage, int maxRows)
		{
			Recorder recorder = new Recorder();
			// Null edits with Step2 fetch the rows; an edited DataSet with Step14 writes its
			// changes back. A maxRows of 0 fetches every row, as the row-limit theory expects.
			TestServer.Run(new TaskDbAccess().CreateDataSetTask(adapter, edited, ObjectType.Table, "DB2ADMIN", "GRID_ROWS", null,
				stage, new QueryOptions(maxRows, DbCommitRollback.NONE), recorder, null));
			return recorder;
		}

		private static string Names(DB2Connection connection)
		{
			// Reads the table afresh through a fetch and joins the rows as id=name, e.g. "1=one
			// 2=two 3=three" for the untouched table.
			DataRowCollection rows = Grid(Adapter(connection), null, TaskStage.Step2, 0).Rows("NewDataSet");
			string names = "";
			foreach (DataRow row in rows)
				names += row["id"] + "=" + row["name"] + " ";
			return names.Trim();
		}

		private static void WithGridRows(Action<DB2Connection> test)
		{
			DB2Connection connection = Connect();
			// The table is created outside the try, so a failed create is not followed by a drop.
			// Once it exists, the finally drops it even when the test fails, so the next test can
			// create it again.
			TestServer.Sql("CREATE TABLE GRID_ROWS (ID INTEGER PRIMARY KEY, NAME VARCHAR(10))");
			try
			{
				TestServer.Sql("INSERT INTO GRID_ROWS VALUES (1, 'one'), (2, 'two'), (3, 'three')");
				test(connection);
			}
			finally
			{
				TestServer.Sql("DROP TABLE GRID_ROWS");
			}
		}

		[Fact]
		public void GridFetchesTheRowsAndWritesTheEditsBack()
		{
			WithGridRows(connection =>
			{
				Recorder fetched = Grid(Adapter(connection), null, TaskStage.Step2, 0);
				Assert.Equal(1, fetched.Code);
				DataSet edited = (DataSet)fetched.ResultSets[0];
				DataRowCollection rows = edited.Tables["NewDataSet"].Rows;
				rows[0]["name"] = "uno";
				rows[1].Delete();
				// One edit of each kind: row 1 renamed, row 2 deleted, row 4 added, which gives
				// "1=uno 3=three 4=four" once written back.
				rows.Add(4, "four");

				Recorder written = Grid(Adapter(connection), edited, TaskStage.Step14, 0);

				Assert.Equal(1, written.Code);
				Assert.Contains("was updated", written.AllMessages());
				Assert.Equal("1=uno 3=three 4=four", Names(connection));
			});
		}

		[Theory]
		[InlineData(2, 2)]
		[InlineData(0, 3)]
		public void GridFetchesAtMostTheRowLimit(int maxRows, int expected)
		{
			WithGridRows(connection =>
			{
				Recorder recorder = Grid(Adapter(connection), null, TaskStage.Step2, maxRows);
				Assert.Equal(1, recorder.Code);
				Assert.Equal(expected, recorder.Rows("NewDataSet").Count);
			});
		}

		[Fact]
		public void GridUpdateIsRolledBackWhenOneRowFails()
		{
			WithGridRows(connection =>
			{
				DataSet edited = (DataSet)Grid(Adapter(connection), null, TaskStage.Step2, 0).ResultSets[0];
				edited.Tables["NewDataSet"].Rows[0]["name"] = "uno";
				// Adding id 2 again collides with the primary key, so the write fails. Names then
				// shows row 1 still named one, so the rename sent in the same write was not kept.
				edited.Tables["NewDataSet"].Rows.Add(2, "again");

				Recorder recorder = Grid(Adapter(connection), edited, TaskStage.Step14, 0);

				Assert.Equal(2, recorder.Code);
				Assert.Contains("could not be updated", recorder.AllMessages());
				Assert.Contains("23505", recorder.AllMessages());
				Assert.Equal("1=one 2=two 3=three", Names(connection));
			});
		}

		[Fact]
		public void ServersAndTheirDatabasesAreListed()
		{
			CatalogOptions options = TestServer.Options();
			// GetServer gives host:port; only the host is compared with the Server column of the
			// database rows.
			string host = options.GetServer().Split(':')[0];
			Recorder servers = new Recorder();
			// Index type 0 lists servers, with no server given; type 1 lists the databases of the
			// named server. Both answer in a table named LIST.
			TestServer.Run(new TaskDbAccess().CreateIndexTask(0, null, servers, null));
			Recorder databases = new Recorder();
			TestServer.Run(new TaskDbAccess().CreateIndexTask(1, options.GetServer(), databases, null));

			Assert.Equal(1, servers.Code);
			DataRow server = Assert.Single(servers.Rows("LIST").Cast<DataRow>());
			Assert.Equal(options.GetServer(), server["Name"] + ":" + server["InstanceName"]);
			Assert.Equal(1, databases.Code);
			Assert.Contains(databases.Rows("LIST").Cast<DataRow>(), row => (string)row["Name"] == options.GetDatabase() && (string)row["Server"] == host);
		}

		[Fact]
		public void DatabaseCreatedAndDroppedAreReported()
		{
			Primary created = new Primary();
			TestServer.Run(new TaskDbAccess().CreateDatabaseTask("SAMPLE", created, null));
			Primary dropped = new Primary();
			// The database is dropped under the same name it was created with, so SAMPLE does not
			// remain after the test.
			TestServer.Run(new TaskDbAccess().CreateDatabaseTaskVariant("SAMPLE", dropped, null));

			Assert.Equal(1, created.Code);
			Assert.Equal("The database SAMPLE was created.", Assert.Single(created.Messages));
			Assert.Equal(1, dropped.Code);
			Assert.Equal("The database SAMPLE was dropped.", Assert.Single(dropped.Messages));
		}

		[Fact]
		public void ExternalCommandRunsAndOneThatCannotStartEndsWithAnErrorOrIsNotGivenFails()
		{
			string file = Path.Combine(Path.GetTempPath(), "db2vdbax_touched_" + Guid.NewGuid().ToString("N"));
			Recorder ran = new Recorder();
			TestServer.Run(new TaskDbAccess().CreateNamedTask("touch", file, ran, null));
			Recorder failed = new Recorder();
			// Three failing cases follow: an executable that cannot start, one that exits with 1,
			// and an empty argument string. Each must complete with code 2.
			TestServer.Run(new TaskDbAccess().CreateNamedTask("/no/such/command", "x", failed, null));
			Recorder exited = new Recorder();
			TestServer.Run(new TaskDbAccess().CreateNamedTask("false", "x", exited, null));
			Recorder missing = new Recorder();
			TestServer.Run(new TaskDbAccess().CreateNamedTask("true", "", missing, null));
			Recorder talkative = new Recorder();
			TaskManager manager = new TaskManager();
			// Runs without Wait: the test waits up to 60 seconds on Recorder.Done and expects code
			// 1 even though the command prints 200000 lines.
			manager.AddTask(new TaskDbAccess().CreateNamedTask("seq", "1 200000", talkative, null));
			manager.Run();

			Assert.True(talkative.Done.WaitOne(60000));
			Assert.Equal(1, talkative.Code);

			Assert.Equal(1, ran.Code);
			Assert.True(File.Exists(file));
			File.Delete(file);
			Assert.Equal(2, failed.Code);
			Assert.Contains("/no/such/command", failed.AllMessages());
			Assert.Equal(2, exited.Code);
			Assert.Contains("exit code 1", exited.AllMessages());
			Assert.Equal(2, missing.Code);
		}

		[Fact]
		public void BatchToolOutputComesBackAsOneCellAndACallWithoutArgumentsSaysWhy()
		{
			string file = Path.GetTempFileName();
			// The script's one row should hold BATCH and 42. The tool's whole output comes back as
			// a single row in a SCRIPT column, matched loosely around the '|' separator.
			File.WriteAllText(file, "SELECT UPPER('batch') AS WORD, 6 * 7 AS ANSWER;\n");
			Recorder recorder = new Recorder();
			TestServer.Run(new TaskDbAccess().CreateTableTaskWithColumns(ObjectType.Table, "DB2ADMIN", "T1", recorder, null,
				TestServer.Options(), "db2batch", "-d " + TestServer.Options().GetDatabase() + " -f " + file, "SCRIPT"));
			File.Delete(file);

			Assert.Equal(1, recorder.Code);
			string output = (string)Assert.Single(recorder.Rows("SCRIPT").Cast<DataRow>())["SCRIPT"];
			Assert.Matches(@"BATCH\s*\|\s*42", output);

			Recorder noArguments = new Recorder();
			TestServer.Run(new TaskDbAccess().CreateTableTaskWithColumns(ObjectType.Table, "DB2ADMIN", "T1", noArguments, null,
				TestServer.Options(), "db2batch", "", "SCRIPT"));
			Assert.Equal(2, noArguments.Code);
			Assert.Equal("No command or no arguments were given.", Assert.Single(noArguments.Messages));
		}

		[Fact]
		public void MissingBatchToolCompletesWithCodeTwo()
		{
			string db2path = Environment.GetEnvironmentVariable("DB2PATH");
			// Points DB2PATH at the temp directory, and the message must name <temp>/bin/DB2BATCH,
			// with the tool name in capitals. The finally puts back the old value; if that value
			// was null, the variable is removed.
			Environment.SetEnvironmentVariable("DB2PATH", Path.GetTempPath());
			try
			{
				Recorder recorder = new Recorder();
				TestServer.Run(new TaskDbAccess().CreateTableTaskWithSchema(ObjectType.Table, "DB2ADMIN", "T1", recorder, null,
					TestServer.Options(), "db2batch", "-f none.sql", "SCRIPT", "<wizard/>"));

				Assert.Equal(2, recorder.Code);
				Assert.Contains(Path.Combine(Path.GetTempPath(), "bin", "DB2BATCH"), recorder.AllMessages());
			}
			finally
			{
				Environment.SetEnvironmentVariable("DB2PATH", db2path);
			}
		}
	}
}
