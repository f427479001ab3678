namespace Brivatec.Sdk.Analytics {
  /// <summary>
  /// An analytics view of one object: takes extra fields and gives back its records.
  /// </summary>
  public interface IEmitsRecords {
    void RecordProperties(Recordable properties);

    Recordable GetRecordable();
  }
}
