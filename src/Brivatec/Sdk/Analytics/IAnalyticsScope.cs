namespace Brivatec.Sdk.Analytics {
  /// <summary>
  /// Groups analytics records under a scope id between StartScope and EndScope.
  /// </summary>
  public interface IAnalyticsScope {
    void AttachScope(IRecordable recordable, bool tryClearScope = false);

    void StartScope(ulong scopeId);

    void EndScope();
  }
}
