/*
 * Scraps a duplicate character: it confirms the inventory holds a duplicate with the same id,
 * rarity and reference, and looks up the character's class in the CharactersList content. It then
 * removes the character from the inventory and pulls one reward gacha box whose name is built from
 * the class and the rarity.
 */
using Brivatec.Sdk;
using System;

namespace Pegasus.Model.Character
{
    public class ScrapCharacterCommand : ModelCommand
    {
        public ModelRef<CharacterInventoryModel> CharacterInventoryModel;
        public ModelRef<CashierModel> Cashier;
        public ModelRef<CharacterModel> Character;

        public ScrapCharacterCommand() { }

        public ScrapCharacterCommand(CharacterInventoryModel characterInventoryModel, CashierModel cashier, CharacterModel character)
        {
            this.Character = new ModelRef<CharacterModel>(character);
            this.CharacterInventoryModel = new ModelRef<CharacterInventoryModel>(characterInventoryModel);
            this.Cashier = new ModelRef<CashierModel>(cashier);
        }

        public override void Execute(ModelCommandContext context)
        {
            // The duplicate check runs first, so a failing check throws before the inventory or
            // the cashier is touched.
            if (!CharacterInventoryModel.Ref.HasDuplicate(Character.Ref.Id, Character.Ref.Progression.Rarity, Character.Ref.RefId))
            {
                throw new Exception("Character doesn't have duplicates");
            }

            var charactersList = context.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList");
            var characterDefinition = charactersList.Find(character => character.Id == Character.Ref.Id);
            
            string characterClass;
            // ClassId 2 with rarity 3 gives the box name GachaBox_CharacterScrapEliteRarity3; any
            // other class id leaves the class part empty, giving GachaBox_CharacterScrapRarity3.
            switch (characterDefinition.ClassId)
            {
                case 1: characterClass = "Enforcer"; break;
                case 2: characterClass = "Elite"; break;
                case 3: characterClass = "Underground"; break;
                default: characterClass = string.Empty; break;
            }

            // Removal keys on the ModelRef's reference id, not on the definition id matched above.
            CharacterInventoryModel.Ref.RemoveItemByModelRef(Character.RefId);

            Cashier.Ref.PullGachabox(string.Format("GachaBox_CharacterScrap{0}Rarity{1}", characterClass, Character.Ref.Progression.Rarity),
                context, CurrencySource.ScrappingCharacter, RewardSource.ScrappingCharacter, 1, logEvent: true);
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] 
            { 
                CharacterInventoryModel,
                Cashier ,
                Character
            };
        }
    }
}
