using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;

namespace telrara {
  /// <summary>
  /// The HTTP handler of the site: each request goes to a new instance of the verb its method
  /// names; a method with no verb answers 501. The server ("host:port") and the repository come
  /// from the settings telraraVaultServer and telraraRepository.
  /// </summary>
  public class TelraRaHandler : IHttpHandler {
    public static Dictionary<string, Type> verbs = new Dictionary<string, Type> {
      { "OPTIONS", typeof(Options) },
      { "PROPFIND", typeof(Propfind) },
      { "MKCOL", typeof(Mkcol) },
      { "COPY", typeof(Copy) },
      { "MOVE", typeof(Move) },
    };

    static TelraRaHandler() {
      AppSettingsReader settings = new AppSettingsReader();
      TelraRaConfig.VaultServer = (string)settings.GetValue("telraraVaultServer", typeof(string));
      TelraRaConfig.Repository = (string)settings.GetValue("telraraRepository", typeof(string));
    }

    public bool IsReusable {
      get { return true; }
    }

    public void ProcessRequest(HttpContext context) {
      Type verb;
      if (!verbs.TryGetValue(context.Request.HttpMethod.ToUpperInvariant(), out verb)) {
        context.Response.StatusCode = 501;
        return;
      }
      ((DavVerb)Activator.CreateInstance(verb)).process(context);
    }
  }
}
