/*
 * Links a combat unit to its character animation: navigator move events toggle the moving flag,
 * and attack and hit calls are forwarded, all skipped when no Character is assigned.
 */
using UnityEngine;
using Pegasus.Core;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.Navigation;
using System.Collections.Generic;

namespace Pegasus.Combat
{
    [SelectionBase]
    public class CombatUnit : MonoBehaviour
    {
        public CharacterAnimation Character;
        public UnitNavigator Navigator;
        public CharacterStats Stats;
        public List<ISkill> Skills;

        /// <summary>
        /// The navigator and node arguments only match the event's signature and are not used.
        /// </summary>
        private void StartMoving(UnitNavigator navigator, UnitNavigation.Node node)
        {
            Character.IsMoving = true;
        }

        private void EndMoving(UnitNavigator navigator, UnitNavigation.Node node)
        {
            Character.IsMoving = false;
        }

        /// <summary>
        /// Needs Navigator set when Character is present; every call adds the listeners once more.
        /// </summary>
        internal void SetupAnimations()
        {
            if (Character != null)
            {
                Navigator.OnStartMoving.AddListener(StartMoving);
                Navigator.OnEndMoving.AddListener(EndMoving);
            }
        }

        internal void PerformAttack(int attackIndex)
        {
            if (Character != null)
            {
                Character.PerformAttack(attackIndex);
            }
        }

        internal void HitEffect(int hitIndex, bool takeDamage, bool receiveHealing, bool isDisabled, bool isTaunted, bool isDead)
        {
            if (Character != null)
            {
                Character.HitEffect(hitIndex, takeDamage, receiveHealing, isDisabled, isTaunted, isDead);
            }
        }
    }
}
