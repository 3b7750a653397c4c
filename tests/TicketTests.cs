/*
 * Tests the ticket extension end to end against the live server. A ticket is opened with IssueID,
 * or made new with ProjectID or CreateNew. Its fields are read and written as "@" variables, and
 * Apply sends the pending edits and then reloads. Most tests check the result through
 * Provider.Rest, the server's own JSON, rather than through the provider alone.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using ORiN2.ManagedCaoProvBase;
using Xunit;
using static CaoProv.Redmine.Issues.Tests.Provider;

namespace CaoProv.Redmine.Issues.Tests
{
	public class TicketTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test connects once with the API key
		/// and shares nothing with the others.
		/// </summary>
		readonly CaoManagedProvControllerBase _controller = Provider.Connect();

		CaoManagedProvExtensionBase Open(object id)
		{
			return _controller.AddExtension("ticket", "IssueID=" + id);
		}

		int CategoryId(string name)
		{
			object categories = _controller.Execute("GetCategories", Provider.ProjectId(_controller, "CAO project 1"));
			// First throws if the project has no category of that name. The id at [0] is cast to
			// int.
			return (int)((object[])categories).Cast<object[]>().First(c => (string)c[1] == name)[0];
		}

		[Fact]
		public void OpensATicketAndReadsItsFields()
		{
			object id = Get(Provider.NewTicket(_controller, "read me"), "@ID");
			var ticket = Open(id);
			Assert.Equal(id, Get(ticket, "@ID"));
			// The lower-case name is expected to read the same variable as "@Subject", so variable
			// names ignore case.
			Assert.Equal("read me", Get(ticket, "@subject"));
			Assert.Equal("CAO project 1", Get(ticket, "@ProjectName"));
			Assert.Equal(Provider.ProjectId(_controller, "CAO project 1"), Get(ticket, "@ProjectId"));
			Assert.Equal("Bug", Get(ticket, "@TrackerName"));
			Assert.Equal("New", Get(ticket, "@StatusName"));
			Assert.Equal("Normal", Get(ticket, "@PriorityName"));
			Assert.Equal(1, Get(ticket, "@AuthorID"));
			// The done ratio comes back as a double, 0.0, even though it is written as an int.
			Assert.Equal(0.0, Get(ticket, "@DoneRatio"));
			Assert.Null(Get(ticket, "@DueDate"));
			Assert.IsType<DateTime>(Get(ticket, "@CreatedOn"));
			Assert.Equal(false, Get(ticket, "@IsNewIssue"));
		}

		[Fact]
		public void CreatesATicketByProjectOrByCreateNew()
		{
			var ticket = _controller.AddExtension("ticket", "ProjectID=" + Provider.ProjectId(_controller, "CAO project 1"));
			Assert.Equal(true, Get(ticket, "@IsNewIssue"));
			Set(ticket, "@Subject", "new ticket");
			Set(ticket, "@TrackerId", 2);
			Set(ticket, "@StartDate", new DateTime(2026, 12, 1));
			Set(ticket, "@DueDate", new DateTime(2026, 12, 24));
			Set(ticket, "@DoneRatio", 30);
			Set(ticket, "@CategoryId", CategoryId("Sensors"));
			// A new ticket has no id until Apply has created it on the server.
			Assert.Null(Get(ticket, "@ID"));
			ticket.Execute("Apply", null);
			Assert.Equal(false, Get(ticket, "@IsNewIssue"));
			string json = Provider.Rest("issues/" + Get(ticket, "@ID") + ".json");
			Assert.Contains("\"subject\":\"new ticket\"", json);
			// Tracker 2 is checked against the server's own name for it, "Feature", as GetTrackers
			// also lists it.
			Assert.Contains("\"tracker\":{\"id\":2,\"name\":\"Feature\"}", json);
			Assert.Contains("\"category\":{\"id\":" + CategoryId("Sensors") + ",\"name\":\"Sensors\"}", json);
			// Dates go out as yyyy-MM-dd, so 1 December 2026 is sent as "2026-12-01".
			Assert.Contains("\"start_date\":\"2026-12-01\",\"due_date\":\"2026-12-24\",\"done_ratio\":30", json);

			// CreateNew turns the same extension into a new, empty ticket in the given project.
			ticket.Execute("CreateNew", Provider.ProjectId(_controller, "CAO project 3"));
			Assert.Equal(true, Get(ticket, "@IsNewIssue"));
			var refused = Assert.Throws<ArgumentException>(() => ticket.Execute("Apply", null));
			// With no subject, the server refuses the create, and its error text is expected as
			// the ArgumentException message.
			Assert.Equal("Subject cannot be blank", refused.Message);
			Set(ticket, "@Subject", "made by CreateNew");
			ticket.Execute("Apply", null);
			Assert.Equal("CAO project 3", Get(ticket, "@ProjectName"));
		}

		[Fact]
		public void EditsATicketAndReloadsTheServersValues()
		{
			var ticket = Provider.NewTicket(_controller, "to edit");
			Set(ticket, "@Description", "first");
			Set(ticket, "@DueDate", new DateTime(2026, 12, 31));
			ticket.Execute("Apply", null);

			Set(ticket, "@StatusId", 2);
			Set(ticket, "@DueDate", null);
			// A status id that is set but not yet applied leaves the status name unknown (null)
			// until Apply reloads the ticket.
			Assert.Null(Get(ticket, "@StatusName"));
			// The Apply parameter is sent as the note of the change, and it shows up in the
			// ticket's journals.
			ticket.Execute("Apply", "started on line 2");
			Assert.Equal("In Progress", Get(ticket, "@StatusName"));
			Assert.Null(Get(ticket, "@DueDate"));
			Assert.Equal("first", Get(ticket, "@Description"));
			Assert.Equal("to edit", Get(ticket, "@Subject"));
			string json = Provider.Rest("issues/" + Get(ticket, "@ID") + ".json?include=journals");
			Assert.Contains("\"notes\":\"started on line 2\"", json);
			// Setting a date to null must clear it on the server, not leave the value that was
			// sent before.
			Assert.Contains("\"due_date\":null", json);
		}

		[Fact]
		public void ReloadDropsPendingEdits()
		{
			var ticket = Provider.NewTicket(_controller, "kept");
			Set(ticket, "@Subject", "dropped");
			Set(ticket, "@DoneRatio", 50);
			ticket.Execute("Reload", Get(ticket, "@ID"));
			Assert.Equal("kept", Get(ticket, "@Subject"));
			// Reload with the ticket's own id throws away pending edits. The done ratio set to 50
			// reads 0.0 again.
			Assert.Equal(0.0, Get(ticket, "@DoneRatio"));
		}

		[Fact]
		public void CustomFieldsAreListedReadAndWrittenOneVariableAField()
		{
			var ticket = Provider.NewTicket(_controller, "custom field");
			object[] field = ((object[])ticket.Execute("GetCustomFields", null)).Cast<object[]>().Single(f => (string)f[1] == "Cell");
			// A variable whose name is not a system name is bound to a custom field through
			// CustomFieldID in its option.
			string option = "CustomFieldID=" + field[0];
			var cell = ticket.AddVariable("Cell", option);
			cell.Value = "A-12";
			// While "Cell" is alive, a second variable for the same field is refused.
			Assert.Throws<ArgumentException>(() => ticket.AddVariable("Cell again", option));
			ticket.Execute("Apply", null);
			Assert.Equal("A-12", Open(Get(ticket, "@ID")).AddVariable("Cell", option).Value);
			cell.Dispose();
			// Disposing "Cell" frees the field, so a new variable for it can be made, and it reads
			// the value that was applied.
			Assert.Equal("A-12", ticket.AddVariable("Cell again", option).Value);
			// A name without "@" and without CustomFieldID is refused.
			Assert.Throws<ArgumentException>(() => ticket.AddVariable("Cell", ""));
		}

		[Fact]
		public void AttachmentsAreUploadedAtTheNextApply()
		{
			var ticket = Provider.NewTicket(_controller, "with files");
			// The array holds the bytes and the file name, then an optional description and
			// content type. With no content type, the type follows the extension, so clip.mpg is
			// expected to become video/mpeg. Files are only sent at the next Apply.
			ticket.Execute("RegistAttachmentFile", new object[] { Encoding.ASCII.GetBytes("frames"), "clip.mpg" });
			ticket.Execute("RegistAttachmentFile", new object[] { Encoding.ASCII.GetBytes("a;b"), "log.dat", "cell log", "text/csv" });
			Assert.Throws<ArgumentException>(() => ticket.Execute("RegistAttachmentFile", new object[] { "not bytes", "x.txt" }));
			// Content that is not a byte[], or a missing file name, is refused at once.
			Assert.Throws<ArgumentException>(() => ticket.Execute("RegistAttachmentFile", new object[] { new byte[1] }));
			ticket.Execute("Apply", null);
			string json = Provider.Rest("issues/" + Get(ticket, "@ID") + ".json?include=attachments");
			Assert.Contains("\"filename\":\"clip.mpg\",\"filesize\":6,\"content_type\":\"video/mpeg\",\"description\":\"\"", json);
			Assert.Contains("\"filename\":\"log.dat\",\"filesize\":3,\"content_type\":\"text/csv\",\"description\":\"cell log\"", json);

			// A file the server refuses (over its 5 MB default) stops Apply instead of saving the ticket without it.
			ticket.Execute("RegistAttachmentFile", new object[] { Encoding.ASCII.GetBytes("ok"), "small.txt" });
			// At 6 MB, this file is over the server's 5 MB default, so the upload is refused.
			ticket.Execute("RegistAttachmentFile", new object[] { new byte[6 * 1024 * 1024], "big.bin" });
			Assert.Throws<ArgumentException>(() => ticket.Execute("Apply", "with a file too big"));
			// The refused upload stops the whole Apply, so the note is never saved.
			Assert.DoesNotContain("with a file too big", Provider.Rest("issues/" + Get(ticket, "@ID") + ".json?include=journals"));

			// After a refused create, the next Apply attaches each file once.
			ticket.Execute("CreateNew", Provider.ProjectId(_controller, "CAO project 1"));
			ticket.Execute("RegistAttachmentFile", new object[] { Encoding.ASCII.GetBytes("once"), "once.txt" });
			// This create is refused because the new ticket has no subject. Its registered file
			// must not be lost or sent twice.
			Assert.Throws<ArgumentException>(() => ticket.Execute("Apply", null));
			Set(ticket, "@Subject", "retried");
			ticket.Execute("Apply", null);
			json = Provider.Rest("issues/" + Get(ticket, "@ID") + ".json?include=attachments");
			// Splitting on the marker and skipping the first piece leaves one piece for each time
			// the file appears, so Single means exactly one.
			Assert.Single(json.Split(new[] { "\"filename\":\"once.txt\"" }, StringSplitOptions.None).Skip(1));
		}

		[Fact]
		public void ATicketListsItsSystemVariables()
		{
			var names = (string[])Provider.NewTicket(_controller, "names").get_VariableNames("");
			// A ticket is expected to list 25 system variables.
			Assert.Equal(25, names.Length);
			Assert.Contains("@ID", names);
			Assert.Contains("@ParentIssueId", names);
		}

		[Fact]
		public void NumbersAndDatesAreSentAndReadInTheInvariantCulture()
		{
			var ticket = Provider.NewTicket(_controller, "hours");
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// German uses a comma as the decimal mark, so 1.5 written in that culture would be
				// sent as "1,5".
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				Set(ticket, "@EstimatedHours", 1.5);
				ticket.Execute("Apply", null);
				// Thai uses the Buddhist calendar, so 2026 written in that culture would be sent
				// as year 2569.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("th-TH");
				Set(ticket, "@StartDate", new DateTime(2026, 12, 10));
				ticket.Execute("Apply", null);
				Assert.Equal(new DateTime(2026, 12, 10), Get(ticket, "@StartDate"));
			}
			finally
			{
				// Restores the thread's culture even when an assert fails, so later code on the
				// thread is unaffected.
				Thread.CurrentThread.CurrentCulture = culture;
			}
			Assert.Equal(1.5, Get(ticket, "@EstimatedHours"));
			Assert.Contains("\"start_date\":\"2026-12-10\"", Provider.Rest("issues/" + Get(ticket, "@ID") + ".json"));
		}

		[Fact]
		public void ApplyOnAnUnchangedTicketSendsNothing()
		{
			var ticket = Provider.NewTicket(_controller, "deleted behind the provider's back");
			Provider.Rest("issues/" + Get(ticket, "@ID") + ".json", "DELETE");
			// With no edits and no note, Apply makes no request, so it does not fail even though
			// the ticket is gone.
			ticket.Execute("Apply", null);
			// A note alone does make a request, and it fails because the server has deleted the
			// ticket.
			Assert.ThrowsAny<Exception>(() => ticket.Execute("Apply", "a note alone is sent"));
		}

		[Fact]
		public void OpeningAndEditingAreRefusedWhereTheTicketOrValueIsWrong()
		{
			Assert.ThrowsAny<Exception>(() => Open(999999));
			// An option with neither IssueID nor ProjectID is refused.
			Assert.Throws<ArgumentException>(() => _controller.AddExtension("ticket", ""));
			var ticket = Provider.NewTicket(_controller, "refusals");
			Assert.Throws<ArgumentException>(() => Set(ticket, "@PriorityId", null));
			// Read-only fields such as @CreatedOn refuse writes with NotImplementedException.
			Assert.Throws<NotImplementedException>(() => Set(ticket, "@CreatedOn", DateTime.Now));
			Assert.ThrowsAny<Exception>(() => Set(ticket, "@ProjectId", 999999));
			// The refused project change leaves the ticket in its first project.
			Assert.Equal("CAO project 1", Get(ticket, "@ProjectName"));
		}
	}
}
