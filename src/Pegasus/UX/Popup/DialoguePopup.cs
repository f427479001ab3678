/*
 * Plays a scripted conversation as a popup. Init loads every narrative entry with the given id,
 * sets up the backdrop and shows the entry at the starting phase; each OnClicked call then
 * advances one entry. A plain entry writes localized text and loads its speaker model into a side
 * slot. An entry with a positive Choice turns itself and every later entry into choice buttons and
 * blocks clicks until TurnToPage loads another narrative. Speaker models are loaded once per popup
 * and reused, and the dialogue camera effects applied on open are restored on close or
 * destruction.
 */
using Pegasus.Core;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.Story;
using Pegasus.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class DialoguePopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _dialogueText;
        [SerializeField] private GameObject[] _characterRoots;
        [SerializeField] private GameObject _displayItemRoot;
        [SerializeField] private GameObject _translucentBackground;
        [SerializeField] private GameObject _opaqueBackground;

        private UnityAction<bool> _callback;
        private int _currentDialoguePhase;
        private List<Narrative> _narrativeDefinitions;
        [SerializeField] private GameObject _narrativeChoicePrefab;
        [SerializeField] private Transform _narrativeChoiceRoot;
        private bool _allowContinuing;
        private bool _retirement;
        private UnityAction _dialogDoneCallback;

        /// <summary>
        /// Holds the models already instantiated for this popup, keyed by character id. They are
        /// hidden rather than destroyed, so a returning speaker is reactivated instead of loaded
        /// again.
        /// </summary>
        private Dictionary<string, CharacterAnimation> _characterCache = new Dictionary<string, CharacterAnimation>();
        private CharacterAnimation _character;
        /// <summary>
        /// True while a CharacterLoader request is in flight. InstantiateCharacter waits on it, so
        /// only one load runs at a time.
        /// </summary>
        private bool _loading;

        public void Init(
            int narrativeId,
            UnityAction dialogDoneCallback = null,
            int currentDialoguePhase = 0,
            bool clearCharacters = true,
            bool retirement = false,
            bool shouldDarkenBackground = false,
            float backgroundOpacity = 0.0f)
        {
            // Restores the camera overrides if the popup is destroyed without going through
            // OnClose.
            Destroyed += OnDestroyed;
            _allowContinuing = true;
            _retirement = retirement;
            _dialogDoneCallback = dialogDoneCallback;

            if (shouldDarkenBackground)
            {
                _translucentBackground.SetActive(false);
                _opaqueBackground.SetActive(true);
            }
            else
            {
                _translucentBackground.SetActive(true);
                // Only the alpha is replaced, so the image keeps its colour. With the default
                // opacity of 0, the translucent layer is fully transparent.
                var color = _translucentBackground.GetComponent<Image>().color;
                color.a = backgroundOpacity;
                _translucentBackground.GetComponent<Image>().color = color;
                _opaqueBackground.SetActive(false);
            }
            if (clearCharacters)
                ClearCharacters();

            // Every entry that shares the id is kept in list order, and the list index is the
            // dialogue phase.
            _narrativeDefinitions = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager
                .GetContent<NarrativeList>("BinaryGed/NarrativeList")
                .FindAll(n => { return n.NarrativeId == narrativeId; });

            // An empty list is only logged. AdvanceDialog then finds phase 0 equal to the count of
            // 0 and ends the dialog at once.
            if (_narrativeDefinitions.Count < 1)
                Debug.LogError($"No narrative definition found for narrative id: {narrativeId}");

            _currentDialoguePhase = currentDialoguePhase;
            AdvanceDialog();

            // Removes any item left from an earlier use. The other Init overload adds its item
            // only after this returns, so the new item is not among the children removed here.
            ClearDisplayItem();
        }

        /// <summary>
        /// Does the same as the main Init, then shows a copy of itemToDisplay under the item root,
        /// on the Dialogue layer and turning slowly. backgroundOpacity is not passed, so an
        /// undarkened backdrop gets alpha 0.
        /// </summary>
        public void Init(
            int narrativeId,
            GameObject itemToDisplay,
            UnityAction dialogDoneCallback = null,
            int currentDialoguePhase = 0,
            bool clearCharacters = true,
            bool retirement = false,
            bool shouldDarkenBackground = false)
        {
            Init(narrativeId, dialogDoneCallback, currentDialoguePhase, clearCharacters, retirement, shouldDarkenBackground);

            var go = Instantiate(itemToDisplay, _displayItemRoot.transform);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            // Only the root object gets this layer; its children keep their own.
            go.layer = LayerMask.NameToLayer("Dialogue");
            var rotator = go.AddComponent<Rotator>();
            rotator.RotationSpeed = new Vector3(0, 10);
        }

        /// <summary>
        /// Replaces the current narrative with the entries whose id is turnToPage, removes the
        /// choice buttons and shows the first new entry.
        /// </summary>
        internal void TurnToPage(int turnToPage)
        {
            _narrativeDefinitions = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager
                .GetContent<NarrativeList>("BinaryGed/NarrativeList")
                .FindAll(n => { return n.NarrativeId == turnToPage; });

            if (_narrativeDefinitions.Count < 1)
                Debug.LogError($"No narrative definition found for narrative id: {turnToPage}");

            _currentDialoguePhase = 0;
            ClearChoices();
            // This must be reset before AdvanceDialog, which returns at once while choices are
            // showing.
            _allowContinuing = true;
            AdvanceDialog();
        }

        private void AdvanceDialog()
        {
            if (!_allowContinuing)
                return;

            // The phase counts the entries already shown, so reaching the count means the last
            // entry is on screen. Example: with 3 entries, calls show indices 0, 1 and 2, and the
            // fourth call ends the dialog.
            if (_currentDialoguePhase == _narrativeDefinitions.Count)
            {
                EndDialog();
                return;
            }

            var narrative = _narrativeDefinitions[_currentDialoguePhase];
            // A choice entry starts the choice block: it and all later entries become buttons. The
            // phase is not advanced, so nothing more happens until TurnToPage. In retirement mode
            // choices are skipped and the dialog ends instead.
            if (narrative.Choice > 0)
            {
                if (_retirement)
                {
                    EndDialog();
                    return;
                }
                for (var i = _currentDialoguePhase; i < _narrativeDefinitions.Count; i++)
                    ShowChoice(_narrativeDefinitions[i]);
                _allowContinuing = false;
                return;
            }

            // FontStyle 0 or below gives normal text with the speaker name. 1 gives italic text
            // with no name. Any other positive value, e.g. 2, gives italic text with the name
            // prefix.
            _dialogueText.fontStyle = narrative.FontStyle > 0 ? FontStyles.Italic : FontStyles.Normal;
            _dialogueText.text = string.Empty;

            if (narrative.FontStyle != 1)
                _dialogueText.text = narrative.DisplayedCharacterName + ":  ";
            _dialogueText.text += Localization.Instance.GetText(narrative.NarrativeLoc);

            // HideCharacter entries and retirement mode leave the current models as they are.
            // Otherwise the speaker loads asynchronously into the root at index Side, so the text
            // appears before the model.
            if (!(narrative.HideCharacter || _retirement))
                StartCoroutine(LoadCharacter(narrative.Side, 0f, narrative.CharacterId));
            _currentDialoguePhase++;
        }

        /// <summary>
        /// The done callback runs before the popup is closed. The models are then hidden but kept
        /// in the cache, and the display item is destroyed.
        /// </summary>
        private void EndDialog()
        {
            if (_dialogDoneCallback != null)
                _dialogDoneCallback.Invoke();

            SingletonMonoBehaviour<PopupManager>.Instance.Close<DialoguePopup>();
            ClearCharacters();
            DisableDisplayItem();
        }

        private void ClearCharacters()
        {
            for (var i = 0; i < _characterRoots.Length; i++)
                DisableCharacter(i);
        }

        private void ClearDisplayItem()
        {
            for (var i = 0; i < _displayItemRoot.transform.childCount; i++)
                Destroy(_displayItemRoot.transform.GetChild(i).gameObject);
        }

        /// <summary>
        /// Iterates from the last child down, so the indices stay valid while children are removed.
        /// </summary>
        private void ClearChoices()
        {
            for (var i = _narrativeChoiceRoot.childCount - 1; i >= 0; i--)
                Destroy(_narrativeChoiceRoot.GetChild(i).gameObject);
        }

        private void ShowChoice(Narrative narrative)
        {
            var go = Instantiate(_narrativeChoicePrefab, _narrativeChoiceRoot);
            var narrativeChoice = go.GetComponent<NarrativeChoice>();
            narrativeChoice.Init(narrative);
        }

        public void OnClicked()
        {
            AdvanceDialog();
        }

        /// <summary>
        /// Hides whatever is in the target slot and waits for InstantiateCharacter. It then
        /// reparents the cached model into that slot on the PopupCharacters layer, at the slot's
        /// origin, with scale 1 and the given Y rotation.
        /// </summary>
        IEnumerator LoadCharacter(int position, float rotation, string characterId)
        {
            DisableCharacter(position);
            // Cleared before this request starts loading, then set to this request's character.
            _character = null;

            yield return StartCoroutine(InstantiateCharacter(characterId));
            // Reading the cache by id gives this request's model even if another request has set
            // _character since.
            _character = _characterCache[characterId];

            _character.gameObject.ChangeAllLayersInGameObject(LayerMask.NameToLayer("PopupCharacters"));
            _character.transform.SetParent(_characterRoots[position].transform, true);
            _character.transform.localScale = Vector3.one;
            _character.transform.localPosition = Vector3.zero;
            _character.transform.localRotation = Quaternion.Euler(0, rotation, 0);
        }

        private IEnumerator InstantiateCharacter(string characterId)
        {
            // Because the wait comes before the cache check, a second request for the same id
            // finds the model the first request added.
            while (_loading)
                yield return null;

            Debug.Log(characterId);
            CharacterAnimation character = null;

            if (_characterCache.ContainsKey(characterId))
            {
                character = _characterCache[characterId];
                character.gameObject.SetActive(true);
            }
            else
            {
                GameObject prefab = null;
                _loading = true;
                SingletonMonoBehaviour<CharacterLoader>.Instance.LoadCharacter(
                    characterId.GetCharacterVisualId(),
                    go => { prefab = go; });
                // Polls once per frame until CharacterLoader's callback supplies the prefab.
                while (prefab == null)
                    yield return null;
                _loading = false;
                character = Instantiate(prefab.GetComponent<CharacterAnimation>());
                character.IsCombat = true;
                _characterCache.Add(characterId, character);
            }

            // Only the requested character is flagged as active in the dialogue. Every cached
            // model, the new one included, ends with IsCombat false.
            foreach (var KVP in _characterCache)
            {
                KVP.Value.IsActiveInDialogue = KVP.Key == characterId;
                KVP.Value.IsCombat = false;
            }

            _character = character;
        }

        /// <summary>
        /// Deactivates every child of the slot rather than destroying it, which keeps cached models
        /// reusable.
        /// </summary>
        private void DisableCharacter(int position)
        {
            for (var i = _characterRoots[position].transform.childCount - 1; i >= 0; i--)
                _characterRoots[position].transform.GetChild(i).gameObject.SetActive(false);
        }

        private void DisableDisplayItem()
        {
            for (var i = 0; i < _displayItemRoot.transform.childCount; i++)
                Destroy(_displayItemRoot.transform.GetChild(i).gameObject);
        }

        public override void OnOpen()
        {
            base.OnOpen();
            // Without scene camera settings the dialogue effects are skipped and only an error is
            // logged.
            if (SceneCameraSettings.Instance == null)
            {
                Debug.LogError("Location.SceneCameraSettings.Instance is null");
                return;
            }
            MainCamera.Instance.ApplyOverrideSceneCameraSettings(
              vignetteEnabled: SceneCameraSettings.Instance.CameraData.DialogueVignetteEnabled,
              vignetteIntensity: SceneCameraSettings.Instance.CameraData.DialogueVignetteIntensity,
              vignetteChromaticAberration: SceneCameraSettings.Instance.CameraData.DialogueVignetteChromaticAberration,
              bloomEnabled: null,
              bloomThreshold: null,
              depthOfFieldEnabled: SceneCameraSettings.Instance.CameraData.DialogueDepthOfFieldEnabled,
              depthOfFieldFocalLength: SceneCameraSettings.Instance.CameraData.DialogueDepthOfFieldFocalLength,
              depthOfFieldFocalSize: SceneCameraSettings.Instance.CameraData.DialogueDepthOfFieldFocalSize,
              depthOfFieldAperture: SceneCameraSettings.Instance.CameraData.DialogueDepthOfFieldAperture,
              depthOfFieldMaxBlurSize: SceneCameraSettings.Instance.CameraData.DialogueDepthOfFieldMaxBlurSize
            );
        }

        public override void OnClose()
        {
            base.OnClose();
            MainCamera.Instance.RestoreOverrideSceneCameraSettings();
        }

        private void OnDestroyed()
        {
            MainCamera.Instance.RestoreOverrideSceneCameraSettings();
        }
    }
}
