namespace Brivatec.Sdk.Analytics {
  /// <summary>
  /// A model that reports its state to analytics through the view it hands out.
  /// </summary>
  public interface IAnalyzable {
    IEmitsRecords GetAnalyticsView();
  }
}
