/*
 * Holds process-wide settings in static members. The Vault server (default "localhost") and
 * repository are settable, and the Vault service URL and leader path are derived from them. The
 * working directory is chosen once from the app settings or fallbacks and then cached. The log
 * path and the logging flag are read from app settings on each access.
 */
using System;
using System.Configuration;
using System.IO;

namespace telrara {
  public class TelraRaConfig {
    private static AppSettingsReader settings = new AppSettingsReader();

    private static string vaultserver = "localhost";
    private static string vaultrepo = "";

    public static string VaultServer {
      get { return vaultserver; }
      set { vaultserver = value; }
    }

    public static string VaultURL {
      get {
        return string.Format("http://{0}/VaultService", VaultServer);
      }
    }

    public static string VaultLeader {
      get {
        // For server "vault01" and repository "Main" this yields "/vault01/Main".
        return string.Format("/{0}/{1}", VaultServer, Repository);
      }
    }

    public static string Repository {
      get { return vaultrepo; }
      set { vaultrepo = value; }
    }

    /// <summary>
    /// A directory counts as usable only if a randomly named file can be created and written in it.
    /// The probe file is always removed in finally, and every exception is swallowed, leaving the
    /// result false.
    /// </summary>
    private static bool isUseable(string strDir) {
      bool fUseable = false;

      if (!String.IsNullOrEmpty(strDir) && Directory.Exists(strDir)) {
        string strTestFilePath = Path.Combine(strDir, Path.GetRandomFileName());

        try {
          using (FileStream fs = new FileStream(strTestFilePath,
                                                FileMode.CreateNew,
                                                FileAccess.Write)) {
            fs.WriteByte((byte)1);
            fUseable = true;
          }
        } catch {
          // nop
        } finally {
          try {
            if (File.Exists(strTestFilePath)) {
              File.Delete(strTestFilePath);
            }
          } catch {
            // nop
          }
        }
      }

      return fUseable;
    }

    private static string workingdir = null;

    public static string DavWorkingPath {
      get {

        // The choice is made on first access and cached. The configured telraraWorkingDirectory is
        // tried first, then %SYSTEMROOT%\Temp\<user name>, created if missing, and finally
        // Path.GetTempPath(). If the per-user folder cannot be created, the probe at the next
        // check fails and the system temp path is used instead.
        if (workingdir == null) {
          string tmpdir = (string)settings.GetValue("telraraWorkingDirectory", typeof(string));
          if (!isUseable(tmpdir)) {
            tmpdir = Environment.ExpandEnvironmentVariables("%SYSTEMROOT%\\Temp");
            if (isUseable(tmpdir)) {
              tmpdir = tmpdir + "\\" + Environment.UserName;
              if (!Directory.Exists(tmpdir)) {
                try {
                  Directory.CreateDirectory(tmpdir);
                } catch {
                }
              }
            }
          }

          if (!isUseable(tmpdir)) {
            tmpdir = Path.GetTempPath();
          }

          workingdir = Path.GetFullPath(tmpdir);
        }

        return workingdir;
      }
    }

    public static string VaultLogPath {
      get {
        string s = (string)settings.GetValue(
            "vaultLogPath", typeof(string));
        // A null setting becomes "", and the result is trimmed, so a missing value and a blank one
        // look the same.
        if (s == null) {
          s = "";
        }
        return s.Trim();
      }
    }

    public static bool Logging {
      get {
        // Any failure to read or cast the setting turns logging off.
        try {
          bool l = (bool)settings.GetValue(
              "telraraLogEnabled", typeof(bool));
          return l;
        } catch {
          return false;
        }
      }
    }
  }

}
