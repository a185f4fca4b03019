/*
 * Stands up a small simulated game around the plug-in so it can be run and tested outside the real
 * game. The static constructor registers every page item in the catalog and language table once.
 * Boot resets the loader's plug-in list and adds the plug-in to a fresh object that survives scene
 * loads. StartRun adds a run to that same object, so Boot must come first, and Bazaar loads the
 * bazaar scene with a gong and optional ground. Spawned plays frames until a lectern exists, and
 * Player and Count give a player items beside it and read them back.
 */
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace BindingLectern {
    // What the game, the plug-in loader and the page mod do in a real install.
    public static class Host {
        // The page mod's items: pages, spent pages, scrap and the cooldown.
        public static readonly string[] Items = Plugin.Names.Concat(Plugin.Names.Select(n => n + "Consumed")).Concat(new[] { "PageShredded", "PageDieCooldown" }).ToArray();
        /// <summary>
        /// Holds both the plug-in and the run; because it survives scene loads, Bazaar leaves it
        /// alone, and only the next Boot destroys it.
        /// </summary>
        static GameObject kept;
        static Host() {
            foreach (string item in Items) {
                // Items are registered in Items order, so a name's catalog index is its position
                // in Items, and each gets an inactive empty prefab that the offer visual can copy.
                ItemCatalog.Register(new ItemDef { name = item, nameToken = item.ToUpper(), pickupModelPrefab = PrefabAPI.CreateEmptyPrefab(item + "Model") });
                Language.Register(item.ToUpper(), item);
            }
        }
        // Loads the plug-in as the loader does, first unloading the one loaded before.
        public static void Boot(bool withSaveMod) {
            if (kept) UnityEngine.Object.Destroy(kept);
            Chainloader.PluginInfos.Clear();
            // The prefab library is always listed and the save mod only on request, so one process
            // can boot both with and without the save mod.
            Chainloader.PluginInfos["com.bepis.r2api.prefab"] = new PluginInfo();
            if (withSaveMod) Chainloader.PluginInfos["com.KingEnderBrine.ProperSave"] = new PluginInfo();
            NetworkServer.active = true;
            kept = new GameObject("Plugins");
            UnityEngine.Object.DontDestroyOnLoad(kept);
            kept.AddComponent<Plugin>();
        }
        public static void StartRun(ulong seed) {
            // The seed is set before the Step that sends Run.Start, which raises onRunStartGlobal,
            // so run-start handlers already see it.
            kept.AddComponent<Run>().seed = seed;
            Time.Step();
        }
        public static void Bazaar(bool ground) {
            SceneManager.LoadScene("bazaar");
            // Without ground no world box lies under the gong, so every point the placement search
            // samples is unsupported.
            if (ground) Box("Ground", LayerIndex.world, new Vector3(0f, -1f, 0f), new Vector3(40f, 1f, 40f));
            Box("Gong", LayerIndex.defaultLayer, Vector3.zero, new Vector3(1f, 1.5f, 1f)).AddComponent<TrialGongInteraction>();
        }
        // A box collider whose base stands at position.
        public static GameObject Box(string name, LayerIndex layer, Vector3 position, Vector3 size) {
            GameObject box = new GameObject(name);
            box.layer = layer.intVal;
            box.transform.position = position;
            BoxCollider collider = box.AddComponent<BoxCollider>();
            // Raising the center by half the height puts the box's base at position.y; the 40 by 1
            // by 40 ground at y -1 therefore has its top at 0.
            collider.center = new Vector3(0f, size.y * .5f, 0f);
            collider.size = size;
            return box;
        }
        // Plays frames until the plug-in has spawned its lectern; null if it never does.
        public static Lectern Spawned() {
            // Checks after each frame, for at most twenty frames, and returns the first lectern
            // found among active objects.
            for (int frame = 0; frame < 20; frame++) {
                Time.Step();
                Lectern lectern = UnityEngine.Object.FindObjectsOfType<Lectern>().FirstOrDefault();
                if (lectern) return lectern;
            }
            return null;
        }
        public static Interactor Player(Lectern lectern, params string[] items) {
            GameObject player = new GameObject("Player");
            // The player stands one unit along z from the lectern, which equals the Interactor's
            // default maxInteractionDistance of 1.
            player.transform.position = lectern.transform.position + new Vector3(0f, 0f, 1f);
            CharacterBody body = player.AddComponent<CharacterBody>();
            body.inventory = player.AddComponent<Inventory>();
            body.healthComponent = player.AddComponent<HealthComponent>();
            foreach (string item in items) body.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex(item), 1);
            return player.AddComponent<Interactor>();
        }
        /// <summary>
        /// A name not in the catalog finds index -1, which counts 0 unless items were given under
        /// that index.
        /// </summary>
        public static int Count(Interactor player, string item) { return player.GetComponent<Inventory>().GetItemCountPermanent(ItemCatalog.FindItemIndex(item)); }
    }
}
