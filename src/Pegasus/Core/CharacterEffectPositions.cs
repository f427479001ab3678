/*
 * Groups six serializable Transform anchors on a character: the head, the torso, both hands and
 * both feet. Any anchor left unassigned is null.
 */
using Pegasus;
using Pegasus.Combat;
using Pegasus.Model.Character;
using Pegasus.Utils;
using UnityEngine;

namespace Pegasus.Core
{
    [System.Serializable]
    public struct CharacterEffectPositions
    {
        public Transform Head;
        public Transform Torso;
        public Transform RightHand;
        public Transform LeftHand;
        public Transform RightFoot;
        public Transform LeftFoot;
    }
}
