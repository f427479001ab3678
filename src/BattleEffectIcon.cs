/*
 * Shows one combat status effect. SetIcon fills the icon and background asynchronously from the
 * effect id, and shows the duration label only when the duration is above 1. Awake caches the
 * label's GameObject so it can be toggled.
 */
using Pegasus.Combat;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleEffectIcon : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _duration;

    [SerializeField] private Image _bg;
    [SerializeField] private Image _icon;

    private GameObject _durationGameObject;

    public void Awake()
    {
        if (_durationGameObject == null)
        {
            _durationGameObject = _duration.gameObject;
        }
    }

    public void SetIcon(string id, int duration)
    {
        CombatStatEffectIconHolder.AsyncSetStatEffectIcon(_icon, _bg, id);

        // A duration of 1 or less, zero and negatives included, hides the label instead of showing
        // a number.
        if (duration > 1)
        {
            Pegasus.UX.UXHelpers.GameObjectSetActive(_durationGameObject, true);
            _duration.text = "" + duration;
        }
        else
        {
            Pegasus.UX.UXHelpers.GameObjectSetActive(_durationGameObject, false);
        }
    }

}
