using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using StandIn;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

/// <summary>
/// One run of the game through the example's host: typed lines in, the scene's objects out. Each
/// session keeps its PlayerPrefs in a file of its own.
/// </summary>
public sealed class Session : IDisposable
{
    // Pan and tilt of each control on the desk, as the README gives them.
    private static readonly Dictionary<string, (float pan, float tilt)> Controls = new Dictionary<string, (float, float)>
    {
        ["Emergency_Button"] = (-31f, 18.9f),
        ["Tumbler_1"] = (-24.2f, 20f),
        ["Tumbler_2"] = (-16.7f, 21f),
        ["Tumbler_3"] = (-8.5f, 21.6f),
        ["Bait_Button"] = (0f, 21.8f),
        ["Power_Plus"] = (8.5f, 21.6f),
        ["Power_Minus"] = (16.7f, 21f),
        ["Pressure_Plus"] = (24.2f, 20f),
        ["Pressure_Minus"] = (31f, 18.9f),
    };

    public readonly StringWriter Output = new StringWriter();
    public readonly string PrefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
    private readonly Host host;

    public Session(string scene)
    {
        Engine.PlayerPrefsPath = PrefsPath;
        Engine.NativeResolution = new Resolution { width = 1920, height = 1080 };
        host = new Host(Output);
        Start(scene);
    }

    /// <summary>
    /// Starts the game again, as a new process would, with the same PlayerPrefs file.
    /// </summary>
    public void Start(string scene) => host.Start(scene);

    /// <summary>
    /// Plays typed lines; false once the game has quit.
    /// </summary>
    public bool Run(string lines)
    {
        foreach (string line in lines.Split('\n'))
        {
            if (!host.Run(line)) return false;
        }
        return true;
    }

    public void EndOfInput() => host.Quit();

    public GameObject Find(string name) => Host.Find(name);
    public T Get<T>(string name) => Host.Find(name).GetComponent<T>();
    public string Text(string name) => Get<TMP_Text>(name).text;
    public GameManager Game => Get<GameManager>("GameManager");
    public CinemachinePanTilt View => Get<CinemachinePanTilt>("CinemachineCamera");

    /// <summary>
    /// Turns the view onto a control with one mouse movement.
    /// </summary>
    public void Aim(string control)
    {
        (float pan, float tilt) = Controls[control];
        Look(pan - View.PanAxis.Value, View.TiltAxis.Value - tilt);
    }

    public void Look(float dx, float dy) => Run(FormattableString.Invariant($"look {dx} {dy}"));

    public void Click(string control)
    {
        Aim(control);
        Run("mouse down\nmouse up");
    }

    public void Wait(float seconds) => Run(FormattableString.Invariant($"wait {seconds}"));

    /// <summary>
    /// Switches the three tumblers on in order: phase 2.
    /// </summary>
    public void StartPhase2()
    {
        Run("wait 2");
        Click("Tumbler_1");
        Click("Tumbler_2");
        Click("Tumbler_3");
    }

    /// <summary>
    /// Holds the plus and minus buttons, a tenth of a second at a time, until both gauges are
    /// green. Pressure is kept a little to the side of its target that makes power drift toward
    /// its own, since each gauge drifts with the other's error.
    /// </summary>
    public void Balance()
    {
        GameManager gm = Game;
        for (int i = 0; i < 400 && !Green(gm); i++)
        {
            float powerError = gm.targetPower - gm.currentPower;
            float pressureGoal = gm.targetPressure + (Math.Abs(powerError) > 150f ? Math.Sign(powerError) * 8f : 0f);
            string button;
            if (Math.Abs(gm.currentPressure - pressureGoal) > 3f) button = gm.currentPressure < pressureGoal ? "Pressure_Plus" : "Pressure_Minus";
            else button = powerError > 0f ? "Power_Plus" : "Power_Minus";
            Aim(button);
            Run("mouse down\nwait 0.1\nmouse up");
        }
        Assert.True(Green(gm));
    }

    public static bool Green(GameManager gm)
    {
        return Math.Abs(gm.currentPower - gm.targetPower) <= gm.powerTolerance
            && Math.Abs(gm.currentPressure - gm.targetPressure) <= gm.pressureTolerance;
    }

    /// <summary>
    /// Balances the gauges and waits until the countdown starts: phase 3.
    /// </summary>
    public void StartPhase3()
    {
        StartPhase2();
        Balance();
        Wait(3.1f);
        Assert.Contains("ТЕМПЕРАТУРНЫЙ ВЫБРОС", Text("StatusText"));
    }

    /// <summary>
    /// Waits until the countdown shows at most the given seconds.
    /// </summary>
    public void WaitForTimer(float seconds)
    {
        while (Game.emergencyTimer > seconds) Run("wait 0.02");
    }

    public void WaitUntil(Func<bool> condition, float maxSeconds = 120f)
    {
        for (float t = 0f; !condition(); t += Engine.FrameTime)
        {
            Assert.True(t < maxSeconds, "waited too long");
            Run("wait 0.02");
        }
    }

    public void Dispose()
    {
        File.Delete(PrefsPath);
        Assert.DoesNotContain("Exception:", Output.ToString());
    }
}
