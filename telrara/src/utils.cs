using System;

namespace telrara {
  public static class utils {
    /// <summary>
    /// The path with each of its names escaped for an href ("/a b/c" gives "/a%20b/c").
    /// </summary>
    public static string escapeHref(string path) {
      string[] names = path.Split('/');
      for (int i = 0; i < names.Length; i++) {
        names[i] = Uri.EscapeDataString(names[i]);
      }
      return string.Join("/", names);
    }
  }
}
