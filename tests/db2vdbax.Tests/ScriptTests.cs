/*
 * Runs SQL through the execute-script task on the test server and checks what the Recorder gets:
 * code 1 and the selected rows on success, code 2 and the SQL state in a message on failure.
 */
using IBM.Data.Tools.DatabaseTasks;
using IBM.Data.Tools.TaskFramework;
using Xunit;

namespace IBM.Data.Tools.Tests
{
	public class ScriptTests
	{
		[Fact]
		public void ScriptHandsBackTheSelectedRows()
		{
			Recorder recorder = new Recorder();
			// The script creates, fills, reads and drops its own table in one call, so nothing is
			// left behind for the next test.
			ExecuteScriptTask task = new TaskDbAccess().CreateExecuteScriptTask("CREATE TABLE SCRIPT_ROWS (ID INTEGER, NAME VARCHAR(20));"
				+ "INSERT INTO SCRIPT_ROWS VALUES (1, 'one');"
				+ "INSERT INTO SCRIPT_ROWS VALUES (2, 'two');"
				+ "SELECT ID, NAME FROM SCRIPT_ROWS ORDER BY ID;"
				+ "DROP TABLE SCRIPT_ROWS", null,
				recorder, null, TestServer.Options());
			TestServer.Run(task);

			Assert.Equal(1, recorder.Code);
			Assert.Equal(2, recorder.Rows("RESULTSET").Count);
			Assert.Equal("two", recorder.Rows("RESULTSET")[1]["name"]);
		}

		[Fact]
		public void RejectedStatementCompletesWithCodeTwoAndTheSqlState()
		{
			Recorder recorder = new Recorder();
			ExecuteScriptTask task = new TaskDbAccess().CreateExecuteScriptTask("SELECT * FROM NO_SUCH_TABLE", null, recorder, null, TestServer.Options());
			TestServer.Run(task);

			Assert.Equal(2, recorder.Code);
			Assert.Contains("42P01", recorder.AllMessages());
		}
	}
}
