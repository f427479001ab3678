/*
 * Defines a content row that links a user id to a target id and carries a general modifier plus
 * three damage modifiers, together with a serializable list type for such rows.
 */
using Brivatec.Sdk;
using System.Collections.Generic;

namespace Pegasus.Model
{
    public class CharacterAlignment : IGedItem
    {
        public bool Active { get; set; }
        public string Id { get; set; }
        public int UserId { get; set; }
        public int TargetId { get; set; }
        public float Modifier { get; set; }
        public float EnforcerDamageModifier { get; set; }
        public float EliteDamageModifier { get; set; }
        public float UndergoundDamageModifier { get; set; }
    }

    public class CharacterAlignmentList : List<CharacterAlignment>, IBrivatecSerializable
    {
        public CharacterAlignmentList() {}
        public CharacterAlignmentList(List<CharacterAlignment> subject) : base(subject) {}
    }
}
