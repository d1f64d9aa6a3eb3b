/*
 * Answers WebDAV PROPFIND with a DAV multistatus XML document and status 207. A non-empty body is
 * parsed only so that malformed XML is rejected with 400; none of its content is read. The request
 * path resolves to a Vault object. A file yields one response element. A folder yields its own
 * element plus those of its files and subfolders, recursing down to the requested depth. Every
 * element carries dates, lock support and, for a checked-out file, lock discovery.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;

using VaultClientOperationsLib;
using VaultLib;

namespace telrara {
  public class Propfind : DavVerb {
    public Propfind() { }

    // get verb name
    protected override string mynameis() { return "PROPFIND"; }

    // handle request
    protected override int handleRequest(string uri, string rpath,
        Stream body, Stream response,
        ref string contentType, ref Encoding enc) {

      trace("handleRequest");

      // normalize vault path
      string path = normalizeVaultPath(rpath);

      // assume no luck
      int status = 404;

      // load body into xml document
      XmlDocument req;
      // Parse failure returns 400 before any Vault login.
      if (body.Length > 0) {
        try {
          req = new XmlDocument();
          req.Load(body);
        } catch {
          return 400;
        }
      }

      trace("logging in");
      vaultLogin();

      trace(string.Format("looking for {0}", path));

      VaultClientTreeObject o = getVaultObject(path);
      if (o == null) {
        return 404;
      } else if (o is VaultClientFile) {
        status = 200;
        enc = Encoding.UTF8;
        trace("handleFile");
        return handleFile((VaultClientFile)o, uri, rpath, response, path, status);
      } else if (o is VaultClientFolder) {
        status = 200;
        enc = Encoding.UTF8;
        trace("handleDir");
        return handleDir((VaultClientFolder)o, uri, rpath, response, path, status);
      } else {
        trace(string.Format("fell through (type == {0})", o.GetType().ToString()));
        return 404;
      }
    }

    /// <summary>
    /// path is computed here, but addFileResponse derives the displayed name from uri rather than
    /// from path.
    /// </summary>
    private int handleFile(VaultClientFile file, string uri, string rpath,
        Stream response, string rawpath, int status) {
      string path = normalizePath(rawpath);
      XmlDocument doc = new XmlDocument();
      doc.LoadXml("<a:multistatus xmlns:a=\"DAV:\"/>");

      addFileResponse(file, uri, rpath, path, status, doc);

      writeXmlResponse(response, doc);
      log("out", doc);
      return 207;
    }

    private void addFileResponse(VaultClientFile file, string uri, string rpath,
        string path, int status, XmlDocument doc) {

      XmlNode r = addDavElement(doc.DocumentElement, "response");
      addDavElement(r, "href", utils.escapeHref(addAppPath(rpath)));

      XmlNode s = addDavElement(r, "propstat");
      XmlNode t = addDavElement(s, "status");
      XmlNode p = addDavElement(s, "prop");

      XmlNode ct = addDavElement(p, "getcontenttype");
      XmlNode cl = addDavElement(p, "getcontentlength");
      XmlNode lm = addDavElement(p, "getlastmodified");
      XmlNode cd = addDavElement(p, "creationdate");

      // calculate displayname (last item in uri)
      int offset = uri.LastIndexOfAny("/\\".ToCharArray());
      if (offset >= 0) {
        offset++;
      } else {
        offset = 0;
      }
      addDavElement(p, "displayname", uri.Substring(offset));

      // Content type is always text/plain. Both creationdate and getlastmodified come from
      // ModifiedDate: creationdate uses the sortable "s" format plus "Z", and getlastmodified uses
      // the RFC 1123 "R" format.
      t.InnerXml = expandStatus(status);
      ct.InnerText = "text/plain";
      cl.InnerText = file.FileLength.ToString();
      DateTime modDT = file.ModifiedDate.ToUniversalDateTime();
      cd.InnerText = modDT.ToString("s") + "Z";
      lm.InnerText = modDT.ToString("R");

      XmlNode supportedlock = addDavElement(p, "supportedlock");
      XmlNode lockentry = addDavElement(supportedlock, "lockentry");
      XmlNode lockscope = addDavElement(lockentry, "lockscope");
      addDavElement(lockscope, "exclusive");
      XmlNode locktype = addDavElement(lockentry, "locktype");
      addDavElement(locktype, "write");


      // A checked-out file reports an exclusive write lock. The owner is given as an href holding
      // the checkout comment when one exists, or as the locker's name otherwise. The lock token is
      // "vaultlocktoken:" followed by an id built from server, repository, path and owner.
      if (isLocked(normalizeVaultPath(rpath))) {
        String owner = locker(rpath);
        XmlNode lockdiscovery = addDavElement(p, "lockdiscovery");
        locktype = addDavElement(lockdiscovery, "locktype");
        addDavElement(locktype, "write");
        lockscope = addDavElement(lockdiscovery, "lockscope");
        addDavElement(lockscope, "exclusive");
        if (getCheckoutComment(rpath).Length > 0) {
          XmlNode ownerp = addDavElement(lockdiscovery, "owner");
          XmlNode ownerhref = addDavElement(ownerp, "href");
          ownerhref.InnerText = getCheckoutComment(rpath);
        } else {
          addDavElement(lockdiscovery, "owner", owner);
        }
        XmlNode locktoken = addDavElement(lockdiscovery, "locktoken");
        addDavElement(locktoken, "href", "vaultlocktoken:" + genLockId(TelraRaConfig.VaultServer, TelraRaConfig.Repository, rpath, owner));
      }

    }

    private int handleDir(VaultClientFolder folder, string uri, string rpath,
        Stream response, string path, int status) {
      return handleDir(folder, uri, rpath, response, path, status, "");
    }

    private int handleDir(VaultClientFolder folder, string uri, string rpath,
        Stream response, string path, int status, string prefix) {

      // A negative requested depth is refused with 403 before any XML is built.
      if (depth() < 0) {
        return 403;
      }

      XmlDocument doc = new XmlDocument();
      doc.LoadXml("<a:multistatus xmlns:a=\"DAV:\"/>");
      doc.InsertBefore(doc.CreateXmlDeclaration("1.0", "utf-8", null), doc.DocumentElement);

      addDirResponse(folder, uri, rpath, path, doc, prefix, 1);

      writeXmlResponse(response, doc);
      log("out", doc);

      return 207;
    }

    /// <summary>
    /// The depth parameter is the level of this folder, and the top folder is level 1.
    /// </summary>
    private void addDirResponse(VaultClientFolder folder, string uri, string rpath,
        string path, XmlDocument doc, string prefix, int depth) {

      XmlNode r = addDavElement(doc.DocumentElement, "response");
      addDavElement(r, "href", utils.escapeHref(addAppPath(rpath + "/")));

      XmlNode s = addDavElement(r, "propstat");
      XmlNode st = addDavElement(s, "status");
      st.InnerXml = expandStatus(200);
      XmlNode p = addDavElement(s, "prop");

      XmlNode cd = addDavElement(p, "creationdate");
      XmlNode lm = addDavElement(p, "getlastmodified");

      // pfx is "." at the top level; each deeper level appends its own folder name and passes the
      // result down as the children's prefix.
      string pfx = ".";
      if (prefix.Length > 0) {
        pfx = prefix + "/" + Path.GetFileName(path);
      }

      XmlNode rt = addDavElement(p, "resourcetype");
      addDavElement(rt, "collection");
      addDavElement(p, "getcontenttype", "httpd/unix-directory");

      DateTime modDT = folder.ModifiedDate.ToUniversalDateTime();
      cd.InnerText = modDT.ToString("s") + "Z";
      lm.InnerText = modDT.ToString("R");

      // Recursion stops once this folder's level exceeds the requested depth. With Depth 0, the
      // level-1 folder returns right after its own properties. With Depth 1, its files are listed,
      // and each subfolder is emitted at level 2 before returning, giving the folder plus its
      // immediate children.
      if (this.depth() >= 0 && depth > this.depth()) {
        return;
      }

      foreach (VaultClientFile f in folder.Files) {
        // Child uri and rpath extend the parent's paths with the item name, so display names and
        // hrefs nest correctly.
        string myuri = normalizeUri(uri + "/" + f.Name);
        string myrpath = normalizePath(rpath + "/" + f.Name);
        addFileResponse(f, myuri, myrpath, f.Name, 200, doc);
      }

      foreach (VaultClientFolder d in folder.Folders) {
        string myuri = normalizeUri(uri + "/" + d.Name);
        string myrpath = normalizePath(rpath + "/" + d.Name);
        addDirResponse(d, myuri, myrpath, d.Name, doc, pfx, depth + 1);
      }

    }

    /// <summary>
    /// Only 200 gets a reason phrase, producing "HTTP/1.1 200 OK"; any other code gives just the
    /// number, for example "HTTP/1.1 404".
    /// </summary>
    private string expandStatus(int p) {
      string stat = p.ToString();
      if (p == 200) {
        stat = "200 OK";
      }
      return "HTTP/1.1 " + stat;
    }
  }
}
