/*
 * Provides extension helpers for two jobs: recursively putting a GameObject tree on one layer, and
 * mapping a character id to the visual id found in the content-managed character list.
 */
using System;
using UnityEngine;

namespace Pegasus.Utils
{
    public static class CharacterHelpers
    {

        /// <summary>
        /// Every descendant ends up on the layer. Children that have children are handled by the
        /// recursive call, which also sets that child's own layer, and leaves are set directly.
        /// Returns parent so calls can be chained.
        /// </summary>
        public static GameObject ChangeAllLayersInGameObject(this GameObject parent, int layer)
        {

            parent.layer = layer;

            foreach (Transform childTransform in parent.transform)
            {
                if (childTransform.childCount > 0)
                {
                    ChangeAllLayersInGameObject(childTransform.gameObject, layer);
                }
                else
                {
                    childTransform.gameObject.layer = layer;
                }
            }

            return parent;
        }

        /// <summary>
        /// Throws for an id missing from the list. A null or empty VisualId falls back to the id
        /// itself, so "x" with VisualId "" returns "x".
        /// </summary>
        public static string GetCharacterVisualId(this string characterId)
        {
            var characterEntry = GameManager.Instance.Pipeline.ContentManager.GetContent<Model.CharactersList>("BinaryGed/CharactersList").Find((item) => { return item.Id == characterId; });

            if (characterEntry == null)
            {
                throw new System.Exception("Character not found, id: " + characterId);
            }

            return string.IsNullOrEmpty(characterEntry.VisualId) ? characterId : characterEntry.VisualId;
        }
    }
}
