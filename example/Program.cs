// The shortest start of the provider: does the CAO engine's part as a robot or cell program would.
// Usage: Example.exe "URL=http://127.0.0.1:3000,USERID=admin,PASSWORD=admin" [ticket id]
using System;
using ORiN2.ManagedCaoProvBase;
using ORiN2_NG;

static class Program
{
	static void Main(string[] args)
	{
		CaoManagedProvControllerBase controller = CaoEngine.AddController("CaoProv.Redmine.Issues", "redmine", args[0]);
		foreach (object[] project in (object[])controller.Execute("GetProjects", null))
		{
			Console.WriteLine("{0}\t{1}", project[0], project[1]);
		}
		if (args.Length > 1)
		{
			CaoManagedProvExtensionBase ticket = controller.AddExtension("ticket", "IssueID=" + args[1]);
			foreach (string name in (string[])ticket.get_VariableNames(""))
			{
				Console.WriteLine("{0} = {1}", name, ticket.AddVariable(name, "").Value);
			}
		}
		controller.Disconnect();
	}
}
