using System;

namespace VaultPluginClient
{
	/// <summary>
	/// A search of the latest content of a repository's files for the lines holding Pattern.
	/// </summary>
	[Serializable]
	public abstract class FindInFilesQuery
	{
		public int RepID;
		public string Pattern;
		public bool MatchCase;
	}

	/// <summary>
	/// Searches the files of the folder at FolderPath, and with Recursive those of its folders.
	/// </summary>
	[Serializable]
	public class FindInFilesByFolderQuery : FindInFilesQuery
	{
		public string FolderPath;
		public bool Recursive;
	}

	/// <summary>
	/// Searches the files at FilePaths.
	/// </summary>
	[Serializable]
	public class FindInFilesByFileListQuery : FindInFilesQuery
	{
		public string[] FilePaths;
	}

	/// <summary>
	/// A line found: its file and version, and its number (from 1) and text.
	/// </summary>
	[Serializable]
	public class FindInFilesData
	{
		public string ItemPath;
		public long Version;
		public int LineNumber;
		public string Line;
	}
}
