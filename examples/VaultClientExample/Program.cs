using System;
using MantisLib;
using VaultClientNetLib;
using VaultLib;

/// <summary>
/// Logs in to a running server through VaultConnection, lists its repositories and a project's
/// open items, and deletes a saved query.
/// Usage: VaultClientExample.exe URL USER PASSWORD PROJECT-ID [QUERY-ID]
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length < 4)
		{
			Console.WriteLine("Usage: VaultClientExample.exe http://127.0.0.1:8380/VaultService USER PASSWORD PROJECT-ID [QUERY-ID]");
			return 2;
		}
		VaultConnection conn = new VaultConnection();
		int nRet = conn.Login(args[0], args[1], args[2], VaultConnection.AccessLevelType.Client);
		Console.WriteLine("Login: {0}", nRet);
		if (nRet != 0)
			return 1;
		foreach (VaultRepositoryInfo r in conn.ListRepositories())
			Console.WriteLine("Repository {0}: {1}", r.RepID, r.RepName);
		MantisItemExpanded[] items;
		CloudColl clouds;
		conn.ListDragnetOpenItems(int.Parse(args[3]), false, out items, out clouds);
		foreach (MantisItemExpanded i in items ?? new MantisItemExpanded[0])
			Console.WriteLine("Open item {0}: {1} [{2}, {3}]", i.ID, i.Description, i.Status, i.Assignee);
		Console.WriteLine("Tracker user ID: {0}", conn.GetDragnetLoggedInUserID());
		if (args.Length > 4)
			Console.WriteLine("Delete query {0}: {1}", args[4], conn.DeleteDragnetQuery(int.Parse(args[4])));
		return 0;
	}
}
