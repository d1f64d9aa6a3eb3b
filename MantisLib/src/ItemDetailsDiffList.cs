/*
 * Splits two strings into lines, diffs them, and records each modified chunk as an
 * ItemDetailsDiffItem. Each item holds the start, length and CRLF-joined text for both the
 * original side and the modified side.
 */
using System.Collections.Generic;
using System.Text;
using VaultLib;

namespace MantisLib
{
	public class ItemDetailsDiffList : List<ItemDetailsDiffItem>
	{
		public ItemDetailsDiffList()
		{
		}

		public const string EOL1 = "\r\n";
		public const string EOL2 = "\n";

		public ItemDetailsDiffList(string strOrig, string strMod)
		{
			string[] strOrigLines = libsgdcore_lite.GetLinesFromString(strOrig);
			string[] strModLines = libsgdcore_lite.GetLinesFromString(strMod);
			svn_diff_t diffs;
			libsgdcore_lite.svn_diff_strings(strOrigLines, strModLines, false, out diffs);

			StringBuilder sb = new StringBuilder();

			// The diff result is a linked list followed through next; the is test ends the loop
			// once next is null. Only modified chunks become items.
			for (svn_diff_t diff = diffs; diff is svn_diff_t; diff = diff.next)
			{
				if (diff.type == type_e.svn_diff__type_diff_modified)
				{
					ItemDetailsDiffItem item = new ItemDetailsDiffItem();
					item.OrigLineNumber = diff.m_start[0];
					item.OrigNumberOfLines = diff.m_length[0];
					if (item.OrigNumberOfLines > 0 && item.OrigLineNumber >= 0)
					{
						for (long i = item.OrigLineNumber, j = item.OrigLineNumber + item.OrigNumberOfLines; i < j; ++i)
							sb.AppendFormat("{0}{1}", strOrigLines[i], EOL1);
						// Drops the EOL1 appended after the last line, then Length = 0 clears the
						// builder for the next side.
						sb.Length -= EOL1.Length;
						item.OrigLines = sb.ToString();
						sb.Length = 0;
					}

					item.ModLineNumber = diff.m_start[1];
					item.ModNumberOfLines = diff.m_length[1];
					if (item.ModNumberOfLines > 0 && item.ModLineNumber >= 0)
					{
						for (long i = item.ModLineNumber, j = item.ModLineNumber + item.ModNumberOfLines; i < j; ++i)
							sb.AppendFormat("{0}{1}", strModLines[i], EOL1);
						sb.Length -= EOL1.Length;
						item.ModLines = sb.ToString();
						sb.Length = 0;
					}
					this.Add(item);
				}
			}
		}
	}
}
