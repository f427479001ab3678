/*
 * Tracks when each gacha was last drawn, so a gacha with a refresh time gives a free draw once its
 * cooldown has passed and charges the cashier otherwise. Init must run first: it seeds
 * LastDrawTime so every configured gacha starts off cooldown, and it seeds Random from the command
 * time. The file also defines AIValues, a content row whose comma-separated string fields are
 * split into arrays, and its serializable list.
 */
using System;
using Brivatec.Sdk;
using System.Collections.Generic;

namespace Pegasus.Model
{
    public class GachaModel : Brivatec.Sdk.Model
    {
        public RandomModel Random;
        public Dictionary<string, long> LastDrawTime;

        public void Init(ModelCommandContext context)
        {
            var gachaContent = context.ContentManager.GetContent<GachaList>("BinaryGed/GachaList");

            // Rebuilding the dictionary means every Init call resets all cooldowns.
            LastDrawTime = new Dictionary<string, long>();
            for (int i = 0; i < gachaContent.Count; i++)
            {
                // Backdates each entry by one full refresh period (RefreshTime times 1000, in the
                // same unit as context.Time), so the first draw is free. Example: RefreshTime 60
                // at time 100000 stores 40000.
                LastDrawTime[gachaContent[i].Id] = context.Time - (gachaContent[i].RefreshTime*1000);
            }

            Random = new RandomModel((int) context.Time);
        }

        public long GetRemainingCooldown(Gacha gacha, long currentTimeMs)
        {
            // Example: last draw 40000, RefreshTime 60, now 100000 gives 0; at now 70000 it gives
            // 30000. A gacha id missing from the dictionary throws KeyNotFoundException.
            long timeDiff = LastDrawTime[gacha.Id] + (gacha.RefreshTime * 1000) - currentTimeMs;

            return Math.Max(0, timeDiff);
        }

        public void BuyGacha(ModelCommandContext context, CashierModel cashier, Gacha gacha)
        {
            // A RefreshTime of 0 disables free draws, so every draw of that gacha is paid.
            var refresh = gacha.RefreshTime != 0 && (GetRemainingCooldown(gacha, context.Time) <= 0);

            if (!refresh)
            {
                cashier.Pay(gacha.CurrencyType, gacha.CurrencyAmount, CurrencyTarget.Gatcha, 0);
            }
            
            // One box pull happens whether the draw was free or paid.
            cashier.PullGachabox(gacha.BoxId, context, CurrencySource.Gacha, RewardSource.Gacha, 1, 0, true, 0);
            
            // Recorded on paid draws as well, so a paid draw also restarts the free-draw cooldown.
            LastDrawTime[gacha.Id] = context.Time;
        }
    }

    public class AIValues : IGedItem
    {
        public bool Active { get; set; }
        public string Id { get; set; }
        public string Selection { get; set; }

        public int[] GetSelection()
        {
            // ToString on a null Selection throws, so this method needs Selection to be set.
            var text = Selection.ToString();

            // Splits on commas that are not preceded by a backslash, and the backslash stays
            // inside the part. "1,2,x" gives [1, 2, 0], because a failed TryParse leaves 0.
            var results = System.Text.RegularExpressions.Regex.Split(text, @"(?<!\\),");
            var intArray = new int[results.Length];

            for (int i = 0; i < results.Length; i++)
            {
                int number = 0;
                int.TryParse(results[i], out number);
                intArray[i] = number;
            }

            return intArray;
        }

        public float Damage { get; set; }
        public string DamageAxis { get; set; }

        public string[] GetDamageAxis()
        {
            var text = DamageAxis.ToString();

            // Uses the same escaped-comma split but keeps the parts as strings: "a\,b,c" yields
            // "a\,b" and "c".
            var results = System.Text.RegularExpressions.Regex.Split(text, @"(?<!\\),");

            return results;
        }

        public float Healing { get; set; }
        public string HealingAxis { get; set; }

        public string[] GetHealingAxis()
        {
            var text = HealingAxis.ToString();

            // Uses the same escaped-comma split as GetDamageAxis.
            var results = System.Text.RegularExpressions.Regex.Split(text, @"(?<!\\),");

            return results;
        }

        public float Buff { get; set; }
        public float DeBuff { get; set; }
        public float MultiplierBuff { get; set; }
        public float MultiplierDeBuff { get; set; }
        public float Disable { get; set; }
        public float Taunt { get; set; }
        public string TauntAxis { get; set; }

        public string[] GetTauntAxis()
        {
            var text = TauntAxis.ToString();

            // Uses the same escaped-comma split as GetDamageAxis.
            var results = System.Text.RegularExpressions.Regex.Split(text, @"(?<!\\),");

            return results;
        }

        public float EnergySaving { get; set; }
        public string EnergySavingAxis { get; set; }

        public string[] GetEnergySavingAxis()
        {
            var text = EnergySavingAxis.ToString();

            // Uses the same escaped-comma split as GetDamageAxis; a null EnergySavingAxis throws
            // on the ToString call above.
            var results = System.Text.RegularExpressions.Regex.Split(text, @"(?<!\\),");

            return results;
        }
    }

    public class AIValuesList : List<AIValues>, IBrivatecSerializable
    {
        public AIValuesList() {}
        public AIValuesList(List<AIValues> subject) : base(subject) {}
    }
}
