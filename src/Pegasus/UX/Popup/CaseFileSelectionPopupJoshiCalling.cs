using System;
using System.Collections;
using System.Collections.Generic;
using Pegasus.Model.Missions;
using QuareTor.Sdk.Core;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Pegasus.Model;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// Plays a radio call as a sequence of dialogue lines. Init turns the radio on, clears earlier
    /// lines and picks a narrative id: the first battle's brief for GotFullIntel, or the mission
    /// ending for CaseCompleted. It then collects every narrative entry with that id and ends the
    /// call at once if none is found. ShowFirstLineOfCall adds the first line and starts the
    /// delayed tap-to-continue prompt. Each OnClick finishes the line animations, then either
    /// appends the next line or ends the call. TriggerCallOver acts only once no entry is left
    /// after the current one; it disables the button, turns the radio off and runs the callback.
    /// </summary>
    public class CaseFileSelectionPopupJoshiCalling : MonoBehaviour
    {
        public enum JoshiCallType
        {
            GotFullIntel,
            CaseCompleted
        }
        [SerializeField] private ScrollRect _dialogueScrollRect;
        [SerializeField] private GameObject _dialogueContainer;
        [SerializeField] private GameObject _dialogueLinePrefab;
        [SerializeField] private GameObject _tapToContinueContainer;
        [SerializeField] private float _timeBeforeShowingTapToContinueInSeconds;
        [SerializeField] private ButtonAnalytics _continueButton;
        [SerializeField] private GameObject _backgroundFullScreen;
        [SerializeField] private RadiocallHelper _radiocall;
        /// <summary>
        /// Index into _narrativeDefinitions of the line shown last.
        /// </summary>
        private int _narrativeIndex;
        private List<Narrative> _narrativeDefinitions;
        private Action _onCallOverCallback;
        private readonly List<JoshiCallingLine> _dialogueLines = new List<JoshiCallingLine>();

        public bool HasMoreNarrative
        {
            get
            {
                // True while an entry follows the current one; with 3 entries it is true at index
                // 0 and 1 and false at 2. A null or empty list gives false.
                return _narrativeDefinitions != null && _narrativeIndex < _narrativeDefinitions.Count - 1;
            }
        }

        public void Init(CaseProgressionModel currentCase, JoshiCallType callType, Action onCallOverCallback = null)
        {
            _radiocall.SetOn(true);
            _onCallOverCallback = onCallOverCallback;
            Clear();
            _narrativeIndex = 0;
            _narrativeDefinitions = null;
            _tapToContinueContainer.SetActive(false);
            _continueButton.interactable = true;
            // Stays 0 when the mission lookup returns null, and in that case entries with id 0 are
            // searched.
            int narrativeId = 0;
            if (callType == JoshiCallType.GotFullIntel)
            {
                // Only the first battle's brief id is used, so a non-null list must hold at least
                // one element.
                List<StoryBattles> missionBattlesDefinition = currentCase.GetCurrentMission
                    (GameManager.Instance.Pipeline.ContentManager);
                if (missionBattlesDefinition != null)
                    narrativeId = missionBattlesDefinition[0].NarrativeBriefID;
            }
            else if (callType == JoshiCallType.CaseCompleted)
            {
                StoryMissions missionDefinition = currentCase.GetCurrentMissionDefinition
                    (GameManager.Instance.Pipeline.ContentManager);
                if (missionDefinition != null)
                    narrativeId = missionDefinition.EndingNarrativeID;
            }
            // Every entry whose NarrativeId matches becomes one line of the call, in the order
            // FindAll returns them.
            _narrativeDefinitions = GameManager.Instance.Pipeline.ContentManager.GetContent<NarrativeList>
                ("BinaryGed/NarrativeList").FindAll(n => n.NarrativeId == narrativeId);

            // With no entries HasMoreNarrative is false, so TriggerCallOver goes through: the
            // button is disabled, the radio switched off and the callback run.
            if (_narrativeDefinitions.Count < 1)
            {
                Debug.LogError("CaseFileSelectionPopupJoshiCalling: No narrative definition found for narrative id: " + narrativeId);
                TriggerCallOver();
            }
        }

        public void ShowFirstLineOfCall()
        {
            UpdateVisuals();
            StartCoroutine(ShowTapToContinueIfNeeded());
        }

        public void UpdateVisuals()
        {
            if (_narrativeDefinitions != null && _narrativeIndex < _narrativeDefinitions.Count)
            {
                // Earlier lines are marked old before the new one is added, so only the newest
                // line looks current.
                SetAllLinesAsOld();
                Narrative definition = _narrativeDefinitions[_narrativeIndex];
                // The speaker flag comes from an exact, case-sensitive comparison of the displayed
                // character name.
                bool isTalkingHiraga = definition.DisplayedCharacterName == "Hiraga";
                AddLine(
                    Localization.Instance.GetText(definition.NarrativeLoc) + "\n\n",
                    isTalkingHiraga
                );
            }
        }

        private JoshiCallingLine AddLine(string line, bool isHiragaTalking)
        {
            GameObject newLine = Instantiate(_dialogueLinePrefab, _dialogueContainer.transform);
            JoshiCallingLine lineItem = newLine.GetComponent<JoshiCallingLine>();
            lineItem.UpdateVisuals(line, isHiragaTalking);
            _dialogueLines.Add(lineItem);
            // The line and then the container are rebuilt so their sizes are current before the
            // scroll is set; a vertical normalized position of 0 is the bottom, where the new line
            // sits.
            LayoutRebuilder.ForceRebuildLayoutImmediate(lineItem.transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogueContainer.transform as RectTransform);
            _dialogueScrollRect.verticalNormalizedPosition = 0;
            return lineItem;
        }

        private void SetAllLinesAsOld()
        {
            for (int i = 0; i < _dialogueLines.Count; ++i)
            {
                if (_dialogueLines[i].gameObject != null)
                    _dialogueLines[i].SetAsOldLine();
            }
        }

        public void Clear()
        {
            for (int i = 0; i < _dialogueLines.Count; ++i)
            {
                if (_dialogueLines[i].gameObject != null)
                    Destroy(_dialogueLines[i].gameObject);
            }
            _dialogueLines.Clear();
        }

        private IEnumerator ShowTapToContinueIfNeeded()
        {
            // The prompt appears only after the inspector-set delay.
            yield return new WaitForSeconds(_timeBeforeShowingTapToContinueInSeconds);
            _tapToContinueContainer.SetActive(true);
        }

        public void OnClick()
        {
            _tapToContinueContainer.SetActive(false);
            StopCoroutine(ShowTapToContinueIfNeeded());

            // Lines still animating are finished before anything is added, including lines already
            // marked old.
            for (int i = 0; i < _dialogueLines.Count; ++i)
            {
                _dialogueLines[i].SkipAnimation();
            }

            if (HasMoreNarrative)
            {
                _narrativeIndex++;
                UpdateVisuals();
                StartCoroutine(ShowTapToContinueIfNeeded());
            }
            else
            {
                TriggerCallOver();
            }
        }

        public void TriggerCallOver()
        {
            // Calls made while entries remain do nothing; OnClick reaches this at the last entry,
            // and Init reaches it when nothing was found.
            if (!HasMoreNarrative)
            {
                _continueButton.interactable = false;
                StopCoroutine(ShowTapToContinueIfNeeded());
                _radiocall.SetOn(false);
                if (_onCallOverCallback != null)
                    _onCallOverCallback();
            }
        }
    }
}
