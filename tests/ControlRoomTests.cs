/*
 * Drives the MainGame scene through a Session helper and checks the control room against what the
 * player sees. The helper aims at and clicks named controls, holds and releases the mouse, waits
 * game seconds and runs small input scripts line by line. Shortcuts such as StartPhase2 and
 * Balance reach later phases without repeating earlier tests. The tests cover the opening fade,
 * the interaction prompt, the tumbler start sequence, the power and pressure balance, the
 * oscilloscope traces and the camera's zoom and look limits. Each test builds its own Session and
 * disposes it when the test ends.
 */
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ControlRoomTests
{
    // Job 6: level start.
    [Fact]
    public void LevelStartPutsTheCameraOnTheStartingPointAndFadesOut()
    {
        using var s = new Session("MainGame");
        // The view opens with pan 0 and tilt 5, and the main camera's pitch follows the tilt to 5
        // degrees.
        Assert.Equal(0f, s.View.PanAxis.Value, 3);
        Assert.Equal(5f, s.View.TiltAxis.Value, 3);
        Assert.Equal(5f, Camera.main.transform.eulerAngles.x, 2);
        Image fade = s.Get<Image>("LevelFade");
        // The fade starts nearly opaque, is about half way at 1 s, is fully clear by 2.1 s, and
        // after that no longer takes pointer hits.
        Assert.True(fade.color.a > 0.9f);
        s.Wait(1f);
        Assert.InRange(fade.color.a, 0.4f, 0.6f);
        s.Wait(1.1f);
        Assert.Equal(0f, fade.color.a, 3);
        Assert.False(fade.raycastTarget);
    }

    // Job 7: aiming and the prompt.
    [Fact]
    public void ThePromptNamesTheActionOverAControlAndHidesOverNothingAndInPause()
    {
        using var s = new Session("MainGame");
        var prompt = s.Get<CanvasGroup>("InteractionPrompt");
        Assert.Equal(0f, prompt.alpha);
        s.Aim("Tumbler_2");
        // A short wait lets the prompt follow the new aim before its alpha and text are read; a
        // hold control such as Pressure_Minus names a different action from the tumblers and
        // buttons.
        s.Wait(0.04f);
        Assert.Equal(1f, prompt.alpha);
        Assert.Equal("НАЖАТЬ", s.Text("InteractionPrompt"));
        s.Aim("Pressure_Minus");
        s.Wait(0.04f);
        Assert.Equal("ЗАЖАТЬ", s.Text("InteractionPrompt"));
        s.Aim("Emergency_Button");
        s.Wait(0.04f);
        Assert.Equal("НАЖАТЬ", s.Text("InteractionPrompt"));
        // Looking away so that nothing is aimed at hides the prompt, and pausing with Escape hides
        // it even while a control is aimed at.
        s.Look(0f, 30f);
        s.Wait(0.04f);
        Assert.Equal(0f, prompt.alpha);
        s.Aim("Bait_Button");
        s.Run("press Escape\nwait 0.04");
        Assert.Equal(0f, prompt.alpha);
    }

    // Job 8: phase 1, tumblers in order.
    [Fact]
    public void TheTumblersInOrderStartPhase2()
    {
        using var s = new Session("MainGame");
        Assert.StartsWith("СИСТЕМА ОЖИДАЕТ ЗАПУСКА", s.Text("StatusText"));
        s.StartPhase2();
        Assert.StartsWith("ВНИМАНИЕ! ОТРЕГУЛИРУЙТЕ", s.Text("StatusText"));
        Assert.All(s.Game.tumblers, t => Assert.True(t.isOn));
        Assert.InRange(s.Game.currentPower, 2400f, 2900f);
    }

    [Fact]
    public void AWrongTumblerFlicksAndResetsAllAndOnlyTheLastOneMayGoOff()
    {
        using var s = new Session("MainGame");
        TumblerController[] t = s.Game.tumblers;
        s.Wait(2f);
        s.Click("Tumbler_1");
        // Tumbler_3 clicked out of turn switches on for a moment, then within 0.5 s it and
        // Tumbler_1 both go off.
        s.Click("Tumbler_3");
        Assert.True(t[2].isOn);
        s.Wait(0.5f);
        Assert.False(t[0].isOn || t[2].isOn);

        s.Click("Tumbler_1");
        s.Click("Tumbler_2");
        // The second click on Tumbler_2 switches off the tumbler turned on last, which is allowed
        // and keeps Tumbler_1 on; the third click turns it on again.
        s.Click("Tumbler_2");
        Assert.True(t[0].isOn);
        Assert.False(t[1].isOn);
        s.Click("Tumbler_2");
        Assert.True(t[1].isOn);

        // Switching off any but the last one resets the sequence.
        s.Click("Tumbler_1");
        Assert.False(t[0].isOn || t[1].isOn);
        // After the reset Tumbler_2 is again out of turn, so it flicks back off and the status
        // returns to its waiting text.
        s.Click("Tumbler_2");
        s.Wait(0.5f);
        Assert.False(t[1].isOn);
        Assert.StartsWith("СИСТЕМА ОЖИДАЕТ ЗАПУСКА", s.Text("StatusText"));
    }

    // Job 9: phase 2, the balance.
    [Fact]
    public void HoldingAButtonMovesItsGaugeATumblerDropsBackAndThreeGreenSecondsStartPhase3()
    {
        using var s = new Session("MainGame");
        GameManager gm = s.Game;
        s.StartPhase2();
        s.Aim("Power_Plus");
        float before = gm.currentPower;
        // Holding Power_Plus for half a second raises power by more than 50, and once it is
        // released power drifts back down.
        s.Run("mouse down\nwait 0.5");
        Assert.True(gm.currentPower > before + 50f);
        s.Run("mouse up");
        before = gm.currentPower;
        s.Wait(0.3f);
        Assert.True(gm.currentPower < before);

        // A tumbler click during the balance phase is a sync failure: power returns to 1500,
        // pressure to 40, and every tumbler goes off.
        s.Click("Tumbler_2");
        Assert.StartsWith("СБОЙ СИНХРОНИЗАЦИИ", s.Text("StatusText"));
        Assert.Equal(1500f, gm.currentPower);
        Assert.Equal(40f, gm.currentPressure);
        Assert.All(gm.tumblers, t => Assert.False(t.isOn));

        s.StartPhase2();
        s.Balance();
        // After balancing, the phase 3 text is still absent at 2.8 s but present by 3.1 s, which
        // matches three seconds in the green.
        s.Wait(2.8f);
        Assert.StartsWith("СИНХРОНИЗАЦИЯ СИСТЕМ", s.Text("StatusText"));
        s.Wait(0.3f);
        Assert.Contains("ТЕМПЕРАТУРНЫЙ ВЫБРОС", s.Text("StatusText"));
    }

    [Fact]
    public void EachGaugeDriftsWithTheOthersErrorOutsideItsDeadzoneAndNothingMovesOnceGreen()
    {
        using var s = new Session("MainGame");
        GameManager gm = s.Game;
        s.StartPhase2();
        // Pressure 15 atm or more low pulls power down at the full rate.
        float power = gm.currentPower;
        s.Wait(1f);
        // One second lowers power by 250, so the full drift rate is 250 per second; the check is
        // to the nearest unit.
        Assert.Equal(power - 250f, gm.currentPower, 0);

        // With pressure inside its deadzone, power holds still.
        s.Aim("Pressure_Plus");
        s.Run("mouse down");
        // Pressure is held up until it is within 1.5 of its target, inside its deadzone, and from
        // then on power no longer drifts.
        s.WaitUntil(() => gm.currentPressure > gm.targetPressure - 1.5f, 20f);
        s.Run("mouse up");
        power = gm.currentPower;
        s.Wait(0.04f);
        Assert.Equal(power, gm.currentPower);

        s.Balance();
        float pressure = gm.currentPressure;
        power = gm.currentPower;
        s.Aim("Power_Plus");
        // Once both gauges are green, holding Power_Plus moves neither value.
        s.Run("mouse down\nwait 0.5\nmouse up");
        Assert.Equal(power, gm.currentPower);
        Assert.Equal(pressure, gm.currentPressure);
    }

    [Fact]
    public void AHoldEndsOnMouseUpAndOnPause()
    {
        using var s = new Session("MainGame");
        GameManager gm = s.Game;
        s.StartPhase2();
        s.Aim("Power_Plus");
        // Two Escape presses pause and resume while the mouse is still down; that ends the hold,
        // so power falls afterwards even though the button was never released.
        s.Run("mouse down\nwait 0.1\npress Escape\npress Escape");
        float power = gm.currentPower;
        s.Wait(0.2f);
        Assert.True(gm.currentPower < power);

        // A fresh press and release shows the control works again and that this hold also ends on
        // mouse up.
        s.Run("mouse up\nmouse down\nwait 0.1\nmouse up");
        power = gm.currentPower;
        s.Wait(0.2f);
        Assert.True(gm.currentPower < power);
    }

    // Job 15: the oscilloscopes.
    [Fact]
    public void AScreenDrawsOnlyWhileItsTumblerIsOnRedOutsideToleranceAndGreenInside()
    {
        using var s = new Session("MainGame");
        var power = s.Get<LineRenderer>("Oscilloscope_Power");
        var pressure = s.Get<LineRenderer>("Oscilloscope_Pressure");
        s.Wait(2f);
        Assert.False(power.enabled);
        s.Click("Tumbler_1");
        Assert.True(power.enabled);
        Assert.False(pressure.enabled);
        // Before the gauges balance, the trace is red and drawn with 100 points.
        Assert.Equal(Color.red, power.material.colors["_BaseColor"]);
        Assert.Equal(100, power.positionCount);

        s.Click("Tumbler_2");
        s.Click("Tumbler_3");
        s.Balance();
        s.Wait(1f);
        // After balancing and a one-second wait, the colour is close to pure green.
        Color green = power.material.colors["_BaseColor"];
        Assert.True(green.g > 0.95f && green.r < 0.05f);

        // A tumbler id outside 1..3 leaves the screen without phase.
        s.Get<OscilloscopeScreen>("Oscilloscope_Pressure").powerTumblerId = 4;
        s.Wait(0.04f);
        Assert.False(pressure.enabled);
    }

    // Job 16: looking around.
    [Fact]
    public void TheWheelZoomsWithinLimitsTheTiltIsClampedAndBodySpineAndNeckFollowTheLook()
    {
        using var s = new Session("MainGame");
        var lens = s.Get<CinemachineCamera>("CinemachineCamera");
        // Field of view stays between 20 and 60: five wheel steps one way stop at 20, five the
        // other way stop at 60, and the main camera copies the virtual camera's lens.
        s.Run("scroll 1\nwait 1");
        Assert.Equal(30f, lens.Lens.FieldOfView, 0);
        s.Run("scroll 5\nwait 1");
        Assert.Equal(20f, lens.Lens.FieldOfView, 0);
        Assert.Equal(lens.Lens.FieldOfView, Camera.main.fieldOfView);
        s.Run("scroll -5\nwait 1");
        Assert.Equal(60f, lens.Lens.FieldOfView, 0);

        // Past the 10 degree free look the body turns; the spine and neck take the rest.
        s.Look(40f, 0f);
        s.Wait(2f);
        // A 40 degree look turns the body by 30, the part past the free look, while the neck
        // points the full 40.
        Assert.Equal(30f, s.Find("Player").transform.eulerAngles.y, 0);
        Assert.Equal(40f, s.Find("Neck").transform.eulerAngles.y, 0);

        s.Look(0f, -100f);
        s.Wait(0.04f);
        // A large vertical look stops the tilt at 70; after a 140 degree pan the same tilt is held
        // at 30, so the limit tightens as the view turns aside.
        Assert.Equal(70f, s.View.TiltAxis.Value, 3);
        s.Look(140f, 0f);
        s.Wait(0.04f);
        Assert.Equal(30f, s.View.TiltAxis.Value, 3);
    }
}
