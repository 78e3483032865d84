// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour and
// MonoBehaviour with its coroutines. Written from what src/ calls; the frame loop that drives
// them is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static void Destroy(Object obj)
        {
            Engine.DestroyAtEndOfFrame(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            // The root is marked even when the given object is a child. Unity keeps only root
            // objects and logs a warning for a child.
            go.transform.root.gameObject.keepOnLoad = true;
        }

        /// <summary>
        /// Copies the object with its components' fields; children are not copied.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            // Unlike Unity, the clone has no children, does not take the source's Transform
            // position or rotation, and is always active, whatever the source's active state.
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.tag = source.tag;
            var added = new List<Component>();
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component clone = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // For script types outside this assembly, every field is copied, private
                        // ones included. Unity copies only serialized fields.
                        if (t.Assembly != typeof(Object).Assembly || f.IsPublic) f.SetValue(clone, f.GetValue(c));
                    }
                }
                added.Add(clone);
            }
            Engine.Awaken(added);
            if (original is GameObject) return (T)(Object)copy;
            return (T)(Object)copy.components[source.components.IndexOf((Component)(Object)original)];
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (GameObject go in Engine.Objects)
            {
                if (!go.activeInHierarchy) continue;
                T found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        private bool active = true;

        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            Engine.Register(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy) Engine.ActiveChanged(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(required.requiredType) == null) AddComponent(required.requiredType);
            }
            Component component = Attach((Component)Activator.CreateInstance(type));
            Engine.Awaken(new[] { component });
            return component;
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        internal Component GetComponent(Type type)
        {
            return components.Find(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed) found.Add(t);
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public bool CompareTag(string tag)
        {
            return gameObject.tag == tag;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this plain field sends no OnEnable or OnDisable, unlike Unity's enabled
        /// property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // There is no check that the object is active, so the coroutine runs at once, whereas
            // Unity refuses to start a coroutine on an inactive object.
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine?.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) c.Stop();
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what the
    /// top one waits for.
    /// </summary>
    public sealed class Coroutine
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private int yieldFrame;
        private double resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }

        internal bool Ready()
        {
            // Nothing resumes in the frame that it yielded in.
            if (done || Time.frameCount == yieldFrame) return false;
            switch (waitingFor)
            {
                case WaitForSeconds _: return Engine.ScaledTime >= resumeAt - 1e-6;
                case WaitForSecondsRealtime _: return Engine.RealTime >= resumeAt - 1e-6;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        internal void Resume()
        {
            while (stack.Count > 0)
            {
                bool more;
                try
                {
                    more = stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    // As in Unity, an exception ends the coroutine and is logged.
                    Engine.LogException(e);
                    Stop();
                    return;
                }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                waitingFor = stack.Peek().Current;
                yieldFrame = Time.frameCount;
                if (waitingFor is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (waitingFor is WaitForSeconds w) resumeAt = Engine.ScaledTime + w.seconds;
                if (waitingFor is WaitForSecondsRealtime r) resumeAt = Engine.RealTime + r.seconds;
                return;
            }
            Stop();
        }
    }
}
