/*
 * Shows one memory's details and lets the player upgrade it or, when a character context is given,
 * remove it. Init fills every label from the memory and from the MemoriesList, MemoryUpgradeList
 * and MemoryRemovalCostsList content, and subscribes ModelLoaded so both inventories arrive for
 * later commands. An upgrade click runs a coroutine that checks ownership, the upgrade row and
 * funds, then executes the upgrade command. It plays a dot animation, judges success by the level
 * change and calls Init again to redraw. Removal goes through a confirm dialog, runs the remove
 * command, closes this popup and refreshes the roster's memory tab.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using Pegasus.Model.Character;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


namespace Pegasus.UX.Popup
{
  public class MemoryEditingPopup : PopupBase
  {
    /// <summary>
    /// Memory being shown, set by Init. Every later lookup, upgrade and removal keys its rule rows
    /// by this memory's Rarity and Level.
    /// </summary>
    private MemoryModel _memory;

    [SerializeField]
    private MemoryPolaroid _polaroid;

    [SerializeField]
    private RarityHelper _memoryRarity;

    [SerializeField]
    private TMPro.TextMeshProUGUI _memoryLevelText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _memoryNameText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _memoryTagText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _memoryEffectText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _memoryStoryText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _memoryUpgradedEffectText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _upgradeButtonText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _upgradeButtonTextSuccessful;

    [SerializeField]
    private TMPro.TextMeshProUGUI _upgradeButtonTextFailed;

    [SerializeField]
    private Button _upgradeButton;

    [SerializeField]
    private TMPro.TextMeshProUGUI _currencyAmountText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _upgradeCostText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _removeButtonText;

    [SerializeField]
    private Button _removeButton;

    [SerializeField]
    private Button _closeButton;

    [SerializeField]
    private GameObject _canUpgradeRoot;

    [SerializeField]
    private RectTransform _memoryStoryTextRectTransform; // childs height fit rect is not working very well so we need to handle the inner container's height seperatly (only for story since it is the one with the most risk of mangling the popup's size)


    /// <summary>
    /// Filled by ModelLoaded. UpgradeMemory and the removal command dereference these, so both must
    /// have been delivered before those run.
    /// </summary>
    private MemoryInventoryModel _memoryInventory;
    private CharacterInventoryModel _characterInventory;
    /// <summary>
    /// True when MemoryUpgradeList has a row for the memory's current rarity and level, meaning a
    /// further level exists. Set by Init and read by UpdateUpgradeCost.
    /// </summary>
    private bool _canUpgrade;

    // This can represent two cases: 
    // 1. Memory has already been equipped to this char
    // 2. Memory is taken from inventory, without the context of the equipped character. 
    //    In this case, the variable must be set to null.
    //   
    // We can used the above knowledge to decide whether this popup should display 'remove' button or not.
    // It should only be displayed when this character stores already equipped match

    // This cleaner solution allows us not to carry the context of where the memory comes from (roster popup, level up popup?) and 
    // not to pollute the memory model with pieces of data that are supposed to be transponded client-side

    // Inventory memories, upgrading and removal is performed without a reference to this character, because
    // the same memory can be present in the player's inventory AND in some team character's memory slot
    // Because of that it would theoretically not be possible to deduce if the memory is equipped when it's clicked (but not upgraded / removed)
    // in the app, making it impossible to determine, whether the memory is in character's slot or in the player's inventory.
    private CharacterModel _characterWithMemory;
    
    /// <summary>
    /// Re-entry guard for UpgradeMemory. It stays true from the start of an upgrade until the
    /// result animation ends and is reset on each failed check.
    /// </summary>
    private bool _upgrading;

    /// <summary>
    /// Player model cached by Init. Its Cashier answers the affordability checks and is handed to
    /// the upgrade and removal commands.
    /// </summary>
    private PegasusModel _primaryModel;

    /// <summary>
    /// Called on open and again after each upgrade result, so every label, button state and
    /// visibility is rewritten from the memory's current values rather than carried over.
    /// </summary>
    public void Init(Pegasus.Model.Character.MemoryModel memory, CharacterModel characterWithMemory)
    {
      _primaryModel = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel;
      _characterWithMemory = characterWithMemory;

      // Each subscription hands its loaded model to ModelLoaded, which stores it by type.
      SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<CharacterInventoryModel>(_primaryModel.CharacterInventoryDynamic, ModelLoaded);
      SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<MemoryInventoryModel>(_primaryModel.MemoryInventoryDynamic, ModelLoaded);

      if (memory == null)
      {
        throw new Exception("Cannot Init MemoryEditingPopup for null memory");
      }

      UpdateCurrency();

      _memory = memory;

      _polaroid.Init(memory, characterWithMemory, null, null);

      _memoryRarity.SetRarity(_memory.Rarity);
      _memoryNameText.text = Localization.Instance.GetMemoryName(_memory.Id);

      // The memory's Id must exist in MemoriesList, because the TagId of the found definition is
      // read without a null check.
      Pegasus.Model.Memories memoryDefinition =
          SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<Pegasus.Model.MemoriesList>("BinaryGed/MemoriesList")
              .Find((Pegasus.Model.Memories m) => { return m.Id == memory.Id; });
      _memoryTagText.text = Localization.Instance.GetMemoryTagName(memoryDefinition.TagId);

      _memoryStoryText.text = Localization.Instance.GetMemoryStory(_memory.Id, _memory.Rarity);
      // Forces TextMeshPro to lay out the new story now so renderedHeight reflects it. Mathf.Max
      // keeps the container at least 1 unit tall when the story renders empty.
      _memoryStoryText.ForceMeshUpdate();

      _memoryStoryTextRectTransform.sizeDelta = new Vector2(_memoryStoryTextRectTransform.sizeDelta.x,
         Mathf.Max(1, _memoryStoryText.renderedHeight));

      _memoryEffectText.text = UXHelpers.GetMemoryDescription(memory, false);

      // Level 1 hides the badge; level 3, for example, shows "+3".
      if (memory.Level > 1)
      {
        _memoryLevelText.text = "+" + memory.Level.ToString();
        _memoryLevelText.gameObject.SetActive(true);
      }
      else
      {
        _memoryLevelText.gameObject.SetActive(false);
      }


      // Check from the data whether the memory can be upgraded
      Pegasus.Model.MemoryUpgrade upgradeDefinition =
          SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<Pegasus.Model.MemoryUpgradeList>("BinaryGed/MemoryUpgradeList")
              .Find((Pegasus.Model.MemoryUpgrade memoryUpgrade) =>
              {
                return memoryUpgrade.Rarity == _memory.Rarity && memoryUpgrade.Level == _memory.Level;
              });

      // No row means the memory is at its top level. For example, if rows for its rarity stop at
      // level 4, a level 5 memory gets a disabled button, the full-level caption and a blank cost.
      _canUpgrade = upgradeDefinition != null;

      _upgradeButton.interactable = _canUpgrade;
      // Hides the result captions that an earlier ShowUpgradeSuccessful or ShowUpgradeFailed left
      // visible before this redraw.
      _upgradeButtonTextFailed.gameObject.SetActive(false);
      _upgradeButtonTextSuccessful.gameObject.SetActive(false);
      _upgradeButtonText.gameObject.SetActive(true);

      _canUpgradeRoot.SetActive(_canUpgrade);

      if (_canUpgrade)
      {
        _memoryUpgradedEffectText.text = UXHelpers.GetMemoryDescription(memory, true);
        _upgradeButtonText.text = Localization.Instance.GetText("LOC_MEMORY_UPGRADE");
        _upgradeCostText.text = upgradeDefinition.Cost.ToString();
      }
      else
      {
        _memoryUpgradedEffectText.text = string.Empty;
        _upgradeButtonText.text = Localization.Instance.GetText("LOC_MEMORY_AT_FULL_LEVEL");
        _upgradeCostText.text = string.Empty;
      }

      // The remove button appears only with a character context, so RemoveMemoryCommand always
      // receives a non-null character.
      if (characterWithMemory != null)
      {
        // remove button manipulation
        _removeButton.gameObject.SetActive(true);
        Pegasus.Model.MemoryRemovalCosts removalDefinition =
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<Pegasus.Model.MemoryRemovalCostsList>("BinaryGed/MemoryRemovalCostsList")
                .Find((Pegasus.Model.MemoryRemovalCosts memoryRemoval) => { return memoryRemoval.Level == _memory.Level && memoryRemoval.Rarity == _memory.Rarity; });

        // When a character is present, a removal row for this level and rarity is required, and
        // Init throws without one.
        if (removalDefinition == null)
        {
          throw new Exception(string.Format("Memory removal definition not found in GED level: {0} rarity: {1}", _memory.Level, _memory.Rarity));
        }

        _removeButtonText.text = Localization.Instance.GetText("LOC_REMOVE_MEMORY_BUTTON");

        // Disable button if you can't afford removal
        if (_primaryModel.Cashier.CanAfford(removalDefinition.CurrencyType, removalDefinition.CurrencyCost))
        {
          _removeButton.interactable = true;
        }
        else
        {
          _removeButton.interactable = false;
        }
      }
      else
      {
        _removeButton.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Uses a type test to route each loaded model to the matching field; models of any other type
    /// are ignored.
    /// </summary>
    private void ModelLoaded(Brivatec.Sdk.Model model)
    {
      if (model is CharacterInventoryModel)
      {
        _characterInventory = model as CharacterInventoryModel;
      }
      else if (model is MemoryInventoryModel)
      {
        _memoryInventory = model as MemoryInventoryModel;
      }
    }

    /// <summary>
    /// Opens an additive notification over this popup with a localized title, a localized body and
    /// an OK button. UpgradeMemory uses it on each failed check.
    /// </summary>
    private void ShowPopup(string titleLocKey, string textLocKey)
    {
      SingletonMonoBehaviour<PopupManager>.Instance.Open(PopupManager.OpenFlags.Additive, (NotificationPopup popup) =>
      {
        popup.Init(Localization.Instance.GetText(titleLocKey), Localization.Instance.GetText(textLocKey), Localization.Instance.GetText("LOC_OK"), null, null);
      });
    }

    #region Memory Upgrading

    public void OnUpgradeButtonClicked()
    {
      // Runs as a coroutine so the animation and the result delay can span frames. The _upgrading
      // flag inside drops repeated clicks.
      StartCoroutine(UpgradeMemory());
    }

    private IEnumerator UpgradeMemory()
    {
      // This variable acts as lock so user will not Spam the Upgrade button
      // It is locked only if all proper checks pass, otherwise it will throw exception and immediatly unlock
      if (_upgrading)
      {
        yield break;
      }
      _upgrading = true;

      // The memory counts as owned if it is in the memory inventory or in any character's memory
      // container; the character context is not consulted here.
      if (!_memoryInventory.Contains(_memory) && _characterInventory.Inventory.Find((character) => character.MemoryContainer.HasMemory(_memory)) == null)
      {
        ShowPopup("LOC_ERROR_MEMORY_NOT_FOUND_TITLE", "LOC_ERROR_MEMORY_NOT_FOUND_TEXT");
        _upgrading = false;
        // Throwing ends the coroutine. The lock was released just before, so a later click can try
        // again.
        throw new Exception("Player doesn't own the memory");
      }

      // Looks the row up again from the current rarity and level rather than relying on
      // _canUpgrade. A missing row or insufficient funds each shows a notification, unlocks and
      // throws.
      Pegasus.Model.MemoryUpgrade memoryUpgradeDefinition =
          SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<Pegasus.Model.MemoryUpgradeList>("BinaryGed/MemoryUpgradeList")
          .Find((m) => m.Rarity == _memory.Rarity && m.Level == _memory.Level);

      if (memoryUpgradeDefinition == null)
      {
        ShowPopup("LOC_ERROR_MEMORY_CANNOT_UPGRADE_TITLE", "LOC_ERROR_MEMORY_CANNOT_UPGRADE_TEXT");
        _upgrading = false;
        throw new Exception(string.Format("Memory upgrade definition not found for! MemoryID:{0}, Level:{1}, Rarity{2}", _memory.Id, _memory.Level, _memory.Rarity));
      }

      if (!_primaryModel.Cashier.CanAfford(memoryUpgradeDefinition.CostCurrencyType, memoryUpgradeDefinition.Cost))
      {
        ShowPopup("LOC_ERROR_NOT_ENOUGH_CURRENCY_TITLE", "LOC_ERROR_NOT_ENOUGH_CURRENCY_TEXT");
        _upgrading = false;
        throw new Exception("Not enough cash for memory upgrade");
      }

      // The result is read back from the level: 3 before and 4 after counts as success, and any
      // other value counts as failure.
      int memoryLevelBeforeUpgrade = _memory.Level;

      SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand
        (new Pegasus.Model.Character.UpgradeMemoryCommand(_memory, _primaryModel.Cashier, _characterInventory, _memoryInventory));

      // Refreshes the currency label right after the command executes, before the animation
      // starts.
      UpdateCurrency();

      yield return ShowUpgrading();

      if (_memory.Level == memoryLevelBeforeUpgrade + 1)
      {
        yield return ShowUpgradeSuccessful();
      }
      else
      {
        yield return ShowUpgradeFailed();
      }

      _upgrading = false;
    }

    /// <summary>
    /// Disables close and remove, clears the upgrade caption and appends ". " three times at
    /// half-second steps, so the animation lasts 1.5 seconds. The result coroutines re-enable
    /// close.
    /// </summary>
    private IEnumerator ShowUpgrading()
    {
      _removeButton.interactable = false;
      _closeButton.interactable = false;
      _upgradeButtonText.text = string.Empty;
      for (int i = 0; i < 3; ++i)
      {
        _upgradeButtonText.text += ". ";
        yield return new WaitForSeconds(1f / 2f);
      }
    }

    /// <summary>
    /// Applies the same affordability rule as Init after an upgrade has changed the level and the
    /// funds. It does nothing without a character context and throws if the new level and rarity
    /// have no removal row.
    /// </summary>
    private void RefreshRemoveButton()
    {
      if (_characterWithMemory != null)
      {
        Pegasus.Model.MemoryRemovalCosts removalDefinition =
              SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<Pegasus.Model.MemoryRemovalCostsList>("BinaryGed/MemoryRemovalCostsList")
                  .Find((Pegasus.Model.MemoryRemovalCosts memoryRemoval) => { return memoryRemoval.Level == _memory.Level && memoryRemoval.Rarity == _memory.Rarity; });

        if (removalDefinition == null)
        {
          throw new Exception(string.Format("Memory removal definition not found in GED level: {0} rarity: {1}", _memory.Level, _memory.Rarity));
        }

        // Disable button if you can't afford removal
        if (_primaryModel.Cashier.CanAfford(removalDefinition.CurrencyType, removalDefinition.CurrencyCost))
        {
          _removeButton.interactable = true;
        }
        else
        {
          _removeButton.interactable = false;
        }
      }
    }

    /// <summary>
    /// Shows the success caption for two seconds, then restores button states and calls Init, which
    /// hides both result captions and redraws for the new level.
    /// </summary>
    private IEnumerator ShowUpgradeSuccessful()
    {
      _upgradeButtonText.gameObject.SetActive(false);
      _upgradeButtonTextSuccessful.gameObject.SetActive(true);

      yield return new WaitForSeconds(2f);

      RefreshRemoveButton();

      _closeButton.interactable = true;
      Init(_memory, _characterWithMemory);
    }

    /// <summary>
    /// Same sequence as ShowUpgradeSuccessful but with the failure caption. Init then redraws for
    /// whatever level the memory now has.
    /// </summary>
    private IEnumerator ShowUpgradeFailed()
    {
      _upgradeButtonText.gameObject.SetActive(false);
      _upgradeButtonTextFailed.gameObject.SetActive(true);

      yield return new WaitForSeconds(2f);

      RefreshRemoveButton();

      _closeButton.interactable = true;
      Init(_memory, _characterWithMemory);
    }

    #endregion

    /// <summary>
    /// Writes the cashier amount into the currency label. It is called on each Init and after the
    /// upgrade command.
    /// </summary>
    private void UpdateCurrency()
    {
      _currencyAmountText.text = _primaryModel.Cashier.GetCurrencyAmount(1, 0).ToString();
    }

    private void UpdateUpgradeCost()
    {
      if (_canUpgrade)
      {
        Pegasus.Model.MemoryUpgrade memoryUpgradeDefinition =
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<Pegasus.Model.MemoryUpgradeList>("BinaryGed/MemoryUpgradeList")
            .Find((m) => m.Rarity == _memory.Rarity && m.Level == _memory.Level);

        if (memoryUpgradeDefinition != null)
        {
          _currencyAmountText.text = memoryUpgradeDefinition.Cost.ToString();
        }
      }
    }

    #region Memory Removing

    /// <summary>
    /// Asks the popup manager for the roster popup so its memory tab reflects changes made here,
    /// then closes this popup.
    /// </summary>
    public void OnCloseClicked()
    {
      SingletonMonoBehaviour<PopupManager>.Instance.Get<CharacterRosterPopup>((popup) =>
      {
        popup.UpdateMemoryTab();
      });
      SingletonMonoBehaviour<PopupManager>.Instance.Close<MemoryEditingPopup>();
    }

    /// <summary>
    /// Opens an additive confirmation dialog whose text quotes the removal cost and currency name
    /// from the row for the memory's current level and rarity.
    /// </summary>
    public void OnRemoveClicked()
    {
      SingletonMonoBehaviour<PopupManager>.Instance.Open(PopupManager.OpenFlags.Additive, (DialogPopup popup) =>
      {
        Pegasus.Model.MemoryRemovalCosts removalDefinition =
              SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<Pegasus.Model.MemoryRemovalCostsList>("BinaryGed/MemoryRemovalCostsList")
                  .Find((Pegasus.Model.MemoryRemovalCosts memoryRemoval) => { return memoryRemoval.Level == _memory.Level && memoryRemoval.Rarity == _memory.Rarity; });
        popup.Init(Localization.Instance.GetText("LOC_MEMORY_REMOVE_TITLE"),
          Localization.Instance.GetText("LOC_MEMORY_REMOVE_TEXT", removalDefinition.CurrencyCost,Localization.Instance.GetCurrencyName(removalDefinition.CurrencyType)),
          Localization.Instance.GetText("LOC_MEMORY_REMOVE_YES"),
          Localization.Instance.GetText("LOC_MEMORY_REMOVE_NO"),
          (bool yes) =>
          {
            // Only a confirmed answer acts: the remove command runs first, then this popup closes
            // and the roster's memory tab is refreshed. Declining changes nothing.
            if (yes)
            {
              SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand
         (new Pegasus.Model.Character.RemoveMemoryCommand(_memory, _characterWithMemory, _memoryInventory, _primaryModel.Cashier));

              SingletonMonoBehaviour<PopupManager>.Instance.Close<MemoryEditingPopup>();

              SingletonMonoBehaviour<PopupManager>.Instance.Get<CharacterRosterPopup>((roster) =>
              {
                roster.UpdateMemoryTab();
              });
            }
          });
      });

    }
    #endregion
  }
}
