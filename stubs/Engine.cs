// Stand-in for the Unity player itself: the scene list, the frame loop, time, the input that the
// host feeds in, and the stand-in's settings. Not a Unity type: the host (example/) and the tests
// drive the game through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Engine
    {
        /// <summary>
        /// Real seconds per frame; Time.deltaTime is this times Time.timeScale.
        /// </summary>
        public const float FrameTime = 0.02f;

        /// <summary>
        /// The file that PlayerPrefs are kept in.
        /// </summary>
        public static string PlayerPrefsPath = "playerprefs.txt";
        public static Resolution NativeResolution = new Resolution { width = 1920, height = 1080 };
        public static TextWriter Out = Console.Out;

        public static bool QuitRequested { get; internal set; }
        public static string SceneName { get; private set; }
        public static Resolution CurrentResolution => Screen.current;

        /// <summary>
        /// Every live object, children included, in the order they were made.
        /// </summary>
        public static readonly List<GameObject> Objects = new List<GameObject>();

        internal static double ScaledTime;
        internal static double RealTime;
        internal static string PendingScene;

        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<UnityEngine.Object> toDestroy = new List<UnityEngine.Object>();
        private static readonly List<KeyCode> releaseAfterFrame = new List<KeyCode>();
        private static bool loading;

        /// <summary>
        /// Names a scene and the code that builds it, as a scene file would.
        /// </summary>
        public static void AddScene(string name, Action build)
        {
            scenes[name] = build;
        }

        internal static bool HasScene(string name) => scenes.ContainsKey(name);

        /// <summary>
        /// Starts the player afresh: drops every object, resets time, input and the engine's
        /// state, reads PlayerPrefs, runs the scripts' BeforeSceneLoad methods and loads the scene.
        /// </summary>
        public static void Start(string firstScene, Assembly scripts)
        {
            foreach (GameObject go in Objects.ToArray()) DestroyNow(go);
            toDestroy.Clear();
            releaseAfterFrame.Clear();
            Input.held.Clear();
            ClearFrameInput();
            Input.mouseHeld = false;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Time.frameCount = 0;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            ScaledTime = 0;
            RealTime = 0;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            AudioListener.volume = 1f;
            AudioListener.pause = false;
            Screen.current = NativeResolution;
            QuitRequested = false;
            PlayerPrefs.Load();

            foreach (Type type in scripts.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) Invoke(method, null);
                }
            }

            PendingScene = null;
            SceneManager.LoadScene(firstScene);
            if (PendingScene != null) LoadPendingScene();
        }

        /// <summary>
        /// One frame: a pending scene load, time, Start, the host's pointer input, Update, coroutines,
        /// the animators' pose, LateUpdate, the Cinemachine step, then the frame's destructions.
        /// </summary>
        public static void Step(Action input = null)
        {
            if (PendingScene != null) LoadPendingScene();

            // The player's first frame draws the started scene at time 0; time runs from the next.
            float elapsed = Time.frameCount == 0 ? 0f : FrameTime;
            Time.frameCount++;
            Time.unscaledDeltaTime = elapsed;
            Time.deltaTime = elapsed * Time.timeScale;
            ScaledTime += Time.deltaTime;
            RealTime += elapsed;

            List<MonoBehaviour> live = Behaviours();
            foreach (MonoBehaviour b in live)
            {
                if (b.started || !Running(b)) continue;
                b.started = true;
                Send(b, "Start");
            }
            // The host's pointer events, as the event system sends them, once every script has
            // started.
            try
            {
                input?.Invoke();
            }
            catch (Exception e)
            {
                LogException(e);
            }
            foreach (MonoBehaviour b in live)
            {
                if (b.started && Running(b)) Send(b, "Update");
            }
            foreach (MonoBehaviour b in live)
            {
                foreach (Coroutine c in b.coroutines.ToArray())
                {
                    if (c.Ready()) c.Resume();
                }
            }
            foreach (GameObject go in Objects.ToArray())
            {
                Animator animator = go.GetComponent<Animator>();
                if (animator != null && animator.enabled && go.activeInHierarchy) animator.WritePose();
            }
            foreach (MonoBehaviour b in live)
            {
                if (b.started && Running(b)) Send(b, "LateUpdate");
            }
            // The live Cinemachine camera drives the main Camera.
            Camera output = Camera.main;
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b is CinemachineCamera vcam)
                {
                    vcam.UpdateCameraState(output);
                    output = null;
                }
            }

            foreach (UnityEngine.Object obj in toDestroy.ToArray()) DestroyNow(obj);
            toDestroy.Clear();

            ClearFrameInput();
            foreach (KeyCode key in releaseAfterFrame) Input.held.Remove(key);
            releaseAfterFrame.Clear();
        }

        /// <summary>
        /// The player quits: every running script gets OnApplicationQuit.
        /// </summary>
        public static void Quit()
        {
            foreach (MonoBehaviour b in Behaviours()) Send(b, "OnApplicationQuit");
        }

        public static void Press(KeyCode key)
        {
            SetKey(key, true);
            releaseAfterFrame.Add(key);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down && Input.held.Add(key)) Input.down.Add(key);
            if (!down) Input.held.Remove(key);
        }

        public static void SetMouseButton(bool down)
        {
            if (down == Input.mouseHeld) return;
            Input.mouseHeld = down;
            Input.mouseDown = down;
            Input.mouseUp = !down;
        }

        public static void MoveMouse(float dx, float dy)
        {
            Input.mouseX = dx;
            Input.mouseY = dy;
        }

        public static void Scroll(float amount)
        {
            Input.scroll = amount;
        }

        internal static void Print(string line)
        {
            Out.WriteLine(line);
        }

        internal static void LogException(Exception e)
        {
            Print("Exception: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
        }

        internal static void Register(GameObject go)
        {
            Objects.Add(go);
        }

        internal static void DestroyAtEndOfFrame(UnityEngine.Object obj)
        {
            toDestroy.Add(obj);
        }

        /// <summary>
        /// Runs Awake on the scripts that have not had it and whose object is active; while a scene
        /// is being built, Awake waits until the whole scene is there.
        /// </summary>
        internal static void Awaken(IEnumerable<Component> components)
        {
            if (loading) return;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour b && !b.awoken && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            }
        }

        internal static void ActiveChanged(GameObject go)
        {
            MonoBehaviour[] scripts = go.GetComponentsInChildren<MonoBehaviour>(true);
            if (go.activeInHierarchy)
            {
                Awaken(scripts);
                return;
            }
            // Deactivation stops the coroutines of every script under the object.
            foreach (MonoBehaviour b in scripts) b.StopAllCoroutines();
        }

        private static void LoadPendingScene()
        {
            string name = PendingScene;
            PendingScene = null;
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
            }
            SceneName = name;
            Print("Scene: " + name);
            loading = true;
            try
            {
                scenes[name]();
            }
            finally
            {
                loading = false;
            }
            Awaken(Objects.SelectMany(go => go.components));
        }

        private static void DestroyNow(UnityEngine.Object obj)
        {
            if (obj.destroyed) return;
            if (obj is Component component)
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                (component as MonoBehaviour)?.StopAllCoroutines();
                return;
            }
            var go = (GameObject)obj;
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                (c as MonoBehaviour)?.StopAllCoroutines();
            }
            go.transform.parent?.children.Remove(go.transform);
            go.destroyed = true;
            Objects.Remove(go);
        }

        private static void ClearFrameInput()
        {
            Input.down.Clear();
            Input.mouseDown = false;
            Input.mouseUp = false;
            Input.mouseX = 0f;
            Input.mouseY = 0f;
            Input.scroll = 0f;
        }

        private static bool Running(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// The running scripts, by DefaultExecutionOrder and then in the order they were made.
        /// </summary>
        private static List<MonoBehaviour> Behaviours()
        {
            var found = new List<MonoBehaviour>();
            foreach (GameObject go in Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour b && b.awoken && Running(b)) found.Add(b);
                }
            }
            return found.OrderBy(b => ExecutionOrder(b.GetType())).ToList();
        }

        private static readonly Dictionary<Type, int> executionOrders = new Dictionary<Type, int>();

        private static int ExecutionOrder(Type type)
        {
            if (!executionOrders.TryGetValue(type, out int order))
            {
                order = executionOrders[type] = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            }
            return order;
        }

        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        private static void Send(MonoBehaviour target, string message)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            if (method != null) Invoke(method, target);
        }

        private static void Invoke(MethodInfo method, object target)
        {
            // As in Unity, an exception in a script is logged and the frame goes on.
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }
    }
}
