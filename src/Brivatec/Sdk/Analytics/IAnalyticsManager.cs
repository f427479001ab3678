namespace Brivatec.Sdk.Analytics {
  /// <summary>
  /// What a command sees of analytics: Analytics takes the command's own fields.
  /// </summary>
  public interface IAnalyticsManager {
    IRecordable Analytics { get; }

    IAnalyticsScope Scope { get; }

    bool TrackAnalytics { get; set; }

    void RecordCommandInfo(string commandType);

    void RecordCommandFailure(string message);

    void SendEvents();

    void RegisterAnalyzable(IAnalyzable analyzable, IRecordable recordable = null);
  }
}
