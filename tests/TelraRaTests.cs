/*
 * Exercises the WebDAV front end with raw HttpWebRequest calls and checks statuses, headers and
 * the repository behind them. Dav is the one sender: it adds Basic credentials, extra headers and
 * an optional body, returns the status even for error answers and keeps the answer's headers in
 * _davHeaders for the next assertion. DavFolder commits a fresh, uniquely named folder so each
 * test works on its own tree, To builds the Destination and Overwrite headers for COPY and MOVE,
 * and Hrefs pulls the listed paths out of a PROPFIND answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using VaultLib;
using Xunit;

/// <summary>
/// The WebDAV front end (/telrara/) over the started server, with curl's requests.
/// </summary>
public partial class VaultServiceTxTests
{
	/// <summary>
	/// Sends a WebDAV request as the admin (or with the credentials given, null: none); gives
	/// the status, and the answer's text in strBody.
	/// </summary>
	private int Dav(string strMethod, string strPath, out string strBody, Dictionary<string, string> headers = null, string strContent = null, string strCredentials = "admin:")
	{
		// The path loses its leading slashes before it is appended to DavUrl.
		HttpWebRequest r = (HttpWebRequest)WebRequest.Create(_server.DavUrl + strPath.TrimStart('/'));
		r.Method = strMethod;
		if (strCredentials != null)
			r.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(strCredentials.EndsWith(":") ? strCredentials + _server.AdminPassword : strCredentials));
		foreach (KeyValuePair<string, string> h in headers ?? new Dictionary<string, string>())
			r.Headers[h.Key] = h.Value;
		if (strContent != null)
		{
			byte[] content = Encoding.UTF8.GetBytes(strContent);
			r.ContentLength = content.Length;
			using (Stream s = r.GetRequestStream())
				s.Write(content, 0, content.Length);
		}
		HttpWebResponse response;
		try
		{
			response = (HttpWebResponse)r.GetResponse();
		}
		catch (WebException e) when (e.Response != null)
		{
			// Error statuses arrive as a WebException carrying the response; its status is
			// returned like a success's, while failures with no response propagate.
			response = (HttpWebResponse)e.Response;
		}
		using (response)
		{
			strBody = new StreamReader(response.GetResponseStream()).ReadToEnd();
			// Overwritten on each call, so a test reads the headers before its next Dav call.
			_davHeaders = response.Headers;
			return (int)response.StatusCode;
		}
	}

	private WebHeaderCollection _davHeaders;

	/// <summary>
	/// The same request with the body discarded, for tests that check only the status.
	/// </summary>
	private int Dav(string strMethod, string strPath, Dictionary<string, string> headers = null)
	{
		string strBody;
		return Dav(strMethod, strPath, out strBody, headers);
	}

	private Dictionary<string, string> To(string strPath, bool bOverwrite = true)
	{
		// Destination is the target's absolute URL; with Overwrite F an existing target fails with
		// 412, with T it is replaced and answered 204.
		return new Dictionary<string, string> { { "Destination", _server.DavUrl + strPath.TrimStart('/') }, { "Overwrite", bOverwrite ? "T" : "F" } };
	}

	/// <summary>
	/// A new folder of the WebDAV site's repository, holding a.txt and sub/b.txt; its name.
	/// </summary>
	private string DavFolder(out int nRepID)
	{
		nRepID = _server.DavRepositoryID();
		string strName = "d" + Guid.NewGuid().ToString("N").Substring(0, 10);
		// One commit adds the folder, a.txt, sub and sub/b.txt; the contents line up with the
		// adds, null for folders, so a.txt holds "text a" and b.txt "text b".
		Commit(_server.AdminClient(), nRepID, new[] { Add("$/" + strName, true), Add("$/" + strName + "/a.txt"), Add("$/" + strName + "/sub", true), Add("$/" + strName + "/sub/b.txt") },
			null, "text a", null, "text b");
		return strName;
	}

	private static string[] Hrefs(string strXml)
	{
		List<string> hrefs = new List<string>();
		// Takes the text between a:href tags in document order, so assertions also compare the
		// listing order.
		foreach (Match m in Regex.Matches(strXml, "<a:href>([^<]*)</a:href>"))
			hrefs.Add(m.Groups[1].Value);
		return hrefs.ToArray();
	}

	[Fact]
	public void DavOptionsListsTheVerbs()
	{
		string strBody;
		// OPTIONS is sent with no credentials and still answers 200.
		Assert.Equal(200, Dav("OPTIONS", "/", out strBody, null, null, null));
		Assert.Equal("1,2", _davHeaders["DAV"]);
		Assert.Equal("OPTIONS, PROPFIND, MKCOL, COPY, MOVE", _davHeaders["Allow"]);
		Assert.Equal(501, Dav("GET", "/"));
	}

	[Fact]
	public void DavPropfindListsTheFolderToTheAskedDepth()
	{
		int nRepID;
		string strName = DavFolder(out nRepID);
		string strBody;
		Assert.Equal(207, Dav("PROPFIND", strName, out strBody, new Dictionary<string, string> { { "Depth", "0" } }));
		Assert.Equal(new[] { "/telrara/" + strName + "/" }, Hrefs(strBody));
		Assert.Equal(207, Dav("PROPFIND", strName, out strBody, new Dictionary<string, string> { { "Depth", "1" } }));
		// Depth 1 lists the folder and its direct children only; folders end with a slash and
		// sub/b.txt is absent.
		Assert.Equal(new[] { "/telrara/" + strName + "/", "/telrara/" + strName + "/a.txt", "/telrara/" + strName + "/sub/" }, Hrefs(strBody));
		// "text a" is six UTF-8 bytes, so a.txt reports a content length of 6.
		Assert.Contains("<a:getcontentlength>6</a:getcontentlength><a:getlastmodified>", strBody);
		Assert.Equal(403, Dav("PROPFIND", strName, new Dictionary<string, string> { { "Depth", "infinity" } }));
		Assert.Equal(404, Dav("PROPFIND", strName + "/none.txt"));
		Assert.Equal(400, Dav("PROPFIND", strName, out strBody, null, "<propfind"));

		// A check-out is shown as a lock.
		VaultRequestCheckOut[] requests = { new VaultRequestCheckOut { ItemPath = "$/" + strName + "/a.txt", CheckOutType = 2, LocalPath = "/w/a.txt", Comment = "" } };
		// The check-out must succeed with 0 before the PROPFIND; the lock token is then expected
		// as vaultlocktoken: followed by a 36-character GUID.
		Assert.Equal(0, _server.AdminClient().CheckOutFiles(nRepID, ref requests));
		Assert.Equal(207, Dav("PROPFIND", strName + "/a.txt", out strBody, new Dictionary<string, string> { { "Depth", "0" } }));
		Assert.Matches("<a:lockdiscovery>.*<a:owner>admin</a:owner><a:locktoken><a:href>vaultlocktoken:[0-9a-f-]{36}</a:href>", strBody);
	}

	[Fact]
	public void DavAsksForALoginTheServerTakes()
	{
		string strBody;
		Assert.Equal(401, Dav("PROPFIND", "/", out strBody, null, null, null));
		Assert.StartsWith("Basic realm=", _davHeaders["WWW-Authenticate"]);
		Assert.Equal(401, Dav("PROPFIND", "/", out strBody, null, null, "admin:wrong"));
	}

	[Fact]
	public void DavMkcolCommitsANewFolder()
	{
		int nRepID;
		string strName = DavFolder(out nRepID);
		Assert.Equal(201, Dav("MKCOL", strName + "/new"));
		VaultFolderDelta vfd = null;
		// GetFolderStructure returning 0 for the new path shows that MKCOL committed the folder to
		// the repository.
		Assert.Equal(0, _server.AdminClient().GetFolderStructure(nRepID, "$/" + strName + "/new", 0, 0, true, ref vfd));
		// A second MKCOL on an existing path gives 405, a missing parent 409, and a request body
		// 415.
		Assert.Equal(405, Dav("MKCOL", strName + "/new"));
		Assert.Equal(409, Dav("MKCOL", strName + "/none/new"));
		string strBody;
		Assert.Equal(415, Dav("MKCOL", strName + "/other", out strBody, null, "<x/>"));
	}

	[Fact]
	public void DavCopyCommitsTheCopiedFilesAndFolders()
	{
		int nRepID;
		string strName = DavFolder(out nRepID);
		Assert.Equal(201, Dav("COPY", strName + "/a.txt", To(strName + "/c.txt")));
		Assert.Equal(201, Dav("COPY", strName + "/a.txt", To(strName + "/sub/a2.txt")));
		Assert.Equal(201, Dav("COPY", strName + "/sub", To(strName + "/sub2")));
		Assert.Equal(412, Dav("COPY", strName + "/sub/b.txt", To(strName + "/c.txt", false)));
		Assert.Equal(204, Dav("COPY", strName + "/sub/b.txt", To(strName + "/c.txt")));
		Assert.Equal(409, Dav("COPY", strName + "/a.txt", To(strName + "/none/a.txt")));
		Assert.Equal(404, Dav("COPY", strName + "/none.txt", To(strName + "/d.txt")));
		// The contents trace the steps: c.txt first gets "text a", then the overwrite with
		// sub/b.txt makes it "text b"; sub2 is copied after a2.txt was added to sub, so it holds
		// both files; the failed copies add nothing.
		Assert.Equal(new Dictionary<string, string> {
			{ strName + "/a.txt", "text a" }, { strName + "/c.txt", "text b" },
			{ strName + "/sub/b.txt", "text b" }, { strName + "/sub/a2.txt", "text a" },
			{ strName + "/sub2/b.txt", "text b" }, { strName + "/sub2/a2.txt", "text a" } }, Download(nRepID, "$/" + strName, 0));
	}

	[Fact]
	public void DavMoveMovesAndRenamesUnlessLocked()
	{
		int nRepID;
		string strName = DavFolder(out nRepID);
		Assert.Equal(201, Dav("MOVE", strName + "/a.txt", To(strName + "/c.txt")));
		Assert.Equal(201, Dav("MOVE", strName + "/c.txt", To(strName + "/sub/d.txt")));
		Assert.Equal(412, Dav("MOVE", strName + "/sub/d.txt", To(strName + "/sub/b.txt", false)));
		Assert.Equal(204, Dav("MOVE", strName + "/sub/d.txt", To(strName + "/sub/b.txt")));
		Assert.Equal(201, Dav("MOVE", strName + "/sub", To(strName + "/moved")));
		Assert.Equal(409, Dav("MOVE", strName + "/moved", To(strName + "/none/moved")));
		Assert.Equal(404, Dav("MOVE", strName + "/none.txt", To(strName + "/e.txt")));
		// Only moved/b.txt remains: a.txt went to c.txt, then to sub/d.txt, then replaced
		// sub/b.txt, so it keeps "text a", and sub was renamed to moved.
		Assert.Equal(new Dictionary<string, string> { { strName + "/moved/b.txt", "text a" } }, Download(nRepID, "$/" + strName, 0));

		VaultRequestCheckOut[] requests = { new VaultRequestCheckOut { ItemPath = "$/" + strName + "/moved/b.txt", CheckOutType = 2, LocalPath = "/w/b.txt", Comment = "" } };
		Assert.Equal(0, _server.AdminClient().CheckOutFiles(nRepID, ref requests));
		// A checked-out file can't be moved and is answered with 423.
		Assert.Equal(423, Dav("MOVE", strName + "/moved/b.txt", To(strName + "/b.txt")));
	}
}
