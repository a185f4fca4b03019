using RoR2;
using UnityEngine;

namespace BindingLectern {
    // Checks Output every frame, since on a client it arrives through OnDeserialize after Start.
    public class OfferVisual : MonoBehaviour {
        internal GameObject Shown;
        Lectern lectern;
        int shownOutput = -1;
        void Awake() { lectern = GetComponent<Lectern>(); }
        void Update() {
            if (!lectern || lectern.Output == shownOutput) return;
            shownOutput = lectern.Output;
            if (Shown) Destroy(Shown);
            Shown = null;
            ItemDef def = shownOutput >= 0 && shownOutput < Plugin.Names.Length ? ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(Plugin.Names[shownOutput])) : null;
            if (!def || !def.pickupModelPrefab) return;
            // Above the lectern's 1.7 high top.
            Shown = Instantiate(def.pickupModelPrefab, transform.position + new Vector3(0f, 2.1f, 0f), Quaternion.Euler(0f, transform.eulerAngles.y, 0f));
            Shown.SetActive(true);
        }
    }
}
