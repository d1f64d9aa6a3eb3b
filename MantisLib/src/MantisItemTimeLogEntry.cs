using System;

namespace MantisLib
{
	/// <summary>
	/// Time spent on an item: who, when, how long (a value in a time unit), what kind of work
	/// and a comment.
	/// </summary>
	[Serializable]
	public class MantisItemTimeLogEntry
	{
		protected int _nTimeLogEntryID = 0;
		protected int _nTimeLogUID = 0;
		protected DateTime _dtTimeLogDate = MantisDate.EmptyDate();
		protected int _nTimeLogDurationValue = 0;
		protected int _nTimeLogDurationUnitID = 0;
		protected int _nTimeLogTypeID = 0;
		protected string _strTimeLogComment = string.Empty;

		public MantisItemTimeLogEntry() {}

		public int TimeLogEntryID
		{
			get { return _nTimeLogEntryID; }
			set { _nTimeLogEntryID = value; }
		}
		public int TimeLogUID
		{
			get { return _nTimeLogUID; }
			set { _nTimeLogUID = value; }
		}
		public DateTime TimeLogDate
		{
			get { return _dtTimeLogDate; }
			set { _dtTimeLogDate = value; }
		}
		public int TimeLogDurationValue
		{
			get { return _nTimeLogDurationValue; }
			set { _nTimeLogDurationValue = value; }
		}
		public int TimeLogDurationUnitID
		{
			get { return _nTimeLogDurationUnitID; }
			set { _nTimeLogDurationUnitID = value; }
		}
		public int TimeLogTypeID
		{
			get { return _nTimeLogTypeID; }
			set { _nTimeLogTypeID = value; }
		}
		public string TimeLogComment
		{
			get { return _strTimeLogComment; }
			set { _strTimeLogComment = value; }
		}
	}

	/// <summary>
	/// A time log entry with the duration worked out in minutes.
	/// </summary>
	[Serializable]
	public class MantisItemTimeLogEntryFullDetail : MantisItemTimeLogEntry
	{
		private int _nTimeLogDurationTotalMinutes = 0;

		public MantisItemTimeLogEntryFullDetail() {}

		public int TimeLogDurationTotalMinutes
		{
			get { return _nTimeLogDurationTotalMinutes; }
			set { _nTimeLogDurationTotalMinutes = value; }
		}
		public string TimeLogDateDisplay
		{
			get { return MantisDate.IsEmptyDate(_dtTimeLogDate) ? string.Empty : _dtTimeLogDate.ToString("dd-MMM-yyyy"); }
		}
	}
}
