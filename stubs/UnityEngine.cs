// Stand-in for the Unity engine, its scenes and networking: only what is called, on one thread. Time.Step plays a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public class Object {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal bool destroyed;
        public string name;
        public static implicit operator bool(Object obj) { return obj != null && !obj.destroyed; }
        // Live components of active objects only, so prefabs are never found.
        public static T[] FindObjectsOfType<T>() { return all.Where(g => g.active).SelectMany(g => g.components).OfType<T>().ToArray(); }
        /// <summary>
        /// Components are cloned shallowly, so a field pointing at another part of the original
        /// still points there, where Unity remaps it to the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            GameObject copy = new GameObject(original.name);
            copy.active = false;
            copy.components.Clear();
            foreach (Component component in original.components) {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour) behaviour.awake = behaviour.started = false;
                copy.components.Add(clone);
            }
            copy.layer = original.layer;
            copy.transform.position = position;
            copy.transform.eulerAngles = rotation.eulerAngles;
            copy.SetActive(original.active);
            return copy;
        }
        /// <summary>
        /// Destroys at once, whereas Unity waits until the end of the frame, so the object is gone
        /// for any code later in the same frame.
        /// </summary>
        public static void Destroy(GameObject obj) {
            all.Remove(obj);
            foreach (Component component in obj.components) {
                if (component is MonoBehaviour behaviour && behaviour.awake) behaviour.Send("OnDestroy");
                component.destroyed = true;
            }
            obj.destroyed = true;
        }
        public static void DontDestroyOnLoad(GameObject obj) { obj.scene = SceneManager.kept; }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public int layer;
        public Scene scene { get; internal set; }
        public Transform transform => GetComponent<Transform>();
        public GameObject(string name) { this.name = name; scene = SceneManager.active; all.Add(this); AddComponent<Transform>(); }
        public T AddComponent<T>() where T : Component, new() {
            T component = new T { gameObject = this };
            components.Add(component);
            if (active && component is MonoBehaviour behaviour) behaviour.Wake();
            return component;
        }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        /// <summary>
        /// Only Awake is sent here, while Unity also sends OnEnable on activation and OnDisable on
        /// deactivation.
        /// </summary>
        public void SetActive(bool value) {
            active = value;
            if (value) foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray()) behaviour.Wake();
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Transform : Component { public Vector3 position, eulerAngles; }

    public class MonoBehaviour : Component {
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();
        internal bool awake, started;
        // As in the engine, a coroutine runs at once up to its first yield.
        public void StartCoroutine(IEnumerator routine) { if (routine.MoveNext()) routines.Add((this, routine)); }
        internal void Wake() { if (!awake) { awake = true; Send("Awake"); } }
        internal void Send(string message) { GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null); }
    }

    public static class Time {
        public static float fixedTime { get; private set; }
        // One frame: Start once and Update on active behaviours, then each coroutine resumes once; waits are untimed.
        public static void Step() {
            fixedTime += .02f;
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>()) {
                if (!behaviour) continue;
                if (!behaviour.started) { behaviour.started = true; behaviour.Send("Start"); }
                behaviour.Send("Update");
            }
            foreach ((MonoBehaviour owner, IEnumerator routine) entry in MonoBehaviour.routines.ToArray()) {
                if (!entry.owner || !entry.routine.MoveNext()) MonoBehaviour.routines.Remove(entry);
            }
        }
    }

    public class WaitForSeconds { public WaitForSeconds(float seconds) { } }
    public class WaitForSecondsRealtime { public WaitForSecondsRealtime(float seconds) { } }
    public class WaitForFixedUpdate { }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3();
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public override string ToString() { return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")"; }
    }

    public struct Quaternion {
        public Vector3 eulerAngles;
        public static Quaternion Euler(float x, float y, float z) { return new Quaternion { eulerAngles = new Vector3(x, y, z) }; }
    }

    public static class Mathf {
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
    }

    /// <summary>
    /// Plain arrays here, whereas Unity's vertices and triangles properties return a fresh copy on
    /// each read.
    /// </summary>
    public class Mesh { public Vector3[] vertices; public int[] triangles; }
    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class MeshRenderer : Component { }

    public abstract class Collider : Component { public abstract Vector3 ClosestPoint(Vector3 position); }

    // Boxes stay axis-aligned: the object's rotation is not applied.
    public class BoxCollider : Collider {
        public Vector3 center, size;
        internal Vector3 Min => transform.position + center - size * .5f;
        internal Vector3 Max => transform.position + center + size * .5f;
        public override Vector3 ClosestPoint(Vector3 p) { return new Vector3(Math.Max(Min.x, Math.Min(Max.x, p.x)), Math.Max(Min.y, Math.Min(Max.y, p.y)), Math.Max(Min.z, Math.Min(Max.z, p.z))); }
    }

    public struct RaycastHit { public Vector3 point; }

    public static class Physics {
        // Colliders read their transforms on every query, so there is nothing to flush.
        public static void SyncTransforms() { }
        // Rays are cast straight down only: the hit is the top of the highest box under the origin within reach.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) {
            BoxCollider top = Boxes(layerMask).Where(b => b.Min.x < origin.x && origin.x < b.Max.x && b.Min.z < origin.z && origin.z < b.Max.z && b.Max.y <= origin.y && origin.y - b.Max.y <= maxDistance).OrderBy(b => -b.Max.y).FirstOrDefault();
            hit = new RaycastHit { point = top ? new Vector3(origin.x, top.Max.y, origin.z) : origin };
            return top;
        }
        /// <summary>
        /// Orientation is ignored and the box stays axis-aligned, whereas Unity rotates the query
        /// box.
        /// </summary>
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask) {
            return Boxes(layerMask).Any(b => Below(b.Min, center + halfExtents) && Below(center - halfExtents, b.Max));
        }
        static bool Below(Vector3 a, Vector3 b) { return a.x < b.x && a.y < b.y && a.z < b.z; }
        static IEnumerable<BoxCollider> Boxes(int layerMask) { return Object.FindObjectsOfType<BoxCollider>().Where(b => (layerMask & 1 << b.gameObject.layer) != 0); }
    }
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single }

    // A class here, so == tells loaded scenes apart.
    public class Scene {
        public string name { get; internal set; }
        public bool isLoaded => this == SceneManager.kept || this == SceneManager.active;
    }

    public static class SceneManager {
        internal static Scene active = new Scene(), kept = new Scene();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        // Destroys the old scene's objects but those kept with DontDestroyOnLoad, then raises sceneLoaded.
        public static void LoadScene(string name) {
            Scene old = active;
            active = new Scene { name = name };
            foreach (GameObject obj in Object.all.Where(g => g.scene == old).ToArray()) Object.Destroy(obj);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
        public static void MoveGameObjectToScene(GameObject obj, Scene scene) { obj.scene = scene; }
    }
}

namespace UnityEngine.Networking {
    public static class NetworkServer {
        /// <summary>
        /// A settable field here, whereas in UNet it is read-only and reports whether the server is
        /// running.
        /// </summary>
        public static bool active;
        // No client ever connects to this stand-in, so there is no one to send the object to.
        public static void Spawn(GameObject obj) { }
    }

    public class NetworkBehaviour : MonoBehaviour {
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    public class NetworkWriter {
        internal readonly List<int> values = new List<int>();
        public void Write(int value) { values.Add(value); }
    }

    public class NetworkReader {
        readonly NetworkWriter writer;
        int read;
        public NetworkReader(NetworkWriter writer) { this.writer = writer; }
        public int ReadInt32() { return writer.values[read++]; }
    }
}
