// Stand-in for the Unity engine (UnityEngine): the player loop, scenes, assets and input that the engine drives.
// The example and the tests call Host to do the engine's part: build scenes, step frames, press keys, tap, drag.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        internal class Timer
        {
            public float time;
            public MonoBehaviour owner;
            public string name;
            public Action action;
        }

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly Dictionary<int, Action> sceneBuilders = new Dictionary<int, Action>();
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Timer> timers = new List<Timer>();
        internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        static readonly Dictionary<AsyncOperation, int> sceneLoads = new Dictionary<AsyncOperation, int>();
        static int building;
        static int pendingScene = -1;
        static bool quitRequested;

        internal static KeyCode keyDown = KeyCode.None;
        internal static bool tapping;
        internal static Touch[] touches = new Touch[0];

        public static Action<string> Log = Console.WriteLine;
        public static List<string> GuiLabels { get; private set; } = new List<string>();
        public static bool Quitting { get; private set; }
        public static int SceneIndex { get; private set; } = -1;

        public static IEnumerable<GameObject> Roots
        {
            get { return roots.Where(r => !r.destroyed).ToList(); }
        }

        public static void Reset()
        {
            roots.Clear();
            sceneBuilders.Clear();
            assets.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            timers.Clear();
            loads.Clear();
            sceneLoads.Clear();
            building = 0;
            pendingScene = -1;
            quitRequested = false;
            Quitting = false;
            SceneIndex = -1;
            keyDown = KeyCode.None;
            tapping = false;
            touches = new Touch[0];
            GuiLabels = new List<string>();
            Time.time = 0;
            Time.frameCount = 0;
            PlayerPrefs.Forget();
        }

        public static void RegisterScene(int buildIndex, Action build)
        {
            sceneBuilders[buildIndex] = build;
        }

        /// <summary>Runs build with waking held back, then wakes what it made, as a scene load does.</summary>
        public static void Build(Action build)
        {
            building++;
            try
            {
                build();
            }
            finally
            {
                building--;
            }
            if (building == 0)
            {
                foreach (var root in Roots)
                {
                    if (IsLive(root) && root.activeSelf)
                    {
                        Wake(root);
                    }
                }
            }
        }

        public static void MakeAsset(GameObject root)
        {
            root.isAsset = true;
            roots.Remove(root);
        }

        public static void RegisterAsset(string path, Object asset)
        {
            if (asset is GameObject go)
            {
                MakeAsset(go);
            }
            assets[path] = asset;
        }

        internal static Object LoadAsset(string path)
        {
            Object asset;
            return assets.TryGetValue(path, out asset) ? asset : null;
        }

        public static void LoadScene(int index)
        {
            foreach (var root in Roots.Where(r => !r.keptOnLoad))
            {
                DestroyNow(root);
            }
            SceneIndex = index;
            Log("[scene] loaded " + index);
            Action builder;
            if (sceneBuilders.TryGetValue(index, out builder))
            {
                Build(builder);
            }
        }

        internal static void RequestScene(int index)
        {
            pendingScene = index;
        }

        internal static AsyncOperation RequestSceneAsync(int index)
        {
            var op = new AsyncOperation();
            sceneLoads[op] = index;
            loads.Add(op);
            return op;
        }

        internal static void Quit()
        {
            Log("[app] quit");
            quitRequested = true;
        }

        // ---- objects ----

        internal static void Created(GameObject go)
        {
            roots.Add(go);
        }

        internal static void AddRoot(GameObject go)
        {
            if (!go.isAsset && !roots.Contains(go))
            {
                roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            roots.Remove(go);
        }

        internal static bool IsLive(GameObject root)
        {
            return building == 0 && roots.Contains(root);
        }

        static IEnumerable<GameObject> ActiveTree(GameObject go)
        {
            if (!go.active || go.destroyed)
            {
                yield break;
            }
            yield return go;
            foreach (var child in go.transform.children.ToList())
            {
                foreach (var o in ActiveTree(child.gameObject))
                {
                    yield return o;
                }
            }
        }

        static IEnumerable<GameObject> WholeTree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
            {
                foreach (var o in WholeTree(child.gameObject))
                {
                    yield return o;
                }
            }
        }

        /// <summary>Awake and OnEnable for every component of an object that just became live and active.</summary>
        internal static void Wake(GameObject go)
        {
            foreach (var o in ActiveTree(go).ToList())
            {
                foreach (var c in o.components.ToList())
                {
                    if (!o.activeInHierarchy)
                    {
                        break;
                    }
                    WakeComponent(c);
                }
            }
        }

        internal static void WakeComponent(Component c)
        {
            var b = c as Behaviour;
            if (b == null || c.destroyed)
            {
                return;
            }
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.enableSent && c.gameObject.activeInHierarchy && !c.destroyed)
            {
                SendEnable(b);
            }
        }

        internal static void SendEnable(Behaviour b)
        {
            b.enableSent = true;
            Send(b, "OnEnable");
        }

        internal static void SendDisable(Behaviour b)
        {
            b.enableSent = false;
            Send(b, "OnDisable");
        }

        /// <summary>OnDisable for an object that stopped being active; its coroutines stop.</summary>
        internal static void Sleep(GameObject go)
        {
            foreach (var o in WholeTree(go).Where(o => o == go || o.active).ToList())
            {
                foreach (var c in o.components.OfType<Behaviour>().ToList())
                {
                    if (c.enableSent)
                    {
                        SendDisable(c);
                    }
                    if (c is MonoBehaviour m)
                    {
                        StopCoroutines(m);
                    }
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines)
            {
                if (c.owner == (object)owner)
                {
                    c.done = true;
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            var go = obj as GameObject;
            if (go == null)
            {
                var c = (Component)obj;
                if (c is Behaviour b)
                {
                    if (b.enableSent)
                    {
                        SendDisable(b);
                    }
                    if (b.awoken)
                    {
                        Send(b, "OnDestroy");
                    }
                }
                Forget(c);
                c.gameObject.components.Remove(c);
                return;
            }
            if (go.activeInHierarchy && go.Live)
            {
                Sleep(go);
            }
            var tree = WholeTree(go).ToList();
            foreach (var o in tree)
            {
                foreach (var b in o.components.OfType<Behaviour>().ToList())
                {
                    if (b.awoken)
                    {
                        Send(b, "OnDestroy");
                    }
                }
            }
            foreach (var o in tree)
            {
                o.destroyed = true;
                foreach (var c in o.components)
                {
                    Forget(c);
                }
            }
            if (go.transform.parent != null)
            {
                go.transform.parent.children.Remove(go.transform);
            }
            roots.Remove(go);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour m)
            {
                StopCoroutines(m);
                timers.RemoveAll(t => t.owner == (object)m);
            }
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            MethodInfo method;
            if (!methods.TryGetValue(key, out method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
                }
                methods[key] = method;
            }
            return method;
        }

        internal static void Send(Component target, string message, params object[] args)
        {
            if (!(target is MonoBehaviour))
            {
                return;
            }
            var method = FindMethod(target.GetType(), message, args.Length);
            if (method != null)
            {
                Call(target, method, args);
            }
        }

        internal static void Call(object target, MethodInfo method, params object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        internal static void Report(Exception e)
        {
            Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        /// <summary>Sends a message to every MonoBehaviour on an object, as an animation event does.</summary>
        internal static void SendMessage(GameObject go, string message)
        {
            foreach (var c in go.components.ToList())
            {
                Send(c, message);
            }
        }

        internal static void After(float seconds, Action action)
        {
            timers.Add(new Timer { time = Time.time + seconds, action = action });
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var root in roots.ToList())
            {
                foreach (var o in ActiveTree(root))
                {
                    list.AddRange(o.components.OfType<MonoBehaviour>());
                }
            }
            return list;
        }

        // ---- the frame ----

        public static void Step()
        {
            if (Quitting)
            {
                return;
            }
            Time.frameCount++;
            Time.time += Time.deltaTime;

            foreach (var b in LiveBehaviours())
            {
                if (b.enabled && !b.started && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (var b in LiveBehaviours())
            {
                if (b.enabled && b.started && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    Send(b, "Update");
                }
            }
            foreach (var t in timers.Where(t => t.time <= Time.time + 0.0001f).OrderBy(t => t.time).ToList())
            {
                if (timers.Remove(t))
                {
                    try
                    {
                        t.action();
                    }
                    catch (Exception e)
                    {
                        Report(e);
                    }
                }
            }
            foreach (var c in coroutines.ToList())
            {
                if (!c.done && c.frame != Time.frameCount && c.Ready)
                {
                    c.Advance();
                }
            }
            coroutines.RemoveAll(c => c.done);
            GuiLabels = new List<string>();
            // The stub sends OnGUI once per step. Unity calls it once for each GUI event, such as
            // layout and repaint, so it runs one or more times a frame.
            foreach (var b in LiveBehaviours())
            {
                if (b.enabled && b.started)
                {
                    Send(b, "OnGUI");
                }
            }
            EndOfFrame();
        }

        static void EndOfFrame()
        {
            foreach (var obj in destroyQueue.ToList())
            {
                DestroyNow(obj);
            }
            destroyQueue.Clear();

            foreach (var op in loads.ToList())
            {
                op.progress = Math.Min(0.9f, op.progress + 0.3f);
                if (op is ResourceRequest || op.progress >= 0.9f && op.allowSceneActivation)
                {
                    loads.Remove(op);
                    if (sceneLoads.ContainsKey(op))
                    {
                        pendingScene = sceneLoads[op];
                        sceneLoads.Remove(op);
                    }
                    op.progress = 1;
                    op.isDone = true;
                }
            }
            if (pendingScene >= 0)
            {
                int scene = pendingScene;
                pendingScene = -1;
                LoadScene(scene);
            }

            keyDown = KeyCode.None;
            tapping = false;
            touches = new Touch[0];

            if (quitRequested)
            {
                foreach (var root in Roots)
                {
                    DestroyNow(root);
                }
                Quitting = true;
            }
        }

        public static void Wait(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 0.0001f && !Quitting)
            {
                Step();
            }
        }

        public static void PressKey(KeyCode key)
        {
            keyDown = key;
            Step();
        }

        /// <summary>
        /// Taps target for one frame: a UI Button or Toggle when the player may use it, else the mouse
        /// messages of an object with an enabled Collider. False when nothing answered.
        /// </summary>
        public static bool Tap(GameObject target)
        {
            bool answered = false;
            tapping = true;
            if (target != null && target.activeInHierarchy)
            {
                var selectable = target.GetComponent<Selectable>();
                var collider = target.GetComponent<Collider>();
                if (selectable != null)
                {
                    var canvas = target.GetComponentInParent<Canvas>();
                    var raycaster = canvas != null ? canvas.GetComponent<GraphicRaycaster>() : null;
                    if (selectable.IsInteractable() && (raycaster == null || raycaster.enabled) && OnScreen(target.transform, canvas) && !Covered(target, canvas))
                    {
                        answered = true;
                        selectable.Press();
                    }
                }
                else if (collider != null && collider.enabled)
                {
                    answered = true;
                    SendMessage(target, "OnMouseDown");
                    SendMessage(target, "OnMouseUpAsButton");
                    SendMessage(target, "OnMouseUp");
                }
            }
            Step();
            return answered;
        }

        /// <summary>A UI element can be tapped only while it lies within its canvas.</summary>
        static bool OnScreen(Transform target, Canvas canvas)
        {
            var rect = canvas != null ? canvas.transform as RectTransform : null;
            if (rect == null)
            {
                return true;
            }
            return Within(rect, target.position);
        }

        /// <summary>
        /// As the GraphicRaycaster, the tap goes to the topmost graphic: an active raycast-target Image
        /// drawn later in the canvas that covers the target's point takes it, unless it is the target
        /// or inside it.
        /// </summary>
        static bool Covered(GameObject target, Canvas canvas)
        {
            if (canvas == null)
            {
                return false;
            }
            var drawn = ActiveTree(canvas.gameObject).ToList();
            var inside = target.GetComponentsInChildren<Image>(true);
            // Only Image components can cover the target in this stub. Unity's GraphicRaycaster is
            // different: any Graphic with raycastTarget on, such as Text or RawImage, can take the
            // tap.
            return drawn.Skip(drawn.IndexOf(target) + 1).SelectMany(o => o.components.OfType<Image>())
                .Any(i => i.enabled && i.raycastTarget && !inside.Contains(i) && Within(i.rectTransform, target.transform.position));
        }

        /// <summary>
        /// This takes sizeDelta as the full width and height of a box centred on the rect's pivot.
        /// In Unity that holds only when the anchors meet at one point and the pivot is at the
        /// centre. Otherwise the rect's size also depends on the parent and the anchors, and the
        /// box is offset from the pivot.
        /// </summary>
        static bool Within(RectTransform rect, Vector3 point)
        {
            Vector3 p = rect.InverseTransformPoint(point);
            return Math.Abs(p.x) <= rect.sizeDelta.x / 2 && Math.Abs(p.y) <= rect.sizeDelta.y / 2;
        }

        public static void Drag(float dy)
        {
            const int frames = 10;
            for (int i = 0; i < frames; i++)
            {
                touches = new[] { new Touch { phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved, deltaPosition = new Vector2(0, i == 0 ? 0 : dy / (frames - 1)) } };
                Step();
            }
            Step();
        }

        public static void Pause()
        {
            SendPause(true);
        }

        public static void Resume()
        {
            SendPause(false);
        }

        static void SendPause(bool paused)
        {
            foreach (var b in LiveBehaviours())
            {
                Send(b, "OnApplicationPause", paused);
            }
        }

        public static GameObject Find(string nameOrPath, bool includeInactive)
        {
            var parts = nameOrPath.Split('/');
            foreach (var root in Roots)
            {
                foreach (var o in includeInactive ? WholeTree(root) : ActiveTree(root))
                {
                    if (o.name == parts[0])
                    {
                        var t = o.transform;
                        for (int i = 1; i < parts.Length && t != null; i++)
                        {
                            t = t.children.FirstOrDefault(c => c.name == parts[i] && (includeInactive || c.gameObject.activeSelf));
                        }
                        if (t != null)
                        {
                            return t.gameObject;
                        }
                    }
                }
            }
            return null;
        }
    }
}
