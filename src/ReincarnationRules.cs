/*
 * Biases page draws toward index 0 until it has appeared once, and remembers that across saves.
 * Choose returns 0 half the time when both the original and 0 are eligible, and otherwise a random
 * other eligible index. Observe ends the bias the first time page 0 is reported. SaveBridge writes
 * that flag into a save and restores it after loading, caching the parsed flag per save file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BindingLectern {
    public sealed class ReincarnationRules {
        readonly Random rng;
        public bool HasAppeared { get; private set; }
        public ReincarnationRules(int seed) { rng = new Random(seed); }
        public bool Observe(int page) {
            if (page != 0 || HasAppeared) return false;
            HasAppeared = true; return true;
        }
        /// <summary>
        /// Example: with eligible {3,0,5} and original 5, the result is 0 half the time, else 3 or
        /// 5 at 25% each. Any value returned comes from eligible.
        /// </summary>
        public int Choose(int original, IList<int> eligible) {
            if (HasAppeared || original < 0 || !eligible.Contains(original) || !eligible.Contains(0) || eligible.Count < 2) return original;
            if (rng.NextDouble() < .5) return 0;
            int[] others = eligible.Where(i => i != 0).Distinct().ToArray();
            return others[rng.Next(others.Length)];
        }
        /// <summary>
        /// Rewrites outputs in place without repeats until the pool is used up, then refills it;
        /// entries that are not eligible are left unchanged.
        /// </summary>
        public void ChooseDistinct(int[] outputs, IList<int> eligible) {
            if (HasAppeared || !eligible.Contains(0) || eligible.Count < 2) return;
            List<int> pool = eligible.Distinct().ToList();
            List<int> remaining = new List<int>(pool);
            for (int i = 0; i < outputs.Length; i++) {
                if (!pool.Contains(outputs[i])) continue;
                if (remaining.Count == 0) remaining.AddRange(pool);
                int original = remaining.Contains(outputs[i]) ? outputs[i] : remaining[rng.Next(remaining.Count)];
                outputs[i] = Choose(original, remaining);
                remaining.Remove(outputs[i]);
            }
        }
    }
    internal static class SaveBridge {
        const string Key = "com.valnetix.bindinglectern.reincarnationSeen.v1";
        static ProperSave.SaveFile cached;
        static bool seen;
        /// <summary>
        /// Kept in non-inlined methods so that ProperSave types are resolved only when these
        /// methods run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Install() { ProperSave.SaveFile.OnGatherSaveData += Gather; ProperSave.Loading.OnLoadingEnded += Loaded; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Uninstall() { ProperSave.SaveFile.OnGatherSaveData -= Gather; ProperSave.Loading.OnLoadingEnded -= Loaded; cached = null; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SeenWhileLoading() {
            if (!ProperSave.Loading.IsLoading) return false;
            return Read(ProperSave.Loading.CurrentSave);
        }
        static bool Read(ProperSave.SaveFile file) {
            if (file == null) return false;
            // Reads the stored flag once per save file object; Loaded clears the cache so the next
            // load reads it again.
            if (file != cached) { cached = file; seen = file.TryGetModdedData<string>(Key) == "seen"; }
            return seen;
        }
        static void Gather(Dictionary<string, object> data) { data[Key] = PageBias.HasAppeared ? "seen" : "armed"; }
        static void Loaded(ProperSave.SaveFile file) {
            if (Read(file)) PageBias.RestoreSeen();
            cached = null;
        }
    }
}
