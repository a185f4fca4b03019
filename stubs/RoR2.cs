// Stand-in for the game's API (RoR2): only what is called. Catalog and language hold what the host registers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2 {
    public enum ItemIndex { None = -1 }

    public class ItemDef : UnityEngine.Object {
        public string nameToken;
        public GameObject pickupModelPrefab;
    }

    public static class ItemCatalog {
        static readonly List<ItemDef> defs = new List<ItemDef>();
        public static void Register(ItemDef def) { defs.Add(def); }
        public static ItemIndex FindItemIndex(string name) { return (ItemIndex)defs.FindIndex(d => d.name == name); }
        public static ItemDef GetItemDef(ItemIndex index) { return index >= 0 && (int)index < defs.Count ? defs[(int)index] : null; }
    }

    public static class Language {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static void Register(string token, string text) { strings[token] = text; }
        public static string GetString(string token) { return strings.TryGetValue(token, out string text) ? text : token; }
    }

    public class Inventory : MonoBehaviour {
        readonly Dictionary<ItemIndex, int> counts = new Dictionary<ItemIndex, int>();
        public int GetItemCountPermanent(ItemIndex index) { return counts.TryGetValue(index, out int count) ? count : 0; }
        public void GiveItemPermanent(ItemIndex index, int count) { counts[index] = GetItemCountPermanent(index) + count; }
        public void RemoveItemPermanent(ItemIndex index, int count) { counts[index] = Math.Max(0, GetItemCountPermanent(index) - count); }
    }

    /// <summary>
    /// A plain field that stays true here, whereas in the game alive is read from the current
    /// health.
    /// </summary>
    public class HealthComponent : MonoBehaviour { public bool alive = true; }

    public class CharacterBody : MonoBehaviour {
        public Inventory inventory;
        public HealthComponent healthComponent;
    }

    public class Interactor : MonoBehaviour { public float maxInteractionDistance = 1f; }

    public enum Interactability { ConditionsNotMet, Available }

    public interface IInteractable { }

    public static class Chat {
        public class SimpleChatMessage { public string baseToken; }
        /// <summary>
        /// Prints the looked-up text to the console, whereas the game sends the message to every
        /// client's chat.
        /// </summary>
        public static void SendBroadcastChat(SimpleChatMessage message) { Console.WriteLine("[Chat] " + Language.GetString(message.baseToken)); }
    }

    public class TrialGongInteraction : MonoBehaviour { }

    public class EntityLocator : MonoBehaviour { public GameObject entity; }

    public class Run : MonoBehaviour {
        public static Run instance;
        public static event Action<Run> onRunStartGlobal;
        public ulong seed;
        void Start() { instance = this; onRunStartGlobal?.Invoke(this); }
    }

    public struct LayerIndex {
        public int intVal;
        public int mask => 1 << intVal;
        public static readonly LayerIndex defaultLayer = new LayerIndex { intVal = 0 }, world = new LayerIndex { intVal = 11 };
    }

    public static class NetworkModCompatibilityHelper { public static string[] networkModList = new string[0]; }
}
