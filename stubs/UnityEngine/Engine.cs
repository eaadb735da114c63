// Stand-in for the Unity player itself: levels, prefabs, the frame loop, messages, Instantiate, Time, Input,
// Application and Debug. The host program (example/) lays out the levels and drives the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the scene as lists of live objects, pending destroys and coroutines, and advances it
    /// one Step at a time. Each Step paces the clock, reads host input, polls the network and runs
    /// physics, then calls Start and Update on enabled behaviours. It then runs coroutines, sends
    /// OnWillRenderObject to enabled mesh renderers and sends network state, and finally applies
    /// the batched destroys and any level load queued during the frame. Messages are found by name
    /// through reflection and cached per type, name and argument count, and Clone remaps references
    /// into the copied hierarchy before Awake runs.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> pendingDestroy = new List<Object>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static List<KeyValuePair<string, Action>> levels = new List<KeyValuePair<string, Action>>();
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static string pendingLevel;
        static DateTime nextFrame = DateTime.UtcNow;

        public static bool quit;
        public static bool paced = true;
        /// <summary>The host's input devices, read at the start of each frame.</summary>
        public static Action input;

        /// <summary>Adds a level; its index is its order. The builder lays out the level's objects.</summary>
        public static void AddLevel(string name, Action build) { levels.Add(new KeyValuePair<string, Action>(name, build)); }

        /// <summary>Takes the object and its children out of the scene and keeps it as a prefab under its name.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            foreach (Transform t in go.GetComponentsInChildren<Transform>())
            {
                objects.Remove(t.gameObject);
                t.gameObject.isPrefab = true;
            }
            prefabs[go.name] = go;
            return go;
        }

        public static GameObject FindPrefab(string name)
        {
            GameObject go;
            return prefabs.TryGetValue(name, out go) ? go : null;
        }

        /// <summary>Loads the first level, as the player does at start (no OnLevelWasLoaded).</summary>
        public static void Start(int level) { Load(levels[level].Key, false); }

        /// <summary>Closes the network at the end of the program.</summary>
        public static void Shutdown() { Network.Shutdown(); }

        /// <summary>Runs one frame of 0.02 s, paced to the clock unless paced is off.</summary>
        public static void Step()
        {
            if (paced)
            {
                TimeSpan wait = nextFrame - DateTime.UtcNow;
                if (wait > TimeSpan.Zero) System.Threading.Thread.Sleep(wait);
                nextFrame = DateTime.UtcNow > nextFrame + TimeSpan.FromSeconds(0.1) ? DateTime.UtcNow : nextFrame;
                nextFrame += TimeSpan.FromSeconds(Time.deltaTime);
            }
            Time.frameCount++;
            Time.time += Time.deltaTime;
            if (input != null) input();
            Input.NextFrame();
            Network.PollMessages();
            Physics.Simulate();

            List<MonoBehaviour> behaviours = Live().OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started && b.enabled && !b.destroyed))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.started && b.enabled && !b.destroyed))
            {
                Call(b, "Update");
            }
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.owner.destroyed) co.done = true;
                if (!co.done && co.Ready) co.Step();
            }
            coroutines.RemoveAll(co => co.done);

            Camera.current = Camera.main;
            foreach (MeshRenderer r in Live().OfType<MeshRenderer>().Where(r => r.enabled).ToList())
            {
                SendTo(r.gameObject, "OnWillRenderObject");
            }
            Network.SendState();
            EndOfFrame();
        }

        static IEnumerable<Component> Live()
        {
            return objects.ToArray().Where(go => !go.destroyed && go.activeInHierarchy).SelectMany(go => go.components.ToArray());
        }

        static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                Load(level, true);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                foreach (Component c in go.components) c.destroyed = true;
                objects.Remove(go);
                go.destroyed = true;
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
        }

        internal static void LoadLevel(string name) { pendingLevel = name; }

        static void Load(string name, bool notify)
        {
            foreach (GameObject go in objects.ToArray().Where(go => !go.transform.root.gameObject.keep)) DestroyNow(go);
            int index = levels.FindIndex(l => l.Key == name);
            Application.loadedLevel = index;
            Application.loadedLevelName = name;
            int first = objects.Count;
            levels[index].Value();
            AwakeAll(objects.Skip(first).ToList());
            if (notify) Broadcast("OnLevelWasLoaded", index);
        }

        internal static void AwakeAll(IEnumerable<GameObject> roots)
        {
            foreach (GameObject go in roots.ToList())
            {
                foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>())
                {
                    if (b.awoken || b.destroyed) continue;
                    b.awoken = true;
                    Call(b, "Awake");
                }
            }
        }

        /// <summary>Instantiate: clones the hierarchy with its field values; references into the original's
        /// hierarchy point into the clone. beforeAwake runs on the clone before Awake.</summary>
        public static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation, Action<GameObject> beforeAwake)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneObject(original, null, map);
            clone.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            }
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            if (beforeAwake != null) beforeAwake(clone);
            if (clone.activeInHierarchy) AwakeAll(new[] { clone });
            return clone;
        }

        static GameObject CloneObject(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            go.SetActiveQuiet(original.activeSelf);
            map[original] = go;
            map[original.transform] = go.transform;
            foreach (Component c in original.components.Skip(1)) map[c] = go.AddComponent(c.GetType());
            go.transform.m_Parent = parent;
            if (parent != null) parent.children.Add(go.transform);
            foreach (Transform child in original.transform) CloneObject(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
            {
                // Every instance field not marked NonSerialized is copied, private ones and any
                // field type included; Unity's Instantiate copies only serialized data, so there
                // private fields without SerializeField keep their initial values.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            Object mapped;
            if (value is Object o) return map.TryGetValue(o, out mapped) ? mapped : o;
            if (value is UnityEventBase e) return e.Clone(x => map.TryGetValue(x, out mapped) ? mapped : x);
            if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        /// <summary>Sends a message to every component of the object that has a method of that name.</summary>
        public static bool SendTo(GameObject go, string method, params object[] args)
        {
            bool any = false;
            foreach (Component c in go.components.ToArray())
            {
                MethodInfo m = FindMethod(c.GetType(), method, args.Length);
                if (m == null || c.destroyed) continue;
                any = true;
                Invoke(c, m, args);
            }
            return any;
        }

        /// <summary>Sends a message to every active scene object.</summary>
        public static void Broadcast(string method, params object[] args)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.activeInHierarchy) SendTo(go, method, args);
            }
        }

        static void Call(Component c, string method)
        {
            MethodInfo m = FindMethod(c.GetType(), method, 0);
            if (m != null) Invoke(c, m, new object[0]);
        }

        /// <summary>Calls one method as Unity calls a script: an exception is logged and the frame goes on; a method
        /// returning IEnumerator on a MonoBehaviour runs as a coroutine.</summary>
        public static void Invoke(Component target, MethodInfo m, object[] args)
        {
            try
            {
                object result = m.Invoke(target, Convert(m, args));
                if (result is IEnumerator routine && target is MonoBehaviour b) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
        }

        internal static object[] Convert(MethodInfo m, object[] args)
        {
            ParameterInfo[] ps = m.GetParameters();
            object[] result = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                object a = i < args.Length ? args[i] : null;
                bool fits = a == null || ps[i].ParameterType.IsInstanceOfType(a);
                result[i] = fits ? a : System.Convert.ChangeType(a, ps[i].ParameterType);
            }
            return result;
        }

        /// <summary>The instance method of that name in the type or its bases, any visibility; -1 takes any count.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            string key = type.FullName + ":" + name + ":" + parameterCount;
            MethodInfo found;
            if (methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (parameterCount < 0 || m.GetParameters().Length == parameterCount));
            }
            methods[key] = found;
            return found;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Always 0.02 here, whatever the real time between frames; in Unity deltaTime is measured
        /// each frame.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
        /// <summary>
        /// Read-only and fixed in this stub, whereas Unity lets scripts set fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; }
        public static int loadedLevel { get; internal set; }
        public static void LoadLevel(string name) { Engine.LoadLevel(name); }
        /// <summary>
        /// Only raises the flag the host reads; Unity ends the player instead.
        /// </summary>
        public static void Quit() { Engine.quit = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    /// <summary>Axes and buttons share one table of values that the host sets; a button is down while its value
    /// is not zero.</summary>
    public static class Input
    {
        static Dictionary<string, float> next = new Dictionary<string, float>();
        static Dictionary<string, float> now = new Dictionary<string, float>();
        static Dictionary<string, float> before = new Dictionary<string, float>();

        public static void Set(string name, float value) { next[name] = value; }

        internal static void NextFrame()
        {
            before = now;
            now = new Dictionary<string, float>(next);
        }

        static float Value(Dictionary<string, float> table, string name)
        {
            float v;
            // A name never set reads as 0 here, so GetAxis gives 0 and the button checks give
            // false; Unity throws an ArgumentException for an axis or button not defined in its
            // input settings.
            return table.TryGetValue(name, out v) ? v : 0f;
        }

        public static float GetAxis(string name) { return Value(now, name); }
        public static bool GetButtonDown(string name) { return Value(now, name) != 0 && Value(before, name) == 0; }
        public static bool GetButtonUp(string name) { return Value(now, name) == 0 && Value(before, name) != 0; }
    }
}
