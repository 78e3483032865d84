/*
 * Checks the DebugScene's free-flying camera and its wheel-driven time scale through a Session.
 * Mouse look turns the camera, WASD with Q and E moves it, and Shift speeds it up. The wheel steps
 * Time.timeScale, which the scene shows as text, and ending input puts the time settings back.
 */
using UnityEngine;
using Xunit;

public class DebugSceneTests
{
    // Job 18: the free-flying camera.
    [Fact]
    public void TheFlyCameraLooksWithTheMouseAndFliesWithWasdQeAndShift()
    {
        using var s = new Session("DebugScene");
        Transform camera = s.Find("FlyCamera").transform;
        s.Look(10f, 0f);
        Assert.Equal(20f, camera.eulerAngles.y, 3);
        // Undoing the first turn makes the moves below start from the original heading.
        s.Look(-10f, 0f);
        Vector3 start = camera.position;
        s.Run("hold W\nwait 1\nrelease W");
        // Forward flight covers 10.2 units a second; with Shift the sideways move covers 30.6,
        // three times as far, and holding E and Q together still leaves a net 9.8 downwards.
        Assert.Equal(start.z + 10.2f, camera.position.z, 1);
        s.Run("hold LeftShift\nhold D\nwait 1\nrelease D\nrelease LeftShift");
        Assert.Equal(start.x + 30.6f, camera.position.x, 1);
        s.Run("hold E\nhold Q\nwait 1\nrelease Q\nrelease E");
        Assert.Equal(start.y - 9.8f, camera.position.y, 1);
    }

    // Job 19: the time scale on the wheel.
    [Fact]
    public void TheWheelStepsTheTimeScaleBetweenATenthAndOneShowsItAndQuitRestoresIt()
    {
        using var s = new Session("DebugScene");
        for (int i = 0; i < 12; i++) s.Run("scroll -1");
        Assert.Equal(0.1f, Time.timeScale, 3);
        Assert.Equal("Time Scale : 0.1", s.Text("TimeScaleText"));
        for (int i = 0; i < 12; i++) s.Run("scroll 1");
        Assert.Equal(1f, Time.timeScale, 3);
        Assert.Equal("Time Scale : 1", s.Text("TimeScaleText"));
        s.Run("scroll -1\nscroll -1");
        // Two steps down from 1 give 0.8, and fixedDeltaTime scales with it: 0.02 × 0.8 = 0.016.
        // EndOfInput restores both to 1 and 0.02.
        Assert.Equal(0.8f, Time.timeScale, 3);
        Assert.Equal(0.016f, Time.fixedDeltaTime, 4);
        s.EndOfInput();
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.02f, Time.fixedDeltaTime);
    }
}
