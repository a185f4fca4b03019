/*
 * Deals indices 0..count-1 from a seeded bag, so the order is reproducible for each seed. Every
 * cycle of count draws returns each index once, because bias only swaps in other entries still in
 * the bag; then the bag is refilled and reshuffled.
 */
using System;
using System.Collections.Generic;

namespace BindingLectern {
    public sealed class OutputDeck {
        readonly int count;
        readonly Random rng;
        readonly List<int> bag = new List<int>();

        public OutputDeck(int count, int seed) {
            if (count < 1) throw new ArgumentOutOfRangeException("count");
            this.count = count;
            rng = new Random(seed);
        }

        public int Next(ReincarnationRules bias = null) {
            if (bag.Count == 0) {
                for (int i = 0; i < count; i++) bag.Add(i);
                TradeRules.Shuffle(bag, rng);
            }
            // The last bag entry is the default pick, and bias may replace it with another bag
            // entry.
            int index = bag.Count - 1;
            int output = bias == null ? bag[index] : bias.Choose(bag[index], bag);
            bag.Remove(output);
            return output;
        }
    }
}
