using System;
using System.Web;

namespace MantisLib
{
	/// <summary>
	/// An item as shown on its own page: as listed, with its comments, attachments and time log.
	/// </summary>
	[Serializable]
	public class MantisItemFullDetail : MantisItemExpanded
	{
		private string _strTimeEstimateUnitLabel = string.Empty;
		private MantisItemCommentColl _mComments = new MantisItemCommentColl();
		private MantisItemAttachmentColl _mAttachments = new MantisItemAttachmentColl();
		private MantisItemAttachmentFullDetailColl _mAllAttachments = new MantisItemAttachmentFullDetailColl();
		private MantisItemTimeLogEntryFullDetailColl _mTimeLogEntries = new MantisItemTimeLogEntryFullDetailColl();

		public MantisItemFullDetail() {}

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
