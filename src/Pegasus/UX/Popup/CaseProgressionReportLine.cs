/*
 * Shows one report text in either an "old" or a "new" label and can play a typewriter reveal on
 * the new label. The reveal plays only when the case's last line differs from the one stored in
 * PlayerPrefs for that case. Each line therefore animates once, until a later line replaces it.
 */
using System;
using Pegasus.UX.Effects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class CaseProgressionReportLine : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _oldLineLabel;

        [SerializeField]
        private TextMeshProUGUI _newLineLabel;

        public void UpdateVisuals(String text, bool newLine)
        {
            if (newLine)
            {
                _newLineLabel.text = text;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_newLineLabel.gameObject.transform as RectTransform);
            }
            else
            {
                _oldLineLabel.text = text;
                LayoutRebuilder.ForceRebuildLayoutImmediate(_oldLineLabel.gameObject.transform as RectTransform);
            }

            // Only the label that received the text stays visible.
            _oldLineLabel.gameObject.SetActive(!newLine);
            _newLineLabel.gameObject.SetActive(newLine);
        }

        public void TriggerTextApparitionAnimation(int caseId, string lastLineId)
        {
            // The key holds one id per case, so each newer last line overwrites the previous one.
            string caseSeenId = "Last_Seen_Text_Id_For_Case_" + caseId;

            if(PlayerPrefs.GetString(caseSeenId) != lastLineId)
            {
                // The line id is saved before the effect starts, so reopening the report later
                // shows the same line without animating it again.
                PlayerPrefs.SetString(caseSeenId, lastLineId);
                _newLineLabel.GetComponent<TextTypeWriterEffect>().StartEffect(true);
            }
        }
    }
}
