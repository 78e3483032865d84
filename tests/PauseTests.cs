/*
 * Checks the in-game pause: Escape stops time, frees and shows the cursor, pauses the listener
 * while the pause music plays, and shows the pause panel. Settings changed while paused reach the
 * Cinemachine camera. Escape leaves the settings first and then resumes. The main-menu button
 * loads the menu with time running again.
 */
using StandIn;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

public class PauseTests
{
    // Job 14: pause.
    [Fact]
    public void EscPausesAndResumesTheSettingsReachTheCameraAndMainMenuLoadsTheMenu()
    {
        using var s = new Session("MainGame");
        var pauseMusic = s.Get<AudioSource>("Audio_PauseMusic");
        s.Run("press Escape");
        Assert.True(PauseMenuManager.isPaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Assert.True(AudioListener.pause);
        Assert.True(pauseMusic.isPlaying);
        Assert.True(s.Find("PausePanel").activeSelf);

        s.Run("click SettingsButton\nset FOVSlider 90\nset SensitivitySlider 2");
        Assert.Equal(90f, s.Get<CinemachineCamera>("CinemachineCamera").Lens.FieldOfView);
        var axes = s.Get<CinemachineInputAxisController>("CinemachineCamera").Controllers;
        Assert.Equal(2f, axes[0].Input.LegacyGain);
        // The vertical axis takes the negated gain, so a sensitivity of 2 gives 2 and −2.
        Assert.Equal(-2f, axes[1].Input.LegacyGain);

        // Esc in the settings goes back to the pause panel first.
        s.Run("press Escape");
        Assert.False(s.Find("SettingsPanel").activeSelf);
        Assert.True(s.Find("PausePanel").activeSelf);
        Assert.True(PauseMenuManager.isPaused);
        s.Run("press Escape");
        Assert.False(PauseMenuManager.isPaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(pauseMusic.isPlaying);

        // Leaving for the menu from the pause panel must restore timeScale 1 and clear isPaused.
        s.Run("press Escape\nclick MainMenuButton\nwait 0.04");
        Assert.Equal("MainMenu", Engine.SceneName);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(PauseMenuManager.isPaused);
    }
}
