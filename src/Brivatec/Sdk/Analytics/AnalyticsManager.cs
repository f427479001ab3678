/*
 * Collects per-command analytics into a single "model_event". Command-level fields go into the
 * shared Recordable. Objects registered through RegisterAnalyzable wait in temp and are merged
 * into the long-lived inspectables set when SendEvents runs. RecordCommandInfo sets the command
 * name and turns tracking back on. SendEvents then stamps the scope id, gathers the command fields
 * and each inspectable's records grouped by parent name, and hands the event to the analytic
 * service. Context must be assigned before SendEvents, since command time, logging and the service
 * all come through it.
 */
using System;
using System.Collections.Generic;

namespace Brivatec.Sdk.Analytics {
  public sealed class AnalyticsManager : IAnalyticsManager {
    private readonly AnalyticsScope scope = new AnalyticsScope();

    /// <summary>
    /// Registrations waiting for the next GetModelAnalytics call, which empties this list after
    /// merging it.
    /// </summary>
    private readonly List<AnalyzableContainer> temp = new List<AnalyzableContainer>();
    /// <summary>
    /// Lasts across commands, so each analyzable keeps its saved copy and reports only changes
    /// after its first snapshot; entries that throw while collecting are dropped.
    /// </summary>
    private readonly HashSet<IEmitsRecords> inspectables = new HashSet<IEmitsRecords>();

    internal readonly Recordable Recordable = new Recordable();

    public ModelCommandContext Context;

    public AnalyticsManager() {
      TrackAnalytics = true;
    }

    public IAnalyticsScope Scope {
      get { return scope; }
    }

    public IRecordable Analytics {
      get { return Recordable; }
    }

    public bool TrackAnalytics { get; set; }

    Recordable GetCommandRecordable() {
      scope.AttachScope(Recordable, true);

      Recordable.RecordField("command_type", Recordable.ParentName);
      Recordable.RecordField("command_time", Context.Time);
      return Recordable;
    }

    Dictionary<string, List<Dictionary<string, string>>> GetModelAnalytics() {
      foreach (var container in temp) {
        var inspectable = container.Analyzable.GetAnalyticsView();
        // If the recordable is not null, has records, and is in the inspectables hashset, record the properties.
        if (container.Properties != null && container.Properties.HasRecords && inspectables.Contains(inspectable)) {
          // Find the matching entry in the inspectables hashset.
          foreach (var entry in inspectables) {
            // Contains only proves that an equal entry exists; this loop finds that stored
            // instance so the properties land on the object holding the saved state, not on the
            // fresh view.
            if (entry.Equals(inspectable)) {
              entry.RecordProperties(container.Properties);
              break;
            }
          }
        } else {
          // RecordProperties ignores null properties, and Add does nothing when an equal entry is
          // already stored, so in that case the fresh view is discarded.
          inspectable.RecordProperties(container.Properties);
          inspectables.Add(inspectable);
        }
      }

      temp.Clear();

      var invalidSnapshots = new HashSet<IEmitsRecords>();
      var groupedRecordables = new Dictionary<string, List<Dictionary<string, string>>>();
      foreach (var inspectable in inspectables) {
        try {
          var recordable = inspectable.GetRecordable();
          if (!recordable.HasRecords) {
            continue;
          }

          scope.AttachScope(recordable);

          // Records are grouped by ParentName, so several objects of the same type become a list
          // under one key; PopRecords empties each recordable for the next command.
          List<Dictionary<string, string>> records;
          if (!groupedRecordables.TryGetValue(recordable.ParentName, out records)) {
            records = new List<Dictionary<string, string>>();
            groupedRecordables.Add(recordable.ParentName, records);
          }

          records.Add(recordable.PopRecords());
        }
        catch (Exception ex) {
          // Removal waits until after the loop because the HashSet is still being enumerated here.
          invalidSnapshots.Add(inspectable);
          Context.BrivatecContext.LoggingService.Warn(() =>
            $"Error in collecting model snapshots of command {Recordable.ParentName}, " +
            $"message: {ex.Message}, stack: {ex.StackTrace}");
        }
      }

      foreach (var inspectable in invalidSnapshots) {
        inspectables.Remove(inspectable);
      }

      return groupedRecordables;
    }

    public void RecordCommandInfo(string commandType) {
      Recordable.ParentName = commandType;
      TrackAnalytics = true;
    }

    public void RecordCommandFailure(string message) {
      Recordable.RecordField(FieldNames.CommandFailedMessage, message);
    }

    public void SendEvents() {
      if (!TrackAnalytics) {
        return;
      }

      scope.AttachScope(Recordable, true);

      var analyticsEvent = new AnalyticsEvent {
        EventType = "model_event",
        Properties = GetCommandRecordable().PopRecords(),
        Treemap = GetModelAnalytics()
      };

      Context.BrivatecContext.AnalyticService.SendEvent(analyticsEvent);
    }

    public void RegisterAnalyzable(IAnalyzable analyzable, IRecordable recordable = null) {
      // The as cast yields null for any IRecordable that is not a Recordable, so those properties
      // are skipped later.
      temp.Add(new AnalyzableContainer { Analyzable = analyzable, Properties = recordable as Recordable });
    }

    static class FieldNames {
      public const string CommandFailedMessage = "command_failed_message";
    }
  }
}
