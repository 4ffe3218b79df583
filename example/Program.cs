/*
 * Creates, fills and queries a small table, lists it from the catalog, then drops it, printing
 * messages, rows and completion codes through one requestor. TaskManager.Run starts a background
 * thread and returns at once, so Wait must follow before the next step depends on the script's
 * effect.
 */
using System;
using System.Collections;
using System.Data;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.DatabaseTasks;
using IBM.Data.Tools.TaskFramework;

namespace IBM.Data.Tools.Example
{
	/// <summary>
	/// The caller's part: a requestor that prints what the tasks report.
	/// </summary>
	class PrintingRequestor : SecondaryTaskRequestor
	{
		public override void OnTaskCompleted(DbTask task, int completionCode)
		{
			Console.WriteLine("completed with code " + completionCode);
		}

		public override void OnResultSet(DbTask task, DataSet resultSet)
		{
			foreach (DataTable table in resultSet.Tables)
				foreach (DataRow row in table.Rows)
					Console.WriteLine("  row: " + string.Join(" | ", row.ItemArray));
		}

		public override void OnMessage(DbTask task, string message)
		{
			Console.WriteLine("message: " + message);
		}
	}

	class Program
	{
		static int Main()
		{
			string host = Environment.GetEnvironmentVariable("DB2_HOST");
			// An unset or empty DB2_HOST falls back to localhost.
			if (host == null || host.Length == 0)
				host = "localhost";
			// ReadConnection returns null for XML it cannot parse; platform and version default to
			// LUW and IBMDATA_V9.
			CatalogOptions connection = XmlHelper.ReadConnection("<connection name=\"example\" server=\"" + host
				+ ":5432\" database=\"db2test\" userId=\"db2admin\" password=\"db2admin\"/>");

			TaskDbAccess factory = new TaskDbAccess();
			PrintingRequestor requestor = new PrintingRequestor();
			TaskManager manager = new TaskManager();
			manager.AddTask(factory.CreateExecuteScriptTask("CREATE TABLE EXAMPLE_GREETING (ID INTEGER, TEXT VARCHAR(40));\n"
				+ "INSERT INTO EXAMPLE_GREETING VALUES (1, 'hello');\n"
				+ "INSERT INTO EXAMPLE_GREETING VALUES (2, 'world');\n"
				+ "SELECT ID, TEXT FROM EXAMPLE_GREETING ORDER BY ID", null,
				requestor, manager, connection));
			manager.Run();
			// Without this join, the catalog query could run before CREATE TABLE has finished.
			manager.Wait();

			// list the tables named EXAMPLE_GREETING: the catalog shows the table the script made
			FilterCriteria filter = new FilterCriteria();
			filter.Add(new FilterItem(FilterType.Name, "IN", new ArrayList(new string[] { "example_greeting" })));
			string errors;
			// GetMessages runs the scope task on this thread, and each DataSet goes to the
			// requestor's printer with no task.
			foreach (DataSet tables in factory.CreateScopeTask(ObjectType.Table, filter, requestor, null, connection).GetMessages(out errors))
				requestor.OnResultSet(null, tables);

			manager = new TaskManager();
			manager.AddTask(factory.CreateExecuteScriptTask("DROP TABLE EXAMPLE_GREETING", null, requestor, manager, connection));
			manager.Run();
			manager.Wait();
			// The exit code reflects only the catalog step: DbTask's GetMessages sets errors only
			// when the completion code is 2.
			return errors == null ? 0 : 1;
		}
	}
}
