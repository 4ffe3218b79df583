using System;
using System.Collections;
using System.Data;
using System.Threading;
using IBM.Data.DB2;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.db2vcxml;
using IBM.Data.Tools.TaskFramework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IBM.Data.Tools.Tests
{
	/// <summary>
	/// The stand-in server the tests run against: started by stubs/db2server.sh, on DB2_HOST (default localhost).
	/// </summary>
	public static class TestServer
	{
		public static string ConnectionXml(string extraAttributes)
		{
			string host = Environment.GetEnvironmentVariable("DB2_HOST");
			string port = Environment.GetEnvironmentVariable("DB2_PORT");
			string database = Environment.GetEnvironmentVariable("DB2_DATABASE");
			// An unset or empty variable falls back to its default: with none set, the server is
			// "localhost:5432" and the database "db2test". extraAttributes goes in verbatim before
			// "/>", so it must be whole attributes or empty.
			return "<connection name=\"test\" server=\"" + (host != null && host.Length != 0 ? host : "localhost")
				+ ":" + (port != null && port.Length != 0 ? port : "5432")
				+ "\" database=\"" + (database != null && database.Length != 0 ? database : "db2test")
				+ "\" userId=\"db2admin\" password=\"db2admin\" " + extraAttributes + "/>";
		}

		public static CatalogOptions Options()
		{
			return XmlHelper.ReadConnection(ConnectionXml(""));
		}

		// runs the task through a TaskManager, as the caller does, and waits for it
		public static void Run(DbTask task)
		{
			// Wait blocks until the task has finished, so the caller can assert on its requestor
			// right away.
			TaskManager manager = new TaskManager();
			manager.AddTask(task);
			manager.Run();
			manager.Wait();
		}

		// runs SQL on the test database through the library's connection; the rows it hands back
		public static DataTable Sql(string text)
		{
			Db2Connector connector = new Db2Connector(Options());
			connector.Open();
			// The connection is closed even when Fill throws. The filled DataTable holds its rows
			// without the connection, so it stays usable after the close.
			try
			{
				DataTable table = new DataTable();
				DB2DataAdapter adapter = new DB2DataAdapter();
				adapter.SelectCommand = new DB2Command(text, connector.AdoConn);
				adapter.Fill(table);
				return table;
			}
			finally
			{
				connector.Close();
			}
		}
	}

	/// <summary>
	/// A primary caller's requestor (derived from TaskRequestor itself): some tasks hand only such a one
	/// their result sets or messages.
	/// </summary>
	public class Primary : TaskRequestor
	{
		public ArrayList Messages = new ArrayList();
		public ArrayList ResultSets = new ArrayList();
		public int Code;

		/// <summary>
		/// Only the last completion code is kept, so a second completion would overwrite the first.
		/// </summary>
		public override void OnTaskCompleted(DbTask task, int completionCode)
		{
			Code = completionCode;
		}

		public override void OnResultSet(DbTask task, DataSet resultSet)
		{
			ResultSets.Add(resultSet);
		}

		public override void OnMessage(DbTask task, string message)
		{
			Messages.Add(message);
		}
	}

	/// <summary>
	/// A caller's requestor that keeps what the task reports.
	/// </summary>
	public class Recorder : SecondaryTaskRequestor
	{
		public ArrayList Messages = new ArrayList();
		public ArrayList ResultSets = new ArrayList();
		public int Completions;
		public int Code;
		public int CompletedOnThread;
		public ManualResetEvent Done = new ManualResetEvent(false);

		public override void OnTaskCompleted(DbTask task, int completionCode)
		{
			Code = completionCode;
			CompletedOnThread = Thread.CurrentThread.ManagedThreadId;
			// The callback runs off the test's thread, so the count uses Interlocked. Done is set
			// last so that a waiter on it finds Code and CompletedOnThread already written.
			Interlocked.Increment(ref Completions);
			Done.Set();
		}

		public override void OnResultSet(DbTask task, DataSet resultSet)
		{
			ResultSets.Add(resultSet);
		}

		public override void OnMessage(DbTask task, string message)
		{
			Messages.Add(message);
		}

		public string AllMessages()
		{
			// Messages only ever gets strings, so the cast to string[] holds. With no messages the
			// result is "".
			return string.Join("\n", (string[])Messages.ToArray(typeof(string)));
		}

		// the rows of the first table of that name that any result set holds
		public DataRowCollection Rows(string tableName)
		{
			foreach (DataSet resultSet in ResultSets)
				if (resultSet.Tables[tableName] != null)
					return resultSet.Tables[tableName].Rows;
			// Null when no result set holds that table, and callers index the result directly.
			return null;
		}
	}
}
