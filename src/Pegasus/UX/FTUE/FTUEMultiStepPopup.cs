/*
 * Shows a tutorial popup that reveals up to three panels of localized text and images one after
 * another, then lets the player confirm. Show reads the reveal delay from the first config row and
 * blocks input. It fills the panels from the single content row whose Id matches the target, then
 * starts a coroutine that fades the panels in at that interval before swapping the input blocker
 * for the confirm button. Confirming marks the current tutorial step complete, moves the manager
 * to the next step, closes the popup and runs the optional callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Model;
using Pegasus.Model.FirstTimeUserExperience;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pegasus.UX.FTUE {
    public class FTUEMultiStepPopup : PopupBase {

        [SerializeField] private List<FTUEMultiStepPanel> _panels;
        [SerializeField] private GameObject              _inputBlocker;
        [SerializeField] private GameObject              _scrimGameObject;
        [SerializeField] private ButtonAnalytics         _button;

        private FTUEModel   _ftueModel;
        private string      _target;
        private UnityAction _callback;
        /// <summary>
        /// Seconds between panel reveals. Show always overwrites this from config before the
        /// coroutine reads it.
        /// </summary>
        private float       _delayBetweenReveal = 1f;
        /// <summary>
        /// Number of non-empty text entries, from 0 to 3. The first this many panels by index are
        /// activated and faded in.
        /// </summary>
        private int         _panelsToShow;
        /// <summary>
        /// Prefix for Resources.Load paths, so an Image entry of "x" loads the sprite at
        /// FTUE/Art/x.
        /// </summary>
        private const string _assetPath = "FTUE/Art/";

        /// <summary>
        /// Clicking is disabled before the content is filled and the reveal starts, so the button
        /// cannot be pressed until ShowPanels finishes.
        /// </summary>
        public void Show(FTUEModel ftueModel, string target, UnityAction callback = null) {
            _delayBetweenReveal = GameManager.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].FTUEMultiStepTimingSecs;
            EnableClicking(false);
            _ftueModel = ftueModel;
            _target    = target;
            _callback  = callback;
            PopulateFields();
            StartCoroutine(ShowPanels());
        }

        /// <summary>
        /// The completed step's Id is read from CurrentFTUEStep before SetCurrentFTUEStep replaces
        /// it. The callback runs only after the popup is closed.
        /// </summary>
        public void OnButtonConfirmClicked() {
            GameManager.Instance.Pipeline.ExecuteCommand(new MarkFTUEStepCompleteCommand(_ftueModel, GameManager.Instance.PegasusModel.Combat, 
                                                                                                        FTUEManager.Instance.CurrentFTUEStep.Id));
            FTUEManager.Instance.SetCurrentFTUEStep(_ftueModel.GetNextFTUEStep());
            FTUEManager.Instance.OnFTUEStepDone();
            PopupManager.Instance.Close<FTUEMultiStepPopup>();
            Callback();
        }

        public void Callback() {
            if (_callback != null) {
                _callback();
            }
        }

        private void PopulateFields() {
            _panelsToShow = 0;
            // Exactly one matching row is expected. Two or more throw here, and with none the [0]
            // index below throws.
            List<FTUEMultiStep> ftueMultiStepContentRows = GameManager.Instance.Pipeline.ContentManager.GetContent<FTUEMultiStepList>("BinaryGed/FTUEMultiStepList").FindAll(n => n.Id == _target);
            if (ftueMultiStepContentRows.Count > 1) {
                throw new Exception("Too many rows with the same ID: " + _target + " in the FTUEMultiStep GED sheet");
            }
            // Each non-empty text entry adds one to _panelsToShow. An empty entry hides that
            // panel's text object and logs an error.
            if (!string.IsNullOrEmpty(ftueMultiStepContentRows[0].TextEntry1)) {
                _panels[0].Text.text = Localization.Instance.GetText(ftueMultiStepContentRows[0].TextEntry1);
                _panelsToShow++;
            } else {
                _panels[0].Text.gameObject.SetActive(false);
                Debug.LogError("Enter a value in the column TextEntry1 in FTUEMultiStep GED sheet for id: " + _target);
            }
            if (!string.IsNullOrEmpty(ftueMultiStepContentRows[0].TextEntry2)) {
                _panels[1].Text.text = Localization.Instance.GetText(ftueMultiStepContentRows[0].TextEntry2);
                _panelsToShow++;
            } else {
                _panels[1].Text.gameObject.SetActive(false);
                Debug.LogError("Enter a value in the column TextEntry2 in FTUEMultiStep GED sheet for id: " + _target);
            }
            if (!string.IsNullOrEmpty(ftueMultiStepContentRows[0].TextEntry3)) {
                _panels[2].Text.text = Localization.Instance.GetText(ftueMultiStepContentRows[0].TextEntry3);
                _panelsToShow++;
            } else {
                _panels[2].Text.gameObject.SetActive(false);
                Debug.LogError("Enter a value in the column TextEntry3 in FTUEMultiStep GED sheet for id: " + _target);
            }

            // An empty image entry hides the image object. A named sprite that fails to load only
            // logs and leaves the image as it was. A loaded sprite is assigned with a white colour
            // so it shows untinted.
            if (!string.IsNullOrEmpty(ftueMultiStepContentRows[0].Image1)) {
                Sprite image1 = Resources.Load<Sprite>(_assetPath + ftueMultiStepContentRows[0].Image1);
                if (image1 == null) {
                    Debug.LogError("Please make sure that there's a sprite with the same name as the entry in the column Image1 for id: " + _target + " in the FTUEMultiStep GED sheet");
                } else {
                    _panels[0].Image.sprite = image1;
                    _panels[0].Image.color  = Color.white;
                }
            } else {
                _panels[0].Image.gameObject.SetActive(false);
                Debug.LogError("Enter a value in the column Image1 in FTUEMultiStep GED sheet for id: " + _target);
            }
            if (!string.IsNullOrEmpty(ftueMultiStepContentRows[0].Image2)) {
                Sprite image2 = Resources.Load<Sprite>(_assetPath + ftueMultiStepContentRows[0].Image2);
                if (image2 == null) {
                    Debug.LogError("Please make sure that there's a sprite with the same name as the entry in the column Image2 for id: " + _target + " in the FTUEMultiStep GED sheet");
                } else {
                    _panels[1].Image.sprite = image2;
                    _panels[1].Image.color  = Color.white;
                }
            } else {
                _panels[1].Image.gameObject.SetActive(false);
                Debug.LogError("Enter a value in the column Image2 in FTUEMultiStep GED sheet for id: " + _target);
            }
            if (!string.IsNullOrEmpty(ftueMultiStepContentRows[0].Image3)) {
                Sprite image3 = Resources.Load<Sprite>(_assetPath + ftueMultiStepContentRows[0].Image3);
                if (image3 == null) {
                    Debug.LogError("Please make sure that there's a sprite with the same name as the entry in the column Image3 for id: " + _target + " in the FTUEMultiStep GED sheet");
                } else {
                    _panels[2].Image.sprite = image3;
                    _panels[2].Image.color  = Color.white;
                }
            } else {
                _panels[2].Image.gameObject.SetActive(false);
                Debug.LogError("Enter a value in the column Image3 in FTUEMultiStep GED sheet for id: " + _target);
            }

            // Panels are activated purely by index against the count. For example, with a count of
            // 2, panels 0 and 1 are active and panel 2 and any later panels are turned off.
            for (int i = 0; i < _panels.Count; i++) {
                bool show = i < _panelsToShow;
                UXHelpers.GameObjectSetActive(_panels[i], show);
            }
        }
        /// <summary>
        /// Every shown panel is initialised before any fades start, and then one panel fades in per
        /// step. The wait uses real time, so the reveal proceeds even when the time scale is
        /// paused.
        /// </summary>
        public IEnumerator ShowPanels() {
            int count = 0;
            for (int i = 0; i < _panelsToShow; i++) {
                _panels[i].Init(true);
            }
            // A wait follows every fade, including the last. With 3 panels and a delay of 1, the
            // button appears about 3 seconds after the first fade.
            while (count < _panelsToShow) {
                _panels[count].FadeIn(); 
                yield return new WaitForSecondsRealtime(_delayBetweenReveal);
                count++;
            }
            EnableClicking(true);
        }
        
        /// <summary>
        /// The blocker and the confirm button are always toggled opposite to each other, so exactly
        /// one of them is active.
        /// </summary>
        private void EnableClicking(bool enable) {
            UXHelpers.GameObjectSetActive(_inputBlocker, !enable);
            UXHelpers.GameObjectSetActive(_button, enable);
        }

    }
}
