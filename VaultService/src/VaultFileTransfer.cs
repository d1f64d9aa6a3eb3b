using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Web;
using System.Web.SessionState;
using VaultLib;
using VaultServiceAPILib;
using VaultServiceBase;

namespace VaultService
{
	/// <summary>
	/// Carries file contents outside the SOAP calls, on the caller's logged in session
	/// (VaultFileTransfer.aspx):
	/// POST ?tx=TxID&amp;index=n - the body is the content of request n (0-based) of the
	/// session's open transaction (BeginTx);
	/// POST ?shelve=ShelveID&amp;token=FileToken - the body is the file of the item with that
	/// token of the shelveset the session is saving (BeginSaveShelveSet);
	/// GET ?download=DownloadID - the files of the session's download (BeginDownloadFiles), as a
	/// zip archive whose entries are their repository paths without "$/".
	/// A refusal answers 403 with one of HTTPReturnCodes as its text.
	/// </summary>
	public class VaultFileTransfer : IHttpHandler, IRequiresSessionState
	{
		public bool IsReusable
		{
			get { return true; }
		}

		private static void Refuse(HttpContext ctx, HTTPReturnCodes code)
		{
			ctx.Response.StatusCode = 403;
			ctx.Response.Write((int)code);
		}

		public void ProcessRequest(HttpContext ctx)
		{
			if (ctx.Session[VaultLoginInfo.SessionKey] == null)
			{
				Refuse(ctx, HTTPReturnCodes.NO_CURRENT_SESSION);
				return;
			}
			string strTxID = ctx.Request.QueryString["tx"];
			if (strTxID != null)
			{
				VaultIntTx vit = ctx.Session["TransactionID"] as VaultIntTx;
				int nIndex;
				if (vit == null || vit.TxSessionID != strTxID || !int.TryParse(ctx.Request.QueryString["index"], out nIndex) || nIndex < 0 || nIndex >= vit.Items.Length)
				{
					Refuse(ctx, HTTPReturnCodes.INVALID_SESSION);
					return;
				}
				using (MemoryStream content = new MemoryStream())
				{
					ctx.Request.InputStream.CopyTo(content);
					lock (vit.Uploads)
						vit.Uploads[nIndex] = content.ToArray();
				}
				return;
			}

			string strShelveID = ctx.Request.QueryString["shelve"];
			if (strShelveID != null)
			{
				VaultIntShelve vis = ctx.Session["SessionShelve"] as VaultIntShelve;
				ShelvesetItem item = vis == null || vis.ShelveSessionID != strShelveID ? null : vis.Lookup(ctx.Request.QueryString["token"]);
				if (item == null || item.FileToken == null)
				{
					Refuse(ctx, HTTPReturnCodes.INVALID_SESSION);
					return;
				}
				string strFile = Path.GetTempFileName();
				using (FileStream fs = File.Create(strFile))
					ctx.Request.InputStream.CopyTo(fs);
				item.UploadedFilename = strFile;
				return;
			}

			VaultIntDnld dnld = ctx.Session["Download"] as VaultIntDnld;
			if (dnld == null || dnld.DownloadID != ctx.Request.QueryString["download"])
			{
				Refuse(ctx, HTTPReturnCodes.INVALID_DOWNLOAD_ID);
				return;
			}
			using (MemoryStream archive = new MemoryStream())
			{
				using (ZipArchive zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
				{
					foreach (KeyValuePair<string, long> file in dnld.Files)
						AddEntry(zip, file.Key, VaultServiceAPI.GetDownloadContent(dnld, file.Value));
					foreach (KeyValuePair<string, byte[]> file in dnld.Contents)
						AddEntry(zip, file.Key, file.Value);
				}
				ctx.Response.ContentType = "application/zip";
				archive.WriteTo(ctx.Response.OutputStream);
			}
		}

		/// <summary>
		/// Writes a file of a download, under its repository path without the leading "$/".
		/// </summary>
		private static void AddEntry(ZipArchive zip, string strPath, byte[] content)
		{
			using (Stream s = zip.CreateEntry(strPath.Substring(Math.Min(2, strPath.Length))).Open())
				s.Write(content, 0, content.Length);
		}
	}
}
