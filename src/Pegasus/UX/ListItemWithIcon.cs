/*
 * Fills a list entry with description text and an optional sprite, and hides the image object when
 * the sprite is null.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX
{
    public class ListItemWithIcon : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _descriptionText;

        [SerializeField]
        private Image _image;

        public void Init(string text, Sprite sprite)
        {
            //if sprite is null, we just hide the image field
            if (sprite == null)
            {
                _image.gameObject.SetActive(false);
            }
            else
            {
                // Turning the object back on is needed because an earlier Init call with a null
                // sprite may have hidden it.
                _image.gameObject.SetActive(true);
                _image.sprite = sprite;
            }

            _descriptionText.text = text;
        }
    }
}
