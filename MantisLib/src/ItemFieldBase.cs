using System;
using System.Web;

namespace MantisLib
{
	/// <summary>
	/// A value an item field can take (a type, status, priority, user, project ...): its ID, the
	/// label shown for it and, where it has one, a longer name.
	/// </summary>
	/// <summary>
	/// Sorts by label.
	/// </summary>
	[Serializable]
	public class ItemFieldBase : IComparable
	{
		protected int _nID = 0;
		protected string _strLabel = string.Empty;
		protected string _strName = string.Empty;

		public ItemFieldBase() {}

		public ItemFieldBase(int nID, string strLabel)
		{
			_nID = nID;
			_strLabel = strLabel;
		}

		public int ID
		{
			get { return _nID; }
			set { _nID = value; }
		}
		public string Label
		{
			get { return _strLabel; }
			set { _strLabel = value; }
		}
		public string LabelHtml
		{
			get { return HttpUtility.HtmlEncode(_strLabel); }
		}
		public string Name
		{
			get { return _strName; }
			set { _strName = value; }
		}
		public string NameHtml
		{
			get { return HttpUtility.HtmlEncode(_strName); }
		}

		public int CompareTo(object o)
		{
			return string.Compare(_strLabel, ((ItemFieldBase)o)._strLabel, StringComparison.OrdinalIgnoreCase);
		}
	}

	[Serializable]
	public class MantisItemType : ItemFieldBase
	{
		public MantisItemType() {}
		public MantisItemType(string strLabel) : base(0, strLabel) {}
	}

	[Serializable]
	public class MantisPriority : ItemFieldBase
	{
		public MantisPriority() {}
		public MantisPriority(string strLabel) : base(0, strLabel) {}
	}

	[Serializable]
	public class MantisPlatform : ItemFieldBase
	{
		public MantisPlatform() {}
		public MantisPlatform(string strLabel) : base(0, strLabel) {}
	}

	/// <summary>
	/// A unit time estimates and time log entries are given in.
	/// </summary>
	[Serializable]
	public class MantisTimeUnit : ItemFieldBase
	{
		public MantisTimeUnit() {}
	}

	/// <summary>
	/// A kind of work a time log entry is for.
	/// </summary>
	[Serializable]
	public class MantisTimeLogType : ItemFieldBase
	{
		public MantisTimeLogType() {}
	}

	/// <summary>
	/// A status, with what it means for an item (open, completed or resolved).
	/// </summary>
	[Serializable]
	public class MantisStatus : ItemFieldBase
	{
		private ItemStatusType _statusMeaning = ItemStatusType.Open;

		public MantisStatus() {}
		public MantisStatus(string strLabel) : base(0, strLabel) {}

		public ItemStatusType StatusMeaning
		{
			get { return _statusMeaning; }
			set { _statusMeaning = value; }
		}
	}

	/// <summary>
	/// The label of a custom field, and whether it is required and offered on external
	/// submissions.
	/// </summary>
	[Serializable]
	public class MantisCustomLabel : ItemFieldBase
	{
		private bool _bRequiredField = false;
		private bool _bUseWithExternalSubmission = false;

		public MantisCustomLabel() {}

		public MantisCustomLabel(int nID, string strLabel, bool bRequiredField, bool bUseWithExternalSubmission) : base(nID, strLabel)
		{
			_bRequiredField = bRequiredField;
			_bUseWithExternalSubmission = bUseWithExternalSubmission;
		}

		public bool RequiredField
		{
			get { return _bRequiredField; }
			set { _bRequiredField = value; }
		}
		public bool UseWithExternalSubmission
		{
			get { return _bUseWithExternalSubmission; }
			set { _bUseWithExternalSubmission = value; }
		}
	}

	/// <summary>
	/// A user: the login is the label, the full name the name.
	/// </summary>
	[Serializable]
	public class MantisUser : ItemFieldBase
	{
		private bool _bActive = true;

		public MantisUser() {}
		public MantisUser(int nUID, string strLogin) : base(nUID, strLogin) {}

		public bool Active
		{
			get { return _bActive; }
			set { _bActive = value; }
		}
	}

	[Serializable]
	public class MantisProject : ItemFieldBase
	{
		private string _strDescription = string.Empty;
		private bool _bActive = true;
		private bool _bAllowPublicItems = false;

		public MantisProject() {}

		public string Description
		{
			get { return _strDescription; }
			set { _strDescription = value; }
		}
		public string DescriptionHtml
		{
			get { return HttpUtility.HtmlEncode(_strDescription); }
		}
		public bool Active
		{
			get { return _bActive; }
			set { _bActive = value; }
		}
		public bool AllowPublicItems
		{
			get { return _bAllowPublicItems; }
			set { _bAllowPublicItems = value; }
		}
	}

	[Serializable]
	public class MantisMilestone : ItemFieldBase
	{
		private string _strDescription = string.Empty;
		private DateTime _dtGoalDate = MantisDate.EmptyDate();
		private int _nProjectID = 0;
		private bool _bActive = true;

		public MantisMilestone() {}

		public MantisMilestone(int nID, string strName, string strDescription, DateTime dtGoalDate, int nProjectID) : base(nID, strName)
		{
			_strName = strName;
			_strDescription = strDescription;
			_dtGoalDate = dtGoalDate;
			_nProjectID = nProjectID;
		}

		public DateTime GoalDate
		{
			get { return _dtGoalDate; }
			set { _dtGoalDate = value; }
		}
		public int ProjectID
		{
			get { return _nProjectID; }
			set { _nProjectID = value; }
		}
		public bool Active
		{
			get { return _bActive; }
			set { _bActive = value; }
		}
	}

	/// <summary>
	/// A category of a project, with the users new items in it go to by default.
	/// </summary>
	[Serializable]
	public class MantisCategory : ItemFieldBase
	{
		private int _nProjectID = 0;
		private int _nDefaultAssigneeUID = 0;
		private string _strDefaultAssignee = string.Empty;
		private int _nDefaultResolverUID = 0;
		private string _strDefaultResolver = string.Empty;
		private string _strDescription = string.Empty;

		public MantisCategory() {}

		public MantisCategory(int nID, int nProjectID, string strLabel, int nDefaultAssigneeUID, string strDefaultAssignee,
			int nDefaultResolverUID, string strDefaultResolver, string strDescription) : base(nID, strLabel)
		{
			_nProjectID = nProjectID;
			_nDefaultAssigneeUID = nDefaultAssigneeUID;
			_strDefaultAssignee = strDefaultAssignee;
			_nDefaultResolverUID = nDefaultResolverUID;
			_strDefaultResolver = strDefaultResolver;
			_strDescription = strDescription;
		}

		public int ProjectID
		{
			get { return _nProjectID; }
			set { _nProjectID = value; }
		}
	}
}
