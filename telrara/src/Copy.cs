/*
 * Handles a WebDAV COPY by copying a Vault file or folder to the path named in the Destination
 * header. The request is checked in order: the source must exist, the destination must be under
 * the working directory, the destination's parent must exist, overwrite rules and locks must allow
 * it. An existing destination folder is removed from Vault and disk. The source is then fetched to
 * local disk and copied locally to the destination. Finally a change set marks the destination as
 * added or modified and is committed. The result is 201 for a new item, 204 for a replaced one, or
 * an error code.
 */
using System;
using System.Text;
using System.IO;

using VaultClientOperationsLib;
using VaultClientIntegrationLib;
using VaultLib;

namespace telrara {
  public class Copy : DavVerb {
    protected override int handleRequest (
        string uri, string rpath, Stream body,
        Stream response, ref string contentType,
        ref Encoding enc) {

      // 201 (Created) unless the destination turns out to exist, in which case it becomes 204
      // below.
      int status = 201;
      bool isFolder = false;

      vaultLogin();

      string srcpath = normalizeVaultPath(rpath);
      if (!vaultFileExists(srcpath) && !vaultFolderExists(srcpath)) {
        return 404; // not found
      }

      string dstpath = reqHeader("Destination");
      if (dstpath == null) {
        return 400;
      }

      // A trailing slash is dropped so that ".../name/" and ".../name" name the same destination
      // for every later check.
      if (dstpath.EndsWith("/")) {
        dstpath = dstpath.Substring(0, dstpath.Length - 1);
      }

      string dstdecl = pullRpath(dstpath);
      // Rejects destinations whose local path falls outside tmpdir, for example ones that climb
      // out with "..", with 403 before any Vault or disk change.
      if (!isUnderWorkingDir(dstdecl)) {
        return 403; // forbidden
      }
      string dstrpath = normalizeVaultPath(dstdecl);

      // make sure we're allowed to commit this
      if (!vaultFolderExists(vaultParentPath(dstrpath))) {
        return 409; // conflict
      }

      // When overwriting is not allowed, any existing destination, file or folder, ends the
      // request with 412 and nothing is touched.
      if (!allowOverwrite()) {
        if (vaultFileExists(dstrpath) || vaultFolderExists(dstrpath)) {
          return 412; // precondition failed
        }
      }

      // A checkout by someone else blocks the copy with 423, but a lock that the requester holds
      // on the declared destination lets it through.
      if (isLocked(dstrpath) && !myLock(dstdecl)) {
        return 423; // locked
      }

      // if the destination exists ...
      if (vaultFileExists(dstrpath) || vaultFolderExists(dstrpath)) {
        status = 204; // no content
      }

      // This checks the normalized vault path, the same one used for the existence test above.
      if (vaultFolderExists(srcpath)) {
        isFolder = true;
      }

      // if the destination exists, delete it
      if (vaultFolderExists(dstrpath)) {
        // Only a destination folder is deleted here. An existing destination file is left in place
        // and is updated by the Modified change-set item further down. A checked-out folder has
        // its checkout undone first, and then its local copy is removed. A missing local directory
        // is ignored, but any other disk error returns 500.
        if (isLocked(dstrpath)) {
          undoCheckout(dstrpath);
        }
        deleteVaultFolder(dstrpath);
        try {
          string deletePath = Path.GetFullPath(tmpdir + dstdecl);
          if (File.Exists(deletePath)) {
            File.Delete(deletePath);
          } else if (Directory.Exists(deletePath)) {
            Directory.Delete(deletePath, true);
          }
        } catch (System.IO.DirectoryNotFoundException) {
          // pass
        } catch {
          return 500;
        }
      }

      // set the working folder
      setWorkingFolder(dstdecl);

      // check out source (if necessary) and copy it

      string workingRoot = Path.GetFullPath(tmpdir + getParent(dstdecl));
      string overlayRoot = Path.GetFullPath(tmpdir + getParent(rpath));

      // The source object is looked up by its normalized Vault path, the same path that passed the
      // 404 check above.
      VaultClientTreeObject o = getVaultObject(srcpath);

      // When source and destination share a parent folder, the source is fetched into the working
      // folder; otherwise it is fetched into its own local parent folder, where the copy below
      // reads it.
      if (workingRoot.ToLower().Equals(overlayRoot.ToLower())) {
        if (isFolder) {
          client.Get((VaultClientFolder)o, true, true,
              MakeWritableType.All,
              SetFileTimeType.CheckInTime,
              MergeType.OverwriteClientData,
              null);
        } else {
          client.Get((VaultClientFile)o, true,
              MakeWritableType.All,
              SetFileTimeType.CheckInTime,
              MergeType.OverwriteClientData,
              null);
        }
      } else {
        if (isFolder) {
          client.GetToNonWorkingFolder((VaultClientFolder)o, true, true, true,
              MakeWritableType.All,
              SetFileTimeType.CheckInTime,
              overlayRoot, null);
        } else {
          // For a file, the vault parent folder of the destination is passed alongside the local
          // overlayRoot target.
          client.GetToNonWorkingFolder((VaultClientFile)o, true, true,
              MakeWritableType.All,
              SetFileTimeType.CheckInTime,
              normalizeVaultPath(getParent(dstdecl)),
              overlayRoot, null);
        }
      }

      // copy the item into vault properly (if it isn't already there)

      string srcquasipath = Path.GetFullPath(tmpdir + rpath);
      // The copy is made entirely on local disk, from the fetched source under tmpdir to the
      // destination's local path, before Vault is told about it.
      string dstquasipath = Path.GetFullPath(tmpdir + dstdecl);

      if (isFolder) {
        copyDirectory(srcquasipath, dstquasipath);
      } else {
        // Overwrite is true, so a leftover local destination file is replaced rather than raising
        // an error.
        File.Copy(srcquasipath, dstquasipath, true);
      }

      ChangeSetItemColl csc = new ChangeSetItemColl();

      // If the destination is still found in Vault, it is recorded as Modified using its existing
      // ID; otherwise it is recorded as a new add. A file also passes its ObjVerID, while a folder
      // passes -1.
      if (isFolder) {
        VaultClientFolder existing = getVaultFolder(dstrpath);
        if (existing != null) {
          csc.Add(new ChangeSetItem_Modified(
            VaultDateTime.Now, "", "",
            existing.ID, -1, dstquasipath,
            normalizeVaultPath(dstrpath),
            false, 0));
        } else {
          csc.Add(new ChangeSetItem_AddFolder(
            VaultDateTime.Now, "", "",
            dstquasipath, normalizeVaultPath(dstrpath)));
        }
      } else {
        VaultClientFile existing = getVaultFile(dstrpath);
        if (existing != null) {
          csc.Add(new ChangeSetItem_Modified(
            VaultDateTime.Now, "", "",
            existing.ID, existing.ObjVerID, dstquasipath,
            normalizeVaultPath(dstrpath),
            false, 0));
        } else {
          csc.Add(new ChangeSetItem_AddFile(
            VaultDateTime.Now, "", "", dstquasipath,
            normalizeVaultPath(dstrpath)));
        }
      }

      // The copy only exists in Vault after this commit; every step above changes local disk or
      // performs deletes.
      commit(csc, UnchangedHandler.OverwriteWritable, true,
          LocalCopyType.Writable, false);
      return status;
    }

    // helper method: overwrite a directory's contents
    private void copyDirectory(string src, string dst) {
      if (!Directory.Exists(dst)) {
        Directory.CreateDirectory(dst);
      } else {
        foreach (string d in Directory.GetDirectories(dst)) {
          Directory.Delete(d, true);
        }
        foreach (string f in Directory.GetFiles(dst)) {
          File.Delete(f);
        }
      }

      foreach (string folder in Directory.GetDirectories(src)) {
        copyDirectory(folder, Path.Combine(dst, Path.GetFileName(folder)));
      }

      foreach (string file in Directory.GetFiles(src)) {
        File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
      }
    }

    // helper method: does a request path map below the working folder
    private bool isUnderWorkingDir(string relpath) {
      // Both paths go through GetFullPath, so ".." segments are resolved before comparing. For
      // example, with tmpdir "C:\w" the root is "C:\w\", and "/a/../../x" resolves to "C:\x",
      // which fails the check. The second test accepts the working directory itself, whose full
      // path lacks the trailing separator.
      string root = Path.GetFullPath(tmpdir + "/");
      string full = Path.GetFullPath(tmpdir + relpath);
      return full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
          || (full + Path.DirectorySeparatorChar).Equals(root, StringComparison.OrdinalIgnoreCase);
    }

    protected override string mynameis() { return "COPY"; }
  }
}
