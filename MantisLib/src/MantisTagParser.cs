using System;
using System.Collections;

namespace MantisLib
{
	/// <summary>
	/// A tag as the user typed it, and its normalized form (null when nothing of it is left).
	/// </summary>
	[Serializable]
	public class UserTagEntry
	{
		private string _strOriginal;
		private string _strNormalized;

		public UserTagEntry(string strOriginal, string strNormalized)
		{
			_strOriginal = strOriginal;
			_strNormalized = strNormalized;
		}

		public string Original { get { return _strOriginal; } }
		public string Normalized { get { return _strNormalized; } }
	}

	/// <summary>
	/// Tags are words separated by white space or commas; a tag is stored in lower case, without
	/// the punctuation around it.
	/// </summary>
	public sealed class MantisTagParser
	{
		private static readonly char[] Separators = new char[] { ' ', '\t', '\r', '\n', ',', ';' };
		private static readonly char[] Trimmed = new char[] { '"', '\'', '.', ':', '!', '?', '(', ')', '[', ']' };

		private MantisTagParser() {}

		/// <summary>
		/// Returns the normalized form of one tag, or null when nothing of it is left.
		/// </summary>
		private static string Normalize(string strTag)
		{
			string s = strTag.Trim().Trim(Trimmed).ToLowerInvariant();
			return s.Length > 0 ? s : null;
		}

		/// <summary>
		/// Every tag of the text as typed, each with its normalized form.
		/// </summary>
		public static UserTagEntry[] ParseKeepingOriginals(string strTags)
		{
			ArrayList entries = new ArrayList();
			if (strTags != null)
			{
				foreach (string s in strTags.Split(Separators, StringSplitOptions.RemoveEmptyEntries))
				{
					entries.Add(new UserTagEntry(s, Normalize(s)));
				}
			}
			return (UserTagEntry[])entries.ToArray(typeof(UserTagEntry));
		}

		/// <summary>
		/// The normalized tags of the text, each once, in the order first typed.
		/// </summary>
		public static string[] ParseAndNormalize(string strTags)
		{
			ArrayList tags = new ArrayList();
			foreach (UserTagEntry e in ParseKeepingOriginals(strTags))
			{
				if (e.Normalized != null && !tags.Contains(e.Normalized))
				{
					tags.Add(e.Normalized);
				}
			}
			return (string[])tags.ToArray(typeof(string));
		}

		/// <summary>
		/// The tags joined by spaces, the form in which an item stores them.
		/// </summary>
		public static string ConvertToString(string[] tags)
		{
			return tags == null ? string.Empty : string.Join(" ", tags);
		}
	}
}
