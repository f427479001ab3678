namespace Brivatec.Sdk.Analytics {
  /// <summary>
  /// Collects analytics fields as text, one value per key.
  /// </summary>
  public interface IRecordable {
    void RecordField(string key, string value);

    void RecordField(string key, int value);

    void RecordField(string key, uint value);

    void RecordField(string key, short value);

    void RecordField(string key, ushort value);

    void RecordField(string key, long value);

    void RecordField(string key, ulong value);

    void RecordField(string key, float value);

    void RecordField(string key, double value);

    void RecordField(string key, bool value);

    void RecordField(string key, System.Guid value);

    void RecordField(string key, object value);
  }
}
