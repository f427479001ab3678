using System;

namespace Pegasus.Model
{
    /// <summary>
    /// Deterministic random generator whose whole state is the int State, so it is saved with the
    /// model that holds it and a stored state replays the same sequence (combat replays and gacha
    /// pulls depend on this). Every seed, zero included, gives a usable sequence.
    /// </summary>
    [Serializable]
    public class RandomModel
    {
        public int State { get; set; }

        /// <summary>
        /// Seeds from the clock; only for throw-away generators outside the model.
        /// </summary>
        public RandomModel() : this(Environment.TickCount)
        {
        }

        public RandomModel(int seed)
        {
            State = seed;
        }

        /// <summary>
        /// Advances the state by a fixed odd step and scrambles it into 32 random bits.
        /// </summary>
        private uint NextUInt()
        {
            unchecked
            {
                State += 0x6D2B79F5;
                uint z = (uint) State;
                z = (z ^ (z >> 15)) * (z | 1u);
                z ^= z + (z ^ (z >> 7)) * (z | 61u);
                return z ^ (z >> 14);
            }
        }

        /// <summary>
        /// A value from 0 up to but not including maxExclusive; 0 when maxExclusive is 0 or less.
        /// </summary>
        public int Next(int maxExclusive)
        {
            if (maxExclusive <= 0)
            {
                return 0;
            }

            return (int) (((ulong) NextUInt() * (ulong) maxExclusive) >> 32);
        }

        /// <summary>
        /// A value from min to max, both included: (0, 2) gives 0, 1 or 2.
        /// </summary>
        public int GetRandomInRange(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }

            ulong range = (ulong) ((long) max - min + 1);
            return (int) (min + (long) (((ulong) NextUInt() * range) >> 32));
        }

        /// <summary>
        /// Throws on an empty array, since there is nothing to pick.
        /// </summary>
        public T GetRandomElement<T>(T[] arr)
        {
            if (arr.Length == 0)
            {
                throw new Exception("Cannot pick a random element from an empty array of " + typeof(T).Name);
            }

            return arr[Next(arr.Length)];
        }
    }
}
