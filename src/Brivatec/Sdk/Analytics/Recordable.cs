/*
 * Collects analytics fields as string key-value pairs, converting every value with ToString.
 * PopRecords hands them out and swaps in a fresh dictionary, so each batch is sent once. The
 * extension helpers write a field only when a value has changed: RecordChange stores the new
 * value, and RecordDelta stores the difference under a key ending in _delta.
 */
using System.Collections.Generic;

namespace Brivatec.Sdk.Analytics {
  public static class RecordableExtensions {
    public static void RecordChange<T>(this Recordable recordable, string key, T oldValue, T newValue) where T : System.IComparable {
      // Nothing is written when the new value is the type's default (null, 0, false), so a change
      // back to zero or null is not recorded; for example, old 5 and new 0 is skipped.
      if (EqualityComparer<T>.Default.Equals(newValue, default(T)) || newValue.Equals(oldValue)) {
        return;
      }

      recordable.RecordField(key, newValue);
    }

    public static void RecordDelta(this Recordable recordable, string key, int oldValue, int newValue) {
      if (oldValue == newValue) {
        return;
      }

      // Example: key "gold", old 10 and new 25 records "gold_delta" as "15".
      recordable.RecordField(KeyHelpers.GetDeltaKey(key), newValue - oldValue);
    }

    public static void RecordDelta(this Recordable recordable, string key, double oldValue, double newValue) {
      if(oldValue == newValue) {
        return;
      }

      recordable.RecordField(KeyHelpers.GetDeltaKey(key), newValue - oldValue);
    }

    public static void RecordDelta(this Recordable recordable, string key, float oldValue, float newValue) {
      if (oldValue == newValue) {
        return;
      }

      recordable.RecordField(KeyHelpers.GetDeltaKey(key), newValue - oldValue);
    }

    public static void RecordDelta(this Recordable recordable, string key, long oldValue, long newValue) {
      if (oldValue == newValue) {
        return;
      }

      recordable.RecordField(KeyHelpers.GetDeltaKey(key), newValue - oldValue);
    }

    static class KeyHelpers {
      const string deltaSuffix = "_delta";

      public static string GetDeltaKey(string key) {
        return key + deltaSuffix;
      }
    }
  }

  public class Recordable : IRecordable {
    Dictionary<string, string> _fields = new Dictionary<string, string>();

    public Recordable() { }

    public string ParentName { get; set; }

    public bool HasRecords => _fields.Count > 0;

    public void RecordField(string key, string value) {
      // Assigning through the indexer means a repeated key overwrites the earlier value instead of
      // throwing.
      _fields[key] = value;
    }

    public void RecordField(string key, int value) {
      RecordField(key, value.ToString());
    }

    public void RecordField(string key, uint value) {
      RecordField(key, value.ToString());
    }

    public void RecordField(string key, short value) {
      RecordField(key, value.ToString());
    }

    public void RecordField(string key, ushort value) {
      RecordField(key, value.ToString());
    }

    public void RecordField(string key, long value) {
      RecordField(key, value.ToString());
    }

    public void RecordField(string key, ulong value) {
      RecordField(key, value.ToString());
    }

    public void RecordField(string key, float value) {
      // ToString uses the current culture, so the decimal separator can differ between machines.
      RecordField(key, value.ToString());
    }

    public void RecordField(string key, double value) {
      RecordField(key, value.ToString());
    }

    public void RecordField(string key, bool value) {
      RecordField(key, value.ToString());
    }

    public void RecordField(string key, System.Guid value) {
      RecordField(key, value.ToString());
    }

    // This is risky... Not all objects will have a string value.
    public void RecordField(string key, object value) {
      RecordField(key, value.ToString());
    }

    public void RecordFields(Recordable other) {
      if (other == null) {
        return;
      }

      // Fields from other overwrite same-named fields here, and other is left unchanged.
      foreach (var entry in other._fields) {
        RecordField(entry.Key, entry.Value);
      }
    }

    public virtual Dictionary<string, string> PopRecords() {
      // The old dictionary is handed to the caller rather than copied, so later records never
      // reach it.
      var fields = _fields;
      _fields = new Dictionary<string, string>();
      return fields;
    }
  }
}
