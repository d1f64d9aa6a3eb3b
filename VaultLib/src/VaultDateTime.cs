using System;

namespace VaultLib
{
	/// <summary>
	/// A date and time as it travels between the server and its clients: the ticks, and whether
	/// they are local or UTC time.
	/// </summary>
	[Serializable]
	public class VaultDateTime
	{
		public const int LocalKind = 1;
		public const int UtcKind = 2;

		public long Ticks;
		public int Kind = LocalKind;

		public VaultDateTime() {}

		public VaultDateTime(DateTime dt, int nKind)
		{
			Ticks = dt.Ticks;
			Kind = nKind;
		}

		public static VaultDateTime Now
		{
			get { return new VaultDateTime(DateTime.Now, LocalKind); }
		}

		public DateTime ToDateTime()
		{
			return new DateTime(Ticks, Kind == UtcKind ? DateTimeKind.Utc : DateTimeKind.Local);
		}

		public DateTime ToUniversalDateTime()
		{
			return ToDateTime().ToUniversalTime();
		}

		/// <summary>
		/// The same moment in local time (the empty date stays empty).
		/// </summary>
		public VaultDateTime ToLocalTime()
		{
			if (Kind != UtcKind || VaultDate.IsEmptyDate(this))
				return new VaultDateTime(ToDateTime(), LocalKind);
			return new VaultDateTime(ToDateTime().ToLocalTime(), LocalKind);
		}

		public override string ToString()
		{
			return ToDateTime().ToString();
		}
	}

	public sealed class VaultDate
	{
		private VaultDate() {}

		/// <summary>
		/// The date that stands for "no date".
		/// </summary>
		public static VaultDateTime EmptyDate()
		{
			return new VaultDateTime(DateTime.MinValue, VaultDateTime.LocalKind);
		}

		public static bool IsEmptyDate(VaultDateTime dt)
		{
			return dt == null || dt.Ticks == DateTime.MinValue.Ticks;
		}
	}
}
