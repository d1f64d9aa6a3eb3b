/*
 * Holds a group of users (ID, name, description, project ID, status and members) and a bare ID
 * holder for permission assignments. A new group starts with MantisDefines.COMMON_PROJECTID as its
 * project, DbStatus.User and an empty member collection.
 */
using System;

namespace MantisLib
{
	/// <summary>
	/// A group of users, global or of one project.
	/// </summary>
	[Serializable]
	public class MantisGroup : IComparable
	{
		private int _nID = 0;
		private string _strName = string.Empty;
		private string _strDescription = string.Empty;
		private int _nProjectID = MantisDefines.COMMON_PROJECTID;
		private DbStatus _status = DbStatus.User;
		/// <summary>
		/// Starts empty, so Members on a new group is never null; the setter stores whatever
		/// collection it is given.
		/// </summary>
		private MantisUserColl _members = new MantisUserColl();

		public MantisGroup() {}

		/// <summary>
		/// Sorts by name.
		/// </summary>
		public int CompareTo(object o)
		{
			// Case is ignored, so "Admin" and "admin" compare as 0. An argument that is not a
			// MantisGroup throws InvalidCastException.
			return string.Compare(_strName, ((MantisGroup)o)._strName, StringComparison.OrdinalIgnoreCase);
		}


		public int ID
		{
			get { return _nID; }
			set { _nID = value; }
		}
		public string Name
		{
			get { return _strName; }
			set { _strName = value; }
		}
		public string Description
		{
			get { return _strDescription; }
			set { _strDescription = value; }
		}
		public int ProjectID
		{
			get { return _nProjectID; }
			set { _nProjectID = value; }
		}
		public DbStatus Status
		{
			get { return _status; }
			set { _status = value; }
		}
		public MantisUserColl Members
		{
			get { return _members; }
			set { _members = value; }
		}
	}

	/// <summary>
	/// A group or user holding a permission.
	/// </summary>
	[Serializable]
	public class PermissionGroupUser
	{
		private int _nID = 0;

		public PermissionGroupUser() {}

		public int ID
		{
			get { return _nID; }
			set { _nID = value; }
		}
	}
}
