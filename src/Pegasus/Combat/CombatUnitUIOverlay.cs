/*
 * Drives the floating combat overlay for one unit: the name and level labels, the health, energy
 * and initiative bars, the status-effect icons, the target-effectiveness icon and the select and
 * info buttons. State setters store a value and forward it to an Animator parameter only when it
 * changes. Because the Animator is fetched in Start, values set earlier are stored and then
 * replayed into it there. Awake builds the effect-icon list and the target icons, so
 * SetTargetIcon, SetTargetEffectiveness, SetEffects and HasActiveStatusEffects need Awake to have
 * run. Taps and long presses play a select sound and raise OnSelect or OnLongPress with this
 * overlay as the argument.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brivatec.Sdk.Math;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using Pegasus.Core;
using Pegasus.Model.Character;
using Pegasus.UX;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pegasus.Combat
{
  /// <summary>
  /// Start calls GetComponent&lt;Animator&gt;() and uses the result without a null check, so this
  /// attribute keeps an Animator on the same GameObject.
  /// </summary>
  [RequireComponent(typeof(Animator))]
  public class CombatUnitUIOverlay : MonoBehaviour
  {
    /// <summary>
    /// These hashes are computed once per instance, and each string must match a parameter name in
    /// the Animator controller.
    /// </summary>
    private readonly int anmIsSelected = Animator.StringToHash("IsSelected");
    private readonly int anmIsNPC = Animator.StringToHash("IsNPC");
    private readonly int anmIsSelectionActive = Animator.StringToHash("IsSelectionActive");
    private readonly int anmIsCurrent = Animator.StringToHash("IsCurrent");
    private readonly int anmIsAttackPlaying = Animator.StringToHash("IsAttackPlaying");
    private readonly int anmCharacterClass = Animator.StringToHash("CharacterClass");
    private readonly int anmCharacterHeight = Animator.StringToHash("CharacterHeight");

    /// <summary>
    /// Only SetIsTargetFriendly writes this parameter, and Start does not replay it.
    /// </summary>
    private readonly int anmIsFriendlyTarget = Animator.StringToHash("IsTargetFriendly");

    /// <summary>
    /// Start writes this parameter only once; the IsTargetingModeSkillFirst setter stores its value
    /// without sending it to the Animator.
    /// </summary>
    private readonly int anmTargetingModeSkillFirst = Animator.StringToHash("TargetingModeSkillFirst");

    /// <summary>
    /// The NormalizedHealth setter drives IsDead and Start resets it to false. Resist is a trigger
    /// fired by TriggerResist.
    /// </summary>
    private readonly int anmIsDead = Animator.StringToHash("IsDead");
    private readonly int anmResist = Animator.StringToHash("Resist");


    /// <summary>
    /// The tap handler and the long-press handler both play this audio event.
    /// </summary>
    private const string _audioEventNameSelectTarget = "Combat/UI/UI_SelectTarget";

    [SerializeField]
    private TMP_Text _characterName;

    [SerializeField]
    private TMP_Text _characterLevel;

    [SerializeField]
    private CombatUnitHealthBar _healthBar;

    [SerializeField]
    private CombatUnitHealthBar _energyBar;

    [SerializeField]
    private CombatUnitHealthBar _initiativeBar;

    [SerializeField]
    private LongPressButton _selectButton;

    [SerializeField]
    private LongPressButton _infoButton;

    [SerializeField]
    private GameObject _iconContainer;

    [SerializeField]
    private BattleEffectIcon _iconPrefab;

    /// <summary>
    /// Start sets this label to the localized resist word, and TriggerResist puts a stat name in
    /// front of it.
    /// </summary>
    [SerializeField]
    private TextMeshPro _resistText;

    /// <summary>
    /// Pool of effect icons. SetEffects adds to it when needed and reuses its entries; it never
    /// removes any, it only hides the extra ones.
    /// </summary>
    private List<BattleEffectIcon> _effectIcons;

    [SerializeField]
    private Transform _targetIconContainer;

    [SerializeField]
    private GameObject[] _targetIconPrefabs;

    /// <summary>
    /// One instance per prefab, in the same order as _targetIconPrefabs, so an index passed to
    /// SetTargetIcon picks the prefab at that index.
    /// </summary>
    private GameObject[] _targetIcons;

    // character type effectiveness matrix
    // works with 4 character types
    private static readonly int[,] s_targetIconIndex =
    {
      { 1, 1, 1, 1 },
      { 1, 1, 0, 2 },
      { 1, 2, 1, 0 },
      { 1, 0, 2, 1 },
    };

    /// <summary>
    /// Stays null until Start. Every setter except TriggerResist checks for null, so those setters
    /// can run before Start.
    /// </summary>
    private Animator _animator;

    private bool _isSelected;
    private bool _isNPC;
    private bool _isSelectionActive;
    private bool _isCurrent;
    private bool _isAttackPlaying;
    private bool _isTargetingModeSkillFirst;
    
    private int _characterClass;
    private float _characterHeight;

    /// <summary>
    /// Awake fills these three by matching the names of the instantiated icons. If two prefabs
    /// match the same category, the later one wins.
    /// </summary>
    private GameObject _mostEffectiveTarget;
    private GameObject _moderatelyEffectiveTarget;
    private GameObject _leastEffectiveTarget;

    /// <summary>
    /// Localized resist word, cached in Start so TriggerResist can add it after the stat name.
    /// </summary>
    private string _resistedText;

    [Serializable]
    public class SelectionEvent : UnityEvent<CombatUnitUIOverlay>
    {
    }

    /// <summary>
    /// Listeners receive this overlay. OnLongPress fires on a long press of either the select
    /// button or the info button.
    /// </summary>
    public SelectionEvent OnSelect = new SelectionEvent();
    public SelectionEvent OnLongPress = new SelectionEvent();

    public GameObject MostEffectiveTarget        { get { return _mostEffectiveTarget; } }
    public GameObject ModeratelyEffectiveTarget  { get { return _moderatelyEffectiveTarget; } }
    public GameObject LeastEffectiveTarget       { get { return _leastEffectiveTarget; } }
    public bool       HasActiveStatusEffects
    {
      get
      {
        // SetEffects shows the icons it fills and hides every other pooled icon, so this returns
        // true only when the last SetEffects call showed at least one effect.
        foreach (BattleEffectIcon effect in _effectIcons)
        {
          if (effect.gameObject.activeSelf)
          {
            return true;
          }
        }
        return false;
      }
    }

    public string CharacterName
    {
      get { return _characterName.text; }

      set { _characterName.text = value; }
    }

    public string CharacterLevel
    {
      get { return _characterLevel.text; }

      set { _characterLevel.text = value; }
    }

    public int CharacterClass
    {
      get { return _characterClass; }

      set { _characterClass = value; }
    }

    public float NormalizedHealth
    {
      get { return _healthBar.Value; }

      set
      {
        // Skipping near-equal values means IsDead changes only on a real health change. For
        // example, setting 0 sets IsDead to true and setting 0.25 clears it.
        if (Mathf.Approximately(_healthBar.Value, value))
        {
          return;
        }

        _healthBar.Value = value;

        if (_animator != null)
        {
          _animator.SetBool(anmIsDead, value <= 0f);
        }
      }
    }

    public float NormalizedEnergy
    {
      get { return _energyBar.Value; }

      set { _energyBar.Value = value; }
    }

    public float NormalizedInitiative
    {
      get { return _initiativeBar.Value; }

      set { _initiativeBar.Value = value; }
    }

    /// <summary>
    /// Preview values go only to the bars and are never sent to the Animator.
    /// </summary>
    public float NormalizedPreviewHealth
    {
      get { return _healthBar.PreviewValue; }

      set { _healthBar.PreviewValue = value; }
    }

    public float NormalizedPreviewEnergy
    {
      get { return _energyBar.PreviewValue; }

      set { _energyBar.PreviewValue = value; }
    }

    public bool IsTargetingModeSkillFirst
    {
      get { return _isTargetingModeSkillFirst; }
      set { _isTargetingModeSkillFirst = value; }
    }

    public bool IsSelected
    {
      get { return _isSelected; }

      set
      {
        if (_isSelected != value)
        {
          _isSelected = value;

          if (_animator != null)
          {
            _animator.SetBool(anmIsSelected, _isSelected);
          }
        }
      }
    }

    public bool IsNPC
    {
      get { return _isNPC; }

      set
      {
        if (_isNPC != value)
        {
          _isNPC = value;

          if (_animator != null)
          {
            _animator.SetBool(anmIsNPC, _isNPC);
          }
        }
      }
    }

    public bool IsSelectionActive
    {
      get { return _isSelectionActive; }

      set
      {
        if (_isSelectionActive != value)
        {
          _isSelectionActive = value;

          if (_selectButton != null)
          {
            _selectButton.interactable = _isSelectionActive;
          }

          if (_animator != null)
          {
            _animator.SetBool(anmIsSelectionActive, _isSelectionActive);
          }
        }
      }
    }

    public GameObject EnergyBar { get { return _energyBar.gameObject; } }

    public void TriggerResist(StatName statusName)
    {
      // Builds "<stat name> <resist word>". _animator is used without a null check, so this needs
      // Start to have run.
      _resistText.text = Localization.Instance.GetStatName(statusName) + " " + _resistedText;
      _animator.SetTrigger(anmResist);
    }

    public float CharacterHeight
    {
      get { return _characterHeight; }

      set
      {
        // An exact comparison is used here, so any change, however small, reaches the Animator.
        if (_characterHeight != value)
        {
          _characterHeight = value;
          if (_animator != null)
          {
            _animator.SetFloat(anmCharacterHeight, _characterHeight);
          }
        }
      }
    }

    /// <summary>
    /// A target on the unit's own team always shows icon 2. Otherwise the attacker's class picks
    /// the row of s_targetIconIndex and this unit's _characterClass picks the column. For example,
    /// attacker 1 against target 3 gives 2, and attacker 2 against target 3 gives 0.
    /// </summary>
    public void SetTargetEffectiveness(CharacterStats userCharacter, bool isTargetOwnTeam)
    {
      if (isTargetOwnTeam)
      {
        SetTargetIcon(2);
        return;
      }

      int numStats = (int)userCharacter.CharacterClass.FinalValue;
      // An out-of-range class falls back to index 0. Row 0 and column 0 hold only 1, so such a
      // case shows the default icon.
      if (numStats < 0 || numStats >= s_targetIconIndex.GetLength(0))
      {
        numStats = 0;
      }

      int statIndex = _characterClass;
      if (statIndex < 0 || statIndex >= s_targetIconIndex.GetLength(1))
      {
        statIndex = 0;
      }

      // Based on character class determine which icon to show
      int iconIndex = s_targetIconIndex[numStats, statIndex];

      SetTargetIcon(iconIndex);
    }

    // Only shows one target icon depending on the int passed in
    public void SetTargetIcon(int iconIndex)
    {
      // An index outside the array hides every target icon. For example, -1 shows none.
      for(int i = 0; i < _targetIcons.Length; i++)
      {
        if (i == iconIndex)
        {
          _targetIcons[i].SetActive(true);
        }
        else
        {
          _targetIcons[i].SetActive(false);
        }
      }
    }

    public void SetIsTargetFriendly(bool isFriendly)
    {
      // This value is not stored, so a call made before Start has no effect.
      if (_animator != null)
      {
        _animator.SetBool(anmIsFriendlyTarget, isFriendly);
      }
    }

    public bool IsCurrent
    {
      get { return _isCurrent; }

      set
      {
        if (_isCurrent != value)
        {
          _isCurrent = value;
          if (_animator != null)
          {
            _animator.SetBool(anmIsCurrent, _isCurrent);
          }
        }
      }
    }

    public bool IsAttackPlaying
    {
      get { return _isAttackPlaying; }

      set
      {
        if (_isAttackPlaying != value)
        {
          _isAttackPlaying = value;

          if (_animator != null)
          {
            _animator.SetBool(anmIsAttackPlaying, _isAttackPlaying);
          }
        }
      }
    }

    public void SkipAnimations()
    {
    }

    private void OnSelectClicked()
    {
      // Plays the select sound, then notifies listeners. Start registers this as the select
      // button's click handler.
      SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_audioEventNameSelectTarget, null);
      OnSelect.Invoke(this);
    }

    private void OnSelectLongPress()
    {
      // Both the select button and the info button register this handler for their long press.
      SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_audioEventNameSelectTarget, null);
      OnLongPress.Invoke(this);
    }

    private void Awake()
    {
      _effectIcons = new List<BattleEffectIcon>();

      // instantiate target icons
      var size = _targetIconPrefabs.Length;
      _targetIcons = new GameObject[size];
      for(int i=0; i<size; i++)
      {
        var targetIcon = Instantiate(_targetIconPrefabs[i], _targetIconContainer);
        // Instantiate names each copy after its prefab, so a prefab name containing "Ineffective"
        // makes the least-effective icon and one containing "Neutral" makes the moderately
        // effective icon. Any other name makes the most-effective icon.
        if (targetIcon.name.Contains("Ineffective"))
        {
          _leastEffectiveTarget = targetIcon;
        } else if (targetIcon.name.Contains("Neutral"))
        {
          _moderatelyEffectiveTarget = targetIcon;
        } else
        {
          _mostEffectiveTarget = targetIcon;
        }
        _targetIcons[i] = targetIcon;
      }
    }

    private void Start()
    {
      // Listeners are added here instead of in Awake, and they are never removed.
      _selectButton.onClick.AddListener(OnSelectClicked);
      _selectButton.OnLongPress.AddListener(OnSelectLongPress);
      // Tapping follows IsSelectionActive, including a value set before Start.
      _selectButton.interactable = _isSelectionActive;

      // The info button is always interactable and offers only the long-press action.
      _infoButton.OnLongPress.AddListener(OnSelectLongPress);
      _infoButton.interactable = true;

      // The chained assignment stores the same localized string both in the label and in
      // _resistedText.
      _resistText.text = _resistedText = Localization.Instance.GetText("LOC_UI_COMBAT_RESIST");

      // From here on, every stored state value is replayed, because setter calls made before this
      // point could not reach the Animator.
      _animator = GetComponent<Animator>();
      _animator.SetBool(anmIsDead, false);
      _animator.SetBool(anmIsSelected, _isSelected);
      _animator.SetBool(anmIsNPC, _isNPC);
      _animator.SetBool(anmIsSelectionActive, _isSelectionActive);
      _animator.SetBool(anmIsCurrent, _isCurrent);
      _animator.SetBool(anmIsAttackPlaying, _isAttackPlaying);
      _animator.SetInteger(anmCharacterClass, _characterClass);
      _animator.SetBool(anmTargetingModeSkillFirst, _isTargetingModeSkillFirst);
      _animator.SetFloat(anmCharacterHeight, _characterHeight);

      // Hides any icons that SetEffects created between Awake and Start. The list is empty unless
      // SetEffects has already run.
      for (int i = 0; i < _effectIcons.Count; i++)
      {
        _effectIcons[i].gameObject.SetActive(false);
      }

      // set the default target icon
      SetTargetIcon(1);
    }

    /// <summary>
    /// Fills the pooled icons from index 0, one for each active effect that has a non-empty
    /// description. The description collects damage-over-time names, blocked skill ids and the
    /// names of non-empty combined stats. Each icon shows the first entry's IconId and the effect's
    /// CombinedDuration as its count.
    /// </summary>
    public void SetEffects(CharacterStats stats)
    {
      int iconIndex = 0;
      for (int i = 0; i < stats.ActiveStatusEffectsCount; i++)
      {
        CharacterStats.ActiveStatusEffect activeEffect = stats.ActiveStatusEffects[i];
        // Effects without a first entry that has a StatusEffect are skipped. Because of this, the
        // icon lookup below always reads IconId.
        if (activeEffect.Effects.Count <= 0 || activeEffect.Effects[0].StatusEffect == null)
        {
          continue;
        }

        // Get effect icon ID
        var icon = activeEffect.Effects[0].StatusEffect != null ? activeEffect.Effects[0].StatusEffect.IconId : string.Empty;

        // Prepare effect description
        StringBuilder descriptionBuilder = new StringBuilder();
        int statusEffectsCount = activeEffect.EffectsCount;
        for (int j = 0; j < statusEffectsCount; j++)
        {
          StatusEffect statusEffect = activeEffect.Effects[j].StatusEffect;
          
          // Filter apply once visual effects
          if (statusEffect.Trigger == StatusEffect.TriggerType.ApplyOncePerTurn)
          {
            if (!statusEffect.Damage.IsZero())
            {
              // The checks run in a fixed order, so a negative Direct value reads as healing
              // first. With Physical 5 and Mental 3, only the physical name is added.
              if (statusEffect.Damage.Direct < FixedPoint.Zero)
              {
                descriptionBuilder.Append(Localization.DamageName.HealOverTime);
              }
              else if (statusEffect.Damage.Physical > FixedPoint.Zero)
              {
                descriptionBuilder.Append(Localization.DamageName.PhysicalDamageOverTime);
              }
              else if (statusEffect.Damage.Mental > FixedPoint.Zero)
              {
                descriptionBuilder.Append(Localization.DamageName.MentalDamageOverTime);
              }
            }
          }

          // Filter blocked skills
          int blockedSkillsCount = statusEffect.Skills.Count;
          // Blocked skill ids are appended directly; the " + " separator appears only before
          // combined stat names.
          if (blockedSkillsCount >= 1)
          {
            for (int k = 0; k < blockedSkillsCount; k++)
            {
              descriptionBuilder.Append(statusEffect.Skills[k].Id);
            }
          }
        }

        int combinedEntriesCount = activeEffect.CombinedStats.Entries.Count;
        for (int j = 0; j < combinedEntriesCount; j++)
        {
          if (activeEffect.CombinedStats.Entries[j].IsEmpty())
          {
            continue;
          }

          // The separator is added only when the builder already holds text, so the first part
          // never starts with " + ".
          if (descriptionBuilder.Length > 0)
          {
            descriptionBuilder.Append(" + ");
          }

          descriptionBuilder.Append(Localization.Instance.GetStatName(activeEffect.CombinedStats.Entries[j].Name));
        }

        // hide icons for effects with no description
        if (string.IsNullOrEmpty(descriptionBuilder.ToString()))
          continue;

        // The cast to int gives the duration count that SetIcon displays.
        var count = (int)activeEffect.CombinedDuration;

        // The pool grows only when the next index has no icon yet. A new icon is reset to the
        // container's origin, with no rotation and unit scale.
        if (_effectIcons.Count <= iconIndex)
        {
          BattleEffectIcon effect = Instantiate(_iconPrefab, _iconContainer.transform);
          effect.transform.localPosition = Vector3.zero;
          effect.transform.localRotation = Quaternion.identity;
          effect.transform.localScale    = Vector3.one;

          _effectIcons.Add(effect);
        }

        BattleEffectIcon iconFX = _effectIcons[iconIndex];
        iconFX.SetIcon(icon, count);
        UXHelpers.GameObjectSetActive(iconFX.gameObject, true);

        iconIndex++;
      }

      // Hides icons left over from earlier calls. For example, with 5 pooled icons and 2 filled
      // now, indices 2 to 4 are hidden.
      for (int i = iconIndex; i < _effectIcons.Count; i++)
      {
        UXHelpers.GameObjectSetActive(_effectIcons[i].gameObject, false);
      }
    }
  }
}
