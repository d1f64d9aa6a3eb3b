using System;
using System.Globalization;

namespace MantisLib
{
	public sealed class MantisLibUtils
	{
		private MantisLibUtils() {}

		/// <summary>
		/// Reads a date as the pages show it ("dd-MMM-yyyy") or in any form the current culture
		/// reads. On failure dt is MantisDate.EmptyDate() and false is returned.
		/// </summary>
		public static bool ParseDate(string strDate, out DateTime dt)
		{
			dt = MantisDate.EmptyDate();
			if (string.IsNullOrWhiteSpace(strDate))
				return true;
			if (strDate != null)
			{
				strDate = strDate.Trim();
				if (DateTime.TryParseExact(strDate, "dd-MMM-yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out dt) ||
					DateTime.TryParse(strDate, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt))
				{
					return true;
				}
			}
			dt = MantisDate.EmptyDate();
			return false;
		}
	}
}
