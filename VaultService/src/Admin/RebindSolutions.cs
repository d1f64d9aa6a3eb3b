using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using VaultLib;
using VaultServiceAPILib;

namespace VaultService.Admin
{
	/// <summary>
	/// A row of the rebind page: a solution or project file under the folder chosen, the file
	/// its latest content is written to on the server's disk, and whether it could be bound to
	/// the server URL (its new content is then beside it, with ".test" added to its name).
	/// </summary>
	public class RebindSolutions
	{
		private static readonly Regex _binding = new Regex(@"(SccAuxPath\s*=\s*)[^\r\n]*|(<SccAuxPath>)[^<]*(</SccAuxPath>)");

		public string FilePath { get; set; }
		public string RepositoryPath { get; set; }
		public string PathOnDisk { get; set; }
		public string Status { get; set; }

		/// <summary>
		/// The files under the folder whose extensions are listed (separated by commas or
		/// spaces), each with its source control bindings pointed at strServerURL.
		/// </summary>
		public static List<RebindSolutions> Select(int repid, string selection, string extensions, string serverURL)
		{
			List<RebindSolutions> rows = new List<RebindSolutions>();
			VaultFolderDelta folder;
			if (string.IsNullOrEmpty(selection) || VaultServiceAPI.GetRepositoryFolderDelta(VaultServiceAPISystem.GetSessionUserID(), repid, selection, 0, 0, false, out folder) != VaultClientException.Success)
				return rows;
			List<string> exts = new List<string>((extensions ?? "").Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries));
			string strDir = Path.Combine(Path.GetTempPath(), "rebind", Guid.NewGuid().ToString("N"));
			VaultIntDnld dnld = new VaultIntDnld { RepID = repid };
			Stack<VaultFolderDelta> todo = new Stack<VaultFolderDelta>(new[] { folder });
			while (todo.Count > 0)
			{
				VaultFolderDelta f = todo.Pop();
				Array.ForEach(f.Folders, todo.Push);
				foreach (VaultFileDelta file in f.Files)
				{
					if (!exts.Exists(e => file.Name.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
						continue;
					RebindSolutions row = new RebindSolutions { FilePath = file.Name, RepositoryPath = f.FullPath + "/" + file.Name };
					row.PathOnDisk = Path.Combine(strDir, row.RepositoryPath.Substring(2).Replace('/', Path.DirectorySeparatorChar));
					Directory.CreateDirectory(Path.GetDirectoryName(row.PathOnDisk));
					string strText = Encoding.UTF8.GetString(VaultServiceAPI.GetDownloadContent(dnld, file.ObjVerID));
					File.WriteAllText(row.PathOnDisk, strText);
					bool bBound = _binding.IsMatch(strText);
					if (bBound)
						File.WriteAllText(row.PathOnDisk + ".test", _binding.Replace(strText, m => m.Groups[1].Success ? m.Groups[1].Value + serverURL : m.Groups[2].Value + serverURL + m.Groups[3].Value));
					row.Status = bBound ? "Bound to " + serverURL : "Failed to Bind";
					rows.Add(row);
				}
			}
			rows.Sort((a, b) => string.CompareOrdinal(a.RepositoryPath, b.RepositoryPath));
			return rows;
		}
	}
}
