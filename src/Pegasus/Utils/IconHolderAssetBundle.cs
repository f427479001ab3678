/*
 * Defines serializable icon entries of an id plus a sprite, one kind also carrying a colour, and a
 * holder that puts the sprite for an id onto a UI Image. AsyncSetIcon hands the work to
 * AssetHolderBundle<T>.Async, and SetIcon runs once the callback receives the instance. SetIcon
 * reads the entry through the inherited indexer, so an empty or unknown id shows _missingData's
 * sprite.
 */
using QuareTor.Sdk.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.Utils
{
    [System.Serializable]
    public struct BaseIconData : IIconData, IAssetData
    {
        [SerializeField]
        private string _id;
        [SerializeField]
        private Sprite _icon;

        #region IIconData implementation

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        public Sprite Icon
        {
            get
            {
                return _icon;
            }

            set
            {
                _icon = value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Same id and sprite pair as BaseIconData, plus a public Color that Unity serializes with the
    /// entry.
    /// </summary>
    [System.Serializable]
    public struct ColorIconData : IIconData, IAssetData
    {
        [SerializeField]
        private string _id;
        [SerializeField]
        private Sprite _icon;
        public Color Color;

        #region IIconData implementation

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        public Sprite Icon
        {
            get
            {
                return _icon;
            }

            set
            {
                _icon = value;
            }
        }
        #endregion
    }

    public class IconHolderAssetBundle<T, T2> : DataHolderAssetBundle<T, T2> where T : IconHolderAssetBundle<T, T2>
                                                                             where T2 : IIconData
    {
        /// <summary>
        /// Nothing is assigned until Async hands over the holder instance, so the image changes
        /// later rather than during this call.
        /// </summary>
        public static void AsyncSetIcon(Image image, string id)
        {
            AssetHolderBundle<T>.Async(instance =>
            {
                instance.SetIcon(image, id);
            });
        }

        /// <summary>
        /// Virtual so that subclasses can do more than set the sprite. This base version only
        /// assigns the Icon of the entry returned for id.
        /// </summary>
        protected virtual void SetIcon(Image image, string id)
        {
            image.sprite = this[id].Icon;
        }
    }
}
