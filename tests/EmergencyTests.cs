/*
 * Drives the game's countdown phase through a Session that plays typed lines into the game host,
 * then checks lights, sounds, status text and GameManager fields at set points on the timer. The
 * tests cover the countdown's timeline, the win path through the epilogue and credits to the menu,
 * the loss paths after the bait button or a late touch on a control, the restart into an idle
 * phase 1, and both credits buttons. Each test opens its own Session, and disposing it deletes its
 * prefs file and fails the test if the output logged an exception.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class EmergencyTests
{
    // Job 10: phase 3, the emergency.
    [Fact]
    public void TheCountdownRunsItsTimelineAndATouchAboveTenSecondsOnlyWarns()
    {
        using var s = new Session("MainGame");
        GameManager gm = s.Game;
        // StartPhase3 switches the three tumblers on, balances both gauges and waits 3.1 s for the
        // countdown text, so every check starts with the emergency already running.
        s.StartPhase3();
        Assert.True(s.Get<Light>("Beacon").enabled);
        Assert.True(s.Get<AudioSource>("Audio_Siren").isPlaying);
        Assert.False(s.Get<Light>("MainLight_1").enabled);
        Assert.True(s.Get<Light>("RedLight_1").enabled);

        // WaitForTimer steps 0.02 s at a time until emergencyTimer is at or below the value, so
        // 34.9 lands just after the timer passes 35 and the first block text must already be
        // showing.
        s.WaitForTimer(34.9f);
        Assert.Equal(gm.blockA1Text, s.Text("StatusText"));
        s.WaitForTimer(29.9f);
        Assert.Equal(gm.blockA2Text, s.Text("StatusText"));
        Assert.Equal(0.15f, gm.cameraShake.intensity);
        s.WaitForTimer(27.9f);
        // The status line is fixed text followed by the seconds left, so once the timer falls to
        // 27.9 it must read 27 and a fraction.
        Assert.StartsWith("СИСТЕМА ДЕСТАБИЛИЗИРОВАНА ОПЕРАТОРОМ!\nТЕМПЕРАТУРНЫЙ ВЫБРОС ЧЕРЕЗ: 27.", s.Text("StatusText"));

        // Above ten seconds a tumbler click only shows the warning: the tumbler reads off right
        // after the click and is back on 0.3 s later.
        s.Click("Tumbler_2");
        Assert.Equal(gm.tumblerWarningText, s.Text("StatusText"));
        Assert.False(gm.tumblers[1].isOn);
        s.Wait(0.3f);
        Assert.True(gm.tumblers[1].isOn);
        s.Wait(2f);
        s.Click("Power_Plus");
        Assert.Equal(gm.tumblerWarningText, s.Text("StatusText"));

        // Near 20 s the console light is off for a moment and on again 0.3 s later, with the shake
        // raised to 0.3.
        s.WaitForTimer(19.95f);
        Assert.False(s.Get<Light>("ConsoleLight_1").enabled);
        s.Wait(0.3f);
        Assert.True(s.Get<Light>("ConsoleLight_1").enabled);
        Assert.Equal(0.3f, gm.cameraShake.intensity);

        // At 9.9 s left the expected yaw is 60 × (40 − 9.9) = 1806, which is 6 degrees modulo 360;
        // precision 0 compares whole degrees.
        s.WaitForTimer(9.9f);
        // The beacon has turned at 60 degrees a second, and the camera shakes.
        Assert.Equal(60f * (40f - gm.emergencyTimer) % 360f, s.Find("Beacon").transform.eulerAngles.y, 0);
        Transform shake = s.Find("CameraShake").transform;
        // The shake must move the camera off centre within half a second, not just hold a nonzero
        // intensity.
        s.WaitUntil(() => Math.Abs(shake.localPosition.x) > 0.001f, 0.5f);
        Assert.True(s.Get<AudioSource>("Audio_Signal").isPlaying);
        Assert.Equal(0.6f, s.Get<Light>("ConsoleLight_1").intensity, 3);
        Assert.Equal(0.6f, gm.cameraShake.intensity);
        s.Wait(1f);
        // One second later the AZ5 glass stands at 270 degrees on z and the bait prompt replaces
        // the countdown text.
        Assert.Equal(270f, s.Find("AZ5_Glass").transform.localEulerAngles.z, 1);
        Assert.Equal(gm.baitPromptText, s.Text("StatusText"));
        s.WaitForTimer(5.9f);
        Assert.Contains("ТЕМПЕРАТУРНЫЙ ВЫБРОС ЧЕРЕЗ: 5.", s.Text("StatusText"));
        // By 5.9 s the dispatcher has played exactly these three one-shots, in this order.
        Assert.Equal(new[] { "dispatcher_35", "dispatcher_30", "dispatcher_10" },
            s.Get<AudioSource>("Audio_Dispatcher").oneShots.Select(c => c.name));
    }

    // Job 11: winning.
    [Fact]
    public void OutlivingTheCountdownShowsTheEpilogueAndTheCreditsThenTheMenu()
    {
        using var s = new Session("MainGame");
        GameManager gm = s.Game;
        s.StartPhase3();
        // Just after the timer reaches zero the normal lighting is back and the siren has stopped.
        s.WaitForTimer(0f);
        s.Wait(0.04f);
        Assert.True(s.Get<Light>("MainLight_1").enabled);
        Assert.False(s.Get<Light>("RedLight_1").enabled);
        Assert.False(s.Get<AudioSource>("Audio_Siren").isPlaying);
        Assert.EndsWith("РЕАКТОР РАБОТАЕТ В ШТАТНОМ РЕЖИМЕ.", s.Text("StatusText"));
        s.Wait(3f);
        Assert.EndsWith("КОРОТКОЕ ЗАМЫКАНИЕ В ЦЕПИ ОПОВЕЩЕНИЯ.", s.Text("StatusText"));
        s.Wait(3f);
        // This session touched no control during the countdown, so the epilogue reports no
        // interventions.
        Assert.Equal("Попыток вмешательства в работу блока:\nне зафиксировано.", s.Text("StatusText"));

        s.WaitUntil(() => s.Text("CreditsText") == gm.creditsScreen1);
        s.Wait(1.6f);
        Assert.Equal(1f, s.Get<CanvasGroup>("CreditsTextGroup").alpha, 2);
        // The console is not interactive during the credits.
        s.Aim("Tumbler_1");
        // Aiming at a tumbler during the credits must leave the interaction prompt hidden.
        s.Wait(0.04f);
        Assert.Equal(0f, s.Get<CanvasGroup>("InteractionPrompt").alpha);

        s.WaitUntil(() => s.Text("CreditsText") == gm.creditsMoral);
        s.WaitUntil(() => s.Find("DedicationGroup").activeSelf);
        Assert.Equal(gm.dedicationHeader + "\n\n" + gm.dedicationNamesList, s.Text("DedicationNames"));
        s.WaitUntil(() => s.Get<CanvasGroup>("CreditsButtons").interactable);
        // The scene stays loaded as the buttons become usable and switches to the menu on its own
        // about 2.6 s later.
        Assert.Equal("MainGame", Engine.SceneName);
        s.Wait(2.6f);
        Assert.Equal("MainMenu", Engine.SceneName);
    }

    // Job 12: losing.
    [Fact]
    public void TheAz5GivesAFalseReliefThenTheExplosionAndAnyKeyRestartsFromPhase1()
    {
        using var s = new Session("MainGame");
        GameManager gm = s.Game;
        s.StartPhase3();
        s.WaitForTimer(9f);
        // Pressing the bait button with 9 s left drops power to 0 and plays the shutdown sound.
        s.Click("Bait_Button");
        Assert.Equal(gm.reliefTextAZ5, s.Text("StatusText"));
        Assert.Equal("0 МВт", s.Text("PowerCurrentText"));
        Assert.True(s.Get<AudioSource>("Audio_Shutdown").isPlaying);
        // The AZ-5 relief lasts silenceTimer.
        s.Wait(4.4f);
        // The relief text still shows at 4.4 s and is gone by 4.5 s, which bounds silenceTimer
        // between the two.
        Assert.Equal(gm.reliefTextAZ5, s.Text("StatusText"));
        s.Wait(0.1f);
        Assert.Equal(gm.realityHitText, s.Text("StatusText"));
        s.Wait(1.6f);
        Assert.Equal("СВЯЗЬ ПОТЕРЯНА.", s.Text("StatusText"));
        Assert.True(s.Find("ExplosionEffect").activeSelf);
        Assert.Equal(gm.loseTextAZ5Text, s.Text("LoseText"));

        // No pause while the lose screen plays.
        s.Run("press Escape");
        Assert.False(PauseMenuManager.isPaused);
        // A key pressed before the lose buttons appear has no effect; the next E, pressed once the
        // buttons are fully shown, restarts.
        s.Run("press E");
        s.WaitUntil(() => s.Get<CanvasGroup>("LoseButtons").alpha >= 1f);
        Assert.Equal(1f, s.Get<CanvasGroup>("LoseScreen").alpha);
        s.Run("wait 0.04\npress E\nwait 3.1");

        // Back to an idle phase 1 at the start view.
        Assert.StartsWith("СИСТЕМА ОЖИДАЕТ ЗАПУСКА", s.Text("StatusText"));
        // The restart resets the timer to 40, power to 1500 MW, every tumbler, the lose screens,
        // the glass and the view.
        Assert.Equal(40f, gm.emergencyTimer);
        Assert.Equal("1500 МВт", s.Text("PowerCurrentText"));
        Assert.All(gm.tumblers, t => Assert.False(t.isOn));
        Assert.False(s.Find("LoseScreen").activeSelf);
        Assert.False(s.Find("LoseFade").activeSelf);
        Assert.False(s.Get<Light>("RedLight_1").enabled);
        Assert.Equal(0f, s.Find("AZ5_Glass").transform.localEulerAngles.z, 1);
        Assert.Equal(5f, s.View.TiltAxis.Value, 3);
        Assert.Equal(0f, s.View.PanAxis.Value, 3);
        s.StartPhase2();
        Assert.StartsWith("ВНИМАНИЕ! ОТРЕГУЛИРУЙТЕ", s.Text("StatusText"));

        // A late manual intervention's relief lasts meltdownTimer.
        s.Balance();
        // The 3.1 s wait after balancing lets the countdown start, as StartPhase3 does.
        s.Wait(3.1f);
        s.WaitForTimer(9f);
        s.Click("Tumbler_1");
        Assert.Equal(gm.reliefTextTumblers, s.Text("StatusText"));
        s.Wait(7.9f);
        // The tumbler relief still shows at 7.9 s and is gone by 8.0 s, the meltdownTimer window.
        Assert.Equal(gm.reliefTextTumblers, s.Text("StatusText"));
        s.Wait(0.1f);
        Assert.Equal(gm.realityHitText, s.Text("StatusText"));
    }

    /// <summary>
    /// Three losses, with one win between the first and the second, check which recorded times the
    /// epilogue keeps.
    /// </summary>
    [Fact]
    public void InterventionsAtTenSecondsOrBelowLoseAndTheEpilogueListsTheLastTwoAcrossRestarts()
    {
        using var s = new Session("MainGame");
        GameManager gm = s.Game;
        // Each entry is the timer right after a click and is shown rounded to one decimal, e.g.
        // 8.98 becomes 9.0.
        float[] times = new float[3];
        string[] controls = { "Tumbler_1", "Power_Plus", "Emergency_Button" };
        for (int i = 0; i < 3; i++)
        {
            if (i == 1)
            {
                // A won run in between lists the one time so far, and keeps it.
                s.StartPhase3();
                s.WaitForTimer(0f);
                s.Wait(6.1f);
                Assert.Equal(FormattableString.Invariant($"Последняя попытка вмешательства:\n{Math.Round(times[0], 1):F1} сек."), s.Text("StatusText"));
                s.WaitUntil(() => s.Get<CanvasGroup>("CreditsButtons").interactable);
                s.Run("click CreditsRestartButton");
            }
            s.StartPhase3();
            // The three attempts touch a different control each, at 9, 8 and 7 seconds left.
            s.WaitForTimer(9f - i);
            s.Click(controls[i]);
            times[i] = gm.emergencyTimer;
            Assert.Equal(gm.reliefTextTumblers, s.Text("StatusText"));
            // The lose path shows 3200 MW whichever control was touched.
            Assert.Equal("3200 МВт", s.Text("PowerCurrentText"));
            if (i == 0)
            {
                // The tumblers are off, but phase 4 keeps the screens on; the glass snaps shut.
                Assert.All(gm.tumblers, t => Assert.False(t.isOn));
                s.Wait(0.3f);
                Assert.True(s.Get<LineRenderer>("Oscilloscope_Power").enabled);
                Assert.Equal(0f, s.Find("AZ5_Glass").transform.localEulerAngles.z, 1);
            }
            // The wait ends only once the lose text is set and the lose buttons are fully visible,
            // so the E that follows restarts.
            s.WaitUntil(() => s.Text("LoseText") != "" && s.Get<CanvasGroup>("LoseButtons").alpha >= 1f);
            Assert.Equal(gm.loseTextManualIntervention, s.Text("LoseText"));
            s.Run("wait 0.04\npress E\nwait 3.1");
        }

        s.StartPhase3();
        s.WaitForTimer(0f);
        s.Wait(6.1f);
        // After the three losses only the second and third times are listed; the first has dropped
        // out.
        Assert.Equal(FormattableString.Invariant($"Последние попытки вмешательства:\n{Math.Round(times[1], 1):F1} сек / {Math.Round(times[2], 1):F1} сек."), s.Text("StatusText"));
    }

    // Job 13: the credits buttons.
    [Fact]
    public void TheCreditsButtonsRestartTheRunOrLoadTheMenu()
    {
        using var s = new Session("MainGame");
        s.StartPhase3();
        // The limit is raised above the 120 s default because this wait spans the whole countdown
        // and the epilogue.
        s.WaitUntil(() => s.Get<CanvasGroup>("CreditsButtons").interactable, 200f);
        s.Run("click CreditsRestartButton\nwait 0.04");
        Assert.Equal("MainGame", Engine.SceneName);
        Assert.StartsWith("СИСТЕМА ОЖИДАЕТ ЗАПУСКА", s.Text("StatusText"));
        Assert.False(s.Find("CreditsButtons").activeSelf);
        Assert.False(s.Find("CreditsBlackScreen").activeSelf);
        // Three seconds after a restart the scene has still not switched to the menu.
        s.Wait(3f);
        Assert.Equal("MainGame", Engine.SceneName);

        s.StartPhase3();
        s.WaitUntil(() => s.Get<CanvasGroup>("CreditsButtons").interactable, 200f);
        s.Run("click CreditsMainMenuButton\nwait 0.04");
        Assert.Equal("MainMenu", Engine.SceneName);
    }
}
