// Stand-in for the Unity engine's player loop, with the host calls that are not the engine's API:
// register and load scenes, run frames, set the user's input, keep a prefab out of the scene, and
// the printed lines (scene loads, sounds, triggers, logs) for the host and the tests to read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Runs the imitated player loop: each Step advances the due fixed steps and one frame, sends
    /// messages by reflection, ticks tweens and resumes coroutines, then applies destroys and a
    /// scene load at the frame's end.
    /// </summary>
    public static class Host
    {
        /// <summary>Seconds a frame takes; a test may make frames slower than the fixed step.</summary>
        public static float FrameTime = 1f / 60f;
        public const float FixedStep = 0.02f;

        /// <summary>Every line printed so far; echoed to the console while Echo is set.</summary>
        public static readonly List<string> Lines = new List<string>();
        public static bool Echo;
        public static string Scene { get; private set; }
        public static bool Quit { get; internal set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<DG.Tweening.Tween> tweens = new List<DG.Tweening.Tween>();
        internal static bool building;
        internal static string pendingScene;

        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly HashSet<Object> pendingDestroy = new HashSet<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static float frameTime, fixedTime;
        static int frame;

        public static void Print(string line)
        {
            line = $"[{Time.time,7:0.00}] {line}";
            Lines.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        public static void Register(string scene, Action build) => builders[scene] = build;

        /// <summary>Unloads the scene and builds the named one now.</summary>
        public static void Load(string scene)
        {
            Quit = false;
            pendingScene = scene;
            EndOfFrame();
        }

        /// <summary>Takes a built hierarchy out of the scene, to be cloned by Instantiate.</summary>
        public static GameObject Prefab(GameObject root)
        {
            foreach (GameObject go in Hierarchy(root)) go.inScene = false;
            objects.RemoveAll(go => !go.inScene);
            return root;
        }

        public static void SetAxis(string axis, float value) => Input.axes[axis] = value;
        public static void SetMouse(Vector3 position, bool leftButton)
        {
            Input.mouse = position;
            Input.leftButton = leftButton;
        }

        /// <summary>
        /// One frame: the fixed steps that are due (FixedUpdate, then physics), then Update, tweens,
        /// coroutines, and at the end destroys, a scene load or Quit.
        /// </summary>
        public static void Step()
        {
            frame++;
            frameTime += FrameTime;
            // This stub runs every due fixed step however long the frame was, while Unity caps the
            // time caught up per frame at Time.maximumDeltaTime.
            while (fixedTime + FixedStep <= frameTime + 1e-5f)
            {
                fixedTime += FixedStep;
                Time.time = fixedTime;
                Time.deltaTime = FixedStep;
                Send("Start");
                Send("FixedUpdate");
                Rigidbody.Simulate(objects.SelectMany(go => go.components).OfType<Rigidbody>().Where(b => b.gameObject.activeInHierarchy).ToList());
            }
            Time.time = frameTime;
            Time.deltaTime = FrameTime;
            Send("Start");
            // No LateUpdate, OnEnable or OnDisable message is ever sent here, though Unity sends
            // all three.
            Send("Update");
            foreach (DG.Tweening.Tween tween in tweens.ToList()) tween.Tick();
            tweens.RemoveAll(t => t.complete);
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.waiting()) Resume(c);
            }
            EndOfFrame();
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject root) =>
            new[] { root }.Concat(root.transform.children.SelectMany(c => Hierarchy(c.gameObject)));

        internal static IEnumerable<Component> Find(Type type) =>
            objects.Where(go => !go.destroyed && go.activeInHierarchy).SelectMany(go => go.components).Where(type.IsInstanceOfType);

        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo method)) return method;
            for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            return messages[(type, name)] = method;
        }

        /// <summary>Calls a message; an exception is printed, as the engine logs it, and the loop goes on.</summary>
        static object Call(MonoBehaviour behaviour, string name)
        {
            MethodInfo method = Message(behaviour.GetType(), name);
            try
            {
                return method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Print($"exception in {behaviour.GetType().Name}.{name} on {behaviour.name}: {e.InnerException}");
                return null;
            }
        }

        static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        static void Send(string name)
        {
            foreach (MonoBehaviour b in objects.SelectMany(go => go.components).OfType<MonoBehaviour>().ToList())
            {
                if (!Live(b) || !b.awoken) continue;
                if (name == "Start")
                {
                    if (b.started) continue;
                    b.started = true;
                    if (Call(b, name) is IEnumerator routine) StartCoroutine(b, routine);
                }
                else if (b.started)
                {
                    Call(b, name);
                }
            }
        }

        internal static void Awake(GameObject root)
        {
            foreach (MonoBehaviour b in Hierarchy(root).Where(go => go.inScene && go.activeInHierarchy).SelectMany(go => go.components).OfType<MonoBehaviour>().ToList())
            {
                Awake(b);
            }
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            if (behaviour.awoken || building) return;
            behaviour.awoken = true;
            Call(behaviour, "Awake");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Resume(c);
            return c;
        }

        /// <summary>Runs a coroutine to its next yield and sets what it waits for.</summary>
        static void Resume(Coroutine c)
        {
            bool more = false;
            if (c.owner && c.owner.gameObject.activeInHierarchy)
            {
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Print($"exception in a coroutine of {c.owner.GetType().Name} on {c.owner.name}: {e}");
                }
            }
            if (!more)
            {
                coroutines.Remove(c);
                return;
            }
            int resumeFrame = frame + 1;
            if (c.routine.Current is WaitForSeconds wait)
            {
                float until = Time.time + wait.seconds;
                c.waiting = () => Time.time < until;
            }
            else
            {
                // A yielded Coroutine is no YieldInstruction in this stub, so it waits one frame,
                // while Unity waits until that coroutine finishes.
                c.waiting = (c.routine.Current as YieldInstruction)?.keepWaiting ?? (() => frame < resumeFrame);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj) pendingDestroy.Add(obj);
        }

        static void DestroyNow(IEnumerable<Component> components)
        {
            List<Component> list = components.Where(c => !c.destroyed).ToList();
            // Every OnDestroy runs before anything is marked destroyed, so a script can still reach
            // the objects that go with it.
            foreach (MonoBehaviour b in list.OfType<MonoBehaviour>().Where(b => b.awoken)) Call(b, "OnDestroy");
            foreach (Component c in list)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                if (c is Transform t)
                {
                    c.gameObject.destroyed = true;
                    t.parent?.children.Remove(t);
                    objects.Remove(c.gameObject);
                }
            }
        }

        static void EndOfFrame()
        {
            List<Object> destroying = pendingDestroy.ToList();
            pendingDestroy.Clear();
            DestroyNow(destroying.SelectMany(o => o is GameObject go
                ? Hierarchy(go).SelectMany(g => g.components.AsEnumerable().Reverse())
                : new[] { (Component)o }));

            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                DestroyNow(objects.ToList().SelectMany(go => go.components.AsEnumerable().Reverse()));
                objects.Clear();
                coroutines.Clear();
                tweens.Clear();
                Scene = scene;
                Print($"scene {scene} loads");
                building = true;
                builders[scene]();
                building = false;
                foreach (GameObject go in objects.Where(go => go.transform.parent == null).ToList()) Awake(go);
            }
        }

        /// <summary>
        /// Clones a GameObject's hierarchy into the scene. Public fields are copied; references into
        /// the original's hierarchy, in fields, arrays, lists and UnityEvent listeners, point at the
        /// clone's counterparts. Delegates are not copied.
        /// </summary>
        internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = Clone(source, parent, map);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        // Only public fields are copied here; Unity also copies private fields
                        // marked SerializeField, and copies serializable class instances by value,
                        // which this stub shares by reference.
                        if (!typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly) f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
                    }
                }
                if (pair.Key is Behaviour b) ((Behaviour)pair.Value).enabled = b.enabled;
            }
            Awake(clone);
            return original is GameObject ? clone : map[original];
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // Unity appends (Clone) to the name of an instantiated root; this stub keeps the
            // source's name on every clone.
            var go = new GameObject(source.name);
            if (!source.activeSelf) go.SetActive(false);
            go.transform.parent = parent;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children) Clone(child.gameObject, go.transform, map);
            return go;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object counterpart) ? counterpart : o;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(Remap(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) listCopy.Add(Remap(item, map));
                    return listCopy;
                case UnityEvent unityEvent:
                    var eventCopy = new UnityEvent();
                    foreach (UnityAction listener in unityEvent.listeners)
                    {
                        eventCopy.AddListener(listener.Target is Object target && map.TryGetValue(target, out Object bound)
                            ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), bound, listener.Method)
                            : listener);
                    }
                    return eventCopy;
                default:
                    return value;
            }
        }
    }
}
