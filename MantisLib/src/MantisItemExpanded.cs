/*
 * Carries, beside the fields of MantisItemBase, the display text for the item's type, status,
 * priority, platform, project, category, milestone and people, plus the milestone's date. Every
 * string starts empty and the date starts as MantisDate.EmptyDate(). The stored strings stay raw;
 * the Html properties encode them on each read.
 */
using System;
using System.Web;

namespace MantisLib
{
	/// <summary>
	/// An item as listed: its fields, plus the labels of the values its IDs point at.
	/// </summary>
	[Serializable]
	public class MantisItemExpanded : MantisItemBase
	{
		protected string _strType = string.Empty;
		protected string _strStatus = string.Empty;
		protected string _strPriority = string.Empty;
		protected string _strPlatform = string.Empty;
		protected string _strProject = string.Empty;
		protected string _strCategory = string.Empty;
		protected string _strMilestone = string.Empty;
		/// <summary>
		/// Uses MantisDate.EmptyDate() rather than default(DateTime), so code testing for "no
		/// milestone date" should check with MantisDate.IsEmptyDate.
		/// </summary>
		protected DateTime _dtMilestoneDate = MantisDate.EmptyDate();
		protected string _strAssignee = string.Empty;
		protected string _strResolver = string.Empty;
		protected string _strReporter = string.Empty;

		public MantisItemExpanded() {}

		public string Type
		{
			get { return _strType; }
			set { _strType = value; }
		}
		/// <summary>
		/// Encodes on every read and never changes the stored value: a Type of "Bug &amp; Fix"
		/// reads back here as "Bug &amp;amp; Fix" while Type still returns "Bug &amp; Fix". The
		/// other Html properties work the same way.
		/// </summary>
		public string TypeHtml
		{
			get { return HttpUtility.HtmlEncode(_strType); }
		}
		public string Status
		{
			get { return _strStatus; }
			set { _strStatus = value; }
		}
		public string StatusHtml
		{
			get { return HttpUtility.HtmlEncode(_strStatus); }
		}
		public string Priority
		{
			get { return _strPriority; }
			set { _strPriority = value; }
		}
		public string PriorityHtml
		{
			get { return HttpUtility.HtmlEncode(_strPriority); }
		}
		public string Platform
		{
			get { return _strPlatform; }
			set { _strPlatform = value; }
		}
		public string PlatformHtml
		{
			get { return HttpUtility.HtmlEncode(_strPlatform); }
		}
		public string Project
		{
			get { return _strProject; }
			set { _strProject = value; }
		}
		public string ProjectHtml
		{
			get { return HttpUtility.HtmlEncode(_strProject); }
		}
		public string Category
		{
			get { return _strCategory; }
			set { _strCategory = value; }
		}
		public string CategoryHtml
		{
			get { return HttpUtility.HtmlEncode(_strCategory); }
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
		public DateTime MilestoneDate
		{
			get { return _dtMilestoneDate; }
			set { _dtMilestoneDate = value; }
		}
		public string Assignee
		{
			get { return _strAssignee; }
			set { _strAssignee = value; }
		}
		public string AssigneeHtml
		{
			get { return HttpUtility.HtmlEncode(_strAssignee); }
		}
		/// <summary>
		/// Resolver and Reporter are the only labels with no encoded form, so a caller writing them
		/// into markup has to encode them itself.
		/// </summary>
		public string Resolver
		{
			get { return _strResolver; }
			set { _strResolver = value; }
		}
		public string Reporter
		{
			get { return _strReporter; }
			set { _strReporter = value; }
		}
	}
}
