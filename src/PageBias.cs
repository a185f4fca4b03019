using RoR2;

namespace BindingLectern {
    // Each run gets its own rules, so the bias toward page 0 lasts one run, or a saved and loaded one.
    internal static class PageBias {
        internal static bool SaveEnabled;
        static ReincarnationRules rules;
        internal static bool HasAppeared => rules != null && rules.HasAppeared;
        internal static void Install() { Run.onRunStartGlobal += RunStarted; }
        internal static void Uninstall() { Run.onRunStartGlobal -= RunStarted; rules = null; }
        static void RunStarted(Run run) {
            // The constant keeps this seed apart from the deck's and the trade roll's.
            rules = new ReincarnationRules((int)run.seed ^ 0x5245494E);
            if (SaveEnabled && SaveBridge.SeenWhileLoading()) RestoreSeen();
        }
        internal static int NextOffer(OutputDeck deck) { return deck.Next(rules); }
        internal static void ObserveOffer(int output) {
            if (rules != null && rules.Observe(output)) Plugin.Instance.LogBias("Special page offered; no more bias toward it this run.");
        }
        internal static void RestoreSeen() { rules?.Observe(0); }
    }
}
