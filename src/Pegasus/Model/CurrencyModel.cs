using System;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using Brivatec.Sdk.Math;

namespace Pegasus.Model
{
    /// <summary>
    /// One currency balance. A rechargeable currency (MillisToRecharge above zero) gains one unit
    /// every MillisToRecharge milliseconds after LastRecharge until it reaches Max; the gain is
    /// worked out from the time asked for, so every read and change needs the current time.
    /// </summary>
    public class CurrencyModel : Brivatec.Sdk.Model, IAnalyzable
    {
        public CurrencyType Type;
        public int Value;

        /// <summary>
        /// Total amount that came in as a purchase.
        /// </summary>
        public int Bought;

        public int Max;
        public bool CanOverflowOnBuyDiamonds;
        public long MillisToRecharge;
        public long LastRecharge;
        public FixedPoint AddMultiplier = 1;
        public long LastAdded;

        public bool IsRechargable
        {
            get { return MillisToRecharge > 0; }
        }

        public void Init(CurrencyType type, int max, long lastRechargeTime, int millisToRecharge)
        {
            Type = type;
            Max = max;
            LastRecharge = lastRechargeTime;
            MillisToRecharge = millisToRecharge;
            Value = 0;
            Bought = 0;
            AddMultiplier = 1;
        }

        /// <summary>
        /// The stored value plus the units recharged since LastRecharge, never past Max. A value
        /// already at or above Max does not recharge.
        /// </summary>
        public int GetValue(long nowMs)
        {
            if (!IsRechargable || Value >= Max)
            {
                return Value;
            }

            long ticks = Math.Max(0, nowMs - LastRecharge) / MillisToRecharge;
            return (int) Math.Min(Max, Value + ticks);
        }

        /// <summary>
        /// Milliseconds until the next unit recharges; zero when full.
        /// </summary>
        public long GetTimeToNextRecharge(long nowMs)
        {
            if (GetValue(nowMs) >= Max)
            {
                return 0;
            }

            return MillisToRecharge - Math.Max(0, nowMs - LastRecharge) % MillisToRecharge;
        }

        /// <summary>
        /// Adds an amount (negative lowers it). Unless overflow is allowed, an add never takes the
        /// value above Max, but an amount already above Max is kept. Bought amounts are counted
        /// in Bought, and may overflow when CanOverflowOnBuyDiamonds is set.
        /// </summary>
        public void Add(int amount, CurrencySource source, bool bought, bool canOverflow, long timeMs)
        {
            Recharge(timeMs);

            long value = (long) Value + amount;
            if (!canOverflow && !(bought && CanOverflowOnBuyDiamonds))
            {
                value = Math.Min(value, Math.Max(Value, Max));
            }

            Value = (int) Math.Max(int.MinValue, Math.Min(int.MaxValue, value));
            if (bought)
            {
                Bought += amount;
            }

            LastAdded = timeMs;
        }

        public void Subtract(int amount, CurrencyTarget target, long timeMs)
        {
            Recharge(timeMs);

            if (Value < amount)
            {
                throw new Exception(String.Format("Not enough {0}: {1} < {2}", Type, Value, amount));
            }

            Value -= amount;
        }

        /// <summary>
        /// Stores the recharged units in Value. While full, LastRecharge follows the time, so the
        /// recharge clock starts when the value drops below Max.
        /// </summary>
        private void Recharge(long nowMs)
        {
            if (!IsRechargable)
            {
                return;
            }

            if (Value >= Max)
            {
                LastRecharge = nowMs;
                return;
            }

            long ticks = Math.Max(0, nowMs - LastRecharge) / MillisToRecharge;
            if (Value + ticks >= Max)
            {
                Value = Max;
                LastRecharge = nowMs;
            }
            else
            {
                Value += (int) ticks;
                LastRecharge += ticks * MillisToRecharge;
            }
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new CurrencyModelAnalytics(this);
        }
    }
}
