/*
 * Defines the discoverable record registered as "PlayerCharacter", which describes one character
 * of one player. It also provides helpers that build the record's id string and compare records by
 * value.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Persistence;

namespace Pegasus.Model.Discovery
{
    [DiscoverableAttribute ("PlayerCharacter")]
    public class PlayerCharacterDiscovery : IDiscoverable
    {
        public string CharacterId;
        public Int32 Level;
        public Guid PlayerId;

        public static string GetId( PlayerCharacterDiscovery character )
        {
            // The player Guid goes through ToString, so the first part of the id is the Guid's
            // default hyphenated text form.
            return GetId( character.PlayerId.ToString(), character.CharacterId );
        }

        /// <summary>
        /// Joins the two parts with an underscore, so playerId "p" and characterId "c" give "p_c".
        /// String.Join writes a null part as an empty string, so a null characterId gives "p_".
        /// </summary>
        public static string GetId( string playerId, string characterId )
        {
            var components = new string[]{
                playerId,
                characterId
            };


            return String.Join( "_", components );
        }

        public override bool Equals(object obj)
        {
            var model = obj as PlayerCharacterDiscovery;

            // Records are equal only when CharacterId, Level and PlayerId all match. A null
            // argument, or an object of another type, fails the cast and compares unequal.
            return model != null && CharacterId == model.CharacterId && Level == model.Level && PlayerId.Equals(model.PlayerId);
        }

        public override int GetHashCode()
        {
            var hashCode = 1539888543;

            // Combines the same three fields that Equals compares, so equal records get equal hash
            // codes. The multiplications can overflow; in the default unchecked context they wrap
            // around instead of throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CharacterId);
            hashCode = hashCode * -1521134295 + Level.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<System.Guid>.Default.GetHashCode(PlayerId);

            return hashCode;
        }
    }
}
