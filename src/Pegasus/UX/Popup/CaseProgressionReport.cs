/*
 * Fills a scrolling case report with one line object per text: the case file description first,
 * then each localized report entry, with only the final line drawn in the "new" style. Show
 * rebuilds the whole list on every call by clearing the previous lines, and can start the last
 * line's reveal animation. It then forces layout and scrolls to the end. The lines list records
 * every spawned line so that Clear can destroy them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pegasus.Model.Missions;
using UnityEngine.UI;
using Pegasus.UX.Effects;

namespace Pegasus.UX.Popup
{
    public class CaseProgressionReport : MonoBehaviour
    {
        [SerializeField]
        ScrollRect               _scrollRect;

        [SerializeField]
        GameObject                  _reportContainer;

        [SerializeField]
        GameObject                  _reportLinePrefab;

        /// <summary>
        /// Every line spawned by AddLine, in display order; Clear empties it.
        /// </summary>
        readonly List<CaseProgressionReportLine>  _reportLines        = new List<CaseProgressionReportLine>();

        public void Show(CaseProgressionModel caseToShow, bool showLastLineAnimation)
        {
            Clear();

            // Falls back to the case id as text when the report has no entries, so the animation
            // still gets a key.
            string lastLineId = string.Empty + caseToShow.CaseId;

            // The description counts as the new line only when there are no report entries;
            // otherwise it is an old line.
            CaseProgressionReportLine lastLine = AddLine(Localization.Instance.GetCaseFileDescription(caseToShow.CaseId) + "\n\n", caseToShow.Report.Count == 0);

            // Stops one short of the end, because the last entry is added separately as the new
            // line. For example, with 3 entries, entries 0 and 1 are added here and entry 2 is
            // added below.
            for (int i = 0; i < caseToShow.Report.Count - 1; i++)
            {
                AddLine(Localization.Instance.GetText(caseToShow.Report[i]) + "\n\n", false);
            }

            if (caseToShow.Report.Count > 0)
            {
                lastLineId = caseToShow.Report[caseToShow.Report.Count - 1];
                lastLine   = AddLine(Localization.Instance.GetText(lastLineId) + "\n\n", true);
            }


            if (showLastLineAnimation && lastLine != null)
            {
                lastLine.TriggerTextApparitionAnimation(caseToShow.CaseId, lastLineId);
            }

            // The layouts are rebuilt now, so the scroll content has its final height before the
            // scroll position is set.
            LayoutRebuilder.ForceRebuildLayoutImmediate(lastLine.transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollRect.transform as RectTransform);

            // In a Unity ScrollRect, a vertical normalized position of 0 is the bottom, so the
            // newest line is in view.
            _scrollRect.verticalNormalizedPosition = 0.0f;
        }

        /// <summary>
        /// Spawns a line from the prefab under the container, sets its text and style, and records
        /// it for Clear.
        /// </summary>
        private CaseProgressionReportLine AddLine(string line, bool isNewLine)
        {
            var        lineClone    = UnityEngine.Object.Instantiate(_reportLinePrefab, _reportContainer.transform);
            var        lineItem     = lineClone.GetComponent<CaseProgressionReportLine>();
            lineItem.UpdateVisuals(line, isNewLine);

            _reportLines.Add(lineItem);

            return lineItem;
        }


        public void Clear()
        {
            for (var i = 0; i < _reportLines.Count; i++)
            {
                // Unity objects that were already destroyed compare equal to null, so this check
                // skips them.
                if (_reportLines[i].gameObject != null)
                {
                    UnityEngine.Object.Destroy(_reportLines[i].gameObject);
                }
            }

            _reportLines.Clear();
        }
    }
}
