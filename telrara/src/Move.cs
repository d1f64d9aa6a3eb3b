using System;
using System.Text;
using System.IO;

using VaultClientOperationsLib;
using VaultLib;
using VaultClientIntegrationLib;

namespace telrara {
  /// <summary>
  /// Answers MOVE by committing a repository move and/or rename, optionally replacing an existing
  /// destination first.
  /// </summary>
  public class Move : DavVerb {

    protected override int handleRequest (
        string uri, string rpath, Stream body,
        Stream response, ref string contentType,
        ref Encoding enc) {

      int status = 201;

      vaultLogin();

      string srcpath = normalizeVaultPath(rpath);
      if (!vaultFileExists(srcpath) && !vaultFolderExists(srcpath)) {
        return 404; // not found
      }

      // A checked-out source cannot be moved; 423 is returned before the Destination header is
      // read.
      if (isLocked(srcpath)) {
        return 423; // locked
      }

      string dstpath = reqHeader("Destination");
      if (dstpath == null) {
        return 400;
      }

      if (dstpath.EndsWith("/")) {
        dstpath = dstpath.Substring(0, dstpath.Length-1);
      }

      if (rpath.EndsWith("/")) {
        rpath = rpath.Substring(0, rpath.Length-1);
      }

      // break down source path into pieces

      if (!isUnderWorkingDir(pullRpath(dstpath))) {
        return 403; // forbidden
      }

      string dstdecl = normalizeVaultPath(pullRpath(dstpath));

      string srcparent = vaultParentPath(srcpath);
      string dstparent = vaultParentPath(dstdecl);
      string dstchild = Path.GetFileName(pullRpath(dstpath));
      string srcchild = Path.GetFileName(rpath);

      // make sure we're allowed to commit this

      if (!allowOverwrite()) {
        if (vaultFileExists(dstdecl) || vaultFolderExists(dstdecl)) {
          return 412; // precondition failed
        }
      }

      if (!vaultFolderExists(dstparent)) {
        return 409; // conflict
      }

      // A locked destination is only allowed when the lock belongs to the requester.
      if (isLocked(dstdecl) && !myLock(pullRpath(dstpath))) {
        return 423; // locked
      }

      // allow overwrite if desired
      // add a change set item for the move and/or rename operations

      // if overwriting, delete the file(s) already there

      if (allowOverwrite()) {
        // if the destination exists, delete it
        if (vaultFileExists(dstdecl) || vaultFolderExists(dstdecl)) {
          status = 204; // no content
          // The local working copy of the replaced destination is removed too, so later gets do
          // not mix old files with new ones.
          string deletePath = Path.GetFullPath(tmpdir + pullRpath(dstpath));
          if (Directory.Exists(deletePath)) {
            Directory.Delete(deletePath, true);
          } else if (File.Exists(deletePath)) {
            File.Delete(deletePath);
          }
          deleteVaultObject(dstdecl);
        }
      }

      ChangeSetItemColl csc = new ChangeSetItemColl();
      VaultClientTreeObject o = getVaultObject(srcpath);

      // Case-insensitive comparisons mean a change of letter case alone creates no move or rename
      // item.
      if (srcparent.ToLower() != dstparent.ToLower()) {
        csc.Add(new ChangeSetItem_Move(
          VaultDateTime.Now, "", "", o.ID, srcpath,
          normalizeVaultPath(dstparent)));
      }

      if (dstchild.ToLower() != srcchild.ToLower()) {
        // The rename targets the item at its new parent under its old name, because the move item
        // in the same change set runs first.
        csc.Add(new ChangeSetItem_Rename(
          VaultDateTime.Now, "", "", o.ID,
          normalizeVaultPath(dstparent + "/" + srcchild), dstchild));
      }

      // commit the change set
      commit(csc, UnchangedHandler.CommitUnchanged, false,
              LocalCopyType.Writable, false);

      return status;
    }

    // helper method: does a request path map below the working folder
    private bool isUnderWorkingDir(string relpath) {
      string root = Path.GetFullPath(tmpdir + "/");
      string full = Path.GetFullPath(tmpdir + relpath);
      return full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
          || (full + Path.DirectorySeparatorChar).Equals(root, StringComparison.OrdinalIgnoreCase);
    }

    protected override string mynameis() { return "MOVE"; }
  }
}
