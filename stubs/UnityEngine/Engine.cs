// Stand-in for the Unity engine's player loop, which the host and the tests drive: the scene
// registry, the frame (Time, Start, Update, coroutines, Invoke, LateUpdate, destroys), the
// messages found by reflection, pause and quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal const string Persistent = "DontDestroyOnLoad";
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Type[]> scenes = new Dictionary<string, Type[]>();
        static readonly List<AsyncOperation> sceneLoads = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static string activeScene = "";
        internal static bool makingAsset, endOfFrame;

        /// <summary>Raised once a frame after Update and the coroutines (tweens run here).</summary>
        public static event Action FrameUpdate;

        /// <summary>Set when the game calls Application.Quit; the host then quits.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Whether the app was last sent to the background (Pause(true), or the game's own
        /// moveTaskToBack) rather than brought back.</summary>
        public static bool Paused { get; private set; }

        /// <summary>Names a scene by the root scripts it holds; each root gets its own object.</summary>
        public static void RegisterScene(string sceneName, params Type[] rootComponents) { scenes[sceneName] = rootComponents; }

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            LoadPendingScene();
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.live && !mb.started)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            Each("Update");
            RunCoroutines();
            foreach (var inv in invokes.ToArray())
            {
                if (!invokes.Contains(inv) || Time.time < inv.due) continue;
                if (inv.owner == null) invokes.Remove(inv);
                else
                {
                    if (inv.repeat) inv.due += inv.rate;
                    else invokes.Remove(inv);
                    Send(inv.owner, inv.method);
                }
            }
            try { FrameUpdate?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            Each("LateUpdate");
            endOfFrame = true;
            RunCoroutines();
            endOfFrame = false;
            foreach (var d in destroys.ToArray())
            {
                if (d.Value > Time.time) continue;
                destroys.Remove(d);
                DestroyNow(d.Key);
            }
            Input.EndFrame();
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        public static void Run(float seconds)
        {
            for (int n = Mathf.RoundToInt(seconds * 60f); n > 0; n--) Frame();
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (int n = Mathf.RoundToInt(maxSeconds * 60f); !condition(); n--)
            {
                if (n <= 0) return false;
                Frame();
            }
            return true;
        }

        /// <summary>OnApplicationPause(paused) and OnApplicationFocus(!paused) to every active script.</summary>
        public static void Pause(bool paused)
        {
            Paused = paused;
            Each("OnApplicationPause", paused, false);
            Each("OnApplicationFocus", !paused, false);
            if (paused) PlayerPrefs.Save();
        }

        /// <summary>OnApplicationQuit to every active script, then saves the prefs and destroys every object.</summary>
        public static void Quit()
        {
            Each("OnApplicationQuit", null, false);
            PlayerPrefs.Save();
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
        }

        /// <summary>Input.GetKeyDown(key) and GetKey(key) are true during the next frame only.</summary>
        public static void PressKey(KeyCode key) { Input.pressed.Add(key); }

        /// <summary>Where the pointer (mouse, one finger) is and whether it is down, from the next frame on.</summary>
        public static void SetPointer(Vector2 position, bool down)
        {
            Input.nextPosition = position;
            Input.nextDown = down;
        }

        /// <summary>The open on-screen keyboard gets this text and is done; it closes after the next frame.</summary>
        public static void TypeText(string text) { TouchScreenKeyboard.Type(text); }

        /// <summary>Runs OnGUI of every active script once; GUI buttons labelled <paramref name="click"/>
        /// return true. Returns the labels drawn.</summary>
        public static string[] DrawGUI(string click = null)
        {
            GUI.Begin(click);
            try { Each("OnGUI"); }
            finally { GUI.drawing = false; }
            return GUI.drawn.ToArray();
        }

        /// <summary>For tests: drops every object (no messages) and the handlers they left on static
        /// events, the scenes, time, pending input and loads; PlayerPrefs are read again from
        /// PLAYERPREFS_PATH.</summary>
        public static void Reset()
        {
            foreach (var go in objects) Kill(go);
            DropStaticHandlersOf(typeof(Object));
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            scenes.Clear();
            SceneManager.ClearLoaded();
            sceneLoads.Clear();
            activeScene = "";
            QuitRequested = Paused = false;
            Time.Reset();
            Input.Reset();
            TouchScreenKeyboard.open.Clear();
            Resources.cache.Clear();
            PlayerPrefs.Load();
        }

        static void DropStaticHandlersOf(Type owner)
        {
            foreach (var assembly in AssemblyLoadContext.GetLoadContext(typeof(Engine).Assembly).Assemblies.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(Engine).Assembly.GetName().Name)))
            {
                foreach (var field in assembly.GetTypes().Where(t => !t.ContainsGenericParameters).SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType) && field.GetValue(null) is Delegate handlers)
                    {
                        field.SetValue(null, handlers.GetInvocationList().Where(h => !owner.IsInstanceOfType(h.Target)).Aggregate((Delegate)null, Delegate.Combine));
                    }
                }
            }
        }

        static void Kill(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
        }

        internal static void Register(GameObject go)
        {
            go.sceneName = activeScene;
            objects.Add(go);
        }

        static void Each(string message, object arg = null, bool needsLive = true)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (needsLive ? mb.live && mb.started : mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    Send(mb, message, arg, arg != null);
                }
            }
        }

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length <= 1);
            }
            return methods[(type, name)] = m;
        }

        internal static bool HasMethod(object target, string name) { return Method(target.GetType(), name) != null; }

        /// <summary>Calls a method by name as Unity's messages do (any access, zero or one parameter).
        /// Exceptions are logged.</summary>
        internal static object Call(object target, string name, object arg = null, bool withArg = false)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return null;
            object result = null;
            try
            {
                result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { withArg ? arg : null });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return result;
        }

        /// <summary>Call, and a returned IEnumerator runs as a coroutine.</summary>
        static void Send(MonoBehaviour mb, string name, object arg = null, bool withArg = false)
        {
            if (Call(mb, name, arg, withArg) is IEnumerator routine) StartCoroutine(mb, routine, null);
        }

        internal static void SendMessage(GameObject go, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            if (go.activeInHierarchy)
            {
                foreach (var mb in go.GetComponents<MonoBehaviour>())
                {
                    if (!HasMethod(mb, name)) continue;
                    received = true;
                    Send(mb, name, value, true);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver on " + go.name + "!");
            }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            Refresh(mb);
        }

        /// <summary>OnEnable or OnDisable when whether the script is enabled and active changes.</summary>
        internal static void Refresh(MonoBehaviour mb)
        {
            if (!mb.awoken) return;
            bool on = mb.isEnabled && !mb.destroyed && mb.gameObject.activeInHierarchy;
            if (on == mb.live) return;
            mb.live = on;
            Send(mb, on ? "OnEnable" : "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            if (go.activeInHierarchy == was) return;
            if (was) Deactivate(go);
            else Activate(go);
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (!mb.destroyed && go.activeInHierarchy) Wake(mb);
            }
            foreach (Transform child in go.transform) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                StopCoroutines(mb, c => true);
                Refresh(mb);
            }
            foreach (Transform child in go.transform) Deactivate(child.gameObject);
        }

        internal static void Destroy(Object obj, float delay)
        {
            if ((object)obj != null && !obj.destroyed) destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            var go = obj as GameObject;
            bool whole = (object)go != null;
            var all = whole ? go.GetComponentsInChildren<Component>(true) : obj is Component c ? new[] { c } : new Component[0];
            foreach (var mb in all.OfType<MonoBehaviour>())
            {
                if (mb.live)
                {
                    mb.live = false;
                    Call(mb, "OnDisable");
                }
            }
            foreach (var mb in all.OfType<MonoBehaviour>()) if (mb.awoken) Call(mb, "OnDestroy");
            foreach (var comp in all)
            {
                comp.destroyed = true;
                comp.go.destroyed |= whole;
                if (comp is MonoBehaviour mb)
                {
                    StopCoroutines(mb, x => true);
                    invokes.RemoveAll(i => i.owner == mb);
                }
                if (!whole) comp.go.components.Remove(comp);
            }
            obj.destroyed = true;
            go?.transform.Detach();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine, method);
            Step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines) if (c.owner == owner && which(c)) c.done = true;
        }

        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToArray())
            {
                if (!c.done && Ready(c)) Step(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c.wait is WaitForEndOfFrame) return endOfFrame && c.lastEndOfFrame != Time.frameCount;
            if (endOfFrame || c.lastFrame == Time.frameCount) return false;
            switch (c.wait)
            {
                case WaitForSeconds w: return Time.time >= c.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void Step(Coroutine c)
        {
            c.lastFrame = Time.frameCount;
            if (endOfFrame) c.lastEndOfFrame = Time.frameCount;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                if (top.Current is IEnumerator inner)
                {
                    c.stack.Push(inner);
                    continue;
                }
                c.wait = top.Current;
                if (c.wait is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
            foreach (var waiting in coroutines.ToArray()) if (!waiting.done && waiting.wait == c) Step(waiting);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float rate, bool repeat)
        {
            invokes.Add(new Invocation { owner = owner, method = method, due = Time.time + time, rate = rate, repeat = repeat });
        }

        internal static AsyncOperation LoadScene(string name, bool async)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return null;
            }
            var op = new AsyncOperation { sceneName = name, immediate = !async };
            sceneLoads.Add(op);
            return op;
        }

        /// <summary>An async load reaches 0.9 in one frame and activates the next (when allowed). Objects
        /// kept with DontDestroyOnLoad or HideFlags.DontSave stay.</summary>
        static void LoadPendingScene()
        {
            if (sceneLoads.Count == 0) return;
            var op = sceneLoads[0];
            if (!op.immediate && op.progress < 0.9f)
            {
                op.progress = 0.9f;
                return;
            }
            if (!op.allowSceneActivation) return;
            sceneLoads.RemoveAt(0);
            foreach (var go in objects.ToArray())
            {
                if (go.transform.parent == null && go.sceneName != Persistent && (go.hideFlags & HideFlags.DontSave) != HideFlags.DontSave) DestroyNow(go);
            }
            activeScene = op.sceneName;
            var roots = new List<GameObject>();
            foreach (var type in scenes[op.sceneName])
            {
                var go = new GameObject(type.Name);
                go.active = false;
                Serialization.Fill(go.AddComponent(type), go, 0);
                roots.Add(go);
            }
            foreach (var go in roots) go.SetActive(true);
            SceneManager.Loaded(op.sceneName);
            op.Finish();
        }

        internal static Scene ActiveScene() { return new Scene(activeScene); }

        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float due, rate;
            internal bool repeat;
        }
    }
}
