/*
 * Shows a popup describing one combat actor: it places the popup beside the actor, fills in the
 * name, level, rarity stars and alignment icon, and lists the actor's status effects as rows from
 * a reusable pool. Awake must run before Show, because it stores the popup's base height, finds
 * the UI camera and caches the localized damage-type names. Show fills the status rows before
 * calling SetHeight, which sizes the popup from the number of rows just shown. Hide only
 * deactivates the object, so pooled rows stay available for the next Show.
 */
using Brivatec.Sdk.Math;
using QuareTor.Sdk.Core;
using Pegasus.Model.Character;
using Pegasus.UX;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.Combat {
    public class CombatUICharacterInfoPopup : MonoBehaviour {
        [SerializeField] Animator _animator;
        [SerializeField] RectTransform _popup;
        [SerializeField] TMP_Text _nameText;
        [SerializeField] TMP_Text _levelText;
        [SerializeField] TMP_Text _levelCurrentText;
        [SerializeField] GameObject[] _rarityStars;
        [SerializeField] Image _alignmentIcon;
        [SerializeField] Sprite[] _alignmentIcons;

        /// <summary>
        /// Extra popup height for each visible status row.
        /// </summary>
        [SerializeField] float _StatusRowHeight = 45f;
        [SerializeField] Transform _statusEffectContainer;
        [SerializeField] CombatUICharacterInfoPopup_StatusEffect _statusEffectPrefab;
        /// <summary>
        /// Row instances kept across Show calls; the pool only grows and surplus rows are hidden.
        /// </summary>
        readonly List<CombatUICharacterInfoPopup_StatusEffect> _statusEffects = new List<CombatUICharacterInfoPopup_StatusEffect>();
        /// <summary>
        /// Rows shown by the last SetStatusEffects call; SetHeight reads it.
        /// </summary>
        int _statusEffectsCount;
        /// <summary>
        /// Base popup height captured in Awake, before any rows are added.
        /// </summary>
        float _originalHeight;

        Camera _uiCamera;
        /// <summary>
        /// Reused buffer for GetWorldCorners, so Show allocates no new array.
        /// </summary>
        Vector3[] _corners = new Vector3[4];

        /// <summary>
        /// Entry i holds the localized name for (DamageName)i; SetStatusEffects reads indices 1 to
        /// 3 directly.
        /// </summary>
        List<string> _damageTypeNames = new List<string>();

        public void Show(CombatVisualization.Actor actor) {
            gameObject.SetActive(true);

            RectTransform actorRect = actor.UI.GetComponent<RectTransform>();
            actorRect.GetWorldCorners(_corners);

            // The actor's centre is the average of its four world corners, projected to screen
            // space through the main camera.
            Vector2 actorScreenPoint = RectTransformUtility.WorldToScreenPoint(MainCamera.Instance.Camera, (_corners[0] + _corners[1] + _corners[2] + _corners[3]) * 0.25f);

            // Each pivot axis is set so the popup grows toward the middle of the screen. For
            // example, an actor at x=300 on a 1920-wide screen gets pivot x 0, so the popup
            // extends right. A point exactly at the midpoint also gets 0.
            _popup.pivot = new Vector2(actorScreenPoint.x <= (Screen.width * 0.5f) ? 0f : 1f, actorScreenPoint.y <= (Screen.height * 0.5f) ? 0f : 1f);
            Vector2 localPoint;
            // Converts the screen point into this object's local space with the camera found in
            // Awake. A null camera is treated as a screen-space overlay canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(), actorScreenPoint, _uiCamera, out localPoint);
            _popup.anchoredPosition = localPoint;

            string characterId = actor.Stats.GetCharacterIdAsString(SingletonMonoBehaviour<GameManager >.Instance.Pipeline.ContentManager);
            _nameText.text = Localization.Instance.GetCharacterName(Utils.CharacterHelpers.GetCharacterVisualId(characterId));
            _levelCurrentText.text = actor.Level.ToString();

            // The class stat's final value, cast to int, selects the alignment sprite.
            SetAlignment((int)(actor.Stats.CharacterClass.FinalValue));
            SetRarity(actor.Rarity);
            SetStatusEffects(actor);
            SetHeight();
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        private void Awake() {
            _originalHeight = _popup.sizeDelta.y;

            // Walks up from this transform and stops at the first object, itself included, that
            // has a Camera. If none is found, _uiCamera stays null.
            for (Transform parent = transform; parent != null && _uiCamera == null; parent = parent.parent) {
                _uiCamera = parent.GetComponent<Camera>();
            }

            for (int i = 0; i < Enum.GetNames(typeof(Localization.DamageName)).Length; ++i) {
                _damageTypeNames.Add(Localization.Instance.GetDamageTypeName((Localization.DamageName)i));
            }
        }

        /// <summary>
        /// Clamps rarity to between 0 and the star count, then shows that many leading stars. For
        /// example, rarity 7 with 5 stars shows all 5.
        /// </summary>
        private void SetRarity(int rarity) {
            int activeCount = rarity;
            if (rarity <= 0) {
                activeCount = 0;
            } else if (rarity >= _rarityStars.Length) {
                activeCount = _rarityStars.Length;
            }
            for (int i = 0; i < _rarityStars.Length; ++i) {
                _rarityStars[i].SetActive(i<activeCount);
            }
        }

        /// <summary>
        /// Clamps the value to a valid index. For example, with 4 icons, alignment 9 gives index 3
        /// and -2 gives index 0.
        /// </summary>
        private void SetAlignment(int alignment) {
            int idx =  alignment;
            if (alignment <= 0) {
                idx = 0;
            } else if (alignment >= _alignmentIcons.Length) {
                idx = _alignmentIcons.Length - 1;
            }
            _alignmentIcon.sprite = _alignmentIcons[idx];
        }

        private void SetHeight() {

            // For example, a base height of 200 with 3 rows of 45 gives 335.
            float height = _originalHeight + _StatusRowHeight * _statusEffectsCount;
            _popup.sizeDelta = new Vector2(_popup.sizeDelta.x, height);
        }

        /// <summary>
        /// Builds a label for each active status effect group from its damage type, skill names and
        /// non-empty combined stats. A group gets a row only if its label is non-empty. Rows come
        /// from the pool, unused rows are hidden, and the shown count is stored.
        /// </summary>
        private void SetStatusEffects(CombatVisualization.Actor actor) {
            var activeStatusEffects = actor.Stats.ActiveStatusEffects;
            var activeStatusEffectCount = actor.Stats.ActiveStatusEffectsCount;
            int usedPoolCount = 0;

            for (int n = 0; n < activeStatusEffectCount; n++) {
                CharacterStats.ActiveStatusEffect activeStatusEffect = activeStatusEffects[n];

                // Skip passive skills from the UI
                if (activeStatusEffect.Effects.Count <= 0 || activeStatusEffect.Effects[0].StatusEffect == null) {
                    continue;
                }

                // The icon comes from the group's first effect; the stack count shown is the
                // number of effects in the group.
                string icon = activeStatusEffect.Effects[0].StatusEffect.IconId;
                StringBuilder sbStackEffect = new StringBuilder();

                // Collect damage and skill text
                int effectsCount = activeStatusEffect.EffectsCount;
                for (int m = 0; m < effectsCount; ++m) {
                    StatusEffect statusEffect = activeStatusEffect.Effects[m].StatusEffect;

                    // Only per-turn effects with non-zero damage add a damage label. The checks
                    // run in order (negative Direct, then positive Physical, then positive
                    // Mental), and only the first match is used.
                    if (statusEffect.Trigger == StatusEffect.TriggerType.ApplyOncePerTurn && !statusEffect.Damage.IsZero()) {
                        if (statusEffect.Damage.Direct < FixedPoint.Zero) {
                            sbStackEffect.Append(_damageTypeNames[1]);
                        } else if (statusEffect.Damage.Physical > FixedPoint.Zero) {
                            sbStackEffect.Append(_damageTypeNames[2]);
                        } else if (statusEffect.Damage.Mental > FixedPoint.Zero) {
                            sbStackEffect.Append(_damageTypeNames[3]);
                        }
                    }

                    int skillsCount = statusEffect.Skills.Count;
                    if (skillsCount >= 1) {
                        if (sbStackEffect.Length > 0) {
                            // The separator is added once before an effect's skill names.
                            sbStackEffect.Append(" + ");
                        }

                        for (int l = 0; l < skillsCount; ++l) {
                            var skillItem = statusEffect.Skills[l];
                            sbStackEffect.Append(Localization.Instance.GetSkillName(skillItem.Id));
                        }
                    }
                }

                // Add Combined Stats to UI
                int entriesCount = activeStatusEffect.CombinedStats.Entries.Count;
                for (int i = 0; i < entriesCount; ++i) {
                    if (activeStatusEffect.CombinedStats.Entries[i].IsEmpty()) {
                        continue;
                    }
                    if (sbStackEffect.Length > 0) {
                        sbStackEffect.Append(" + ");
                    }
                    sbStackEffect.Append(Localization.Instance.GetStatName(activeStatusEffect.CombinedStats.Entries[i].Name));
                }

                // A group with no text is skipped without taking a pool slot.
                if (string.IsNullOrEmpty(sbStackEffect.ToString())) {
                    continue;
                }

                int stack = activeStatusEffect.Effects.Count;
                // The cast to int truncates any fractional duration.
                int duration = (int)activeStatusEffect.CombinedDuration;

                // When every pooled row is already in use, a new one is created under the
                // container with a reset local transform. usedPoolCount then points to it.
                if (usedPoolCount >= _statusEffects.Count) {
                    CombatUICharacterInfoPopup_StatusEffect newStatus = Instantiate(_statusEffectPrefab);
                    newStatus.transform.SetParent(_statusEffectContainer, false);
                    newStatus.transform.localPosition = Vector3.zero;
                    newStatus.transform.localRotation = Quaternion.identity;
                    newStatus.transform.localScale = Vector3.one;
                    _statusEffects.Add(newStatus);
                }
                _statusEffects[usedPoolCount].SetValues(sbStackEffect.ToString(), duration, icon, stack);
                _statusEffects[usedPoolCount].gameObject.SetActive(true);
                usedPoolCount++;
            }

            // Hides rows left over from an earlier Show that listed more effects.
            for (int i = usedPoolCount; i < _statusEffects.Count; ++i) {
                _statusEffects[i].gameObject.SetActive(false);
            }

            _statusEffectsCount = usedPoolCount;
        }

    }
}
