using System;
using VaultLib;
using VaultServiceBase;
using VaultServiceSQL;

namespace VaultServiceAPILib
{
	public partial class VaultServiceAPI
	{
		/// <summary>
		/// Begins a transaction of requests on a repository's latest tree: each request gets a
		/// response, whose status says whether its item is there (for an add: its folder). Only
		/// when every request is accepted does the transaction begin: strTxID and vit are then
		/// set, for EndTx to apply it.
		/// </summary>
		public static int BeginTx(int nTxUserID, int nRepID, VaultDateTime dtBeginTx, string strComment, ref VaultRequestItem[] requests,
			out string strTxID, out VaultIntTx vit)
		{
			strTxID = "-";
			vit = null;
			VaultRequestItem[] items = requests ?? new VaultRequestItem[0];
			int nStatus = WithSqlConn(conn =>
			{
				VaultRepository rep = null;
				VaultServiceAPISystem.GetCurrentTree(conn, nRepID, ref rep);
				int nResult = VaultClientException.Success;
				foreach (VaultRequestItem item in items)
				{
					string strPath = item.ItemPath;
					if ((item.Type == VaultRequestType.AddFile || item.Type == VaultRequestType.AddFolder) && strPath != null && strPath.LastIndexOf('/') > 0)
						strPath = strPath.Substring(0, strPath.LastIndexOf('/'));
					item.Response = new VaultResponseItem();
					item.Response.Status = rep.Find(strPath) != null ? VaultClientException.Success : VaultClientException.ObjectNotFound;
					if (item.Response.Status != VaultClientException.Success)
						nResult = item.Response.Status;
				}
				return nResult;
			});
			if (nStatus == VaultClientException.Success)
			{
				vit = new VaultIntTx();
				vit.TxID = Guid.NewGuid().ToString();
				vit.RepID = nRepID;
				vit.UserID = nTxUserID;
				vit.Comment = strComment;
				vit.Items = items;
				if (dtBeginTx != null)
					vit.ImportTxBegin = dtBeginTx;
				strTxID = vit.TxID;
			}
			return nStatus;
		}
	}
}
