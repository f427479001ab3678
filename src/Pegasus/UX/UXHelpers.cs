using System;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using Pegasus.Model.Character;
using UnityEngine;

namespace Pegasus.UX
{
    /// <summary>
    /// Small helpers shared by the screens: activation that skips unchanged objects, time spans as
    /// text and memory effect descriptions.
    /// </summary>
    public static class UXHelpers
    {
        /// <summary>
        /// Changes the active state only when it differs, so OnEnable/OnDisable do not run for
        /// nothing. A missing object is ignored.
        /// </summary>
        public static void GameObjectSetActive(GameObject gameObject, bool active)
        {
            if (gameObject != null && gameObject.activeSelf != active)
            {
                gameObject.SetActive(active);
            }
        }

        public static void GameObjectSetActive(Component component, bool active)
        {
            if (component != null)
            {
                GameObjectSetActive(component.gameObject, active);
            }
        }

        /// <summary>
        /// A duration in milliseconds as its two largest units, e.g. "2d 05h", "1h 07m", "4m 09s"
        /// or "12s". Zero or less gives an empty string.
        /// </summary>
        public static string FormatTime(long milliseconds)
        {
            if (milliseconds <= 0)
            {
                return string.Empty;
            }

            TimeSpan time = TimeSpan.FromMilliseconds(milliseconds);
            if (time.TotalDays >= 1)
            {
                return string.Format("{0}d {1:00}h", (int)time.TotalDays, time.Hours);
            }
            if (time.TotalHours >= 1)
            {
                return string.Format("{0}h {1:00}m", time.Hours, time.Minutes);
            }
            if (time.TotalMinutes >= 1)
            {
                return string.Format("{0}m {1:00}s", time.Minutes, time.Seconds);
            }
            return string.Format("{0}s", time.Seconds);
        }

        /// <summary>
        /// How long ago a chat entry was made, in its largest whole unit: "now" under a minute,
        /// then e.g. "5m ago", "3h ago", "2d ago".
        /// </summary>
        public static string DateTimeAgoChat(TimeSpan timeAgo)
        {
            if (timeAgo.TotalMinutes < 1)
            {
                return "now";
            }
            if (timeAgo.TotalHours < 1)
            {
                return string.Format("{0}m ago", (int)timeAgo.TotalMinutes);
            }
            if (timeAgo.TotalDays < 1)
            {
                return string.Format("{0}h ago", (int)timeAgo.TotalHours);
            }
            return string.Format("{0}d ago", (int)timeAgo.TotalDays);
        }

        /// <summary>
        /// One line per stat the memory changes, e.g. "+15% Attack". With upgraded set, the lines
        /// show the memory one level higher.
        /// </summary>
        public static string GetMemoryDescription(MemoryModel memory, bool upgraded)
        {
            MemoryModel shown = memory;
            if (upgraded)
            {
                shown = new MemoryModel
                {
                    Id = memory.Id,
                    Level = memory.Level + 1,
                    Rarity = memory.Rarity,
                    Slot = memory.Slot,
                    MilestoneStatIds = memory.MilestoneStatIds
                };
            }

            StatList stats = shown.GetMemoryStats(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager, true);
            List<string> lines = new List<string>();
            for (int i = 0; i < stats.Entries.Count; i++)
            {
                lines.Add(Localization.Instance.GetStatEntry(stats.Entries[i]));
            }

            return string.Join("\n", lines);
        }
    }
}
