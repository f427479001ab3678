/*
 * Edits one memory slot entry. Awake wires five buttons that step rarity or level by one or
 * request removal. Changes go through the Rarity and Level setters, which clamp the value and
 * rewrite the labels. The matching event then reports the slot's Id with the clamped value.
 * Removed passes this row's GameObject and Id so the listener can drop it. Assign Rarities before
 * Rarity, because the clamp reads it.
 */
using Pegasus.Model.Character;
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Pegasus.UX.Popup
{
  public class MemorySlotItem : MonoBehaviour
  {
    [SerializeField]
    private TMPro.TextMeshProUGUI _slotTxt;
    [SerializeField]
    private TMPro.TextMeshProUGUI _nameTxt;
    [SerializeField]
    private TMPro.TextMeshProUGUI _rarityTxt;
    [SerializeField]
    private TMPro.TextMeshProUGUI _levelTxt;
    [SerializeField]
    private Button _increaseRarityBtn;
    [SerializeField]
    private Button _decreaseRarityBtn;
    [SerializeField]
    private Button _increaseLevelBtn;
    [SerializeField]
    private Button _decreaseLevelBtn;
    [SerializeField]
    private Button _removeBtn;

    private int _rarity;
    private int _level;
    private string _name;
    private string _id;
    private MemorySlotType _slot;
    /// <summary>
    /// Allowed rarity bounds: only the first and last elements are read, as the minimum and the
    /// maximum.
    /// </summary>
    private int[] _rarities;

    private void Awake()
    {
      _increaseRarityBtn.onClick.AddListener(OnIncreaseRarity);
      _decreaseRarityBtn.onClick.AddListener(OnDecreaseRarity);

      _increaseLevelBtn.onClick.AddListener(OnIncreaseLevel);
      _decreaseLevelBtn.onClick.AddListener(OnDecreaseLevel);

      _removeBtn.onClick.AddListener(OnRemove);
    }

    public event Action<string, int> RarityChanged;
    public event Action<string, int> LevelChanged;
    public event Action<GameObject, string> Removed;

    public MemorySlotType Slot
    {
      get { return _slot; }
      set
      {
        _slot = value;
        _slotTxt.text = value.ToString();
      }
    }

    public int Rarity
    {
      get { return _rarity; }
      set
      {
        _rarity = ClampRarity(value);
        _rarityTxt.text = _rarity.ToString();
      }
    }

    public int Level
    {
      get { return _level; }
      set
      {
        // Levels never go below 0. Decreasing at 0 stays at 0, and LevelChanged still fires with
        // 0.
        _level = Mathf.Clamp(value, 0, int.MaxValue);
        _levelTxt.text = _level.ToString();
      }
    }

    public string Name
    {
      get { return _name; }
      set
      {
        _name = value;
        _nameTxt.text = value;
      }
    }

    public string Id
    {
      get { return _id; }
      set
      {
        _id = value;
      }
    }

    public int[] Rarities
    {
      get { return _rarities; }
      set
      {
        _rarities = value;
      }
    }

    private void OnIncreaseRarity()
    {
      // The increment goes through the clamping setter and then reports the clamped value. With
      // Rarities {1,2,3}, pressing at 3 keeps 3 and still raises RarityChanged.
      Rarity++;
      RarityChanged?.Invoke(Id, Rarity);
    }

    private void OnDecreaseRarity()
    {
      Rarity--;
      RarityChanged?.Invoke(Id, Rarity);
    }

    private void OnIncreaseLevel()
    {
      Level++;
      LevelChanged?.Invoke(Id, Level);
    }

    private void OnDecreaseLevel()
    {
      Level--;
      LevelChanged?.Invoke(Id, Level);
    }

    private void OnRemove()
    {
      Removed?.Invoke(this.gameObject, Id);
    }

    private int ClampRarity(int rarity)
    {
      // A null or empty Rarities array disables clamping entirely.
      if (_rarities == null || _rarities.Length == 0)
      {
        return rarity;
      }

      if (rarity < _rarities[0])
      {
        return _rarities[0];
      }

      if (rarity > _rarities[_rarities.Length - 1])
      {
        return _rarities[_rarities.Length - 1];
      }

      return rarity;
    }
  }
}
