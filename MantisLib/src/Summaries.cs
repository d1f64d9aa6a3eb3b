using System;
using System.Web;

namespace MantisLib
{
	/// <summary>
	/// One row of a summary (the items of a milestone counted by one field's values).
	/// </summary>
	[Serializable]
	public class SummaryItem
	{
		public SummaryItem() {}

		public int ID { get; set; }
		public string Label { get; set; }
		public int Count { get; set; }
	}

	/// <summary>
	/// The summary of one milestone: its name, goal date and rows.
	/// </summary>
	[Serializable]
	public class MilestoneSummary
	{
		private int _nMilestoneID = 0;
		private string _strMilestoneName = string.Empty;
		private DateTime _dtGoalDate = MantisDate.EmptyDate();
		private SummaryItemColl _items = new SummaryItemColl();

		public MilestoneSummary() {}

		public int MilestoneID
		{
			get { return _nMilestoneID; }
			set { _nMilestoneID = value; }
		}
		public string MilestoneName
		{
			get { return _strMilestoneName; }
			set { _strMilestoneName = value; }
		}
		public DateTime GoalDate
		{
			get { return _dtGoalDate; }
			set { _dtGoalDate = value; }
		}
		public SummaryItemColl SummaryItems
		{
			get { return _items; }
			set { _items = value; }
		}
	}

	/// <summary>
	/// A milestone "at a glance".
	/// </summary>
	[Serializable]
	public class MilestoneAaG
	{
		private int _nMilestoneID = 0;
		private string _strMilestone = string.Empty;

		public MilestoneAaG() {}

		public DateTime GoalDate { get; set; }
		/// <summary>
		/// How many of the milestone's items are open, resolved but not verified, open and the
		/// user's, resolved by the user, urgent and open, and open with no assignee.
		/// </summary>
		public int Open { get; set; }
		public int Unresolved { get; set; }
		public int MyOpen { get; set; }
		public int MyUnresolved { get; set; }
		public int Urgent { get; set; }
		public int Unassigned { get; set; }

		public int MilestoneID
		{
			get { return _nMilestoneID; }
			set { _nMilestoneID = value; }
		}
		public string Milestone
		{
			get { return _strMilestone; }
			set { _strMilestone = value; }
		}
		public string MilestoneHtml
		{
			get { return HttpUtility.HtmlEncode(_strMilestone); }
		}
	}

	/// <summary>
	/// One change in an item's history.
	/// </summary>
	[Serializable]
	public class AuditTrail
	{
		public AuditTrail() {}

		public int ItemID { get; set; }
		public int UserID { get; set; }
		public string UserLogin { get; set; }
		public DateTime WhenChanged { get; set; }
		public string FieldName { get; set; }
		public string OldValue { get; set; }
		public string NewValue { get; set; }
	}

	/// <summary>
	/// Whom a user is notified by e-mail about, for one item type (0 for all).
	/// </summary>
	[Serializable]
	public class EmailNotification
	{
		private EmailAction _emailAction = EmailAction.NotifyForNone;
		private int _nItemTypeID = 0;

		public EmailNotification() {}

		public EmailAction EmailAction
		{
			get { return _emailAction; }
			set { _emailAction = value; }
		}
		public int ItemTypeID
		{
			get { return _nItemTypeID; }
			set { _nItemTypeID = value; }
		}
	}
}
