/*
 * Map marker for a case's current target. Init replaces the button's click handler and, when the
 * case reports a current target id, loads that character's icon asynchronously into the target
 * image.
 */
using QuareTor.Sdk.Core;
using Pegasus.Model.Missions;
using Pegasus.UX;
using Pegasus.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.Map
{
    public class MapCaseTarget : MapItem
    {
        [SerializeField] private Image _targetImage;
        [SerializeField] private Button _button;

        public string Id;

        public RectTransform SafeArea;
        private int _timedMissionId;

        internal void Init(CaseProgressionModel caseProgression, UnityEngine.Events.UnityAction onClicked)
        {
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(onClicked);

            string id = caseProgression.GetCurrentTarget(GameManager.Instance.Pipeline.ContentManager);
            // A null id leaves the image as it was.
            if (id != null)
            {
                CharacterRosterIconHolder.AsyncSetIcon(_targetImage, CharacterHelpers.GetCharacterVisualId(id));
            }
            
        }
    }
}
