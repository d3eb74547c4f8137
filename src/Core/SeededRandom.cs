/*
 * Generates a repeatable pseudo-random sequence from an integer seed, keeping four recent 32-bit
 * outputs and a carry. The double, float and integer draws all come from NextUInt, and CopyFrom
 * duplicates the state so that two instances then produce the same values.
 */
using System.Runtime.CompilerServices;

namespace Core
{
    public class SeededRandom
    {
        private long[] state = new long[5];

        public SeededRandom()
        {
            this.Seed(0);
        }

        public SeededRandom(int seed)
        {
            this.Seed(seed);
        }

        public uint NextUInt()
        {
            // The new value is a weighted sum of the last four outputs plus the carry; its high 32
            // bits become the next carry and its low 32 bits become the newest output.
            long next = 2111111111L * this.state[3] + 1492L * this.state[2] + 1776L * this.state[1] + 5115L * this.state[0] + this.state[4];
            this.state[4] = (next >> 32 & 4294967295L);
            this.state[3] = this.state[2];
            this.state[2] = this.state[1];
            this.state[1] = this.state[0];
            this.state[0] = (next & 4294967295L);
            return (uint)this.state[0];
        }

        public double NextDouble()
        {
            double value = (double)this.NextUInt();
            return value / 4.294967295E+09;
        }

        public float NextFloat()
        {
            float value = (float)this.NextUInt();
            return value / 4.2949673E+09f;
        }

        public int NextInt(int range)
        {
            uint value = this.NextUInt() % (uint)range;
            return (int)value;
        }

        /// <summary>
        /// The result lies in [min, max): min 3 and max 7 call NextInt(4), which gives 0 to 3, so
        /// the result is 3 to 6.
        /// </summary>
        public int NextIntInRange(int min, int max)
        {
            int value = this.NextInt(max - min);
            return value + min;
        }

        public void CopyFrom(SeededRandom other)
        {
            for (int i = 0; i < this.state.Length; i++)
            {
                this.state[i] = other.state[i];
            }
        }

        private void Seed(int seed)
        {
            uint value = (uint)seed;
            for (int i = 0; i < 5; i++)
            {
                value = value * 29943829u - 1u;
                this.state[i] = (long)((ulong)value);
            }
            for (int i = 0; i < 19; i++)
            {
                this.NextUInt();
            }
        }
    }
}
