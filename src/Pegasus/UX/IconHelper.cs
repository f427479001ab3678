using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX
{
    /// <summary>
    /// Helper to display icons easier.
    /// 
    /// </summary>
    public class IconHelper: MonoBehaviour
    {
        #region members
        [SerializeField]
        [Tooltip("Image that holds the icon sprite")]
        private Image _iconHolder;
        [SerializeField]
        [Tooltip("List of icons that will be loaded to the Icon Holder.")]
        private List<Sprite> _iconTextures;
        [SerializeField]
        [Tooltip("Sprite used for the icon if the value is out of bounds.")]
        private Sprite _missingIcon;
        #endregion //members

        #region properties

        /// <summary>
        /// Gets ot sets List of icons that will be loaded to the Icon Holder.
        /// </summary>
        public List<Sprite> IconTextures
        {
            get { return _iconTextures; }
            set
            {
                if (_iconTextures != value)
                {
                    _iconTextures = value;
                }
            }
        }
        /// <summary>
        /// Set's ths icon sprite depending on the value of the int.
        /// </summary>
        public int Icon
        {
            set
            {
                // Requires _iconTextures to be assigned before Icon is set.
                int length = _iconTextures.Count;

                // Any index outside 0 to Count - 1, including negatives, shows _missingIcon
                // instead of throwing; with 3 sprites, 3 and -1 both give the missing icon.
                if(length > value && value >= 0)
                {
                    _iconHolder.sprite = IconTextures[value];
                }
                else
                {
                    _iconHolder.sprite = _missingIcon;
                }
            }
        }
        #endregion //properties
    }
}
