using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// Raises a max-level character's rarity, spending the materials the EvolutionAmountsList row
    /// for its class and rarity asks for (up to four; a slot with an empty id asks for nothing).
    /// </summary>
    public class EvolveCharacterCommand : ModelCommand
    {
        public ModelRef<CharacterModel> Character;
        public ModelRef<EvolutionMaterialContainerModel> Materials;

        public EvolveCharacterCommand()
        {
        }

        public EvolveCharacterCommand(CharacterModel character, EvolutionMaterialContainerModel materials)
        {
            Character = new ModelRef<CharacterModel>(character);
            Materials = new ModelRef<EvolutionMaterialContainerModel>(materials);
        }

        public override void Execute(ModelCommandContext context)
        {
            CharacterModel character = Character.Ref;
            if (!character.Progression.IsAtMaxLevel(context.ContentManager))
            {
                throw new Exception("Character is not at max level");
            }

            if (character.Progression.IsAtMaxRarity())
            {
                throw new Exception("Character is already at max rarity");
            }

            int alignment = character.GetAlignment(context.ContentManager);
            EvolutionAmounts amounts = context.ContentManager.GetContent<EvolutionAmountsList>("BinaryGed/EvolutionAmountsList")
                .Find(a => a.AlignmentId == alignment && a.CharacterRarity == character.Progression.Rarity);
            if (amounts == null)
            {
                throw new Exception($"Evolution amounts not found! Alignment:{alignment}, Rarity:{character.Progression.Rarity}");
            }

            // Everything is checked before anything is spent.
            for (int i = 0; i < 4; i++)
            {
                if (!string.IsNullOrEmpty(GetEvolveItemId(amounts, i)) &&
                    Materials.Ref.GetAmount(GetEvolveItemId(amounts, i), GetEvolveItemAlignment(amounts, i), GetEvolveItemRarity(amounts, i)) < GetEvolveItemAmount(amounts, i))
                {
                    throw new Exception("Not enough evolution material: " + GetEvolveItemId(amounts, i));
                }
            }

            for (int i = 0; i < 4; i++)
            {
                if (!string.IsNullOrEmpty(GetEvolveItemId(amounts, i)))
                {
                    Materials.Ref.Remove(GetEvolveItemId(amounts, i), GetEvolveItemRarity(amounts, i), GetEvolveItemAmount(amounts, i));
                }
            }

            character.EvolveCharacter(context);
        }

        public static string GetEvolveItemId(EvolutionAmounts amounts, int index)
        {
            switch (index)
            {
                case 0: return amounts.RequiredMaterial1;
                case 1: return amounts.RequiredMaterial2;
                case 2: return amounts.RequiredMaterial3;
                case 3: return amounts.RequiredMaterial4;
                default: throw new ArgumentOutOfRangeException("index");
            }
        }

        public static int GetEvolveItemAlignment(EvolutionAmounts amounts, int index)
        {
            switch (index)
            {
                case 0: return amounts.MaterialAlignment1;
                case 1: return amounts.MaterialAlignment2;
                case 2: return amounts.MaterialAlignment3;
                case 3: return amounts.MaterialAlignment4;
                default: throw new ArgumentOutOfRangeException("index");
            }
        }

        public static int GetEvolveItemRarity(EvolutionAmounts amounts, int index)
        {
            switch (index)
            {
                case 0: return amounts.MaterialRarity1;
                case 1: return amounts.MaterialRarity2;
                case 2: return amounts.MaterialRarity3;
                case 3: return amounts.MaterialRarity4;
                default: throw new ArgumentOutOfRangeException("index");
            }
        }

        public static int GetEvolveItemAmount(EvolutionAmounts amounts, int index)
        {
            switch (index)
            {
                case 0: return amounts.RequiredMaterialAmount1;
                case 1: return amounts.RequiredMaterialAmount2;
                case 2: return amounts.RequiredMaterialAmount3;
                case 3: return amounts.RequiredMaterialAmount4;
                default: throw new ArgumentOutOfRangeException("index");
            }
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {Character, Materials};
        }
    }
}
