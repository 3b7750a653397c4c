using System;
using System.Collections;
using System.Net;
using CaoProv.Redmine.Issues;
using ORiN2.ManagedCaoProvBase;
using ORiN2_NG;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaoProv.Redmine.Issues.Tests
{
	/// <summary>
	/// Installs the provider as installutil does and adds its controller through the engine, as a
	/// robot or cell program does, against the Redmine server that tests/with-redmine.sh started.
	/// </summary>
	static class Provider
	{
		public const string ProgId = "CaoProv.Redmine.Issues";
		public static readonly string Url = Environment.GetEnvironmentVariable("REDMINE_URL");
		public static readonly string Key = Environment.GetEnvironmentVariable("REDMINE_KEY");

		static Provider()
		{
			Install();
		}

		public static IDictionary Install()
		{
			var state = new Hashtable();
			var installer = new ProviderInstaller();
			installer.Install(state);
			installer.Commit(state);
			return state;
		}

		public static CaoManagedProvControllerBase Connect(string option = null)
		{
			return CaoEngine.AddController(ProgId, "redmine", option ?? "URL=" + Url + ",APPKEY=" + Key);
		}

		/// <summary>
		/// A new ticket in the first test project, applied, so that it is on the server.
		/// </summary>
		public static CaoManagedProvExtensionBase NewTicket(CaoManagedProvControllerBase controller, string subject)
		{
			var ticket = controller.AddExtension("ticket", "ProjectID=" + ProjectId(controller, "CAO project 1"));
			Set(ticket, "@Subject", subject);
			ticket.Execute("Apply", null);
			return ticket;
		}

		public static int ProjectId(CaoManagedProvControllerBase controller, string name)
		{
			foreach (object[] project in (object[])controller.Execute("GetProjects", null))
			{
				if ((string)project[1] == name)
					return (int)project[0];
			}
			throw new ArgumentException(name);
		}

		public static object Get(CaoManagedProvExtensionBase ticket, string name)
		{
			return ticket.AddVariable(name, "").Value;
		}

		public static void Set(CaoManagedProvExtensionBase ticket, string name, object value)
		{
			ticket.AddVariable(name, "").Value = value;
		}

		/// <summary>
		/// The server's own JSON for a path, read past the provider.
		/// </summary>
		public static string Rest(string path, string method = "GET")
		{
			using (var client = new WebClient())
			{
				client.Headers["X-Redmine-API-Key"] = Key;
				return method == "GET" ? client.DownloadString(Url + "/" + path) : client.UploadString(Url + "/" + path, method, "");
			}
		}
	}
}
