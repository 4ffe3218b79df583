/*
 * Calls the web-service tasks that TaskDbAccess builds, with no TaskManager: once GetMessages
 * returns, the Recorder already holds the completion. The tests check the URL, the OutMessage or
 * message text, the error out value and the Recorder's code. Service gives each task a second
 * connection XML for the web-service server with SAMPLE as its database, and the URLs and messages
 * show SAMPLE as the group. Tests that redeploy, undeploy, refuse or change a password first
 * publish a fresh file through Deploy.
 */
using System;
using IBM.Data.Tools.Commands;
using IBM.Data.Tools.DatabaseTasks;
using IBM.Data.Tools.db2vcxml;
using Xunit;

namespace IBM.Data.Tools.Tests
{
	// The web-service tasks run synchronously, as a caller runs them, against the stand-in server's
	// web-service procedures; the service options are a second connection XML naming the web-service server
	public class WebServiceTests
	{
		static readonly TaskDbAccess factory = new TaskDbAccess();

		static CatalogOptions Service(string server)
		{
			// server may name a port or leave it out; the deploy theory uses both forms.
			return XmlHelper.ReadConnection("<connection name=\"was\" server=\"" + server + "\" database=\"SAMPLE\" userId=\"wasuser\" password=\"waspw\"/>");
		}

		static ScriptSettings Settings()
		{
			return new ScriptSettings(null, null, null, DbCommitRollback.NONE);
		}

		// a file name no earlier run deployed
		static string NewFile()
		{
			// "N" gives 32 hex digits without hyphens; the first eight, between svc and .dadx,
			// make the name.
			return "svc" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".dadx";
		}

		static string Deploy(string file)
		{
			string error;
			CreateDadxWebServiceTask task = factory.CreatePrepareTask(file, "<DADX/>", Settings(), new Recorder(), null, TestServer.Options(), Service("washost:9080"));
			// Fails the calling test on any error, and returns the URL for later comparison.
			task.GetMessages(out error);
			Assert.Null(error);
			return task.URL;
		}

		[Theory]
		[InlineData("washost:9080", "http://washost:9080/SAMPLE/")]
		[InlineData("washost", "http://washost:50000/SAMPLE/")]
		public void DeployAnswersTheUrlOfTheServerPortGroupAndFile(string server, string url)
		{
			string file = NewFile();
			string error;
			Recorder recorder = new Recorder();
			CreateDadxWebServiceTask task = factory.CreatePrepareTask(file, "<DADX/>", Settings(), recorder, null, TestServer.Options(), Service(server));
			task.GetMessages(out error);

			Assert.Null(error);
			Assert.Equal(1, recorder.Code);
			Assert.Equal(1, recorder.Completions);
			Assert.Equal(url + file, task.URL);
			Assert.Equal("Web service " + file + " deployed in group SAMPLE", task.OutMessage);
		}

		[Fact]
		public void RedeployAnswersTheServiceUrl()
		{
			string file = NewFile();
			string url = Deploy(file);
			string error;
			Recorder recorder = new Recorder();
			ReplaceWebServiceTask task = factory.CreateObjectTask(file, "<DADX version=\"2\"/>", "SAMPLE", Settings(), recorder, null, TestServer.Options(), Service("washost:9080"));
			task.GetMessages(out error);

			Assert.Null(error);
			Assert.Equal(1, recorder.Code);
			// Redeploying with a new body keeps the URL that Deploy returned.
			Assert.Equal(url, task.URL);
			Assert.Equal("Web service " + file + " redeployed in group SAMPLE", task.OutMessage);
		}

		[Fact]
		public void UndeployRemovesTheService()
		{
			string file = NewFile();
			Deploy(file);
			string error;
			Recorder recorder = new Recorder();
			// Undeploying a file that Deploy has just published completes with code 1 and the
			// removed message.
			DeleteWebServiceTask task = factory.CreateAlterTask(file, "SAMPLE", Settings(), recorder, null, TestServer.Options(), Service("washost:9080"));
			task.GetMessages(out error);

			Assert.Null(error);
			Assert.Equal(1, recorder.Code);
			Assert.Equal("Web service " + file + " removed from group SAMPLE", task.OutMessage);
		}

		[Fact]
		public void UpdatePasswordSetsTheGroupPassword()
		{
			Deploy(NewFile());
			string error;
			Recorder recorder = new Recorder();
			UpdatePasswordTask task = factory.CreateDropObjectTask("SAMPLE", "newpw", Settings(), recorder, null, TestServer.Options(), Service("washost:9080"));
			task.GetMessages(out error);

			Assert.Null(error);
			Assert.Equal(1, recorder.Code);
			// This task reports through its message field, not OutMessage.
			Assert.Equal("Password of group SAMPLE updated", task.message);
		}

		// a non-zero outrc completes the task with code 2 and outrc:outmsg as the error
		[Fact]
		public void ServerRefusalCompletesWithCodeTwoAndItsMessage()
		{
			string file = NewFile();
			Deploy(file);
			string error;
			Recorder recorder = new Recorder();
			// Deploying the same file twice is refused with -601. Later calls reassign recorder
			// inline, so each assertion reads a fresh Recorder.
			factory.CreatePrepareTask(file, "<DADX/>", Settings(), recorder, null, TestServer.Options(), Service("washost:9080")).GetMessages(out error);
			Assert.Equal(2, recorder.Code);
			Assert.Equal("-601:Web service " + file + " is deployed in group SAMPLE already", error);

			// gone.dadx was never deployed, so both redeploy and undeploy are refused with -204.
			factory.CreateObjectTask("gone.dadx", "<DADX/>", "SAMPLE", Settings(), recorder = new Recorder(), null, TestServer.Options(), Service("washost:9080")).GetMessages(out error);
			Assert.Equal(2, recorder.Code);
			Assert.Equal("-204:Web service gone.dadx is not deployed in group SAMPLE", error);

			factory.CreateAlterTask("gone.dadx", "SAMPLE", Settings(), recorder = new Recorder(), null, TestServer.Options(), Service("washost:9080")).GetMessages(out error);
			Assert.Equal(2, recorder.Code);
			Assert.Equal("-204:Web service gone.dadx is not deployed in group SAMPLE", error);

			// A group that does not exist also gives -204.
			factory.CreateDropObjectTask("NOGROUP", "pw", Settings(), recorder = new Recorder(), null, TestServer.Options(), Service("washost:9080")).GetMessages(out error);
			Assert.Equal(2, recorder.Code);
			Assert.Equal("-204:Group NOGROUP does not exist", error);
		}

		// with a web user and password the procedures get them before their output parameters
		[Fact]
		public void TasksWithTheWebUserPassItOn()
		{
			string file = NewFile();
			string error;
			// The four calls run in order on one file: deploy, redeploy, password change,
			// undeploy. Each passes wasadmin and secret, and each message ends with the web user.
			CreateDadxWebServiceTask deploy = factory.CreateSetupTask(file, "<DADX/>", "wasadmin", "secret", Settings(), new Recorder(), null, TestServer.Options(), Service("washost:9080"));
			deploy.GetMessages(out error);
			Assert.Null(error);
			Assert.Equal("http://washost:9080/SAMPLE/" + file, deploy.URL);
			Assert.EndsWith(" by wasadmin", deploy.OutMessage);

			ReplaceWebServiceTask redeploy = factory.CreateObjectTask(file, "<DADX/>", "SAMPLE", "wasadmin", "secret", Settings(), new Recorder(), null, TestServer.Options(), Service("washost:9080"));
			redeploy.GetMessages(out error);
			Assert.Null(error);
			Assert.Equal(deploy.URL, redeploy.URL);
			Assert.EndsWith(" by wasadmin", redeploy.OutMessage);

			UpdatePasswordTask password = factory.CreateDropTask("SAMPLE", "newpw", "wasadmin", "secret", Settings(), new Recorder(), null, TestServer.Options(), Service("washost:9080"));
			password.GetMessages(out error);
			Assert.Null(error);
			Assert.Equal("Password of group SAMPLE updated by wasadmin", password.message);

			DeleteWebServiceTask undeploy = factory.CreateViewTask(file, "SAMPLE", "wasadmin", "secret", Settings(), new Recorder(), null, TestServer.Options(), Service("washost:9080"));
			undeploy.GetMessages(out error);
			Assert.Null(error);
			Assert.EndsWith(" by wasadmin", undeploy.OutMessage);
		}
	}
}
