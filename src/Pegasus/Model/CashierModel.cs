/*
 * Keeps a player's currency balances and reward history, and produces gacha rewards from content
 * data. Init builds a CurrencyModel for each of eight currency types from the first ConfigList
 * entry. The spend, add and query methods find a currency by type, demand a non-zero time for
 * rechargeable ones, and report changes through OnCurrencyChange. PullGachabox picks a random
 * stream from RandomStates and lets GenerateRewardsForGachaPull resolve guaranteed and weighted
 * box entries through GetRewardForGachaBox and the static GetMatching helpers. It then saves the
 * stream and files the result with AddRewardEntry. Reward entries move from added to given,
 * consumed and finally cleared, with the matching callbacks raised along the way.
 */
namespace Pegasus.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brivatec.Sdk;
    using Brivatec.Sdk.Analytics;
    using Pegasus.Model.Character;

    public class CashierModel : Model, IAnalyzable
    {
        /// <summary>
        /// Balances in the order Init adds them. Every lookup scans this list and stops at the
        /// first entry of the requested type, except SetCurrencyMax, which updates every entry of
        /// that type.
        /// </summary>
        public List<CurrencyModel> Currencies = new List<CurrencyModel>();
        /// <summary>
        /// Stays null until Init runs, so reward methods called before Init throw a
        /// NullReferenceException.
        /// </summary>
        public List<RewardEntry> RewardEntries;
        /// <summary>
        /// Saved RandomModel.State for each pull setup, keyed by the box id with the pull count and
        /// rarity override appended as text; box "b1" with 10 pulls and override 0 uses the key
        /// "b1100". Reusing the saved state makes repeated identical pulls continue one random
        /// sequence instead of starting it over.
        /// </summary>
        public Dictionary<string, int> RandomStates = new Dictionary<string, int>();
        /// <summary>
        /// The callbacks are marked NonSerialized so they are left out of serialized state;
        /// listeners have to be attached again after the model is restored.
        /// </summary>
        [NonSerialized]
        public RewardAdded OnRewardAdded;

        [NonSerialized]
        public RewardAdded OnRewardGiven;
        
        [NonSerialized]
        public RewardAdded OnRewardConsumed;

        [NonSerialized] 
        public CurrencyChanged OnCurrencyChange;

        /// <summary>
        /// Source of reward entry ids. AddRewardEntry takes the current value and then increments
        /// it, so ids start at 0 and are not handed out again when entries are removed; only Init
        /// resets it.
        /// </summary>
        public long RewardEntryCount;

        /// <summary>
        /// Shared random source for every gacha draw; its State is set at the start of each
        /// PullGachabox call.
        /// </summary>
        public RandomModel RandomModel;

        /// <summary>
        /// Sets up a new game state: RewardEntries is replaced, RewardEntryCount reset and
        /// RandomModel recreated, while Currencies is appended to rather than cleared.
        /// </summary>
        public void Init(ModelCommandContext context)
        {
            
            // Only the first ConfigList entry is read, here and in ClearOldConsumedRewardEntries.
            Config config = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
            RewardEntries = new List<RewardEntry>();
            CurrencyModel cash = context.ModelService.Create<CurrencyModel>();
            // Non-recharging currencies get a cap of int.MaxValue and zero for the time and
            // interval arguments that Gas and Evidence fill in below.
            cash.Init(CurrencyType.Cash, int.MaxValue, 0, 0);
            cash.Add(config.StartCash, CurrencySource.GameStart, false, false, 0);
            Currencies.Add(cash);
            CurrencyModel diamonds = context.ModelService.Create<CurrencyModel>();
            diamonds.Init(CurrencyType.Diamonds, int.MaxValue, 0, 0);
            diamonds.Add(config.StartGold, CurrencySource.GameStart, false, false, 0);
            Currencies.Add(diamonds);
            CurrencyModel gachatokenA = context.ModelService.Create<CurrencyModel>();
            gachatokenA.Init(CurrencyType.GachaTokenA, int.MaxValue, 0, 0);
            gachatokenA.Add(config.StartGachaA, CurrencySource.GameStart, false, false, 0);
            Currencies.Add(gachatokenA);
            CurrencyModel gachatokenB = context.ModelService.Create<CurrencyModel>();
            gachatokenB.Init(CurrencyType.GachaTokenB, int.MaxValue, 0, 0);
            gachatokenB.Add(config.StartGachaB, CurrencySource.GameStart, false, false, 0);
            Currencies.Add(gachatokenB);
            CurrencyModel gachatokenC = context.ModelService.Create<CurrencyModel>();
            gachatokenC.Init(CurrencyType.GachaTokenC, int.MaxValue, 0, 0);
            gachatokenC.Add(config.StartGachaC, CurrencySource.GameStart, false, false, 0);
            Currencies.Add(gachatokenC);
            CurrencyModel gachatokenD = context.ModelService.Create<CurrencyModel>();
            gachatokenD.Init(CurrencyType.GachaTokenD, int.MaxValue, 0, 0);
            gachatokenD.Add(config.StartGachaD, CurrencySource.GameStart, false, false, 0);
            Currencies.Add(gachatokenD);
            CurrencyModel gas = context.ModelService.Create<CurrencyModel>();
            // Gas is capped at its starting amount and recharges every MinutesToEnergy minutes,
            // converted to milliseconds; 5 minutes gives 5 * 60 * 1000 = 300000. Adding StartGas
            // next leaves it full at context.Time.
            gas.Init(CurrencyType.Gas, config.StartGas, context.Time, config.MinutesToEnergy * 60 * 1000);
            gas.Add(config.StartGas, CurrencySource.GameStart, false, false, context.Time);
            Currencies.Add(gas);
            
            CurrencyModel evidence = context.ModelService.Create<CurrencyModel>();
            // Evidence has its own cap, so it can start below it with StartEvidences, and it
            // recharges every MinutesToEvidence minutes.
            evidence.Init(CurrencyType.Evidence, config.MaximumEvidencesTotal, context.Time, config.MinutesToEvidence * 60 * 1000);
            evidence.Add(config.StartEvidences, CurrencySource.GameStart, false, false, context.Time);
            Currencies.Add(evidence);

            RewardEntryCount = 0;

            // Casting the millisecond time to int keeps only its low 32 bits. PullGachabox resets
            // State before drawing, so this seed does not decide pull results.
            RandomModel = new RandomModel((int)context.Time);
        }

        /// <summary>
        /// Tops a currency up to its cap using the stored Value rather than the time-based
        /// GetValue; at 30 of 100 it adds 70. It skips the time check the other methods make and
        /// throws a NullReferenceException for a type that is not held.
        /// </summary>
        public void DebugFill(CurrencyType id, long time)
        {
            CurrencyModel currencyModel = GetCurrencyModel(id);
            int amount = currencyModel.Max - currencyModel.Value;
            currencyModel.Add(amount, CurrencySource.Debug, false, false, time);
            if (OnCurrencyChange != null)
                OnCurrencyChange(amount, id);
        }

        /// <summary>
        /// Returns true for CurrencyType.None and false for any other type that is not held. A time
        /// of 0 means no time was given, which is refused for rechargeable currencies because their
        /// value depends on the time.
        /// </summary>
        public bool CanAfford(CurrencyType currencyType, int amount, long currentTimeMs = 0)
        {
            CurrencyModel currencyModel = GetCurrencyModel(currencyType);
            if (currencyModel != null)
            {
                if(currencyModel.IsRechargable && currentTimeMs == 0) throw  new Exception("Time is needed for querying rechargable currencies");
                return currencyModel.GetValue(currentTimeMs) >= amount;
            }
            else if (currencyType == CurrencyType.None)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// None costs nothing and returns at once. Pay does not call CanAfford itself. A type that
        /// is not held throws a NullReferenceException, and OnCurrencyChange receives the amount
        /// negated, so paying 5 reports -5.
        /// </summary>
        public void Pay(CurrencyType currencyType, int amount, CurrencyTarget target, long currentTimeMs = 0)
        {           
            if (currencyType == CurrencyType.None)
            {
                return;
            }
            CurrencyModel currencyModel = GetCurrencyModel(currencyType);
            if(currencyModel.IsRechargable && currentTimeMs == 0) throw  new Exception("Time is needed for paying with rechargable currencies");
            currencyModel.Subtract(amount, target, currentTimeMs);
            
            if (OnCurrencyChange != null)
                OnCurrencyChange(amount * -1, currencyType);
        }

        /// <summary>
        /// Same checks as Pay, but the positive amount goes to Add and is reported unchanged.
        /// </summary>
        public void AddCurrency(CurrencyType currencyType, int amount, CurrencySource source, long currentTimeMs = 0)
        {
            if (currencyType == CurrencyType.None)
            {
                return;
            }
            CurrencyModel currencyModel = GetCurrencyModel(currencyType);
            if(currencyModel.IsRechargable && currentTimeMs == 0) throw  new Exception("Time is needed for adding rechargable currencies");
            currencyModel.Add(amount, source, false, false, currentTimeMs);
            if (OnCurrencyChange != null)
                OnCurrencyChange(amount, currencyType);
        }

        /// <summary>
        /// Adds the gap between the cap and the value at currentTimeMs; a currency at 7 of 10 gets
        /// 3, and OnCurrencyChange receives 3.
        /// </summary>
        public void FillCurrency(CurrencyType currencyType, CurrencySource source, long currentTimeMs = 0)
        {
            if (currencyType == CurrencyType.None)
            {
                return;
            }
            CurrencyModel currencyModel = GetCurrencyModel(currencyType);
            if(currencyModel.IsRechargable && currentTimeMs == 0) throw  new Exception("Time is needed for filling rechargable currencies");
            int amount = currencyModel.Max -currencyModel.GetValue(currentTimeMs);
            currencyModel.Add(amount, source, false, false, currentTimeMs);
            if (OnCurrencyChange != null)
                OnCurrencyChange(amount, currencyType);
        }

        /// <summary>
        /// Overwrites any Id already on the entry. OnRewardAdded fires for every entry, but
        /// OnRewardGiven fires only when the entry is already available; held-back entries get that
        /// callback later from GiveRewardEntryToPlayer. Returns the same instance it was given.
        /// </summary>
        public RewardEntry AddRewardEntry(RewardEntry rewardEntry)
        {
            rewardEntry.Id = RewardEntryCount++;
            RewardEntries.Add(rewardEntry);
            if (OnRewardAdded != null)
                OnRewardAdded(rewardEntry);
            if (rewardEntry.AvailableToPlayer && OnRewardGiven != null)
                OnRewardGiven(rewardEntry);
            return rewardEntry;
        }

        /// <summary>
        /// Linear search that returns null when no entry has the id.
        /// </summary>
        public RewardEntry GetRewardEntryById(long id)
        {
            for (int i = 0; i < RewardEntries.Count; i++)
            {
                if (RewardEntries[i].Id == id)
                {
                    return RewardEntries[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by the numeric value of CurrencyType. A type that is not held returns 0, the
        /// same as an empty balance.
        /// </summary>
        public int GetCurrencyAmount(int id, long currentTimeMs = 0)
        {
            for (int i = 0; i < Currencies.Count; i++)
            {
                if ((int) Currencies[i].Type == id)
                {
                    if(Currencies[i].IsRechargable && currentTimeMs == 0) throw  new Exception("Time is needed for querying rechargable currencies");
                    return Currencies[i].GetValue(currentTimeMs);
                }
            }
            return 0;
        }

        public int GetCurrencyAmount(CurrencyType id, long currentTimeMs = 0) {
            for (int i = 0; i < Currencies.Count; i++) {
                if (Currencies[i].Type == id) {
                    if(Currencies[i].IsRechargable && currentTimeMs == 0) throw  new Exception("Time is needed for querying rechargable currencies");
                    return Currencies[i].GetValue(currentTimeMs);
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when the type is not held.
        /// </summary>
        public int GetCurrencyMax(int id)
        {
            for (int i = 0; i < Currencies.Count; i++)
            {
                if ((int) Currencies[i].Type == id)
                {
                    return Currencies[i].Max;
                }
            }
            return 0;
        }

        /// <summary>
        /// Changes every entry of the type and does nothing when none matches.
        /// </summary>
        public void SetCurrencyMax(int id, int max)
        {
            for (int i = 0; i < Currencies.Count; i++)
            {
                if ((int) Currencies[i].Type == id)
                {
                    Currencies[i].Max = max;
                }
            }
        }

        public void SetCurrencyMax(CurrencyType id, int max) {
            for (int i = 0; i < Currencies.Count; i++) {
                if (Currencies[i].Type == id) {
                    Currencies[i].Max = max;
                }
            }
        }

        /// <summary>
        /// Returns the recharge interval in milliseconds, or 0 when the type is not held.
        /// </summary>
        public long GetRechargeTime(CurrencyType id) {
            for (int i = 0; i < Currencies.Count; i++) {
                if (Currencies[i].Type == id) {
                    return Currencies[i].MillisToRecharge;
                }
            }
            return 0;
        }

        /// <summary>
        /// Throws for a currency that does not recharge, and returns 0 when the type is not held.
        /// </summary>
        public long GetTimeToNextRecharge(CurrencyType id, long currentTimeMs) {
            for (int i = 0; i < Currencies.Count; i++) {
                if (Currencies[i].Type == id) {
                    if (!Currencies[i].IsRechargable)
                        throw new Exception("Only rechargable currencies have recharge time");
                    return Currencies[i].GetTimeToNextRecharge(currentTimeMs);
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns null for a type that is not held; CanAfford checks for that, while Pay,
        /// AddCurrency, FillCurrency and DebugFill do not.
        /// </summary>
        private CurrencyModel GetCurrencyModel(CurrencyType id)
        {
            for (int i = 0; i < Currencies.Count; i++)
            {
                if (Currencies[i].Type == id)
                {
                    return Currencies[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Turns one pull request into reward items. Entries with weight 0 are guaranteed: each one
        /// yields its reward and is removed, and together they use up one pull. Each remaining pull
        /// draws a number against cumulative weights and takes the first entry whose running total
        /// reaches it. An entry is dropped once it has been drawn MaxPulls times.
        /// </summary>
        private List<RewardItem> GenerateRewardsForGachaPull(string boxId, ModelCommandContext context,  CurrencySource currencySource, RewardSource rewardSource, int amountOfPulls = 1, int rarityOverride = 0)
        {
            List<GachaBox> gachaBox = context.ContentManager.GetContent<GachaBoxList>("BinaryGed/GachaBoxList").FindAll(box => box.BoxId == boxId);
            // Sorts by ascending weight; StableSort keeps content order among equal weights, which
            // fixes the entry each drawn number maps to for a given random state.
            gachaBox.StableSort((a,b) => a.Weight - b.Weight);
            if (gachaBox.Count == 0)
                throw new Exception(String.Format("Gachabox not found, id: {0}", boxId));

            List<RewardItem> rewards = new List<RewardItem>();
            // Counts draws per weighted entry Id so that MaxPulls can be enforced.
            Dictionary<string, int> boxPullsCounter = new Dictionary<string, int>();
            bool forceOneRollDone = false;
            // Walking backwards lets RemoveAt drop an entry without shifting the ones still to be
            // visited.
            for (int i = gachaBox.Count - 1; i >= 0; i--)
            {
                if (gachaBox[i].Weight == 0)
                {
                    forceOneRollDone = true;
                    var reward = GetRewardForGachaBox(gachaBox[i], context, currencySource, rarityOverride);
                    if (reward != null)
                        rewards.Add(reward);
                    gachaBox.RemoveAt(i);
                }
                else
                    boxPullsCounter[gachaBox[i].Id] = 0;
            }
            // The decrement is one no matter how many guaranteed entries there are: 10 pulls with
            // two guaranteed entries give those two plus 9 weighted draws.
            if (forceOneRollDone)
                amountOfPulls -= 1;

            List<int> accWeights = new List<int>();
            // The loop also ends early once MaxPulls has removed every weighted entry, so fewer
            // rewards than amountOfPulls can come back.
            for (int p = 0; p < amountOfPulls && gachaBox.Count > 0; p++)
            {
                // Recomputed on each pull because removals change the list.
                accWeights = CalculateWeights(gachaBox);
                // Weights 1 and 3 give totals [1, 4]; a draw of 1 or below picks the first entry,
                // and a draw above 1 picks the second.
                int rndPull = RandomModel.GetRandomInRange(0, accWeights[accWeights.Count - 1]);;
                for (int i = 0; i < accWeights.Count; i++)
                {
                    if (rndPull <= accWeights[i])
                    {
                        // An entry of ItemType None uses up the pull without a reward and without
                        // counting toward its MaxPulls.
                        if (gachaBox[i].ItemType == ItemType.None)
                            break;
                        var reward = GetRewardForGachaBox(gachaBox[i], context, currencySource, rarityOverride);
                        if (reward != null)
                            rewards.Add(reward);
                        boxPullsCounter[gachaBox[i].Id]++;
                        // The counter is compared for equality after the increment, so an entry
                        // whose MaxPulls is 0 is never removed.
                        if (boxPullsCounter[gachaBox[i].Id] == gachaBox[i].MaxPulls)
                            gachaBox.RemoveAt(i);
                        break;
                    }
                }
            }

            return rewards;
        }

        /// <summary>
        /// With randomState 0, the random stream is restored from RandomStates for this box, pull
        /// count and override, and saved again afterwards. A non-zero randomState is used as given
        /// and nothing is saved, which leaves the saved streams untouched. The steps run in a fixed
        /// order: set the state, generate rewards, save the state, add the entry (which raises
        /// callbacks), then record analytics fields if logEvent is set.
        /// </summary>
        public RewardEntry PullGachabox(string boxId, ModelCommandContext context, CurrencySource currencySource, RewardSource rewardSource, int amountOfPulls = 1, int rarityOverride = 0, bool availableToPlayer = true, int randomState = 0, bool logEvent = false)
        {
            try
            {
                if (randomState == 0)
                {
                    // context.Time seeds the stream only when no state has been saved yet for this
                    // key.
                    SetupRandomForPull(boxId, amountOfPulls, rarityOverride, (int) context.Time);
                }
                else
                {
                    RandomModel.State = randomState;
                }

                // If generation throws, no state is saved and no entry is added, but
                // RandomModel.State has already been set.
                RewardEntry rewardEntry = new RewardEntry
                {
                    RewardSource = rewardSource,
                    RewardCreationTime = context.Time,
                    RewardItems = GenerateRewardsForGachaPull(boxId, context, currencySource, rewardSource, amountOfPulls, rarityOverride),
                    AvailableToPlayer = availableToPlayer
                };

                // Entries held back from the player get RewardGivenTime later, in
                // GiveRewardEntryToPlayer.
                if (rewardEntry.AvailableToPlayer)
                    rewardEntry.RewardGivenTime = context.Time;

                if (randomState == 0)
                {
                    SaveRandomAfterPull(boxId, amountOfPulls, rarityOverride);
                }
                AddRewardEntry(rewardEntry);
                if (logEvent)
                {
                    context.AnalyticsManager.Analytics.RecordField("Gacha_BoxId", boxId);
                    // The reward ids are joined with ";" into one field.
                    context.AnalyticsManager.Analytics.RecordField("Gacha_RewardIds", string.Join(";", rewardEntry.RewardItems.Select(item => item.RewardId)));
                }
                return rewardEntry;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the key the same way as SetupRandomForPull; the two must stay in step or saved
        /// states are never found.
        /// </summary>
        private void SaveRandomAfterPull(string boxId, int amountOfPulls, int rarityOverride)
        {
            RandomStates[boxId + amountOfPulls + rarityOverride] = RandomModel.State;
        }

        /// <summary>
        /// A new key starts from the given time plus the number of saved keys, so first pulls of
        /// different setups at the same time differ; time 1000 with 3 saved keys gives 1003.
        /// </summary>
        private void SetupRandomForPull(string boxId, int amountOfPulls, int rarityOverride, int state)
        {
            string key = boxId + amountOfPulls + rarityOverride;
            int value;

            if (RandomStates.TryGetValue(key, out value))
            {
                // TryGetValue can modify value if key is not found, so keep it in else block
                RandomModel.State = value;
            }
            else
            {
                RandomModel.State = state + RandomStates.Count;
            }
        }

        /// <summary>
        /// Reports chances for one box without drawing anything. Guaranteed entries get 1.0 and
        /// weighted ones their share of the total weight, so weights 1 and 3 give 0.25 and 0.75.
        /// Nothing is removed inside the loop, so every pass writes the same values, and neither
        /// MaxPulls nor ItemType None changes them. Throws when the box is missing, or when no pass
        /// runs and no guaranteed entry exists.
        /// </summary>
        public Dictionary<string, float> GetChancesForGachaPull(string boxId, IContentManager content, int amountOfPulls = 1, int rarityOverride = 0)
        {
            Dictionary<string, float> chances = new Dictionary<string, float>();
            List<GachaBox> gachaBox = content.GetContent<GachaBoxList>("BinaryGed/GachaBoxList").FindAll(box => box.BoxId == boxId);
            if (gachaBox.Count == 0)
                throw new Exception(String.Format("Gachabox not found, id: {0}", boxId));
            bool forceOneRollDone = false;
            for (int i = gachaBox.Count - 1; i >= 0; i--)
            {
                if (gachaBox[i].Weight == 0)
                {
                    forceOneRollDone = true;
                    chances[gachaBox[i].Id] = 1.0f;
                    gachaBox.RemoveAt(i);
                }
            }
            if(forceOneRollDone)
                amountOfPulls -= 1;
            
            List<int> accWeights = new List<int>();
            // As in GenerateRewardsForGachaPull, the loop stops once no weighted entries remain.
            for (int p = 0; p < amountOfPulls && gachaBox.Count > 0; p++)
            {
                accWeights = CalculateWeights(gachaBox);
                // Holding the total as a float makes the division below fractional instead of
                // integer.
                float maxWeight = accWeights[accWeights.Count - 1];
                for (int i = 0; i < accWeights.Count; i++)
                {
                    chances[gachaBox[i].Id] = gachaBox[i].Weight / maxWeight;
                }
            }
            if (chances.Count == 0)
            {
                throw new Exception("Gacah did not give anything");
            }

            return chances;
        }

        /// <summary>
        /// Throws a NullReferenceException for an unknown id. Sets the fields and raises
        /// OnRewardGiven even when the entry was already available.
        /// </summary>
        public RewardEntry GiveRewardEntryToPlayer(long rewardId,  ModelCommandContext context)
        {
            RewardEntry rewardEntry = GetRewardEntryById(rewardId);
            rewardEntry.AvailableToPlayer = true;
            rewardEntry.RewardGivenTime = context.Time;
            if (OnRewardGiven != null)
                OnRewardGiven(rewardEntry);
            return rewardEntry;
        }
        
        /// <summary>
        /// Only raises OnRewardConsumed; the entry itself is not changed here.
        /// </summary>
        public void RewardEntryConsumed(RewardEntry rewardEntry)
        {
            if (OnRewardConsumed != null)
                OnRewardConsumed(rewardEntry);
        }

        /// <summary>
        /// Running totals of the weights in list order; [1, 3, 6] gives [1, 4, 10], and the last
        /// value is the total.
        /// </summary>
        private List<int> CalculateWeights(List<GachaBox> boxDefinition)
        {
            List<int> accWeights = new List<int>();
            int weight = 0;
            for (int i = 0; i < boxDefinition.Count; i++)
            {
                weight += boxDefinition[i].Weight;
                accWeights.Add(weight);
            }

            return accWeights;
        }
        
        /// <summary>
        /// Builds one reward item for a box entry. The rarity is rarityOverride when that is
        /// positive, otherwise a random element of the box's rarities, and the amount defaults to
        /// 1. The draws happen in a fixed order (rarity, then amount, then item), so reordering
        /// them changes what a saved random state produces. Returns null for ItemType None.
        /// </summary>
        private RewardItem GetRewardForGachaBox(GachaBox box, ModelCommandContext context, CurrencySource currencySource, int rarityOverride = 0)
        {
            RewardItem reward = new RewardItem
            {
                CurrencySource = currencySource
            };

            int rarity = 0;

            if (rarityOverride > 0)
            {
                rarity = rarityOverride;
            }
            else
            {
                int[] rarities = box.GetItemRarity();
                // An empty rarity list or a first value of 0 counts as no rarities.
                if (rarities.Length < 1 || rarities[0] == 0)
                {
                    throw new Exception("Rarity override < 1, but no rarities set for GachaBox: " + box.Id);
                }

                rarity = RandomModel.GetRandomElement(rarities);
            }

            int amount = 1;

            // AmountMax is only read when AmountMin is positive; a minimum of 2 with a maximum of
            // 0 gives exactly 2.
            if (box.AmountMin > 0)
            {
                amount = box.AmountMin;
                if (box.AmountMax > 0)
                {
                    amount = RandomModel.GetRandomInRange(box.AmountMin, box.AmountMax);
                };
            }

            // Empty strings are dropped so that blank filter cells do not act as filters.
            List<string> excludeAlignment = new List<string>(from x in box.GetAlignmentExclude() where !string.IsNullOrEmpty(x) select x);
            List<string> includeAlignment = new List<string>(from x in box.GetAlignmentInclude() where !string.IsNullOrEmpty(x) select x);
            List<string> excludeTag = new List<string>(from x in box.GetItemTagExclude() where !string.IsNullOrEmpty(x) select x);
            List<string> includeTag = new List<string>(from x in box.GetItemTagInclude() where !string.IsNullOrEmpty(x) select x);

            switch (box.ItemType)
            {
                case ItemType.None:
                    return null;
                case ItemType.Character:
                    // The four models are created here and handed to character.Init.
                    CharacterModel character = context.ModelService.Create<CharacterModel>();
                    CharacterProgressionModel progression = context.ModelService.Create<CharacterProgressionModel>();
                    CharacterStatsModel stats = context.ModelService.Create<CharacterStatsModel>();
                    CharacterMemoryContainerModel memory = context.ModelService.Create<CharacterMemoryContainerModel>();
                    

                    string characterId;
                    // A SpecificItem box uses ItemId as it is, without rarity or filter matching;
                    // otherwise a random character is chosen from those of the chosen rarity that
                    // pass the filters.
                    if (box.SpecificItem)
                    {
                        characterId = box.ItemId;
                    }
                    else
                    {
                        List<Characters> matchingCharacters = GetMatchingCharacters(context.ContentManager, rarity, excludeAlignment, includeAlignment,excludeTag, includeTag);
                        Characters selectedCharacter = RandomModel.GetRandomElement(matchingCharacters.ToArray());
                        characterId = selectedCharacter.Id;
                    }
                    character.Init(context, characterId, 1, rarity, progression, memory, stats);
                    reward.CharacterItem = character;
                    reward.RewardId = characterId;
                    break;
                case ItemType.XpItem:
                    XpItemModel xpItem = context.ModelService.Create<XpItemModel>();
                    
                    string xpItemId;
                    if (box.SpecificItem)
                    {
                        xpItemId = box.ItemId;
                    }
                    else
                    {
                        List<XpItems> matchingXpItem = GetMatchingXpItems(context.ContentManager,rarity, excludeAlignment, includeAlignment,excludeTag, includeTag);
                        XpItems selectedXpItem = RandomModel.GetRandomElement(matchingXpItem.ToArray());
                        xpItemId = selectedXpItem.Id;
                    }
                    xpItem.Id = xpItemId;
                    reward.XpItemItem = xpItem;
                    reward.RewardId = xpItemId;
                    break;
                // Only the id and amount are recorded; no balance changes in this method.
                case ItemType.Currency:
                    reward.CurrencySource = currencySource;
                    reward.RewardId = box.ItemId;
                    break;
                case ItemType.Memory:
                    MemoryModel memoryItem = context.ModelService.Create<MemoryModel>();

                    string memoryItemId;
                    if (box.SpecificItem)
                    {
                        memoryItemId = box.ItemId;
                    }
                    else
                    {
                        List<Memories> matchingMemory = GetMatchingMemories(context.ContentManager, rarity, excludeTag, includeTag);
                        Memories selectedMemory = RandomModel.GetRandomElement(matchingMemory.ToArray());
                        memoryItemId = selectedMemory.Id;
                    }
                    
                    memoryItem.Init(memoryItemId, 1, rarity, context);
                    reward.MemoryItem = memoryItem;
                    reward.RewardId = memoryItemId;
                    break;
                case ItemType.EvolutionMaterial:
                    // Evolution materials are the only type whose model carries the drawn amount;
                    // every type also gets it in RewardAmount.
                    EvolutionMaterialModel evolutionMaterialModel = context.ModelService.Create<EvolutionMaterialModel>();
                    evolutionMaterialModel.Amount = amount;
                    string evolutionMaterialModelId;
                    if (box.SpecificItem)
                    {
                        evolutionMaterialModelId = box.ItemId;
                    }
                    else
                    {
                        List<EvolutionMaterials> matchingEvolutionMaterial = GetMatchingEvolutionMaterials(context.ContentManager, rarity, excludeAlignment, includeAlignment,excludeTag, includeTag);
                        EvolutionMaterials selectedEvolutionMaterial = RandomModel.GetRandomElement(matchingEvolutionMaterial.ToArray());
                        evolutionMaterialModelId = selectedEvolutionMaterial.Id;
                    }
                    evolutionMaterialModel.Rarity = rarity;
                    evolutionMaterialModel.Id = evolutionMaterialModelId;
                    reward.RewardId = evolutionMaterialModelId;
                    reward.EvolutionItem = evolutionMaterialModel;
                    break;
                // Intel, PlayerXp and SoftSubscription carry only the configured ItemId and the
                // amount.
                case ItemType.Intel:
                    reward.RewardId = box.ItemId;
                    break;
                case ItemType.PlayerXp:
                    reward.RewardId = box.ItemId;
                    break;
                case ItemType.SoftSubscription:
                    reward.RewardId = box.ItemId;
                    break;
            }

            // Runs for every type except None, which returned earlier.
            reward.RewardType = box.ItemType;
            reward.RewardAmount = amount;

            return reward;
        }


        /// <summary>
        /// Returns evolution materials whose AlignmentId text passes the alignment filters, whose
        /// Id passes the tag filters, and whose rarity range contains the rarity. An item is added
        /// once for each matching value in its rarity array, so a repeated value adds it again.
        /// </summary>
        public static List<EvolutionMaterials> GetMatchingEvolutionMaterials(IContentManager content, int rarity,
            List<string> excludeAlignments, List<string> includeAlignments, List<string> excludeTags, List<string> includeTags)
        {
            EvolutionMaterialsList evolutionMaterialsList = content.GetContent<EvolutionMaterialsList>("BinaryGed/EvolutionMaterialsList");
            List<EvolutionMaterials> evolutionMaterialsToReturn = new List<EvolutionMaterials>();
            for (int i = 0; i < evolutionMaterialsList.Count; i++)
            {
                if (CompareInclusion(evolutionMaterialsList[i].AlignmentId.ToString(), excludeAlignments, includeAlignments) &&
                    CompareInclusion(evolutionMaterialsList[i].Id, excludeTags, includeTags))
                {
                    int[] rarities = evolutionMaterialsList[i].GetRarityRange();
                    for (int k = 0; k < rarities.Length; k++)
                    {
                        if (rarities[k] == rarity)
                            evolutionMaterialsToReturn.Add(evolutionMaterialsList[i]);
                    }
                }
            }

            return evolutionMaterialsToReturn;
        }
        
        /// <summary>
        /// Only the tag filters apply here, matched against TagId.
        /// </summary>
        public static List<Memories> GetMatchingMemories(IContentManager content, int rarity, List<string> excludeTags, List<string> includeTags)
        {
            MemoriesList memoriesList = content.GetContent<MemoriesList>("BinaryGed/MemoriesList");
            List<Memories> memoriesToReturn = new List<Memories>();
            for (int i = 0; i < memoriesList.Count; i++)
            {
                if (CompareInclusion(memoriesList[i].TagId, excludeTags, includeTags))
                {
                    int[] rarities = memoriesList[i].GetRarities();
                    for (int k = 0; k < rarities.Length; k++)
                    {
                        if (rarities[k] == rarity)
                            memoriesToReturn.Add(memoriesList[i]);
                    }
                }
            }

            return memoriesToReturn;
        }

        /// <summary>
        /// Alignment filters compare against the Alignment text and tag filters against the Id.
        /// </summary>
        public static List<XpItems> GetMatchingXpItems(IContentManager content, int rarity, List<string> excludeAlignments, List<string> includeAlignments, List<string> excludeTags, List<string> includeTags)
        {
            XpItemsList xpItemsList = content.GetContent<XpItemsList>("BinaryGed/XpItemsList");
            List<XpItems> xpItemsToReturn = new List<XpItems>();
            for (int i = 0; i < xpItemsList.Count; i++)
            {
                if (CompareInclusion(xpItemsList[i].Alignment.ToString(), excludeAlignments, includeAlignments) &&
                    CompareInclusion(xpItemsList[i].Id, excludeTags, includeTags))
                {
                    int[] rarities = xpItemsList[i].GetRarities();
                    for (int k = 0; k < rarities.Length; k++)
                    {
                        if (rarities[k] == rarity)
                            xpItemsToReturn.Add(xpItemsList[i]);
                    }
                }
            }

            return xpItemsToReturn;
        }
        
        /// <summary>
        /// Characters flagged ExcludeFromAllGachas are never returned; alignment filters compare
        /// against the ClassId text and tag filters against the Id.
        /// </summary>
        public static List<Characters> GetMatchingCharacters(IContentManager content, int rarity, List<string> excludeAlignments, List<string> includeAlignments, List<string> excludeTags, List<string> includeTags)
        {
            CharactersList charactersList = content.GetContent<CharactersList>("BinaryGed/CharactersList");
            List<Characters> charactersToReturn = new List<Characters>();
            for (int i = 0; i < charactersList.Count; i++)
            {
                if(charactersList[i].ExcludeFromAllGachas)
                    continue;
                
                if (CompareInclusion(charactersList[i].ClassId.ToString(), excludeAlignments, includeAlignments) &&
                    CompareInclusion(charactersList[i].Id, excludeTags, includeTags))
                {
                    int[] rarities = charactersList[i].GetRarities();
                    for (int k = 0; k < rarities.Length; k++)
                    {
                        if (rarities[k] == rarity)
                            charactersToReturn.Add(charactersList[i]);
                    }
                }
            }

            return charactersToReturn;
        }

        /// <summary>
        /// A setting of 0 logs a warning and removes nothing. With a limit of 2 and consume times
        /// 10, 30 and 20, the sort gives 30, 20, 10, and the entry consumed at 10 is removed.
        /// </summary>
        public void ClearOldConsumedRewardEntries(ModelCommandContext context)
        {
            int maxNumberOfConsumedRewardsToKeep = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].MaxNumberOfConsumedRewardsToKeep;

            if (maxNumberOfConsumedRewardsToKeep == 0)
            {
                context.BrivatecContext.LoggingService.Warn(() => "MaxNumberOfConsumedRewardsToKeep is 0 in GED, consumed rewards won't be cleared");
                return;
            }

            List<RewardEntry> rewardEntries = GetConsumedRewardEntries();
            // The sort is newest first, so the entries kept are the most recently consumed ones and
            // the oldest ones beyond the limit are removed.
            rewardEntries.StableSort((a, b) =>
            {
                if (a.RewardConsumeTime < b.RewardConsumeTime)
                {
                    return 1;
                }
                if (a.RewardConsumeTime > b.RewardConsumeTime)
                {
                    return -1;
                }
                return 0;
            });
              
            // Every entry from index maxNumberOfConsumedRewardsToKeep onward is past the limit.
            List<long> rewardIdsToRemove = new List<long>();
            for (int i = 0; i < rewardEntries.Count; i++)
            {
                if (i >= maxNumberOfConsumedRewardsToKeep)
                {
                    rewardIdsToRemove.Add(rewardEntries[i].Id);
                }
            }

            RemoveRewardEntries(rewardIdsToRemove);
        }

        /// <summary>
        /// Returns a new list that holds the same entry instances.
        /// </summary>
        public List<RewardEntry> GetConsumedRewardEntries()
        {
            List<RewardEntry> rewardEntriesToReturn = new List<RewardEntry>();
            for (int i = 0; i < RewardEntries.Count; i++)
            {
                if (RewardEntries[i].IsConsumed)
                {
                    rewardEntriesToReturn.Add(RewardEntries[i]);
                }
            }
            
            return rewardEntriesToReturn;
        }

        /// <summary>
        /// Listed ids whose entries are not consumed stay in place; walking backwards keeps
        /// RemoveAt from skipping entries.
        /// </summary>
        public void RemoveRewardEntries(List<long> rewardEntryIds)
        {
            for (int i = RewardEntries.Count - 1; i >= 0 ; i--)
            {
                if (rewardEntryIds.Contains(RewardEntries[i].Id) &&  RewardEntries[i].IsConsumed)
                {
                    RewardEntries.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Stops at the first entry with the id and removes it only if it was never made available;
        /// an unknown id does nothing.
        /// </summary>
        public void CancelUngivenReward(long rewardId)
        {
            for (int i = 0; i < RewardEntries.Count; i++)
            {
                if (RewardEntries[i].Id == rewardId)
                {
                    if (!RewardEntries[i].AvailableToPlayer)
                        RewardEntries.RemoveAt(i);
                    return;                   
                }
            }
        }

        /// <summary>
        /// Empty exclude and include lists let every input through. A non-empty exclude list
        /// decides on its own and the include list is then ignored, so exclude ["A"] with include
        /// ["B"] passes "C". Otherwise the input has to be in the include list.
        /// </summary>
        private static bool CompareInclusion(string input, List<string> exclude, List<string> include)
        {
            if (exclude.Count == 0 && include.Count == 0)
                return true;
            if (exclude.Count > 0)
            {
                return !exclude.Contains(input);
            }
            if (include.Count > 0)
            {
                return include.Contains(input);
            }

            return false;
        }

        /// <summary>
        /// Returns only the currency models, as a new array; reward entries are not among them.
        /// </summary>
        public override Model[] GetModels()
        {
            return Currencies.ToArray();
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new CashierModelAnalytics(this);
        }
    }
}
