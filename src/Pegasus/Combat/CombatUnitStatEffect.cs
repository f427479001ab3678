/*
 * Shows a stat change above a unit. Play places it, passes the stat and amounts to the Animator,
 * writes the localized name, value and delta, then colors the texts and spawns an effect from the
 * per-stat table. Awake builds a dictionary keyed by stat name from the serialized StatData array,
 * which Play reads. Awake also records the container position that OnDisable restores.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk.Math;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Effect;
using Pegasus.Model.Character;
using Pegasus.UX;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.Combat
{
    [RequireComponent(typeof(Animator))]
    public class CombatUnitStatEffect : CombatEffect<CombatUnitStatEffect>
    {
        [SerializeField]
        private TMP_Text _nameText;

        [SerializeField]
        private TMP_Text _valueText;

        [SerializeField]
        private TMP_Text _deltaText;

        [SerializeField]
        private TMP_Text[] _statColorTexts;

        [SerializeField]
        private StatData[] _statData;

        // Used for spawning and saving the status effect GO
        [SerializeField]
        private Transform _effectSpawnLocation;

        private static readonly int anmPositionIndex = Animator.StringToHash("PositionIndex");
        private static readonly int anmStatName = Animator.StringToHash("StatName");
        private static readonly int anmStatValue = Animator.StringToHash("StatValue");
        private static readonly int anmStatDelta = Animator.StringToHash("StatDelta");

        [SerializeField]
        private string _formatString = "{0:0}";

        [SerializeField]
        private Color _defaultStatColor = Color.white;

        [SerializeField]
        private RectTransform _containerPos;

        private Vector2 _containerOriginalPos;

        Animator _animator;

        /// <summary>
        /// One inspector row per stat, holding its text color and the effect names for a rise and a
        /// fall; an empty name sends that direction to the fallback effect.
        /// </summary>
        [Serializable]
        public class StatData
        {
            public StatName statName;
            public Color    statColor;
            public string   statEffectUp;
            public string   statEffectDown;
        }

        readonly Dictionary<StatName, StatData> _statDataLookup = new Dictionary<StatName, StatData>();

        public void Play(Vector3 position, int positionIndex, StatName statName, FixedPoint statValue, FixedPoint statDelta)
        {
            transform.position = position;

            _animator.SetInteger(anmPositionIndex, positionIndex);
            _animator.SetInteger(anmStatName, (int)statName);
            // The FixedPoint amounts are cast to float for the Animator.
            _animator.SetFloat(anmStatValue, (float)statValue);
            _animator.SetFloat(anmStatDelta, (float)statDelta);
            _nameText.text = Localization.Instance.GetStatName(statName);
            _valueText.text = FPString(_formatString, statValue);
            _deltaText.text = FPString(_formatString, statDelta);

            StatData stat;
            // Stats missing from the table get the default color and a generic effect, played
            // through the overload that takes the spawn point's position.
            if (_statDataLookup.TryGetValue(statName, out stat))
            {
                for (int i = 0; i < _statColorTexts.Length; ++i)
                {
                    _statColorTexts[i].color = stat.statColor;
                }

                // A rise or fall uses its own effect only when that name is set; a delta of zero,
                // or a direction without a name, plays the fixed fallback effect.
                if (statDelta > 0 && stat.statEffectUp != string.Empty)
                {
                    AssetHolder<EffectManager>.Instance.PlayEffect(stat.statEffectUp, _effectSpawnLocation);
                }
                else if (statDelta < 0 && stat.statEffectDown != string.Empty)
                {
                    AssetHolder<EffectManager>.Instance.PlayEffect(stat.statEffectDown, _effectSpawnLocation);
                }
                else
                {
                    AssetHolder<EffectManager>.Instance.PlayEffect("CombatFX_StatEffectFailed", _effectSpawnLocation);
                }
            }
            else 
            {
                for (int i = 0; i < _statColorTexts.Length; ++i)
                {
                    _statColorTexts[i].color = _defaultStatColor;
                }
                AssetHolder<EffectManager>.Instance.PlayEffect("CombatFX_StatusEffect", _effectSpawnLocation.position, 3f);
            }
        }


    /// <summary>
    /// Restores x and y; because the saved value is a Vector2, z is set to 0.
    /// </summary>
    public void OnDisable()
        {
            _containerPos.localPosition = _containerOriginalPos;
        }

        public void Awake()
        {
            _animator = GetComponent<Animator>();

            for (int i = 0; i < _statData.Length; ++i)
            {
                // Dictionary.Add throws on a repeated statName, so each stat may appear only once
                // in _statData.
                _statDataLookup.Add(_statData[i].statName, _statData[i]);
            }

            _containerOriginalPos = _containerPos.localPosition;
        }
    }
}
