// Stand-in for the Unity engine: only the members that src/ and the player call, doing what Unity's
// documentation says they do. Engine at the bottom is the engine's own loop, which the player drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool anull = ReferenceEquals(a, null) || a.destroyed, bnull = ReferenceEquals(b, null) || b.destroyed;
            return anull || bnull ? anull && bnull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original) => original.Clone();
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject g = original.Clone();
            g.transform.position = position;
            g.transform.rotation = rotation;
            return g;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(GameObject g) => Engine.destroying.Add(g);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            Engine.objects.Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public readonly Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes in this stub; Unity also sends OnEnable or OnDisable when the
        /// object's active state changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake or OnEnable is sent here, whereas Unity calls Awake on a new MonoBehaviour
            // at once when its object is active; in this stub Start comes with the next
            // Engine.Frame.
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too in this stub, while Unity's default returns a
        /// component only from an active GameObject.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            T c = GetComponent<T>();
            foreach (Transform t in transform)
            {
                c ??= t.gameObject.GetComponentInChildren<T>();
            }
            return c;
        }

        /// <summary>
        /// The name is matched as a whole here; Unity also reads a slash in the name as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, while Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        // A copy with its own components and children; lists in the components are copied, not shared.
        internal GameObject Clone()
        {
            GameObject g = new GameObject(name + "(Clone)") { tag = tag, layer = layer, activeSelf = activeSelf };
            g.transform.position = transform.position;
            g.transform.rotation = transform.rotation;
            foreach (Component c in components.Where(c => !(c is Transform)))
            {
                // Field values are copied as they are, so a reference to the original's own child
                // still points there; Unity's Instantiate points such references at the matching
                // objects in the copy.
                Component k = c.Copy();
                k.gameObject = g;
                g.components.Add(k);
            }
            foreach (Transform t in transform)
            {
                GameObject child = t.gameObject.Clone();
                child.name = t.name;
                child.transform.SetParent(g.transform);
            }
            return g;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
        public bool CompareTag(string t) => gameObject.CompareTag(t);

        internal Component Copy()
        {
            Component c = (Component)MemberwiseClone();
            foreach (FieldInfo f in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.GetValue(c) is IList l && !(l is Array)) f.SetValue(c, Activator.CreateInstance(f.FieldType, l));
            }
            return c;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public class MeshRenderer : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        /// <summary>
        /// This is a plain world position: moving a parent leaves its children where they are,
        /// while in Unity children follow their parent.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent { get; private set; }
        private readonly List<Transform> children = new List<Transform>();

        public Vector3 forward => rotation * Vector3.forward;
        public IEnumerator GetEnumerator() => children.GetEnumerator();

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            // A null parent throws here, while in Unity SetParent(null) moves the transform to the
            // scene root.
            p.children.Add(this);
        }

        public void LookAt(Vector3 target)
        {
            Vector3 d = target - position;
            if (d.magnitude > 0) rotation = Quaternion.LookRotation(d);
        }

        // In the object's own space, as Unity's default.
        public void Translate(Vector3 v) => position = position + rotation * v;
        public void Rotate(float x, float y, float z) => rotation = rotation * Quaternion.Euler(x, y, z);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        internal float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new Vector3(r.x, r.y, r.z);
        }

        static Quaternion Turn(float degrees, float ax, float ay, float az)
        {
            double h = degrees * Math.PI / 360;
            float s = (float)Math.Sin(h);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(h));
        }

        // Unity's order: z first, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => Turn(y, 0, 1, 0) * Turn(x, 1, 0, 0) * Turn(z, 0, 0, 1);

        public static Quaternion LookRotation(Vector3 d) => Euler(
            (float)(-Math.Atan2(d.y, Math.Sqrt(d.x * d.x + d.z * d.z)) * 180 / Math.PI), (float)(Math.Atan2(d.x, d.z) * 180 / Math.PI), 0);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Random
    {
        private static System.Random random = new System.Random();
        public static void InitState(int seed) => random = new System.Random(seed);
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1;
    }

    public enum KeyCode { None, Escape }

    public static class Input
    {
        // Set by the player for one frame.
        public static Vector3 mousePosition;
        public static bool mousedown;
        public static KeyCode keydown;
        /// <summary>
        /// Only button 0 can read true in this stub; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mousedown;
        public static bool GetKeyDown(KeyCode key) => key == keydown;
    }

    public static class Screen
    {
        public static int width = 1280, height = 720;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Transform transform;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct Bounds
    {
        public Vector3 min, max;
        public Bounds(Vector3 center, Vector3 size) { min = center - size * 0.5f; max = center + size * 0.5f; }
        public bool Intersects(Bounds b) =>
            min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;

        // Distance along the ray to the box, or -1 when the ray misses it.
        internal float Hit(Ray r)
        {
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float o = r.origin[i], d = r.direction[i];
                if (Math.Abs(d) < 1e-6f)
                {
                    if (o < min[i] || o > max[i]) return -1;
                    continue;
                }
                float a = (min[i] - o) / d, b = (max[i] - o) / d;
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            return near <= far ? near : -1;
        }
    }

    public class Collider : Component
    {
        public Vector3 size;
        public Bounds bounds => new Bounds(transform.position, size);
    }

    public static class Physics
    {
        // The nearest active collider on the mask's layers within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            float best = maxDistance;
            foreach (Collider c in Engine.Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                float t = c.bounds.Hit(ray);
                // A ray that starts inside a box hits it at distance 0 here, because Hit starts
                // near at 0; Unity's Raycast does not detect colliders that contain its origin.
                if (t >= 0 && (t < best || hit.transform == null && t == best))
                {
                    best = t;
                    hit.transform = c.transform;
                }
            }
            return hit.transform != null;
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").FirstOrDefault()?.GetComponent<Camera>();

        // An orthographic camera: the screen's centre lies on its axis, orthographicSize is half the
        // view's height in world units.
        public Ray ScreenPointToRay(Vector3 p)
        {
            float unit = 2 * orthographicSize / Screen.height;
            Vector3 right = transform.rotation * new Vector3(1, 0, 0), up = transform.rotation * new Vector3(0, 1, 0);
            return new Ray(transform.position + right * ((p.x - Screen.width / 2f) * unit) + up * ((p.y - Screen.height / 2f) * unit), transform.forward);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        // No device here: the clip's name is recorded for the player to print.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Engine.sounds.Add(clip.name);
    }

    public enum TextAnchor { UpperLeft }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        // Nothing is drawn: the text is recorded for the player to print.
        public static void Label(Rect position, string text, GUIStyle style) => Engine.labels.Add(text);
    }

    public class HideInInspector : Attribute
    {
    }

    public class AsyncOperation
    {
        public float progress;
        public bool allowSceneActivation = true;
        internal string scene;
    }

    // Keys live in a file, so they survive a restart of the program. Setting path reads that file.
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> keys;
        private static string file = "player.prefs";

        public static string path
        {
            get => file;
            set { file = value; keys = null; }
        }

        private static Dictionary<string, int> Keys() => keys ??= !File.Exists(file) ? new Dictionary<string, int>() :
            File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]));

        public static int GetInt(string key, int defaultValue) => Keys().TryGetValue(key, out int v) ? v : defaultValue;
        /// <summary>
        /// A value set without Save stays in memory only, while Unity also writes PlayerPrefs to
        /// disk when the application quits.
        /// </summary>
        public static void SetInt(string key, int value) => Keys()[key] = value;
        public static void Save() => File.WriteAllLines(file, Keys().Select(k => k.Key + "=" + k.Value));
    }

    /// <summary>
    /// The engine's own part: the loaded scene's objects and the frame loop. The player registers the
    /// scenes and runs the frames; Unity does this itself.
    /// </summary>
    public static class Engine
    {
        public static List<GameObject> objects = new List<GameObject>();
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static List<string> sounds = new List<string>(), labels = new List<string>();
        internal static List<GameObject> destroying = new List<GameObject>();
        internal static string nextscene;
        internal static AsyncOperation loading;
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static IEnumerable<Collider> Colliders() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>());
        private static List<MonoBehaviour> Behaviours() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        // Start before the first Update, Update, trigger messages, OnGUI, then destroys and a scene change.
        public static void Frame(float length)
        {
            Time.deltaTime = length * Time.timeScale;
            if (loading != null)
            {
                loading.progress = Math.Min(0.9f, loading.progress + length);
                if (loading.allowSceneActivation && loading.progress >= 0.9f)
                {
                    loading.progress = 1;
                    nextscene = loading.scene;
                }
            }
            List<MonoBehaviour> all = Behaviours();
            foreach (MonoBehaviour b in all.Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            // Update goes to every behaviour on an active object, enabled or not, while Unity
            // skips Update on a behaviour whose enabled is false.
            foreach (MonoBehaviour b in all) Send(b, "Update");
            Triggers();
            labels.Clear();
            foreach (MonoBehaviour b in Behaviours()) Send(b, "OnGUI");
            foreach (GameObject g in destroying) Remove(g);
            destroying.Clear();
            if (nextscene != null)
            {
                string scene = nextscene;
                nextscene = null;
                loading = null;
                objects = new List<GameObject>();
                touching.Clear();
                labels.Clear();
                scenes[scene]();
            }
        }

        private static void Send(Component b, string message, params object[] args)
        {
            MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null || b.gameObject.destroyed) return;
            try
            {
                m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("exception in " + b.GetType().Name + "." + message + ": " + e.InnerException);
            }
        }

        // Trigger messages go to the behaviours of both colliders whose bounds overlap.
        private static void Triggers()
        {
            List<Collider> cs = Colliders().ToList();
            bool[] scripted = cs.Select(c => c.GetComponent<MonoBehaviour>() != null).ToArray();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < cs.Count; i++)
            {
                for (int j = i + 1; j < cs.Count; j++)
                {
                    // Unity also needs a Rigidbody on one of the pair and a collider marked as a
                    // trigger; here any two overlapping boxes count when either object has a
                    // script.
                    if ((scripted[i] || scripted[j]) && cs[i].bounds.Intersects(cs[j].bounds)) now.Add((cs[i], cs[j]));
                }
            }
            foreach ((Collider, Collider) p in now) Touch(p, touching.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach ((Collider, Collider) p in touching.Where(p => !now.Contains(p))) Touch(p, "OnTriggerExit");
            touching = now;
        }

        private static void Touch((Collider a, Collider b) p, string message)
        {
            foreach ((Collider self, Collider other) in new[] { (p.a, p.b), (p.b, p.a) })
            {
                foreach (MonoBehaviour b in self.gameObject.components.OfType<MonoBehaviour>())
                {
                    if (Live(self) && Live(other)) Send(b, message, other);
                }
            }
        }

        private static bool Live(Collider c) => !c.gameObject.destroyed && c.gameObject.activeInHierarchy && !destroying.Contains(c.gameObject);

        private static void Remove(GameObject g)
        {
            objects.Remove(g);
            g.destroyed = true;
            foreach (Component c in g.components) c.destroyed = true;
            foreach (Transform t in g.transform) Remove(t.gameObject);
        }
    }
}
