using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;

using VaultClientOperationsLib;
using VaultClientIntegrationLib;
using VaultLib;

namespace telrara {
  /// <summary>
  /// The base of the WebDAV verbs: runs a request through the verb's handleRequest, and gives the
  /// verbs the request's headers, the repository client of the requesting user (HTTP Basic
  /// credentials, the server's own logins), the repository paths and the DAV XML helpers.
  /// A request path "/a/b" stands for the repository path "$/a/b", and for the local copy
  /// tmpdir + "/a/b" in the user's working folder.
  /// </summary>
  public abstract class DavVerb {
    private static readonly Dictionary<string, cachedClient> clients = new Dictionary<string, cachedClient>();
    // A client is dropped when it has not been used for this long.
    private static readonly TimeSpan idleLimit = TimeSpan.FromMinutes(30);

    protected HttpContext context;
    protected Dictionary<string, string> extraHeaders = new Dictionary<string, string>();
    protected ClientInstance client;
    protected string tmpdir;
    private string user;

    protected abstract int handleRequest(string uri, string rpath, Stream body,
        Stream response, ref string contentType, ref Encoding enc);

    protected abstract string mynameis();

    /// <summary>
    /// Answers the request: the status the verb returns, its headers and its body. A login the
    /// server refuses answers 401, any other failure 500.
    /// </summary>
    public void process(HttpContext ctx) {
      context = ctx;
      string uri = ctx.Request.Path;
      string rpath = uri.Substring(Math.Min(ctx.Request.ApplicationPath.TrimEnd('/').Length, uri.Length));
      if (rpath.Length == 0) {
        rpath = "/";
      }
      string contentType = "text/xml";
      Encoding enc = Encoding.UTF8;
      MemoryStream response = new MemoryStream();
      int status;
      trace(string.Format("{0} {1}", mynameis(), uri));
      try {
        status = handleRequest(uri, rpath, ctx.Request.InputStream, response, ref contentType, ref enc);
      } catch (HttpException e) {
        status = e.GetHttpCode();
      } catch (Exception e) {
        trace(e.ToString());
        status = 500;
      }
      ctx.Response.StatusCode = status;
      if (status == 401) {
        ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"" + TelraRaConfig.VaultLeader + "\"");
      }
      foreach (KeyValuePair<string, string> h in extraHeaders) {
        ctx.Response.AddHeader(h.Key, h.Value);
      }
      if (response.Length > 0) {
        ctx.Response.ContentType = contentType;
        ctx.Response.ContentEncoding = enc;
        ctx.Response.OutputStream.Write(response.GetBuffer(), 0, (int)response.Length);
      }
    }

    protected string reqHeader(string name) {
      return context.Request.Headers[name];
    }

    /// <summary>
    /// The Depth header: 0 or 1, or -1 for "infinity" (also when it is missing).
    /// </summary>
    protected int depth() {
      string d = reqHeader("Depth");
      int n;
      return d != null && int.TryParse(d.Trim(), out n) ? n : -1;
    }

    /// <summary>
    /// The Overwrite header: only "F" refuses to replace an existing target.
    /// </summary>
    protected bool allowOverwrite() {
      string o = reqHeader("Overwrite");
      return o == null || o.Trim().ToUpper() != "F";
    }

    /// <summary>
    /// Logs in the requesting user, or takes the client the user logged in earlier, with the
    /// tree fetched again; no credentials, or wrong ones, answer 401.
    /// </summary>
    protected void vaultLogin() {
      string auth = reqHeader("Authorization");
      if (auth == null || !auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) {
        throw new HttpException(401, "no credentials");
      }
      string[] creds = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())).Split(new[] { ':' }, 2);
      user = creds[0];
      cachedClient cc;
      lock (clients) {
        foreach (string key in clients.Where(c => DateTime.Now - c.Value.lastUsed > idleLimit).Select(c => c.Key).ToList()) {
          clients.Remove(key);
        }
        clients.TryGetValue(auth, out cc);
      }
      if (cc == null) {
        try {
          cc = new cachedClient { _client = ServerLogin.Open(TelraRaConfig.VaultURL, user, creds.Length > 1 ? creds[1] : "", TelraRaConfig.Repository) };
        } catch (VaultClientException e) when (e.StatusCode != VaultClientException.InvalidRepository) {
          trace(string.Format("login of {0} refused: {1}", user, e.Message));
          throw new HttpException(401, "login refused");
        }
        lock (clients) {
          clients[auth] = cc;
        }
      } else {
        cc._client.Refresh();
      }
      cc.lastUsed = cc.lastRefresh = DateTime.Now;
      client = cc._client;
      tmpdir = Path.Combine(TelraRaConfig.DavWorkingPath, "telrara", TelraRaConfig.Repository, user);
      Directory.CreateDirectory(tmpdir);
    }

    /// <summary>
    /// The repository path of a request path: "/a/b" gives "$/a/b", "/" gives "$/"; a path that
    /// is one already is kept.
    /// </summary>
    protected string normalizeVaultPath(string rpath) {
      string p = rpath.Replace('\\', '/');
      if (p.StartsWith("$")) {
        return p;
      }
      return "$" + (p.StartsWith("/") ? p : "/" + p);
    }

    /// <summary>
    /// The path with forward slashes and no doubled ones.
    /// </summary>
    protected string normalizePath(string path) {
      string p = path.Replace('\\', '/');
      while (p.Contains("//")) {
        p = p.Replace("//", "/");
      }
      return p;
    }

    protected string normalizeUri(string uri) {
      return normalizePath(uri);
    }

    /// <summary>
    /// The parent of a repository path: "$/a/b" gives "$/a", "$/a" gives "$".
    /// </summary>
    protected string vaultParentPath(string path) {
      string p = path.TrimEnd('/');
      int slash = p.LastIndexOf('/');
      return slash <= 0 ? "$" : p.Substring(0, slash);
    }

    /// <summary>
    /// The parent of a request path: "/a/b" gives "/a", "/a" gives "/".
    /// </summary>
    protected string getParent(string rpath) {
      string p = rpath.TrimEnd('/');
      int slash = p.LastIndexOf('/');
      return slash <= 0 ? "/" : p.Substring(0, slash);
    }

    /// <summary>
    /// The request path of a URL of this site (a Destination header): "http://host/dav/a/b"
    /// gives "/a/b".
    /// </summary>
    protected string pullRpath(string url) {
      string path = url;
      Uri u;
      if (Uri.TryCreate(url, UriKind.Absolute, out u)) {
        path = u.AbsolutePath;
      }
      path = HttpUtility.UrlDecode(path);
      string app = context.Request.ApplicationPath.TrimEnd('/');
      if (app.Length > 0 && path.StartsWith(app, StringComparison.OrdinalIgnoreCase)) {
        path = path.Substring(app.Length);
      }
      return path.Length == 0 ? "/" : path;
    }

    /// <summary>
    /// The site path of a request path (for the hrefs of the answers).
    /// </summary>
    protected string addAppPath(string rpath) {
      return normalizePath(context.Request.ApplicationPath + "/" + rpath);
    }

    protected VaultClientTreeObject getVaultObject(string path) {
      return client.FindTreeObject(normalizeVaultPath(path));
    }

    protected VaultClientFolder getVaultFolder(string path) {
      return getVaultObject(path) as VaultClientFolder;
    }

    protected VaultClientFile getVaultFile(string path) {
      return getVaultObject(path) as VaultClientFile;
    }

    protected bool vaultFileExists(string path) {
      return getVaultFile(path) != null;
    }

    protected bool vaultFolderExists(string path) {
      return getVaultFolder(path) != null;
    }

    private VaultCheckOutUser[] checkOuts(string path) {
      VaultClientFile f = getVaultFile(path);
      return f == null ? new VaultCheckOutUser[0] : client.GetCheckOutUsers(f);
    }

    /// <summary>
    /// Whether the file is checked out (a check-out is what a WebDAV lock stands for).
    /// </summary>
    protected bool isLocked(string path) {
      return checkOuts(path).Length > 0;
    }

    /// <summary>
    /// Whether the requesting user holds the check-out of the file.
    /// </summary>
    protected bool myLock(string path) {
      return checkOuts(path).Any(u => string.Compare(u.Name, user, true) == 0);
    }

    protected string locker(string path) {
      VaultCheckOutUser u = checkOuts(path).FirstOrDefault();
      return u == null ? "" : u.Name;
    }

    protected string getCheckoutComment(string path) {
      VaultCheckOutUser u = checkOuts(path).FirstOrDefault();
      return u == null || u.Comment == null ? "" : u.Comment;
    }

    /// <summary>
    /// A lock token that the same check-out always gives: a GUID made of the MD5 of its parts.
    /// </summary>
    protected string genLockId(string server, string repository, string path, string owner) {
      using (MD5 md5 = MD5.Create()) {
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", server, repository, path, owner).ToLowerInvariant()))).ToString();
      }
    }

    protected void undoCheckout(string path) {
      client.UndoCheckOut(normalizeVaultPath(path));
    }

    /// <summary>
    /// Makes the folder of the request path's parent in the user's working folder (created when
    /// missing) stand for the repository folder.
    /// </summary>
    protected void setWorkingFolder(string rpath) {
      string parent = getParent(rpath);
      string dir = Path.GetFullPath(tmpdir + parent);
      Directory.CreateDirectory(dir);
      client.SetWorkingFolder(normalizeVaultPath(parent), dir);
    }

    protected void commit(ChangeSetItemColl csc, UnchangedHandler unchanged, bool keepCheckedOut,
        LocalCopyType localCopy, bool removeLocalCopy) {
      client.Commit(csc, unchanged, keepCheckedOut, localCopy, removeLocalCopy);
    }

    protected void deleteVaultObject(string path) {
      ChangeSetItemColl csc = new ChangeSetItemColl();
      csc.Add(new ChangeSetItem_Delete(VaultDateTime.Now, "", "", normalizeVaultPath(path)));
      commit(csc, UnchangedHandler.CommitUnchanged, false, LocalCopyType.Writable, false);
    }

    protected void deleteVaultFolder(string path) {
      deleteVaultObject(path);
    }

    protected XmlNode addDavElement(XmlNode parent, string name) {
      XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
      return parent.AppendChild(doc.CreateElement("a", name, "DAV:"));
    }

    protected XmlNode addDavElement(XmlNode parent, string name, string text) {
      XmlNode n = addDavElement(parent, name);
      n.InnerText = text;
      return n;
    }

    protected void writeXmlResponse(Stream response, XmlDocument doc) {
      XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
      using (XmlWriter w = XmlWriter.Create(response, settings)) {
        doc.Save(w);
      }
    }

    protected void trace(string message) {
      if (TelraRaConfig.Logging && TelraRaConfig.VaultLogPath.Length > 0) {
        lock (clients) {
          File.AppendAllText(TelraRaConfig.VaultLogPath, string.Format("{0:s} {1} {2}{3}", DateTime.Now, mynameis(), message, Environment.NewLine));
        }
      }
    }

    protected void log(string direction, XmlDocument doc) {
      trace(direction + ": " + doc.OuterXml);
    }
  }
}
