/*
 * Exercises the main menu, the settings, the menu music and the briefing through typed session
 * lines, checking panels, fades, scene loads and the prefs file each session writes. Delays are
 * pinned by checking just before and just after them: a state that flips between two waits bounds
 * the delay to that window.
 */
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    // Job 1: the main menu.
    [Fact]
    public void MainMenuOpensAndClosesSettingsAfterADelayAndPlayFadesIntoTheBriefing()
    {
        using var s = new Session("MainMenu");
        Assert.True(s.Find("MainPanel").activeSelf);
        Assert.False(s.Find("SettingsPanel").activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);

        // The settings panel is still hidden 0.1 s after the click and shown by 0.16 s; Back
        // returns within 0.2 s.
        s.Run("click SettingsButton\nwait 0.1");
        Assert.False(s.Find("SettingsPanel").activeSelf);
        s.Wait(0.06f);
        Assert.True(s.Find("SettingsPanel").activeSelf);
        Assert.False(s.Find("MainPanel").activeSelf);
        s.Run("click BackButton\nwait 0.2");
        Assert.True(s.Find("MainPanel").activeSelf);
        Assert.False(s.Find("SettingsPanel").activeSelf);

        // At 0.74 s the fade is about half way and the menu is still loaded; by 1.54 s the
        // briefing has replaced it.
        s.Run("click PlayButton\nwait 0.74");
        Assert.InRange(s.Get<Image>("MenuFade").color.a, 0.4f, 0.6f);
        Assert.Equal("MainMenu", Engine.SceneName);
        s.Wait(0.8f);
        Assert.Equal("BriefingScene", Engine.SceneName);
    }

    // Job 1: Quit quits after 0.3 s.
    [Fact]
    public void QuitQuitsAfterAShortPause()
    {
        using var s = new Session("MainMenu");
        // Run returns false once the game has quit: the game is still running at 0.2 s after the
        // click and has quit by 0.4 s.
        Assert.True(s.Run("click QuitButton\nwait 0.2"));
        Assert.False(s.Run("wait 0.2"));
        Assert.Contains("Application.Quit", s.Output.ToString());
    }

    // Job 2: settings that survive a restart.
    [Fact]
    public void SettingsAreAppliedSavedAndKeptAcrossARestart()
    {
        using var s = new Session("MainMenu");
        s.Run("click SettingsButton\nwait 0.2\nset VolumeSlider 0.3\nset FOVSlider 90\nset SensitivitySlider 2\nset ResolutionDropdown 2");
        Assert.Equal(0.3f, AudioListener.volume, 3);
        Assert.Equal(2560, Engine.CurrentResolution.width);

        // Start reruns the game on the same prefs file, so the engine values and the controls must
        // come back from it.
        s.Start("MainMenu");
        Assert.Equal(0.3f, AudioListener.volume, 3);
        Assert.Equal(2560, Engine.CurrentResolution.width);
        Assert.Equal(0.3f, s.Get<Slider>("VolumeSlider").value, 3);
        Assert.Equal(90f, s.Get<Slider>("FOVSlider").value);
        Assert.Equal(2f, s.Get<Slider>("SensitivitySlider").value);
        Assert.Equal(2, s.Get<TMP_Dropdown>("ResolutionDropdown").value);
    }

    [Fact]
    public void FirstRunWritesDefaultsTheListStartsNativeAnIndexBeyondItIsClampedAndResetRestores()
    {
        using var s = new Session("MainMenu");
        // The first run writes tab-separated key and value lines: the initialized flag, volume 1
        // and resolution index 0.
        string firstRun = File.ReadAllText(s.PrefsPath);
        Assert.Contains("SettingsInitialized\t1", firstRun);
        Assert.Contains("GameVolume\t1", firstRun);
        Assert.Contains("GameResolution_v2\t0", firstRun);

        // A wider display, and a saved index past the end of the list.
        Engine.NativeResolution = new Resolution { width = 3440, height = 1440 };
        // Index 7 lies beyond the three-entry list, whose first entry takes the native size set
        // just above.
        File.WriteAllText(s.PrefsPath, "SettingsInitialized\t1\nGameVolume\t0.5\nGameResolution_v2\t7\n");
        s.Start("MainMenu");
        var dropdown = s.Get<TMP_Dropdown>("ResolutionDropdown");
        Assert.Equal(new[] { "По умолчанию (3440x1440)", "Full HD (1920x1080)", "2K (2560x1440)" }, dropdown.options);
        // Index 7 ends up as 2, the last entry, which is 2560 wide.
        Assert.Equal(2560, Engine.CurrentResolution.width);
        // The out-of-range index that the menu hands back is ignored, not saved.
        Assert.Contains("GameResolution_v2\t2", File.ReadAllText(s.PrefsPath));
        Assert.Equal(0.5f, AudioListener.volume);

        // Reset restores volume 1, FOV 60 and index 0, which is the native 3440 width, and saves
        // the FOV to the file.
        s.Run("click SettingsButton\nwait 0.2\nset FOVSlider 100\nclick ResetButton");
        Assert.Equal(1f, AudioListener.volume);
        Assert.Equal(60f, s.Get<Slider>("FOVSlider").value);
        Assert.Equal(0, dropdown.value);
        Assert.Equal(3440, Engine.CurrentResolution.width);
        Assert.Contains("GameFOV\t60", File.ReadAllText(s.PrefsPath));
    }

    // Job 3: menu music across scenes.
    [Fact]
    public void MenuMusicLivesIntoTheBriefingAndFadesOutWhenItEnds()
    {
        using var s = new Session("MainMenu");
        // The music object survives the load into the briefing and keeps playing.
        s.Run("click PlayButton\nwait 2");
        Assert.Equal("BriefingScene", Engine.SceneName);
        var music = s.Get<AudioSource>("MenuMusic");
        Assert.True(music.isPlaying);

        // The briefing's key press fades the music to about half by 0.74 s; by 1.74 s it has
        // stopped and its object is gone.
        s.Run("wait 5\npress E\nwait 0.74");
        Assert.InRange(music.volume, 0.4f, 0.6f);
        s.Wait(1f);
        Assert.False(music.isPlaying);
        Assert.Null(s.Find("MenuMusic"));
    }

    [Fact]
    public void ASecondMenuMusicOrSettingsManagerDestroysItself()
    {
        using var s = new Session("MainMenu");
        var music = new GameObject("SecondMusic");
        music.AddComponent<AudioSource>();
        music.AddComponent<PersistentMusic>();
        new GameObject("SecondSettings").AddComponent<SettingsManager>();
        // Within 0.02 s both second copies have destroyed themselves, and the scene's originals
        // remain the static instances.
        s.Wait(0.02f);
        Assert.Null(s.Find("SecondMusic"));
        Assert.Null(s.Find("SecondSettings"));
        Assert.Same(s.Get<PersistentMusic>("MenuMusic"), PersistentMusic.instance);
        Assert.Same(s.Get<SettingsManager>("SettingsManager (auto)"), SettingsManager.Instance);
    }

    // Job 4: menu button feedback.
    [Fact]
    public void AButtonGrowsOnHoverAndShrinksOnLeaveInUnscaledTimeWithItsSounds()
    {
        using var s = new Session("MainMenu");
        // With time stopped, the grow and shrink can only finish by running on unscaled time.
        Time.timeScale = 0f;
        Transform play = s.Find("PlayButton").transform;
        s.Run("hover PlayButton\nwait 0.5");
        Assert.Equal(1.1f, play.localScale.x, 2);
        s.Run("leave PlayButton\nwait 0.5");
        Assert.Equal(1f, play.localScale.x, 2);
        s.Run("click PlayButton");
        // The hover and the click each play their sound once, in that order.
        Assert.Equal(new[] { "hover", "click" }, s.Get<AudioSource>("UI_SFX_Player").oneShots.Select(c => c.name));
    }

    // Job 5: the briefing.
    [Fact]
    public void BriefingFadesInIgnoresKeysBeforeThePromptThenAKeyLoadsTheGame()
    {
        using var s = new Session("BriefingScene");
        Image fade = s.Get<Image>("BriefingFade");
        CanvasGroup prompt = s.Get<CanvasGroup>("ContinueText");
        // The briefing opens almost black and is clear by 1.5 s.
        Assert.True(fade.color.a > 0.9f);
        s.Wait(1.5f);
        Assert.Equal(0f, fade.color.a, 3);

        // An E pressed before the prompt appears is ignored; the prompt stays nearly invisible at
        // 2 s and is fully shown 1.1 s later.
        s.Run("press E\nwait 2");
        Assert.Equal("BriefingScene", Engine.SceneName);
        Assert.True(prompt.alpha < 0.1f);
        s.Wait(1.1f);
        Assert.Equal(1f, prompt.alpha);

        s.Run("press E\nwait 0.74");
        Assert.InRange(fade.color.a, 0.4f, 0.6f);
        s.Wait(0.8f);
        Assert.Equal("MainGame", Engine.SceneName);
    }
}
