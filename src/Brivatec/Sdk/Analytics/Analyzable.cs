/*
 * Tracks one object for analytics by comparing it with a copy taken at its last report. The first
 * GetRecordable call records a full snapshot, later calls record only changes, and each recording
 * call refreshes the copy and clears the hard-record flag. Equality and hashing combine the
 * concrete wrapper type with subclass logic, so a HashSet can find an existing tracker for the
 * same object.
 */
using System;
using System.Collections.Generic;

namespace Brivatec.Sdk.Analytics {
  public class AnalyzableContainer {
    public IAnalyzable Analyzable;
    public Recordable Properties;
  }

  // All subclasses of this class must implement equality and hash key generation. Consider empty and rule it out as
  // an analyzable object.
  public abstract class Analyzable<T> : IEmitsRecords where T : IAnalyzable {
    protected T actual;
    protected T copy;
    protected bool _hardRecord;

    protected abstract T GetCopy(T o);

    protected abstract void RecordSnapshot();
    protected abstract void RecordChange();

    protected abstract bool HasObject(T obj);

    protected abstract int HashCode();

    protected Recordable recordable = new Recordable();

    protected Analyzable(T o) {
      // Default values are rejected, so actual is never null for reference types.
      if (EqualityComparer<T>.Default.Equals(o, default(T))) {
        throw new ArgumentException("Cannot instantiate with a default value.");
      }

      actual = o;
      copy = GetCopy(actual);
      _hardRecord = true;
    }

    public bool HardRecord {
      get { return _hardRecord; }
      set { _hardRecord = value; }
    }

    public void RecordProperties(Recordable properties) {
      recordable.RecordFields(properties);
    }

    void SaveState() {
      copy = GetCopy(actual);
      recordable.ParentName = actual.GetType().Name;
      _hardRecord = false;
    }

    public Recordable GetRecordable() {
      if (DoRecord(actual)) {
        if (_hardRecord) {
          RecordSnapshot();
        } else {
          RecordChange();
        }

        // SaveState runs only when DoRecord allows it, so a skipped object keeps comparing against
        // its older copy.
        SaveState();
      }

      return recordable;
    }

    public override int GetHashCode() {
      // https://stackoverflow.com/questions/8094867/good-gethashcode-override-for-list-of-foo-objects-respecting-the-order
      unchecked {
        var hash = 17;
        // Mixing in GetType keeps two wrapper types over equal objects from colliding.
        hash = hash * 23 + GetType().GetHashCode();
        return hash * 23 + HashCode();
      }
    }

    public override bool Equals(object obj) {
      // If the other object is null OR the derived types are not equal, return false.
      if (obj == null || GetType() != obj.GetType()) {
        return false;
      }

      var other = (Analyzable<T>) obj;
      return HasObject(other.actual);
    }

    protected virtual bool DoRecord(T o) {
      return true;
    }
  }
}
