using System;
using System.Web;

namespace MantisLib
{
	/// <summary>
	/// An item as shown on its own page: its fields, the labels of the values its IDs point at,
	/// and its comments, attachments and time log.
	/// </summary>
	[Serializable]
	public class MantisItemFullDetail : MantisItemBase
	{
		private string _strType = string.Empty;
		private string _strStatus = string.Empty;
		private string _strPriority = string.Empty;
		private string _strPlatform = string.Empty;
		private string _strProject = string.Empty;
		private string _strCategory = string.Empty;
		private string _strMilestone = string.Empty;
		private string _strAssignee = string.Empty;
		private string _strResolver = string.Empty;
		private string _strReporter = string.Empty;
		private string _strTimeEstimateUnitLabel = string.Empty;
		private MantisItemCommentColl _mComments = new MantisItemCommentColl();
		private MantisItemAttachmentColl _mAttachments = new MantisItemAttachmentColl();
		private MantisItemAttachmentFullDetailColl _mAllAttachments = new MantisItemAttachmentFullDetailColl();
		private MantisItemTimeLogEntryFullDetailColl _mTimeLogEntries = new MantisItemTimeLogEntryFullDetailColl();

		public MantisItemFullDetail() {}

		public string Type { get { return _strType; } set { _strType = value; } }
		public string TypeHtml { get { return HttpUtility.HtmlEncode(_strType); } }
		public string Status { get { return _strStatus; } set { _strStatus = value; } }
		public string StatusHtml { get { return HttpUtility.HtmlEncode(_strStatus); } }
		public string Priority { get { return _strPriority; } set { _strPriority = value; } }
		public string PriorityHtml { get { return HttpUtility.HtmlEncode(_strPriority); } }
		public string Platform { get { return _strPlatform; } set { _strPlatform = value; } }
		public string PlatformHtml { get { return HttpUtility.HtmlEncode(_strPlatform); } }
		public string Project { get { return _strProject; } set { _strProject = value; } }
		public string ProjectHtml { get { return HttpUtility.HtmlEncode(_strProject); } }
		public string Category { get { return _strCategory; } set { _strCategory = value; } }
		public string CategoryHtml { get { return HttpUtility.HtmlEncode(_strCategory); } }
		public string Milestone { get { return _strMilestone; } set { _strMilestone = value; } }
		public string MilestoneHtml { get { return HttpUtility.HtmlEncode(_strMilestone); } }
		public string Assignee { get { return _strAssignee; } set { _strAssignee = value; } }
		public string AssigneeHtml { get { return HttpUtility.HtmlEncode(_strAssignee); } }
		public string Resolver { get { return _strResolver; } set { _strResolver = value; } }
		public string Reporter { get { return _strReporter; } set { _strReporter = value; } }
		public string TimeEstimateUnitLabel { get { return _strTimeEstimateUnitLabel; } set { _strTimeEstimateUnitLabel = value; } }
		public string TimeEstimateUnitLabelHtml { get { return HttpUtility.HtmlEncode(_strTimeEstimateUnitLabel); } }

		public MantisItemCommentColl Comments
		{
			get { return _mComments; }
			set { _mComments = value; }
		}
		/// <summary>
		/// The attachments of the item itself.
		/// </summary>
		public MantisItemAttachmentColl Attachments
		{
			get { return _mAttachments; }
			set { _mAttachments = value; }
		}
		/// <summary>
		/// The attachments of the item and of its comments, with their details.
		/// </summary>
		public MantisItemAttachmentFullDetailColl AllAttachments
		{
			get { return _mAllAttachments; }
			set { _mAllAttachments = value; }
		}
		public MantisItemTimeLogEntryFullDetailColl TimeLogEntries
		{
			get { return _mTimeLogEntries; }
			set { _mTimeLogEntries = value; }
		}
	}
}
