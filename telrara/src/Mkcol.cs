/*
 * Handles a WebDAV MKCOL by creating one Vault folder. A non-empty body is rejected with 415, a
 * missing parent with 409, and an existing item at that path with 405. Otherwise the code commits
 * a single CreateFolder change and returns 201.
 */
using System;
using System.Text;
using System.IO;

using VaultClientOperationsLib;
using VaultClientIntegrationLib;
using VaultLib;

namespace telrara {
  public class Mkcol : DavVerb {
    protected override int handleRequest (
        string uri, string rpath, Stream body,
        Stream response, ref string contentType,
        ref Encoding enc) {

      // confirm the request body is empty
      string slurp = new StreamReader(body).ReadToEnd();
      // A body consisting only of whitespace counts as empty.
      if (slurp.Trim().Length > 0) {
        return 415;
      }

      string srvpath = normalizeVaultPath(rpath);
      vaultLogin();

      if (srvpath.EndsWith("/")) {
        srvpath = srvpath.Substring(0, srvpath.Length - 1);
      }

      // find the parent folder
      int lastslash = srvpath.LastIndexOf("/");
      // The split happens at the last slash, so "$/docs/new" gives parent "$/docs/" and child
      // "new". A path without any slash gives an empty parent.
      string parentpath = srvpath.Substring(0, lastslash + 1);
      string childname = srvpath.Substring(lastslash + 1);
      VaultClientFolder folder;
      try {
        folder = getVaultFolder(parentpath);
        if (folder == null) {
          return 409;
        }
      } catch {
        // A lookup failure on the parent is reported the same way as a missing parent, as 409.
        return 409;
      }

      VaultClientTreeObject o = getVaultObject(srvpath);
      if (o != null) {
        return 405;
      }

      ChangeSetItemColl csc = new ChangeSetItemColl();
      csc.Add(new ChangeSetItem_CreateFolder(
        VaultDateTime.Now, "", "",
        normalizeVaultPath(srvpath)));
      commit(csc, UnchangedHandler.CommitUnchanged, false,
              LocalCopyType.Writable, false);

      return 201;
    }

    protected override string mynameis() { return "MKCOL"; }
  }
}
