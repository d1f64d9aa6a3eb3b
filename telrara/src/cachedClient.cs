/*
 * Holds a Vault ClientInstance together with when it was last used and last refreshed.
 */
using System;

using VaultClientOperationsLib;

namespace telrara {
  public class cachedClient {

    public ClientInstance _client;
    public DateTime lastUsed;
    public DateTime lastRefresh;

  }
}
