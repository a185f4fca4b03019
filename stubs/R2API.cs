// Stand-in for the prefab helper library (R2API): only what is called.
using UnityEngine;

namespace R2API {
    public static class PrefabAPI {
        // A prefab is an inactive object in no scene, so it is neither found nor unloaded with a scene.
        public static GameObject CreateEmptyPrefab(string name) {
            GameObject prefab = new GameObject(name);
            prefab.SetActive(false);
            prefab.scene = null;
            return prefab;
        }
    }
}
