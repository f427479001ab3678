/*
 * Shows a character detail popup: the localized name, rarity stars, up to one panel per skill with
 * icon, name, description and energy pips, a class-based alignment icon and a 3D model of the
 * character. Init first hides every skill info panel and starts loading the model. It then finds
 * the character's record by id in the content list and fills the widgets from it. The skill click
 * handlers show one info panel at a time, and closing the popup destroys the model before asking
 * the popup manager to close it.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Combat;
using Pegasus.Model;
using Pegasus.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class CharacterPopup : PopupBase
    {
        [SerializeField]
        private TextMeshProUGUI _characterName;

        [SerializeField]
        private UnityEngine.UI.Image _characterAlignment;

        /// <summary>
        /// The skill lists are indexed by skill position, so each must have at least as many
        /// entries as the character has skills.
        /// </summary>
        [SerializeField]
        private System.Collections.Generic.List<Image> _skills;

        [SerializeField]
        private System.Collections.Generic.List<Image> _skillsBG;

        [SerializeField]
        private System.Collections.Generic.List<GameObject> _skillsInfos;

        [SerializeField]
        private System.Collections.Generic.List<TextMeshProUGUI> _skillsName;

        [SerializeField]
        private System.Collections.Generic.List<TextMeshProUGUI> _skillsDesc;

        [SerializeField]
        private System.Collections.Generic.List<Image> _stars;

        /// <summary>
        /// A flat list of energy pips, five per skill: skill i uses entries i*5 to i*5+4.
        /// </summary>
        [SerializeField]
        private System.Collections.Generic.List<Image> _energy;

        [SerializeField]
        private System.Collections.Generic.List<Sprite> _alignmentIcons;

        [SerializeField]
        private GameObject _characterSlot;

        /// <summary>
        /// The model spawned for the current character; it is replaced on each ShowCharacter and
        /// destroyed on close.
        /// </summary>
        GameObject _character;

        public void Init(string character, string rarityText)
        {
            int rarity = 0;
            // If the text does not parse, rarity stays 0 and no star is shown.
            int.TryParse(rarityText, out rarity);

            HideSkillInfos();
            ShowCharacter(character);
            Characters currentCharacterData = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").Find(a => a.Id == character);

            _characterName.text = Localization.Instance.GetCharacterName(CharacterHelpers.GetCharacterVisualId(character));
            // Enables the first rarity stars. For example, rarity 3 enables stars 0, 1 and 2 and
            // disables the rest.
            for (int i = 0; i < _stars.Count; ++i)
            {
                _stars[i].enabled = i < rarity;
            }
            
            string[] skills = currentCharacterData.GetSkills();
            for (int i = 0; i < skills.Length; i++)
            {
                // Looks up each skill's record by id in the skills content list to get its icon
                // and energy cost.
                Skills currentSkill = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<SkillsList>("BinaryGed/SkillsList").Find(a => a.Id == skills[i]);
                
                CombatSkillIconHolder.AsyncSetSkillIcon(_skills[i], _skillsBG[i], currentSkill.SkillIconID);
                _skillsName[i].text = Localization.Instance.GetSkillName(skills[i]);
                _skillsDesc[i].text = Localization.Instance.GetSkillDescription(skills[i], SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
                // Shows as many pips as the floored energy cost, at most five. For example, skill
                // 1 with cost 2.7 floors to 2, which turns on entries 5 and 6 and hides 7 to 9.
                for (int j = 0; j < 5; j++)
                {
                    _energy[j + (i * 5)].gameObject.SetActive(j < Mathf.FloorToInt(currentSkill.EnergyCost));
                }
            }

            UpdateAlignment(currentCharacterData.ClassId);
        }

        /// <summary>
        /// Class ids 1, 2 and 3 map to icons 0, 1 and 2; any other id leaves the previous sprite in
        /// place.
        /// </summary>
        public void UpdateAlignment(int alignmentID)
        {
            switch(alignmentID)
            {
                case 1:
                    _characterAlignment.sprite = _alignmentIcons[0];
                    break;
                case 2:
                    _characterAlignment.sprite = _alignmentIcons[1];
                    break;

                case 3:
                    _characterAlignment.sprite = _alignmentIcons[2];
                    break;
            }
        }

        /// <summary>
        /// Hides every skill panel, so each click handler can then show just its own.
        /// </summary>
        public void HideSkillInfos()
        {
            for(int i =0;i< _skillsInfos.Count; i++)
            {
                _skillsInfos[i].SetActive(false);
            }
        }
        public void OnClickSkill1()
        {
            HideSkillInfos();
            _skillsInfos[0].SetActive(true);
        }

        public void OnClickSkill2()
        {
            HideSkillInfos();
            _skillsInfos[1].SetActive(true);
        }

        public void OnClickSkill3()
        {
            HideSkillInfos();
            _skillsInfos[2].SetActive(true);
        }

        public void OnClickSkill4()
        {
            HideSkillInfos();
            _skillsInfos[3].SetActive(true);
        }

        void ShowCharacter(string characterId)
        {
            // Removes the previously shown model before loading another one, so only one model is
            // kept in the slot.
            Destroy(_character);
            CharacterLoader.Instance.LoadCharacter(CharacterHelpers.GetCharacterVisualId(characterId), (prefab) => {
                _character = Instantiate(prefab, _characterSlot.transform);
                // Moves the whole model hierarchy onto the "PopupCharacters" layer.
                CharacterHelpers.ChangeAllLayersInGameObject(_character, LayerMask.NameToLayer("PopupCharacters"));
                // The transform is reset to the slot's origin with no rotation and scaled to 0.8,
                // so the model sits in the slot wherever the prefab was authored.
                _character.transform.localPosition = Vector3.zero;
                _character.transform.localRotation = Quaternion.identity;
                _character.transform.localScale = Vector3.one * 0.8f;
            });
        }

        public void OnClickClose()
        {
            // The model is destroyed here because it is a separate object spawned under the slot.
            Destroy(_character);
            PopupManager.Instance.Close<CharacterPopup>();
        }
    }
}
