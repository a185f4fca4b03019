/*
 * Chooses which two inventory items a trade consumes, and shuffles a list in place with
 * Fisher–Yates.
 */
using System;
using System.Collections.Generic;

namespace BindingLectern {
    public static class TradeRules {
        // Input indices are 0..6 permanent pages, 7..13 spent pages, 14 shredded scrap.
        public static int[] Select(int[] counts, int scrap, Random rng) {
            int[] remaining = (int[])counts.Clone();
            int[] chosen = new int[2];
            for (int pick = 0; pick < 2; pick++) {
                if (remaining[scrap] > 0) {
                    chosen[pick] = scrap;
                    remaining[scrap]--;
                    continue;
                }
                int available = 0;
                for (int i = 0; i < remaining.Length; i++) if (i != scrap) available += remaining[i];
                // Fewer than two items in total gives null.
                if (available == 0) return null;
                int roll = rng.Next(available);
                for (int i = 0; i < remaining.Length; i++) {
                    if (i == scrap) continue;
                    roll -= remaining[i];
                    if (roll < 0) { chosen[pick] = i; remaining[i]--; break; }
                }
            }
            return chosen;
        }

        public static void Shuffle(List<int> bag, Random rng) {
            for (int i = bag.Count - 1; i > 0; i--) {
                int j = rng.Next(i + 1);
                int tmp = bag[i]; bag[i] = bag[j]; bag[j] = tmp;
            }
        }
    }
}
