/*
 * Answers WebDAV OPTIONS with a DAV class "1,2" header and an Allow header built from every key in
 * TelraRaHandler.verbs, returning 200.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace telrara {
  
  public class Options : DavVerb {
    protected override int handleRequest (
        string uri, string rpath, Stream body,
        Stream response, ref string contentType,
        ref Encoding enc) {
      extraHeaders.Add("DAV", "1,2");
      List<string> verblist = new List<string>();
      foreach (String v in TelraRaHandler.verbs.Keys) {
        verblist.Add(v);
      }
      // The keys are joined with ", ", for example "COPY, MKCOL, OPTIONS".
      extraHeaders.Add("Allow", String.Join(", ", verblist.ToArray()));
      return 200;
    }

    protected override string mynameis() { return "OPTIONS"; }
  }
}
