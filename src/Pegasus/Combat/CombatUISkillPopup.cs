/*
 * Sizes and toggles the skill detail popup: the box grows from its starting height by the height
 * of the extra description lines, and an Animator bool shows or hides it.
 */
using TMPro;
using UnityEngine;

namespace Pegasus.Combat
{
    public class CombatUISkillPopup : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _PopupRect;
        [SerializeField]
        private float _PopupOriginalHeight;

        [SerializeField]
        private TMP_Text _skillNameField;
        [SerializeField]
        private TMP_Text _skillDescriptionField;

        private float _descriptionHeight;
        private float _descriptionSpacing;

        private string _skillName;
        private string _skillDescription;

        [SerializeField]
        private Animator _animator;
        private readonly int anmIsPopupActive = Animator.StringToHash("IsPopupActive");

        private void Awake()
        {
            // Overwrites the serialized value with the rect's laid-out height, so it is the base
            // every resize adds to.
            _PopupOriginalHeight = _PopupRect.sizeDelta.y;
        }

        private void Start()
        {
            SetBoxHeight();
        }

        public void SetSkillDetails(string name, string description)
        {
            _skillName = name;
            _skillDescription = description;

            _skillNameField.SetText(_skillName);
            _skillDescriptionField.SetText(_skillDescription);

            // Forces the text layout now so lineCount matches the new description. Each line after
            // the first adds fontSize + 4: a 20-point font with three lines gives spacing 24 and
            // extra height 48, while one line adds nothing.
            _skillDescriptionField.ForceMeshUpdate();
            _descriptionSpacing = _skillDescriptionField.fontSize + 4;
            _descriptionHeight = _skillDescriptionField.textInfo.lineCount * _descriptionSpacing - _descriptionSpacing;

            SetBoxHeight();
        }

        public void SetBoxHeight()
        {
            _PopupRect.sizeDelta = new Vector2(_PopupRect.sizeDelta.x, _PopupOriginalHeight + _descriptionHeight);
        }

        public void SetSkillButtonActive(bool isActive)
        {
            _animator.SetBool(anmIsPopupActive, isActive);
        }
    }
}
