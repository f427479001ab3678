/*
 * Asset that holds icon entries by id, each also carrying a separate location sprite. UI code
 * assigns that sprite once the holder instance is delivered asynchronously.
 */
using Pegasus.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX
{
    [CreateAssetMenu(fileName = "MapLocationIconHolder.asset", menuName = "Pegasus/Map Location Icon Holder")]
    public class MapLocationIconHolder : IconHolderAssetBundle<MapLocationIconHolder, MapLocationIconHolder.LocationIconData>
    {
        [Serializable]
        public struct LocationIconData : IIconData, IAssetData
        {
            [SerializeField]
            private string _id;
            [SerializeField]
            private Sprite _icon;
            /// <summary>
            /// Distinct from Icon; AsyncSetLocationImage reads this field, not Icon.
            /// </summary>
            public Sprite LocationImage;

            public string Id { get => _id; set => _id = value; }
            public Sprite Icon { get => _icon; set => _icon = value; }
        }

        public static void AsyncSetLocationImage(Image image, string id)
        {
            MapLocationIconHolder.Async((instance) =>
            {
                // Runs only when the instance is delivered, so the image may change after this
                // method returns.
                image.sprite = instance[id].LocationImage;
            });
        }
    }
}
