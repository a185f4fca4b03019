/*
 * Builds a networked lectern prefab at startup and, whenever the bazaar scene loads on the server,
 * places one instance near the lowest gong there. Spawn waits for the gong and checks that every
 * page item resolves. It keeps one seeded offer deck and one trade generator per run, then retries
 * placement before spawning with a chosen output page. Lectern trades two items from a living
 * player's inventory for one copy of that output. It takes shredded scrap first, and hands out the
 * spent variant when a spent page was used or one is already held.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace BindingLectern {
    [BepInPlugin("com.valnetix.bindinglectern", "Binding Lectern", "0.1.3")]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.KingEnderBrine.ProperSave", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin {
        /// <summary>
        /// This order defines page indices 0..6, which are used by the deck, Output and the Pages
        /// and Spent arrays; appending "Consumed" gives the spent item's name.
        /// </summary>
        internal static readonly string[] Names = { "PageDie", "PageWarpGate", "PageTeamInvisibility", "PageUpgradeItem", "PageClarity", "PageSummonFeralToddlers", "PagePurify" };
        internal static Plugin Instance;
        /// <summary>
        /// Filled in Spawn from the item catalog; a page's position in Names is its position in
        /// each of these arrays.
        /// </summary>
        internal static ItemIndex[] Pages;
        internal static ItemIndex[] Spent;
        internal static ItemIndex Scrap;
        /// <summary>
        /// The trade generator, reseeded only when a new run is seen and shared by every lectern's
        /// TradeRules.Select calls.
        /// </summary>
        internal static System.Random Rng;
        GameObject prefab;
        OutputDeck deck;
        /// <summary>
        /// The run that the deck and Rng were seeded for; comparing it with Run.instance tells a
        /// new run apart from another bazaar visit in the same run.
        /// </summary>
        Run activeRun;
        void Awake() {
            Instance = this;
            PageBias.Install();
            // Save integration is set up only when that plugin is loaded, so its types are touched
            // only in that case.
            if (Chainloader.PluginInfos.ContainsKey("com.KingEnderBrine.ProperSave")) { SaveBridge.Install(); PageBias.SaveEnabled = true; }
            // If anything below throws, sceneLoaded is never subscribed, so no lectern is ever
            // spawned.
            try {
                prefab = PrefabAPI.CreateEmptyPrefab("BindingLectern");
                prefab.AddComponent<Lectern>();
                prefab.AddComponent<EntityLocator>().entity = prefab;
                prefab.layer = LayerIndex.defaultLayer.intVal;
                BoxCollider c = prefab.AddComponent<BoxCollider>();
                // The box spans y 0 to 1.7 (center .85 plus or minus half of 1.7), so the collider
                // stands on the object's origin.
                c.center = new Vector3(0f, .85f, 0f);
                c.size = new Vector3(.88f, 1.7f, .86f);
                Model.Load(prefab.transform, Path.Combine(Path.GetDirectoryName(Info.Location), "assets"));
                // Adds this mod's id and version to the network compatibility list, so multiplayer
                // mod checks include it.
                NetworkModCompatibilityHelper.networkModList = NetworkModCompatibilityHelper.networkModList.Concat(new[] { "com.valnetix.bindinglectern;0.1.3" }).ToArray();
                SceneManager.sceneLoaded += SceneLoaded;
            } catch (Exception ex) { Logger.LogError("Lectern initialization failed; no scene modifications made. " + ex); }
        }
        internal void LogBias(string text) { Logger.LogInfo(text); }
        /// <summary>
        /// Undoes Awake's hooks; the save hooks are removed only if Awake installed them.
        /// </summary>
        void OnDestroy() {
            SceneManager.sceneLoaded -= SceneLoaded;
            PageBias.Uninstall();
            if (PageBias.SaveEnabled) { SaveBridge.Uninstall(); PageBias.SaveEnabled = false; }
        }
        void SceneLoaded(Scene scene, LoadSceneMode mode) {
            if (scene.name != "bazaar") return;
            StartCoroutine(Spawn(scene));
        }
        IEnumerator Spawn(Scene scene) {
            // Only the server spawns; clients receive the lectern through NetworkServer.Spawn.
            if (!NetworkServer.active) yield break;
            TrialGongInteraction gong = null;
            // Polls up to 100 times, 0.1 s apart (about 10 s), for a gong in this scene, taking
            // the lowest one when several exist. It leaves early if the scene unloads or hosting
            // stops.
            for (int attempts = 0; attempts < 100 && !gong; attempts++) {
                if (!scene.isLoaded || !NetworkServer.active) yield break;
                gong = FindObjectsOfType<TrialGongInteraction>()
                    .Where(g => g.gameObject.scene == scene)
                    .OrderBy(g => g.transform.position.y)
                    .FirstOrDefault();
                if (!gong) yield return new WaitForSeconds(.1f);
            }
            if (!scene.isLoaded || !gong || !Run.instance || !prefab) { Logger.LogWarning("No Bazaar gong found; lectern not spawned."); yield break; }
            // Skips if this scene already has a lectern, so a repeated load event does not create
            // a duplicate.
            if (FindObjectsOfType<Lectern>().Any(l => l.gameObject.scene == scene)) yield break;
            Pages = Names.Select(ItemCatalog.FindItemIndex).ToArray();
            Spent = Names.Select(i => ItemCatalog.FindItemIndex(i + "Consumed")).ToArray();
            Scrap = ItemCatalog.FindItemIndex("PageShredded");
            // All 15 catalog entries (7 pages, 7 spent pages, scrap) must resolve, or nothing
            // spawns.
            if (Pages.Any(p => p == ItemIndex.None) || Spent.Any(p => p == ItemIndex.None) || Scrap == ItemIndex.None) { Logger.LogError("Missing Hallowed Concepts page catalog; no lectern spawned."); yield break; }
            // The deck and Rng persist across bazaar visits within one run, so offers keep cycling
            // through the bag. The low and high 32 bits of the run seed, each XORed with its own
            // constant, give them separate seeds.
            if (activeRun != Run.instance) {
                activeRun = Run.instance;
                deck = new OutputDeck(Names.Length, (int)activeRun.seed ^ 0x4C454354);
                Rng = new System.Random((int)(activeRun.seed >> 32) ^ 0x50414745);
            }
            // Waits one physics step, and syncs transforms before each try, so placement queries
            // see the scene's colliders. There are up to 4 tries, 0.5 s of real time apart.
            yield return new WaitForFixedUpdate();
            Vector3 position = Vector3.zero;
            bool found = false;
            string diagnostics = "";
            for (int attempt = 0; attempt < 4 && !found; attempt++) {
                if (!scene.isLoaded || !NetworkServer.active || !gong) yield break;
                Physics.SyncTransforms();
                found = LecternPlacement.TryFind(gong, scene, out position, out diagnostics);
                if (!found) yield return new WaitForSecondsRealtime(.5f);
            }
            Logger.LogInfo("Lectern placement: gong=" + gong.transform.position + " " + diagnostics);
            if (!found) { Logger.LogWarning("No supported clear lectern position near gong after expanded search; " + diagnostics); yield break; }
            int output = PageBias.NextOffer(deck);
            // The lectern's yaw matches the gong, with no pitch or roll.
            GameObject lectern = Instantiate(prefab, position, Quaternion.Euler(0f, gong.transform.eulerAngles.y, 0f));
            // Output is set before NetworkServer.Spawn, so the initial serialization carries it to
            // clients.
            lectern.GetComponent<Lectern>().Output = output;
            // Moved into the bazaar scene so that it belongs to that scene rather than to
            // whichever scene is active.
            SceneManager.MoveGameObjectToScene(lectern, scene);
            lectern.SetActive(true);
            NetworkServer.Spawn(lectern);
            PageBias.ObserveOffer(output);
            Logger.LogInfo("Spawned Binding Lectern near existing gong at " + position + " output=" + Names[output]);
        }
    }
    /// <summary>
    /// Networked interactable holding the offered page index; trades happen only on the server, and
    /// each result is broadcast in chat.
    /// </summary>
    public class Lectern : NetworkBehaviour, IInteractable {
        /// <summary>
        /// -1 means no offer; interaction rejects any index outside Names.
        /// </summary>
        public int Output = -1;
        /// <summary>
        /// Fixed-time stamp before which further trades are ignored.
        /// </summary>
        float nextTrade;
        Collider interactionCollider;
        void Awake() { interactionCollider = GetComponent<Collider>(); }
        void Start() { gameObject.AddComponent<OfferVisual>(); }
        /// <summary>
        /// Falls back to "page" when Output is out of range or the catalog has no definition for
        /// it.
        /// </summary>
        string OutputName => Output >= 0 && Output < Plugin.Names.Length && ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(Plugin.Names[Output])) ? Language.GetString(ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(Plugin.Names[Output])).nameToken) : "page";
        /// <summary>
        /// Writes Output on every sync, initial or not; OnDeserialize reads back the same single
        /// int.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool initialState) { writer.Write(Output); return true; }
        public override void OnDeserialize(NetworkReader reader, bool initialState) { Output = reader.ReadInt32(); }
        public string GetContextString(Interactor activator) { return "Bind 2 pages into " + OutputName + " (Shredded Pages first)"; }
        static Inventory InventoryOf(Interactor actor) {
            CharacterBody body = actor ? actor.GetComponent<CharacterBody>() : null;
            if (!body || !body.healthComponent || !body.healthComponent.alive) return null;
            return body.inventory;
        }
        /// <summary>
        /// Order matches TradeRules (0..6 pages, 7..13 spent, 14 scrap), so the last index is the
        /// scrap slot.
        /// </summary>
        static ItemIndex[] Inputs() {
            return Plugin.Names.Select(ItemCatalog.FindItemIndex)
                .Concat(Plugin.Names.Select(n => ItemCatalog.FindItemIndex(n + "Consumed")))
                .Concat(new[] { ItemCatalog.FindItemIndex("PageShredded") })
                .ToArray();
        }
        public Interactability GetInteractability(Interactor actor) {
            Inventory inv = InventoryOf(actor);
            // Requires at least two items summed across all input kinds, ignoring unresolved ones;
            // for example, one page plus one scrap qualifies.
            if (Output < 0 || Output >= Plugin.Names.Length || !inv || Inputs().Where(i => i != ItemIndex.None).Sum(i => inv.GetItemCountPermanent(i)) < 2) return Interactability.ConditionsNotMet;
            return Interactability.Available;
        }
        public void OnInteractionBegin(Interactor actor) {
            if (!NetworkServer.active || Output < 0 || Time.fixedTime < nextTrade || GetInteractability(actor) != Interactability.Available) return;
            // The actor must be within max interaction distance plus 1 of the collider's nearest
            // point. With a distance of 3 that is 4 units, compared squared as 16.
            if (!interactionCollider || (actor.transform.position - interactionCollider.ClosestPoint(actor.transform.position)).sqrMagnitude > Mathf.Pow(actor.maxInteractionDistance + 1f, 2f)) return;
            Inventory inv = InventoryOf(actor);
            ItemIndex[] inputs = Inputs();
            int[] counts = inputs.Select(inv.GetItemCountPermanent).ToArray();
            // Picks two inputs, scrap first and the rest weighted by count; null means fewer than
            // two were available, and nothing changes.
            int[] selected = TradeRules.Select(counts, inputs.Length - 1, Plugin.Rng);
            if (selected == null) return;
            // The cooldown starts only once a trade is certain to go through.
            nextTrade = Time.fixedTime + .75f;
            // The output is spent when any chosen input is a spent page (7..13) or the player
            // already holds the spent version. Index 0 is also spent while PageDieCooldown is
            // held.
            bool spent = selected.Any(i => i >= 7 && i < 14) || inv.GetItemCountPermanent(Plugin.Spent[Output]) > 0;
            if (Output == 0 && inv.GetItemCountPermanent(ItemCatalog.FindItemIndex("PageDieCooldown")) > 0) spent = true;
            // Both picks may be the same input, for example two scrap, in which case two of it are
            // removed.
            foreach (int s in selected) inv.RemoveItemPermanent(inputs[s], 1);
            inv.GiveItemPermanent(spent ? Plugin.Spent[Output] : Plugin.Pages[Output], 1);
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = "Bound two pages into " + OutputName + (spent ? " (spent until its normal recharge)." : ".") });
        }
        public bool ShouldIgnoreSpherecastForInteractibility(Interactor a) { return false; }
        public bool ShouldShowOnScanner() { return true; }
        public bool ShouldProximityHighlight() { return true; }
        public int GetInteractablePriority(Interactor a) { return 0; }
        public bool ShouldSpawnLesserInteractionRewards(Interactor a) { return false; }
    }
}
