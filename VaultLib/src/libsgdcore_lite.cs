using System;
using System.Collections.Generic;

namespace VaultLib
{
	/// <summary>
	/// The kinds of block of a two-way diff: lines both texts share, and lines changed between
	/// them.
	/// </summary>
	public enum type_e
	{
		svn_diff__type_common,
		svn_diff__type_diff_modified
	}

	/// <summary>
	/// One block of a diff, linked to the next. Index 0 of m_start and m_length is the original
	/// text, index 1 the modified one; starts are 0-based line numbers, and a side with no lines
	/// starts where the other side's lines go.
	/// </summary>
	public class svn_diff_t
	{
		public svn_diff_t next;
		public type_e type;
		public long[] m_start = new long[2];
		public long[] m_length = new long[2];

		internal svn_diff_t(type_e t, long origStart, long origLength, long modStart, long modLength)
		{
			type = t;
			m_start[0] = origStart;
			m_length[0] = origLength;
			m_start[1] = modStart;
			m_length[1] = modLength;
		}
	}

	/// <summary>
	/// Line diff of two texts.
	/// </summary>
	public sealed class libsgdcore_lite
	{
		private libsgdcore_lite() {}

		/// <summary>
		/// Splits a text at "\r\n" or "\n"; a final line break ends the last line, and a null
		/// text has no lines.
		/// </summary>
		public static string[] GetLinesFromString(string s)
		{
			if (s == null)
				return new string[0];
			string[] lines = s.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			if (s.EndsWith("\n"))
				Array.Resize(ref lines, lines.Length - 1);
			return lines;
		}

		/// <summary>
		/// Diffs two texts line by line (longest common subsequence) into a list of common and
		/// modified blocks in text order. diffs is null when both texts are empty.
		/// </summary>
		public static int svn_diff_strings(string[] orig, string[] mod, bool ignoreWhiteSpace, out svn_diff_t diffs)
		{
			int n = orig.Length, m = mod.Length;
			int[,] lcs = new int[n + 1, m + 1];
			for (int i = n - 1; i >= 0; i--)
				for (int j = m - 1; j >= 0; j--)
					lcs[i, j] = SameLine(orig[i], mod[j], ignoreWhiteSpace) ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);

			List<svn_diff_t> blocks = new List<svn_diff_t>();
			int oi = 0, mi = 0;
			while (oi < n || mi < m)
			{
				int os = oi, ms = mi;
				while (oi < n && mi < m && SameLine(orig[oi], mod[mi], ignoreWhiteSpace))
				{
					oi++;
					mi++;
				}
				if (oi > os)
					blocks.Add(new svn_diff_t(type_e.svn_diff__type_common, os, oi - os, ms, mi - ms));

				os = oi;
				ms = mi;
				while ((oi < n || mi < m) && !(oi < n && mi < m && SameLine(orig[oi], mod[mi], ignoreWhiteSpace)))
				{
					if (mi >= m || (oi < n && lcs[oi + 1, mi] >= lcs[oi, mi + 1]))
						oi++;
					else
						mi++;
				}
				if (oi > os || mi > ms)
					blocks.Add(new svn_diff_t(type_e.svn_diff__type_diff_modified, os, oi - os, ms, mi - ms));
			}

			for (int k = 0; k < blocks.Count - 1; k++)
				blocks[k].next = blocks[k + 1];
			diffs = blocks.Count > 0 ? blocks[0] : null;
			return 0;
		}

		private static bool SameLine(string a, string b, bool ignoreWhiteSpace)
		{
			if (ignoreWhiteSpace)
				return string.Join("", a.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) == string.Join("", b.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
			return a == b;
		}
	}
}
