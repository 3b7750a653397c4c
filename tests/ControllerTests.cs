/*
 * Tests the controller's side of the provider through the engine, against a live Redmine server:
 * installing and removing the ProgId, the two ways of signing in, the list commands and what the
 * controller refuses. Each test reaches the server through the static Provider helper. Provider's
 * assembly attribute turns off parallel runs, so an uninstall in one test cannot race a connect in
 * another.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using ORiN2.ManagedCaoProvBase;
using Xunit;

namespace CaoProv.Redmine.Issues.Tests
{
	public class ControllerTests
	{
		/// <summary>
		/// Each list command returns an object[] of object[] pairs, with the id at [0] and the name
		/// at [1]. This helper keeps only the names, in server order. An item that is not an
		/// object[] makes the cast throw.
		/// </summary>
		static string[] Names(object list)
		{
			return ((object[])list).Cast<object[]>().Select(pair => (string)pair[1]).ToArray();
		}

		[Fact]
		public void InstallRegistersTheProgIdAndUninstallOrRollbackRemovesIt()
		{
			// Provider.Install runs Install and then Commit, as installutil does. The first
			// Connect only succeeds if that left a record under the ProgId.
			IDictionary state = Provider.Install();
			Provider.Connect();
			new ProviderInstaller().Uninstall(state);
			// The engine refuses an unregistered ProgId with a COMException, so a throw here means
			// Uninstall removed the record.
			Assert.Throws<COMException>(() => Provider.Connect());

			state = Provider.Install();
			new ProviderInstaller().Rollback(state);
			Assert.Throws<COMException>(() => Provider.Connect());
			// Installs again before leaving, because every later test connects through the same
			// ProgId.
			Provider.Install();
		}

		[Fact]
		public void ConnectsWithAnApiKeyOrAUserAndPasswordAndRefusesNoUrl()
		{
			// With no option, Connect signs in with URL and APPKEY.
			Assert.Contains("Bug", Names(Provider.Connect().Execute("GetTrackers", null)));

			// Only a signed-in user may create a ticket, so the server sees who is connected.
			var controller = Provider.Connect("URL=" + Provider.Url + ",USERID=admin,PASSWORD=admin");
			var ticket = controller.AddExtension("ticket", "ProjectID=" + Provider.ProjectId(controller, "CAO project 2"));
			Provider.Set(ticket, "@Subject", "made with a user and password");
			ticket.Execute("Apply", null);
			Assert.Equal("Redmine Admin", Provider.Get(ticket, "@AuthorName"));

			// An API key with no URL is expected to be refused as an argument error, before any
			// request is made.
			Assert.Throws<ArgumentException>(() => Provider.Connect("APPKEY=" + Provider.Key));
		}

		[Fact]
		public void GetProjectsReadsEveryPage()
		{
			object[] projects = (object[])Provider.Connect().Execute("GetProjects", null);
			// The comma after the count stops a partial match, so 30 cannot match a total_count of
			// 300.
			Assert.Contains("\"total_count\":" + projects.Length + ",", Provider.Rest("projects.json"));
			// More than 25 can only come back if the provider asked past the server's first page
			// of 25.
			Assert.True(projects.Length > 25);
			for (int i = 1; i <= 30; i++)
				Assert.Contains("CAO project " + i, Names(projects));
			// Project ids are expected as int, not long or string, which ProjectId's cast depends
			// on.
			Assert.All(projects, p => Assert.IsType<int>(((object[])p)[0]));
		}

		[Fact]
		public void GetTrackersAndGetStatusesListTheServersOwn()
		{
			var controller = Provider.Connect();
			Assert.Equal(new[] { "Bug", "Feature", "Support" }, Names(controller.Execute("GetTrackers", null)));
			Assert.Equal(new[] { "New", "In Progress", "Resolved", "Feedback", "Closed", "Rejected" }, Names(controller.Execute("GetStatuses", null)));
		}

		[Fact]
		public void GetCategoriesListsAProjectsCategories()
		{
			var controller = Provider.Connect();
			object categories = controller.Execute("GetCategories", Provider.ProjectId(controller, "CAO project 1"));
			Assert.Equal(new[] { "Cables", "Sensors" }, Names(categories));
		}

		[Fact]
		public void MessageReturnsWhatItWasMadeWithIgnoresClearAndRefusesReply()
		{
			var date = new DateTime(2026, 12, 1, 8, 30, 0);
			var message = new CaoManagedProvMessage(7, "jammed", date, "gripper", "cell 1", "line 2");
			message.Clear();
			Assert.Equal(new object[] { 7, "jammed", date, "gripper", "cell 1", "line 2" },
				new object[] { message.Number, message.Value, message.DateTime, message.Description, message.Source, message.Destination });
			// A message made with only a number and a value is expected to give an empty Source,
			// not null.
			Assert.Equal("", new CaoManagedProvMessage(8, null).Source);
			Assert.Throws<NotImplementedException>(() => message.Reply("ok"));
		}

		[Fact]
		public void UnsupportedObjectsAreRefused()
		{
			var controller = Provider.Connect();
			Assert.Throws<NotImplementedException>(() => controller.AddRobot("robot", ""));
			Assert.Throws<NotImplementedException>(() => controller.AddTask("task", ""));
			Assert.Throws<NotImplementedException>(() => controller.AddFile("file", ""));
			Assert.Throws<NotImplementedException>(() => controller.AddVariable("@ID", ""));
			Assert.Throws<NotImplementedException>(() => controller.Execute("Apply", null));
			// Adding a command is allowed, but its Execute and Parameters are expected to throw.
			CaoManagedProvCommandBase command = controller.AddCommand("command", "");
			Assert.Throws<NotImplementedException>(() => command.Execute(0));
			Assert.Throws<NotImplementedException>(() => command.Parameters);
		}

		[Fact]
		public void OnlyTicketsHaveVariableNames()
		{
			var controller = Provider.Connect();
			Assert.Empty((string[])controller.get_VariableNames(""));
			// The task, robot and file are made directly, without a controller, and each is still
			// expected to answer with an empty string[].
			Assert.Empty((string[])new CaoManagedProvTask().get_VariableNames(""));
			Assert.Empty((string[])new CaoManagedProvRobot().get_VariableNames(""));
			Assert.Empty((string[])new CaoManagedProvFile().get_VariableNames(""));
		}
	}
}
