using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// The player's evolution materials, one stack per material id and rarity.
    /// </summary>
    public class EvolutionMaterialContainerModel : Brivatec.Sdk.Model, IAnalyzable
    {
        public List<EvolutionMaterialModel> Materials = new List<EvolutionMaterialModel>();

        public void Init(ModelCommandContext context)
        {
            Materials = new List<EvolutionMaterialModel>();
        }

        /// <summary>
        /// Merges into the stack of the same id and rarity, or keeps the material as a new stack.
        /// </summary>
        public void Add(EvolutionMaterialModel material)
        {
            EvolutionMaterialModel stack = Find(material.Id, material.Rarity);
            if (stack != null)
            {
                stack.Amount += material.Amount;
            }
            else
            {
                Materials.Add(material);
            }
        }

        /// <summary>
        /// The alignment is part of a material's content row, so the id already decides it; it is
        /// only checked against EvolutionAmounts by the caller.
        /// </summary>
        public int GetAmount(string id, int alignment, int rarity)
        {
            EvolutionMaterialModel stack = Find(id, rarity);
            return stack == null ? 0 : stack.Amount;
        }

        /// <summary>
        /// Takes an amount from the stack of this id and rarity; throws when there is not enough.
        /// </summary>
        public void Remove(string id, int rarity, int amount)
        {
            EvolutionMaterialModel stack = Find(id, rarity);
            if (stack == null || stack.Amount < amount)
            {
                throw new Exception(String.Format("Not enough evolution material {0} (rarity {1})", id, rarity));
            }

            stack.Amount -= amount;
        }

        private EvolutionMaterialModel Find(string id, int rarity)
        {
            return Materials.Find(m => m.Id == id && m.Rarity == rarity);
        }

        public override Brivatec.Sdk.Model[] GetModels()
        {
            return Materials.ToArray();
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new EvolutionMaterialContainerModelAnalytics(this);
        }
    }
}
