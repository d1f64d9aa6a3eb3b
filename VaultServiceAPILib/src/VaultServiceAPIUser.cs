using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;
using Vault;

namespace VaultServiceAPILib
{
	public partial class VaultServiceAPI
	{
		#region Check-outs
		/// <summary>
		/// Checks out the files the requests name, for the session's user on his host; each
		/// request gets its status. When one is refused (not a file of the latest tree, or
		/// checked out by another user against its lock type), the first refusal is the call's
		/// status and none is checked out.
		/// </summary>
		public static int CheckOutFiles(int nRepID, VaultRequestCheckOut[] requests)
		{
			VaultLoginInfo vli = VaultLoginInfo.Current;
			int nUserID = vli.LoginVaultUser.UserID;
			int nListRevision = -1;
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository rep = null;
				VaultServiceAPISystem.GetCurrentTree(conn, nRepID, ref rep);
				conn.BeginTransaction();
				VaultSqlSCC.LockCheckoutList(conn, nRepID, AppLockType.LockforCheckInSCC);
				int nResult = VaultClientException.Success;
				foreach (VaultRequestCheckOut req in requests ?? new VaultRequestCheckOut[0])
				{
					VaultFSObject o = rep.Find(req.ItemPath);
					int nItemStatus = VaultClientException.ObjectNotFound;
					if (o != null && !o.IsFolder)
					{
						long hash, xtrahash;
						Misc.ConvertStringToMD5BufferSqlInt64s(o.FullPath.ToLowerInvariant(), out hash, out xtrahash);
						string strXml = VaultServiceAPISystem.GetResourceString("SqlXmlOpenRoot") +
							string.Format(VaultServiceAPISystem.GetResourceString("SqlXmlLockItems"), 0, o.ID, o.ObjVerID, o.ParentID, req.CheckOutType,
								HttpUtility.HtmlEncode(o.FullPath), HttpUtility.HtmlEncode(req.LocalPath ?? ""), hash, xtrahash) +
							VaultServiceAPISystem.GetResourceString("SqlXmlCloseRoot");
						HybridDictionary htStatic = null;
						VaultSqlSCC.CheckOutItems(conn, nUserID, nRepID, vli.LoginHostname, strXml, req.Comment, req.MiscInfo, ref nListRevision, ref htStatic);
						nItemStatus = (int)htStatic[0];
					}
					req.Response = new VaultResponseItem(nItemStatus);
					if (nResult == VaultClientException.Success)
						nResult = nItemStatus;
				}
				return EndCheckOutChange(conn, nResult);
			});
			if (nStatus == VaultClientException.Success && nListRevision != -1)
				VaultServiceAPISystem.GenerateEventTriggerPlugins(new VaultTriggerEventCheckOutChange(new int[] { nListRevision }, nUserID));
			return nStatus;
		}

		/// <summary>
		/// Ends the session user's check-outs of the requested files (by ID, or else by path) on
		/// the request's host (none given: his login's). A file not in the latest tree is refused,
		/// and then no check-out ends.
		/// </summary>
		public static int UndoCheckOut(int nRepID, ref VaultRequestUndoCheckOut[] requests)
		{
			VaultLoginInfo vli = VaultLoginInfo.Current;
			int nUserID = vli.LoginVaultUser.UserID;
			VaultRequestUndoCheckOut[] reqs = requests ?? new VaultRequestUndoCheckOut[0];
			int nListRevision = -1;
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository rep = null;
				VaultServiceAPISystem.GetCurrentTree(conn, nRepID, ref rep);
				foreach (VaultRequestUndoCheckOut req in reqs)
				{
					VaultFSObject o = req.ID != 0 ? rep.FindByID(req.ID) : rep.Find(req.ItemPath);
					if (o == null)
					{
						req.Response = new VaultResponseItem(VaultClientException.ObjectNotFound);
						return VaultClientException.ObjectNotFound;
					}
					req.ID = o.ID;
				}
				conn.BeginTransaction();
				VaultSqlSCC.LockCheckoutList(conn, nRepID, AppLockType.LockforCheckInSCC);
				return EndCheckOutChange(conn, ReleaseLocks(conn, vli.LoginHostname, nRepID, nUserID, new ArrayList(reqs), false, true, out nListRevision));
			});
			if (nStatus == VaultClientException.Success && nListRevision != -1)
				VaultServiceAPISystem.GenerateEventTriggerPlugins(new VaultTriggerEventCheckOutChange(new int[] { nListRevision }, nUserID));
			return nStatus;
		}

		/// <summary>
		/// Commits a change of the check-out list when nStatus is a success, else rolls it back.
		/// </summary>
		private static int EndCheckOutChange(VaultSqlConn conn, int nStatus)
		{
			if (nStatus != VaultClientException.Success)
				conn.RollbackTransaction();
			else if (!conn.CommitTransaction())
				nStatus = VaultClientException.DatabaseError;
			return nStatus;
		}
		#endregion

		#region User options
		public static int GetUserOptions(int nUserID, int nCategoryID, ref VaultUserOptions uo)
		{
			VaultUserOptions read = null;
			int nStatus = WithSqlConn(conn => { read = VaultSqlMaster.GetUserOptions(conn, nUserID, nCategoryID); return VaultClientException.Success; }, true);
			if (read != null)
				uo = read;
			return nStatus;
		}

		/// <summary>
		/// Changes the password of the user with that login, when the old password is his.
		/// </summary>
		public static int ChangePassword(int nUserID, string strLogin, string strOldPass, string strNewPass)
		{
			return WithSqlConn(conn =>
			{
				string strHash;
				VaultUser user = VaultSqlMaster.GetUser(conn, strLogin, out strHash);
				if (user == null || user.UserID != nUserID || strHash != VaultPasswordHash.Compute(strOldPass ?? string.Empty))
					return VaultClientException.InvalidLogin;
				VaultSqlMaster.SetPassword(conn, nUserID, strNewPass ?? string.Empty);
				return VaultClientException.Success;
			}, true);
		}

		public static int GetNotificationCriteriaOptions(int nUserID, int nRepID, out NotificationCriteriaOptions nco)
		{
			NotificationCriteriaOptions read = new NotificationCriteriaOptions();
			int nStatus = WithSqlConn(conn => { read.Paths = VaultSqlMaster.GetNotificationPaths(conn, nUserID, nRepID); return VaultClientException.Success; }, true);
			nco = read;
			return nStatus;
		}

		/// <summary>
		/// Keeps each of the names with the value of the same index as the user's option of the
		/// category.
		/// </summary>
		public static int SetUserOptions(int nUserID, int nCategoryID, string[] names, string[] values)
		{
			return SetUserOptionsAndNotificationCriteria(nUserID, 0, nCategoryID, names, values, null);
		}

		/// <summary>
		/// Sets the user's options as SetUserOptions does and, where unco is given, its paths as
		/// those of repository nRepID that the user is told of; all or nothing.
		/// </summary>
		public static int SetUserOptionsAndNotificationCriteria(int nUserID, int nRepID, int nCategoryID, string[] names, string[] values, UpdateNotificationCriteriaOptions unco)
		{
			if (names == null || values == null || names.Length != values.Length)
				return VaultClientException.InvalidRequest;
			return WithSqlConn(conn =>
			{
				conn.BeginTransaction();
				for (int i = 0; i < names.Length; i++)
					VaultSqlMaster.SetUserOption(conn, nUserID, nCategoryID, names[i], values[i]);
				if (unco != null)
					VaultSqlMaster.SetNotificationPaths(conn, nUserID, nRepID, unco.Paths ?? new string[0]);
				return conn.CommitTransaction() ? VaultClientException.Success : VaultClientException.DatabaseError;
			}, true);
		}

		public static int SetUserEmailOptions(int nUserID, string strEmail, bool bIncludeDiffs)
		{
			return WithSqlConn(conn => VaultSqlMaster.SetUserEmailOptions(conn, nUserID, strEmail, bIncludeDiffs)
				? VaultClientException.Success : VaultClientException.ObjectNotFound, true);
		}

		public static int GetUserEmailOptions(int nUserID, ref string strEmail, ref bool bIncludeDiffs)
		{
			string strReadEmail = null;
			bool bReadDiffs = false;
			int nStatus = WithSqlConn(conn => VaultSqlMaster.GetUserEmailOptions(conn, nUserID, out strReadEmail, out bReadDiffs)
				? VaultClientException.Success : VaultClientException.ObjectNotFound, true);
			if (nStatus == VaultClientException.Success)
			{
				strEmail = strReadEmail;
				bIncludeDiffs = bReadDiffs;
			}
			return nStatus;
		}
		#endregion

		#region History favorites
		/// <summary>
		/// The user's history favorites; their queries with bSendDetails only.
		/// </summary>
		public static int GetHistoryFavorites(int nUserID, ref VaultHistoryFavoriteColl favs, bool bSendDetails)
		{
			VaultHistoryFavoriteColl coll = favs;
			return WithSqlConn(conn => { coll.AddRange(VaultSqlMaster.GetHistoryFavorites(conn, nUserID, 0, bSendDetails)); return VaultClientException.Success; }, true);
		}

		public static int GetHistoryFavoriteItem(int nFavID, ref VaultHistoryFavorite fav)
		{
			VaultHistoryFavorite found = null;
			int nStatus = WithSqlConn(conn =>
			{
				List<VaultHistoryFavorite> favs = VaultSqlMaster.GetHistoryFavorites(conn, 0, nFavID, true);
				found = favs.Count > 0 ? favs[0] : null;
				return found == null ? VaultClientException.ObjectNotFound : VaultClientException.Success;
			}, true);
			if (found != null)
				fav = found;
			return nStatus;
		}

		public static int AddHistoryFavorite(int nUserID, VaultHistoryFavorite fav)
		{
			return WithSqlConn(conn => { fav.ID = VaultSqlMaster.AddHistoryFavorite(conn, nUserID, fav); return VaultClientException.Success; }, true);
		}

		/// <summary>
		/// Gives the user's history favorite of fav.ID the name and query of fav.
		/// </summary>
		public static int ModifyHistoryFavorite(int nUserID, VaultHistoryFavorite fav)
		{
			return WithSqlConn(conn => VaultSqlMaster.ModifyHistoryFavorite(conn, nUserID, fav)
				? VaultClientException.Success : VaultClientException.ObjectNotFound, true);
		}

		public static int DeleteHistoryFavorite(int[] favIDs)
		{
			return WithSqlConn(conn => { VaultSqlMaster.DeleteHistoryFavorites(conn, favIDs); return VaultClientException.Success; }, true);
		}
		#endregion
	}
}
