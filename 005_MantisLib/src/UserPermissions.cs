using System;

namespace MantisLib
{
	/// <summary>
	/// What a user may do in the projects: every user adds and modifies items; the admin
	/// administers.
	/// </summary>
	[Serializable]
	public class UserPermissions
	{
		private bool _bAdmin;

		public UserPermissions(bool bAdmin)
		{
			_bAdmin = bAdmin;
		}

		public bool HasAdminRights
		{
			get { return _bAdmin; }
		}

		public bool HasAdminAccess(int nPID)
		{
			return _bAdmin;
		}

		public bool HasModifyAccess(int nPID)
		{
			return true;
		}

		public bool HasPublicAccessOnly(int nPID)
		{
			return false;
		}
	}
}
