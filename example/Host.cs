// The host's part: starts the player, turns typed lines into the player's keyboard, mouse and
// pointer, and prints the screen or an object on request (see README for the lines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Host drives the game one typed line at a time. Start must run once before any Run, and each
/// keyboard, mouse or pointer line ends by stepping a frame.
/// </summary>
public class Host
{
    private readonly TextWriter output;

    public Host(TextWriter output)
    {
        this.output = output;
    }

    public void Start(string scene)
    {
        // Engine.Out is given the same writer before the scenes are registered and the scene
        // starts.
        Engine.Out = output;
        Scenes.Register();
        Engine.Start(scene, typeof(GameManager).Assembly);
        // Unity draws its first frame, after Start and Update, before any input.
        Engine.Step();
    }

    /// <summary>
    /// Carries out one typed line; false once the game has quit.
    /// </summary>
    public bool Run(string line)
    {
        // Everything from the first '#' on is dropped, and runs of spaces give no empty words:
        // "look 10 -5  # turn" gives look, 10 and -5. A blank or comment-only line returns true
        // without stepping.
        string[] words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        // With a single word, arg is null. A command that needs a number then hands null to
        // float.Parse, whose ArgumentNullException is an ArgumentException and is reported below.
        string arg = words.Length > 1 ? words[1] : null;
        try
        {
            Play(words, arg);
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            // Only bad numbers, unknown key names and missing words are reported, as "? line:
            // message", and the game goes on; any other exception leaves Run. "look 5", for
            // example, fails on words[2].
            output.WriteLine("? " + line.Trim() + ": " + e.Message);
        }
        // The quit check runs after every line, even a failed one, and false tells the caller to
        // stop reading.
        if (!Engine.QuitRequested) return true;
        Engine.Quit();
        return false;
    }

    private void Play(string[] words, string arg)
    {
        switch (words[0])
        {
            case "wait":
                // Seconds become whole frames. With a FrameTime of 0.02, "wait 0.5" steps 25
                // frames and "wait 0.005" rounds to none. The loop also stops as soon as a quit is
                // requested.
                for (int i = (int)Math.Round(Number(arg) / Engine.FrameTime); i > 0 && !Engine.QuitRequested; i--) Engine.Step();
                break;
            case "press":
                Engine.Press(Key(arg));
                Engine.Step();
                break;
            case "hold":
            case "release":
                Engine.SetKey(Key(arg), words[0] == "hold");
                Engine.Step();
                break;
            case "mouse":
                // Anything but "down", a missing word included, lets the button go.
                Engine.SetMouseButton(arg == "down");
                Engine.Step();
                break;
            case "look":
                Engine.MoveMouse(Number(arg), Number(words[2]));
                Engine.Step();
                break;
            case "scroll":
                Engine.Scroll(Number(arg));
                Engine.Step();
                break;
            case "hover":
            case "leave":
            case "click":
            case "set":
                // The object name may contain spaces: it is every word after the verb, except that
                // for set the last word is the value. "set Volume Slider 0.5" gives the name
                // "Volume Slider"; for the other verbs the value is the name's last word and goes
                // unused.
                string name = string.Join(" ", words.Skip(1).Take(words.Length - (words[0] == "set" ? 2 : 1)));
                // The pointer action goes to Engine.Step as a callback rather than running before
                // the step.
                Engine.Step(() => Point(words[0], name, words[words.Length - 1]));
                break;
            case "show":
                if (arg == null) ShowScreen();
                else ShowObject(string.Join(" ", words.Skip(1)));
                break;
            default:
                output.WriteLine("? unknown line: " + string.Join(" ", words));
                break;
        }
    }

    /// <summary>
    /// The end of input quits.
    /// </summary>
    public void Quit()
    {
        output.WriteLine("Quit: end of input");
        Engine.Quit();
    }

    /// <summary>
    /// The live object of that name, an active one first.
    /// </summary>
    public static GameObject Find(string name)
    {
        // Several live objects may share a name. OrderBy is stable, so the first active match in
        // Engine.Objects wins, then the first inactive one; null comes back when none match.
        return Engine.Objects.Where(go => go.name == name).OrderBy(go => go.activeInHierarchy ? 0 : 1).FirstOrDefault();
    }

    private void Point(string action, string name, string value)
    {
        GameObject target = Find(name);
        // The pointer reaches only an active element that no CanvasGroup above it shuts off.
        bool reachable = target != null && target.activeInHierarchy;
        // The walk goes from the target up to the root and stops at the first group that blocks.
        // blocksRaycasts off blocks every action; interactable off blocks click and set but lets
        // hover and leave through.
        for (Transform t = target?.transform; t != null && reachable; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            reachable = group == null || (group.blocksRaycasts && (group.interactable || action == "hover" || action == "leave"));
        }
        if (!reachable)
        {
            output.WriteLine("? " + name + " is not there to point at");
            return;
        }
        var data = new PointerEventData();
        // Only components on the target itself get events, not those on its children.
        foreach (Component c in target.GetComponentsInChildren<Component>(false).Where(c => c.gameObject == target))
        {
            if (action == "hover" && c is IPointerEnterHandler enter) enter.OnPointerEnter(data);
            if (action == "leave" && c is IPointerExitHandler exit) exit.OnPointerExit(data);
            // A click sends only pointer-down, with no up or click event, and then invokes the
            // Button's onClick directly.
            if (action == "click" && c is IPointerDownHandler down) down.OnPointerDown(data);
        }
        if (action == "click") target.GetComponent<Button>()?.onClick.Invoke();
        if (action != "set") return;
        Slider slider = target.GetComponent<Slider>();
        // set writes the value straight to a Slider and, cut toward zero, to a TMP_Dropdown: "set
        // X 2.7" picks option 2. An object with both gets both.
        if (slider != null) slider.value = Number(value);
        TMP_Dropdown dropdown = target.GetComponent<TMP_Dropdown>();
        if (dropdown != null) dropdown.value = (int)Number(value);
    }

    private void ShowScreen()
    {
        Resolution r = Engine.CurrentResolution;
        output.WriteLine(Invariant($"[{Engine.SceneName}] {r.width}x{r.height}, cursor {Cursor.lockState}{(Cursor.visible ? " visible" : " hidden")}, time scale {Time.timeScale:0.##}"));
        foreach (GameObject go in Engine.Objects.Where(go => go.activeInHierarchy).ToArray())
        {
            // The alpha is the product of every CanvasGroup from here to the root. Groups of 0.5
            // and 0.4 give 0.2, so an image of colour alpha 0.5 below them prints "alpha 0.10".
            float alpha = GroupAlpha(go.transform);
            foreach (Component c in go.GetComponentsInChildren<Component>(false).Where(c => c.gameObject == go))
            {
                // The else-if chain prints at most one line per component. Text and images must be
                // enabled with a non-zero combined alpha (text also non-empty); sliders, dropdowns
                // and buttons need only a non-zero group alpha; lines need only be enabled.
                if (c is TMP_Text text && text.enabled && alpha * text.color.a > 0f && text.text != "")
                    output.WriteLine(Invariant($"  text {go.name}: \"{text.text.Replace("\n", " / ")}\" {text.color}"));
                else if (c is Image image && image.enabled && alpha * image.color.a > 0f)
                    output.WriteLine(Invariant($"  image {go.name}: alpha {alpha * image.color.a:0.00}"));
                else if (c is Slider slider && alpha > 0f)
                    output.WriteLine(Invariant($"  slider {go.name}: {slider.value:0.00}"));
                else if (c is TMP_Dropdown dropdown && alpha > 0f)
                    output.WriteLine(Invariant($"  dropdown {go.name}: {dropdown.value} {Format(Hidden(dropdown, "shownText"))}"));
                else if (c is LineRenderer line && line.enabled)
                    output.WriteLine(Invariant($"  line {go.name}: {line.positionCount} points {LineColor(line)}"));
                else if (c is Button && alpha > 0f)
                    output.WriteLine($"  button {go.name}");
            }
        }
    }

    private static float GroupAlpha(Transform t)
    {
        float alpha = 1f;
        for (; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null) alpha *= group.alpha;
        }
        return alpha;
    }

    private void ShowObject(string name)
    {
        GameObject go = Find(name);
        if (go == null)
        {
            output.WriteLine("? no object " + name);
            return;
        }
        output.WriteLine($"{go.name}: {(go.activeInHierarchy ? "active" : "inactive")}, position {go.transform.position}, angles {go.transform.eulerAngles}, local {go.transform.localPosition} {go.transform.localEulerAngles}, scale {go.transform.localScale}");
        // Disabled components are listed too. Transform is left out because the header already
        // gives its values.
        foreach (Component c in go.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == go && !(c is Transform)))
        {
            // Fields listed are every public one, plus internal fields declared on the component's
            // own class when that class is in Engine's assembly. Properties listed are public,
            // non-indexed and not declared on Component or UnityEngine.Object.
            var values = c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsPublic || (f.IsAssembly && f.DeclaringType == c.GetType() && c.GetType().Assembly == typeof(Engine).Assembly))
                .Select(f => f.Name + "=" + Format(f.GetValue(c)))
                .Concat(c.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => p.DeclaringType != typeof(Component) && p.DeclaringType != typeof(UnityEngine.Object) && p.GetIndexParameters().Length == 0)
                    .Select(p => p.Name + "=" + Format(p.GetValue(c))));
            output.WriteLine("  " + c.GetType().Name + ": " + string.Join(", ", values));
        }
    }

    private static object Hidden(object target, string field)
    {
        // The field must be a non-public instance field of the object's own class. Otherwise
        // GetField gives null and this throws a NullReferenceException, which Run does not catch.
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    /// <summary>
    /// The _BaseColor of the renderer's own material, which OscilloscopeScreen tints.
    /// </summary>
    private static string LineColor(LineRenderer line)
    {
        // Reading line.material makes the renderer's own copy of the shared material on first use,
        // so the colour comes from that copy.
        var colors = (Dictionary<string, Color>)Hidden(line.material, "colors");
        return colors.TryGetValue("_BaseColor", out Color color) ? color.ToString() : "no _BaseColor";
    }

    private static string Format(object value)
    {
        switch (value)
        {
            case null:
                return "null";
            case UnityEngine.Object o:
                return o == null ? "null" : o.name ?? o.GetType().Name;
            case float f:
                return f.ToString("0.###", CultureInfo.InvariantCulture);
            case string s:
                return "\"" + s.Replace("\n", " / ") + "\"";
            // Strings match the earlier case, though a string is also a sequence of chars. Up to 8
            // items are formatted one by one, so three tumblers print "[Tumbler_1, Tumbler_2,
            // Tumbler_3]"; nine items print "[9 items]".
            case IEnumerable items:
                var all = items.Cast<object>().ToList();
                return all.Count > 8 ? "[" + all.Count + " items]" : "[" + string.Join(", ", all.Select(Format)) + "]";
            default:
                Type type = value.GetType();
                // GetMethod finds the most derived public ToString, so only a type that overrides
                // it itself prints through it. Other types fall to their public fields, formatted
                // recursively.
                if (type.IsPrimitive || type.IsEnum || type.GetMethod("ToString", Type.EmptyTypes).DeclaringType == type)
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                // A plain serialized struct or class: its public fields.
                return "{" + string.Join(", ", type.GetFields().Select(f => f.Name + "=" + Format(f.GetValue(value)))) + "}";
        }
    }

    private static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    private static KeyCode Key(string name)
    {
        // Matching ignores case, so "space" and "Space" give the same key. An unknown name throws
        // ArgumentException, and a plain number such as "32" is taken as the enum's numeric value.
        return Enum.Parse<KeyCode>(name, true);
    }

    private static string Invariant(FormattableString text)
    {
        return FormattableString.Invariant(text);
    }
}
