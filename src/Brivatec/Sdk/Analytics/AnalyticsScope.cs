namespace Brivatec.Sdk.Analytics {
  // Used to further group analytics events together via a user or system defined (but always unique) scope id.
  // Care should be given to keeping scopes focused and brief.
  public class AnalyticsScope : IAnalyticsScope {
    ulong _scopeId;
    bool _scopeEnded;

    public AnalyticsScope() { }

    /// <summary>
    /// 0 means no scope, so 0 can never serve as a scope id.
    /// </summary>
    bool HasScope => _scopeId != 0;

    void TryClearScope() {
      if (HasScope && _scopeEnded) {
        _scopeId = 0;
        _scopeEnded = false;
      }
    }

    public void AttachScope(IRecordable recordable, bool tryClearScope = false) {
      if (!HasScope) {
        return;
      }

      recordable.RecordField("scope_id", _scopeId);
      if (tryClearScope) {
        TryClearScope();
      }
    }

    /// <summary>
    /// Replaces any current scope. The ended flag is left as it is.
    /// </summary>
    public void StartScope(ulong scopeId) {
      _scopeId = scopeId;
    }

    /// <summary>
    /// This only marks the scope. It is still attached until an AttachScope call with tryClearScope
    /// clears it.
    /// </summary>
    public void EndScope() {
      if (HasScope) {
        _scopeEnded = true;
      }
    }
  }
}
