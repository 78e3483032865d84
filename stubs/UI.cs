// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems) and
// SceneManagement. Nothing is drawn: graphics keep their colour, controls their value, and the
// host delivers pointer events and clicks by element name.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> listeners = new List<Action>();

        public void AddListener(Action call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (Action call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<Action<T0>> listeners = new List<Action<T0>>();

        public void AddListener(Action<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg)
        {
            foreach (Action<T0> call in listeners.ToArray()) call(arg);
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>
    /// Setting the value clamps it to the range and, when it changes, calls onValueChanged.
    /// </summary>
    public class Slider : Behaviour
    {
        private float current;

        public float minValue;
        public float maxValue = 1f;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get { return current; }
            set
            {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }
    }

    public class LayoutElement : Behaviour
    {
        public bool ignoreLayout;
    }

    public class GraphicRaycaster : Behaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public class PointerEventData
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// The load happens at the start of the next frame; an unknown scene changes nothing.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            if (!Engine.HasScene(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: it is not one of the game's scenes.");
                return;
            }
            Engine.PendingScene = sceneName;
        }
    }
}
