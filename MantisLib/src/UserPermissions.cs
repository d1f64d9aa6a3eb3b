using System;

namespace MantisLib
{
	/// <summary>
	/// What a user may do in the projects: every user adds and modifies items; the admin
	/// administers; a member of a project's public groups has public access only there.
	/// </summary>
	[Serializable]
	public class UserPermissions
	{
		private bool _bAdmin;
		private int[] _publicOnly;

		public UserPermissions(bool bAdmin, int[] publicOnly)
		{
			_bAdmin = bAdmin;
			_publicOnly = publicOnly;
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
			return !_bAdmin && Array.IndexOf(_publicOnly, nPID) >= 0;
		}
	}
}
