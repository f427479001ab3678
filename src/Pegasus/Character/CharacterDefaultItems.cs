using System;

namespace Pegasus.Character
{
    /// <summary>
    /// The item pairs a character holds by default.
    /// </summary>
    public static class CharacterDefaultItems
    {
        /// <summary>
        /// The items of both hands; either hand may be empty.
        /// </summary>
        [Serializable]
        public struct ItemPair
        {
            public CharacterItem RightHandItem;

            public CharacterItem LeftHandItem;

            public ItemPair(CharacterItem rightHandItem, CharacterItem leftHandItem)
            {
                RightHandItem = rightHandItem;
                LeftHandItem = leftHandItem;
            }
        }
    }
}
