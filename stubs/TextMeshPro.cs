// Stand-in for TextMeshPro (TMPro): text and dropdown components that keep their state; nothing
// is laid out or drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        private Material instance;

        public string text = "";
        public float fontSize = 36f;
        public float fontSizeMax = 72f;
        public float fontSizeMin = 18f;
        public bool enableAutoSizing;

        /// <summary>
        /// This text's own material instance.
        /// </summary>
        public Material fontMaterial => instance ?? (instance = new Material());
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>
    /// Setting the value clamps it to the options and, when it changes, calls onValueChanged.
    /// </summary>
    public class TMP_Dropdown : Behaviour
    {
        private int current;
        internal readonly List<string> options = new List<string>();
        internal string shownText = "";

        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public int value
        {
            get { return current; }
            set
            {
                int clamped = Mathf.Max(0, System.Math.Min(value, options.Count - 1));
                if (clamped == current) return;
                current = clamped;
                RefreshShownValue();
                onValueChanged.Invoke(current);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            current = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> labels)
        {
            options.AddRange(labels);
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            shownText = current < options.Count ? options[current] : "";
        }
    }
}
