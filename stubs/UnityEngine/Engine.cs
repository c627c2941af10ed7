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
        internal static bool makingAsset;

        /// <summary>Raised once a frame after Update and the coroutines (tweens run here).</summary>
        public static event Action FrameUpdate;

        /// <summary>Set when the game calls Application.Quit; the host then quits.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Whether the app was last sent to the background (Pause(true), or the game's own
        /// moveTaskToBack) rather than brought back.</summary>
        public static bool Paused { get; private set; }

        /// <summary>Names a scene by the root scripts it holds; each root gets its own object.</summary>
        public static void RegisterScene(string sceneName, params Type[] rootComponents)
        {
            scenes[sceneName] = rootComponents;
        }

        /// <summary>
        /// The loop advances only when the host calls Frame, by the given step (a sixtieth of a
        /// second by default) rather than measured time, and it has no FixedUpdate, physics or
        /// rendering, which Unity's own loop also runs.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            LoadPendingScene();
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.live && !behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            Each("Update");
            RunCoroutines();
            foreach (Invocation invocation in invokes.ToArray())
            {
                if (!invokes.Contains(invocation) || Time.time < invocation.due)
                {
                    continue;
                }
                if (invocation.owner == null)
                {
                    invokes.Remove(invocation);
                }
                else
                {
                    if (invocation.repeat)
                    {
                        invocation.due += invocation.rate;
                    }
                    else
                    {
                        invokes.Remove(invocation);
                    }
                    Send(invocation.owner, invocation.method);
                }
            }
            try
            {
                FrameUpdate?.Invoke();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
            Each("LateUpdate");
            foreach (KeyValuePair<Object, float> destroy in destroys.ToArray())
            {
                if (destroy.Value > Time.time)
                {
                    continue;
                }
                destroys.Remove(destroy);
                DestroyNow(destroy.Key);
            }
            Input.EndFrame();
            objects.RemoveAll(gameObject => gameObject.destroyed);
            behaviours.RemoveAll(behaviour => behaviour.destroyed);
            coroutines.RemoveAll(coroutine => coroutine.done);
        }

        public static void Run(float seconds)
        {
            for (int frames = Mathf.RoundToInt(seconds * 60f); frames > 0; frames--)
            {
                Frame();
            }
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (int frames = Mathf.RoundToInt(maxSeconds * 60f); !condition(); frames--)
            {
                if (frames <= 0)
                {
                    return false;
                }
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
            if (paused)
            {
                PlayerPrefs.Save();
            }
        }

        /// <summary>OnApplicationQuit to every active script, then saves the prefs and destroys every object.</summary>
        public static void Quit()
        {
            Each("OnApplicationQuit", null, false);
            PlayerPrefs.Save();
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (gameObject.transform.parent == null)
                {
                    DestroyNow(gameObject);
                }
            }
        }

        /// <summary>Input.GetKeyDown(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.pressed.Add(key);
        }

        /// <summary>Where the pointer (mouse, one finger) is and whether it is down, from the next frame on.</summary>
        public static void SetPointer(Vector2 position, bool down)
        {
            Input.nextPosition = position;
            Input.nextDown = down;
        }

        /// <summary>The open on-screen keyboard gets this text and is done; it closes after the next frame.</summary>
        public static void TypeText(string text)
        {
            TouchScreenKeyboard.Type(text);
        }

        /// <summary>Runs OnGUI of every active script once; GUI buttons labelled <paramref name="click"/>
        /// return true. Returns the labels drawn.</summary>
        public static string[] DrawGUI(string click = null)
        {
            GUI.Begin(click);
            try
            {
                // OnGUI runs once per DrawGUI call, only when the host asks; Unity calls it every
                // frame, once or more per GUI event such as layout and repaint.
                Each("OnGUI");
            }
            finally
            {
                GUI.drawing = false;
            }
            return GUI.drawn.ToArray();
        }

        /// <summary>For tests: drops every object (no messages) and the handlers they left on static
        /// events, the scenes, time, pending input and loads; PlayerPrefs are read again from
        /// PLAYERPREFS_PATH.</summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in objects)
            {
                Kill(gameObject);
            }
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
            foreach (Assembly assembly in AssemblyLoadContext.GetLoadContext(typeof(Engine).Assembly).Assemblies.Where(candidate => candidate.GetReferencedAssemblies().Any(reference => reference.Name == typeof(Engine).Assembly.GetName().Name)))
            {
                foreach (FieldInfo field in assembly.GetTypes().Where(type => !type.ContainsGenericParameters).SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType) && field.GetValue(null) is Delegate handlers)
                    {
                        field.SetValue(null, handlers.GetInvocationList().Where(handler => !owner.IsInstanceOfType(handler.Target)).Aggregate((Delegate)null, Delegate.Combine));
                    }
                }
            }
        }

        static void Kill(GameObject gameObject)
        {
            gameObject.destroyed = true;
            foreach (Component component in gameObject.components)
            {
                component.destroyed = true;
            }
        }

        internal static void Register(GameObject gameObject)
        {
            gameObject.sceneName = activeScene;
            objects.Add(gameObject);
        }

        static void Each(string message, object argument = null, bool needsLive = true)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (needsLive ? behaviour.live && behaviour.started : behaviour.awoken && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    Send(behaviour, message, argument, argument != null);
                }
            }
        }

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo method))
            {
                return method;
            }
            for (Type current = type; method == null && current != null && current != typeof(MonoBehaviour) && current != typeof(ScriptableObject) && current != typeof(object); current = current.BaseType)
            {
                method = current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(candidate => candidate.Name == name && !candidate.IsGenericMethodDefinition && candidate.GetParameters().Length <= 1);
            }
            return methods[(type, name)] = method;
        }

        internal static bool HasMethod(object target, string name)
        {
            return Method(target.GetType(), name) != null;
        }

        /// <summary>Calls a method by name as Unity's messages do (any access, zero or one parameter).
        /// Exceptions are logged.</summary>
        internal static object Call(object target, string name, object argument = null, bool withArgument = false)
        {
            MethodInfo method = Method(target.GetType(), name);
            if (method == null)
            {
                return null;
            }
            object result = null;
            try
            {
                result = method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { withArgument ? argument : null });
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
            return result;
        }

        /// <summary>Call, and a returned IEnumerator runs as a coroutine.</summary>
        static void Send(MonoBehaviour behaviour, string name, object argument = null, bool withArgument = false)
        {
            if (Call(behaviour, name, argument, withArgument) is IEnumerator routine)
            {
                StartCoroutine(behaviour, routine, null);
            }
        }

        internal static void SendMessage(GameObject gameObject, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            if (gameObject.activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
                {
                    if (!HasMethod(behaviour, name))
                    {
                        continue;
                    }
                    received = true;
                    Send(behaviour, name, value, true);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver on " + gameObject.name + "!");
            }
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
            Refresh(behaviour);
        }

        /// <summary>OnEnable or OnDisable when whether the script is enabled and active changes.</summary>
        internal static void Refresh(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                return;
            }
            bool on = behaviour.isEnabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy;
            if (on == behaviour.live)
            {
                return;
            }
            behaviour.live = on;
            Send(behaviour, on ? "OnEnable" : "OnDisable");
        }

        internal static void ActiveChanged(GameObject gameObject, bool wasActive)
        {
            if (gameObject.activeInHierarchy == wasActive)
            {
                return;
            }
            if (wasActive)
            {
                Deactivate(gameObject);
            }
            else
            {
                Activate(gameObject);
            }
        }

        internal static void Activate(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                if (!behaviour.destroyed && gameObject.activeInHierarchy)
                {
                    Wake(behaviour);
                }
            }
            foreach (Transform child in gameObject.transform)
            {
                Activate(child.gameObject);
            }
        }

        static void Deactivate(GameObject gameObject)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                StopCoroutines(behaviour, coroutine => true);
                Refresh(behaviour);
            }
            foreach (Transform child in gameObject.transform)
            {
                Deactivate(child.gameObject);
            }
        }

        internal static void Destroy(Object target, float delay)
        {
            if ((object)target != null && !target.destroyed)
            {
                destroys.Add(new KeyValuePair<Object, float>(target, Time.time + delay));
            }
        }

        internal static void DestroyNow(Object target)
        {
            if ((object)target == null || target.destroyed)
            {
                return;
            }
            if (target is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            GameObject gameObject = target as GameObject;
            bool whole = (object)gameObject != null;
            Component[] all = whole ? gameObject.GetComponentsInChildren<Component>(true) : target is Component single ? new[] { single } : new Component[0];
            foreach (MonoBehaviour behaviour in all.OfType<MonoBehaviour>())
            {
                if (behaviour.live)
                {
                    behaviour.live = false;
                    Call(behaviour, "OnDisable");
                }
            }
            foreach (MonoBehaviour behaviour in all.OfType<MonoBehaviour>())
            {
                if (behaviour.awoken)
                {
                    Call(behaviour, "OnDestroy");
                }
            }
            foreach (Component component in all)
            {
                component.destroyed = true;
                component.go.destroyed |= whole;
                if (component is MonoBehaviour behaviour)
                {
                    StopCoroutines(behaviour, coroutine => true);
                    invokes.RemoveAll(invocation => invocation.owner == behaviour);
                }
                if (!whole)
                {
                    component.go.components.Remove(component);
                }
            }
            target.destroyed = true;
            gameObject?.transform.Detach();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine, method);
            Step(coroutine);
            if (!coroutine.done)
            {
                coroutines.Add(coroutine);
            }
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine coroutine in coroutines)
            {
                if (coroutine.owner == owner && which(coroutine))
                {
                    coroutine.done = true;
                }
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && Ready(coroutine))
                {
                    Step(coroutine);
                }
            }
        }

        static bool Ready(Coroutine coroutine)
        {
            if (coroutine.lastFrame == Time.frameCount)
            {
                return false;
            }
            switch (coroutine.wait)
            {
                case WaitForSeconds:
                    return Time.time >= coroutine.resumeAt;
                case Coroutine other:
                    return other.done;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return true;
            }
        }

        static void Step(Coroutine coroutine)
        {
            coroutine.lastFrame = Time.frameCount;
            while (!coroutine.done)
            {
                IEnumerator top = coroutine.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    coroutine.done = true;
                    return;
                }
                if (!more)
                {
                    coroutine.stack.Pop();
                    coroutine.done = coroutine.stack.Count == 0;
                    continue;
                }
                if (top.Current is IEnumerator inner)
                {
                    coroutine.stack.Push(inner);
                    continue;
                }
                coroutine.wait = top.Current;
                if (coroutine.wait is WaitForSeconds waitForSeconds)
                {
                    coroutine.resumeAt = Time.time + waitForSeconds.seconds;
                }
                return;
            }
            foreach (Coroutine waiting in coroutines.ToArray())
            {
                if (!waiting.done && waiting.wait == coroutine)
                {
                    Step(waiting);
                }
            }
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
            AsyncOperation operation = new AsyncOperation { sceneName = name, immediate = !async };
            sceneLoads.Add(operation);
            return operation;
        }

        /// <summary>An async load reaches 0.9 in one frame and activates the next (when allowed). Objects
        /// kept with DontDestroyOnLoad or HideFlags.DontSave stay.</summary>
        static void LoadPendingScene()
        {
            if (sceneLoads.Count == 0)
            {
                return;
            }
            AsyncOperation operation = sceneLoads[0];
            if (!operation.immediate && operation.progress < 0.9f)
            {
                // Progress jumps straight to 0.9 and never shows values in between; in Unity it
                // rises gradually as the scene loads.
                operation.progress = 0.9f;
                return;
            }
            if (!operation.allowSceneActivation)
            {
                return;
            }
            sceneLoads.RemoveAt(0);
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (gameObject.transform.parent == null && gameObject.sceneName != Persistent && (gameObject.hideFlags & HideFlags.DontSave) != HideFlags.DontSave)
                {
                    DestroyNow(gameObject);
                }
            }
            activeScene = operation.sceneName;
            List<GameObject> roots = new List<GameObject>();
            foreach (Type type in scenes[operation.sceneName])
            {
                // Each scene root is a fresh object named after its script and filled by
                // Serialization, rather than read from a saved scene file with its own hierarchy
                // as Unity does.
                GameObject root = new GameObject(type.Name);
                root.active = false;
                Serialization.Fill(root.AddComponent(type), root, 0);
                roots.Add(root);
            }
            foreach (GameObject root in roots)
            {
                root.SetActive(true);
            }
            SceneManager.Loaded(operation.sceneName);
            operation.Finish();
        }

        internal static Scene ActiveScene()
        {
            return new Scene(activeScene);
        }

        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float due, rate;
            internal bool repeat;
        }
    }
}
