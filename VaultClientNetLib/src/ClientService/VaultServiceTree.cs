/*
 * Wraps the server's tree, check-out, transaction and download calls, plus a raw HTTP file
 * transfer. Each SOAP method passes its inputs, including the current value of each ref parameter,
 * to Invoke in parameter order. It then copies the reply back, where index 0 is the int returned
 * and the out and ref values follow in declared order. Out parameters are never sent. Every SOAP
 * call here carries VaultAuthValue as a header. Transfer uses no SOAP and relies on the shared
 * cookie container for its session.
 */
namespace VaultClientNetLib.ClientService
{
	using System;
	using System.Net;
	using System.Web.Services.Protocols;
	using VaultLib;

	/// <summary>
	/// The tree, the check-out list, the transactions and the file transfers, which the working
	/// folder client (VaultClientOperationsLib.ClientInstance) calls.
	/// </summary>
	public partial class VaultService
	{
		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod("http://www.dorlaren.com/schemas/vault/GetRepositoryStructure", RequestNamespace = "http://www.dorlaren.com/schemas/vault", ResponseNamespace = "http://www.dorlaren.com/schemas/vault")]
		public int GetRepositoryStructure(int nRepID, long nBaseRevision, long nTargetRevision, VaultDateTime dtLastClientSecurityCheck,
			ref VaultDateTime dtLatestServerSecurityCheck, ref long nReturnTargetRevision, ref VaultRepositoryDelta rd, bool bUseDBDeltaOnCacheMiss)
		{
			// Ref values go out as the caller set them. The reply fills index 1 with the security
			// check time, 2 with the returned target revision and 3 with the delta.
			object[] results = this.Invoke("GetRepositoryStructure", new object[] { nRepID, nBaseRevision, nTargetRevision, dtLastClientSecurityCheck,
				dtLatestServerSecurityCheck, nReturnTargetRevision, rd, bUseDBDeltaOnCacheMiss });
			dtLatestServerSecurityCheck = (VaultDateTime)results[1];
			nReturnTargetRevision = (long)results[2];
			rd = (VaultRepositoryDelta)results[3];
			return (int)results[0];
		}

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod("http://www.dorlaren.com/schemas/vault/GetCheckOutListChanges", RequestNamespace = "http://www.dorlaren.com/schemas/vault", ResponseNamespace = "http://www.dorlaren.com/schemas/vault")]
		public int GetCheckOutListChanges(int nRepID, ref long nCheckoutListRevision, ref VaultDateTime dtLastLockDate, out bool bRefreshList,
			out VaultCheckOutItem[] coList, out VaultCheckOutRelease[] coRelList)
		{
			// Only the repository, revision and lock date are sent, since the other three
			// parameters are out. The reply carries six values: status at 0, then the two refs and
			// the three outs in order.
			object[] results = this.Invoke("GetCheckOutListChanges", new object[] { nRepID, nCheckoutListRevision, dtLastLockDate });
			nCheckoutListRevision = (long)results[1];
			dtLastLockDate = (VaultDateTime)results[2];
			bRefreshList = (bool)results[3];
			coList = (VaultCheckOutItem[])results[4];
			coRelList = (VaultCheckOutRelease[])results[5];
			return (int)results[0];
		}

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod("http://www.dorlaren.com/schemas/vault/CheckOutFiles", RequestNamespace = "http://www.dorlaren.com/schemas/vault", ResponseNamespace = "http://www.dorlaren.com/schemas/vault")]
		public int CheckOutFiles(int nRepID, ref VaultRequestCheckOut[] vrcoCheckouts)
		{
			object[] results = this.Invoke("CheckOutFiles", new object[] { nRepID, vrcoCheckouts });
			vrcoCheckouts = (VaultRequestCheckOut[])results[1];
			return (int)results[0];
		}

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod("http://www.dorlaren.com/schemas/vault/UndoCheckOut", RequestNamespace = "http://www.dorlaren.com/schemas/vault", ResponseNamespace = "http://www.dorlaren.com/schemas/vault")]
		public int UndoCheckOut(int nRepID, ref VaultRequestUndoCheckOut[] requests)
		{
			object[] results = this.Invoke("UndoCheckOut", new object[] { nRepID, requests });
			requests = (VaultRequestUndoCheckOut[])results[1];
			return (int)results[0];
		}

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod("http://www.dorlaren.com/schemas/vault/BeginTx", RequestNamespace = "http://www.dorlaren.com/schemas/vault", ResponseNamespace = "http://www.dorlaren.com/schemas/vault")]
		public int BeginTx(int nRepID, string strComment, ref VaultRequestItem[] requests, out string strTxID)
		{
			// strTxID is out, so it is not sent. The server's ID comes back at index 2, after the
			// updated requests at 1.
			object[] results = this.Invoke("BeginTx", new object[] { nRepID, strComment, requests });
			requests = (VaultRequestItem[])results[1];
			strTxID = (string)results[2];
			return (int)results[0];
		}

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod("http://www.dorlaren.com/schemas/vault/EndTx", RequestNamespace = "http://www.dorlaren.com/schemas/vault", ResponseNamespace = "http://www.dorlaren.com/schemas/vault")]
		public int EndTx(string strTxID, int nTxAction, out VaultDateTime dtTxBegin, out long nNewRevision, out VaultResponseItem[] responses)
		{
			// Sends only the ID and the action. The begin time, new revision and responses are all
			// read from the reply.
			object[] results = this.Invoke("EndTx", new object[] { strTxID, nTxAction });
			dtTxBegin = (VaultDateTime)results[1];
			nNewRevision = (long)results[2];
			responses = (VaultResponseItem[])results[3];
			return (int)results[0];
		}

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod("http://www.dorlaren.com/schemas/vault/BeginDownloadFiles", RequestNamespace = "http://www.dorlaren.com/schemas/vault", ResponseNamespace = "http://www.dorlaren.com/schemas/vault")]
		public int BeginDownloadFiles(int nRepID, ref VaultRequestGetFile[] requests, ref string strDownloadID)
		{
			// strDownloadID is ref, so its current value is sent and the server's value at index 2
			// replaces it.
			object[] results = this.Invoke("BeginDownloadFiles", new object[] { nRepID, requests, strDownloadID });
			requests = (VaultRequestGetFile[])results[1];
			strDownloadID = (string)results[2];
			return (int)results[0];
		}

		[SoapHeader("VaultAuthValue")]
		[SoapDocumentMethod("http://www.dorlaren.com/schemas/vault/EndDownloadFiles", RequestNamespace = "http://www.dorlaren.com/schemas/vault", ResponseNamespace = "http://www.dorlaren.com/schemas/vault")]
		public int EndDownloadFiles(string strDownloadID)
		{
			// The reply has no out values, so only index 0 is read.
			return (int)this.Invoke("EndDownloadFiles", new object[] { strDownloadID })[0];
		}

		/// <summary>
		/// Uploads the content of a request of the open transaction ("tx=ID&amp;index=n"), or gets
		/// a prepared download ("download=ID", a zip archive), through the server's
		/// VaultFileTransfer.aspx on this client's session.
		/// </summary>
		public byte[] Transfer(string strQuery, byte[] upload)
		{
			HttpWebRequest r = (HttpWebRequest)WebRequest.Create(this.Url.Replace("VaultService.asmx", "VaultFileTransfer.aspx?" + strQuery));
			// Sharing the proxy's container sends the session cookie that login set, so the
			// transfer sees the same server-side session.
			r.CookieContainer = this.CookieContainer;
			// The transfer uses the same timeout as the SOAP calls instead of HttpWebRequest's own
			// default.
			r.Timeout = this.Timeout;
			// A null upload leaves the request a GET. An empty array still makes a POST, with a
			// zero-length body.
			if (upload != null)
			{
				r.Method = "POST";
				using (System.IO.Stream s = r.GetRequestStream())
					s.Write(upload, 0, upload.Length);
			}
			// GetResponse throws WebException when the server answers with an error status. The
			// using blocks dispose the response and buffer either way.
			using (WebResponse response = r.GetResponse())
			using (System.IO.MemoryStream content = new System.IO.MemoryStream())
			{
				// The whole body is buffered in memory, so an empty response yields an empty
				// array.
				response.GetResponseStream().CopyTo(content);
				return content.ToArray();
			}
		}
	}
}
