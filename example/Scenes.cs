// The four scenes, built in code as their scene files would build them: every component where its
// fields and comments say, its public fields wired, and each UI handler wired to its control. Clips
// and art are blank placeholders.
using System;
using StandIn;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each scene is a method that builds its objects from nothing. Register hands the four methods to
/// the engine under the names that Host.Start and nextSceneName use.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Engine.AddScene("MainMenu", MainMenu);
        Engine.AddScene("BriefingScene", Briefing);
        Engine.AddScene("MainGame", MainGame);
        Engine.AddScene("DebugScene", DebugScene);
    }

    static void MainMenu()
    {
        // Every control built below is either stored in one of the manager's public fields or
        // wired to one of its methods.
        var manager = Make("MainMenuManager").AddComponent<MainMenuManager>();
        Transform canvas = Canvas("MenuCanvas");

        manager.mainMenuPanel = Make("MainPanel", canvas);
        Transform main = manager.mainMenuPanel.transform;
        // HoverButton puts ButtonHoverEffect, with its own hover and click clips, on top of an
        // ordinary Button.
        HoverButton("PlayButton", main, manager.PlayGame);
        HoverButton("SettingsButton", main, manager.OpenSettings);
        HoverButton("QuitButton", main, manager.QuitGame);

        manager.settingsPanel = Make("SettingsPanel", canvas);
        Transform settings = manager.settingsPanel.transform;
        // Volume runs from 0 to 1 starting at 1, field of view from 30 to 120 starting at 60, and
        // sensitivity from 0.1 to 3 starting at 1. The pause menu in MainGame uses the same
        // ranges.
        manager.volumeSlider = Slider("VolumeSlider", settings, 0f, 1f, 1f, manager.SetVolume);
        manager.resolutionDropdown = Dropdown("ResolutionDropdown", settings, manager.SetResolution);
        manager.fovSlider = Slider("FOVSlider", settings, 30f, 120f, 60f, manager.SetFOV);
        manager.sensitivitySlider = Slider("SensitivitySlider", settings, 0.1f, 3f, 1f, manager.SetSensitivity);
        Button("ResetButton", settings, manager.ResetSettingsToDefault);
        Button("BackButton", settings, manager.CloseSettings);

        // The menu fade starts as fully transparent black. With raycastTarget off, in Unity this
        // covering image would not catch clicks meant for the buttons under it.
        manager.fadeScreen = Image("MenuFade", canvas, new Color(0f, 0f, 0f, 0f));
        manager.fadeScreen.raycastTarget = false;

        GameObject music = Make("MenuMusic");
        // The menu music is already playing when PersistentMusic is added beside it.
        music.AddComponent<AudioSource>().Play();
        music.AddComponent<PersistentMusic>();
    }

    static void Briefing()
    {
        var manager = Make("BriefingManager").AddComponent<BriefingManager>();
        Transform canvas = Canvas("BriefingCanvas");
        Text("BriefingText", canvas, "BRIEFING\nBring the reactor up: three tumblers in order, then balance power and pressure.");
        GameObject prompt = Make("ContinueText", canvas);
        // The prompt's CanvasGroup and its text share one object, so fading the group fades the
        // text.
        manager.continueTextGroup = prompt.AddComponent<CanvasGroup>();
        prompt.AddComponent<TextMeshProUGUI>().text = "Press any key";
        // Unlike the menu fade, this one starts opaque black.
        manager.fadeScreen = Image("BriefingFade", canvas, Color.black);
        // This must match a name given to Engine.AddScene in Register.
        manager.nextSceneName = "MainGame";
    }

    static void DebugScene()
    {
        // The fly camera sits 1.5 up and 3 back from the origin and is tagged MainCamera, the tag
        // Camera.main looks for.
        GameObject flyCamera = Make("FlyCamera", null, new Vector3(0f, 1.5f, -3f));
        flyCamera.tag = "MainCamera";
        flyCamera.AddComponent<Camera>();
        flyCamera.AddComponent<FlyCamera>();
        Text("TimeScaleText", Canvas("DebugCanvas"), "Time Scale : 1").gameObject.AddComponent<AdjustTimeScale>();
    }

    static void MainGame()
    {
        var gm = Make("GameManager").AddComponent<GameManager>();
        // The pause menu starts before the camera's zoom, so the zoom starts from the saved FOV.
        var pause = Make("PauseMenu").AddComponent<PauseMenuManager>();

        // The desk: the controls sit about a metre in front of the start view, below eye level.
        Transform desk = Make("Desk", null, new Vector3(0f, 0.8f, 1f)).transform;
        // Tumbler i goes in slot i but is named Tumbler_(i+1). It sits at x = -0.45 + 0.15i,
        // giving -0.45, -0.3 and -0.15.
        gm.tumblers = new TumblerController[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject tumbler = Control("Tumbler_" + (i + 1), desk, -0.45f + 0.15f * i);
            gm.tumblers[i] = tumbler.AddComponent<TumblerController>();
            // Off tilts the tumbler 30 degrees about X, and on tilts it 30 degrees the other way.
            gm.tumblers[i].offRotation = new Vector3(30f, 0f, 0f);
            gm.tumblers[i].onRotation = new Vector3(-30f, 0f, 0f);
            // Each Clip call makes a separate clip object, so no two controls share one.
            gm.tumblers[i].clickSound = Clip("tumbler_click");
        }
        string[] holdButtons = { "Power_Plus", "Power_Minus", "Pressure_Plus", "Pressure_Minus" };
        for (int i = 0; i < holdButtons.Length; i++)
        {
            // The hold buttons continue the row at x 0.15, 0.3, 0.45 and 0.6.
            Control(holdButtons[i], desk, 0.15f + 0.15f * i).AddComponent<PhysicalButtonController>().clickSound = Clip("button_click");
        }
        GameObject emergency = Control("Emergency_Button", desk, -0.6f);
        // Of the desk controls, only the emergency button gets the tag "Button".
        emergency.tag = "Button";
        emergency.AddComponent<PhysicalButtonController>().clickSound = Clip("button_click");

        // The AZ-5 holder: the button and, above it, the glass that opens on its Z hinge.
        gm.baitButton = Make("AZ5", desk);
        // Control places the button at world (0, 0.8, 1) whatever its parent, which is the gap in
        // the row at x 0.
        Control("Bait_Button", gm.baitButton.transform, 0f).AddComponent<PhysicalButtonController>().clickSound = Clip("button_click");
        // The glass sits at world (0, 0.86, 1), 6 centimetres above the bait button, as a child of
        // the AZ5 holder.
        gm.az5GlassCover = Make("AZ5_Glass", gm.baitButton.transform, new Vector3(0f, 0.86f, 1f)).transform;

        Transform console = Make("Console", null, new Vector3(0f, 1.6f, 1.5f)).transform;
        // These texts and the oscilloscopes get no position, so Make leaves them at the world
        // origin, not at the console's (0, 1.6, 1.5).
        gm.powerCurrentText = Text("PowerCurrentText", console, "");
        gm.powerTargetText = Text("PowerTargetText", console, "");
        gm.pressureCurrentText = Text("PressureCurrentText", console, "");
        gm.pressureTargetText = Text("PressureTargetText", console, "");
        gm.statusText = Text("StatusText", console, "");
        // Power follows tumbler 1 on a scale up to 4500, and pressure follows tumbler 2 up to 120.
        Oscilloscope("Oscilloscope_Power", console, gm, 1, OscilloscopeScreen.DataType.Power, 4500f);
        Oscilloscope("Oscilloscope_Pressure", console, gm, 2, OscilloscopeScreen.DataType.Pressure, 120f);

        // Lights.
        gm.emergencyBeacon = Make("Beacon", null, new Vector3(0f, 2.8f, 1f)).AddComponent<RotatingBeacon>().GetComponent<Light>();
        // All six lights sit at (0, 2.8, 0). The console and main lights start on; the red pair
        // starts off, at intensity 2.
        gm.consoleLights = new[] { Light("ConsoleLight_1", true, 1.5f), Light("ConsoleLight_2", true, 1.5f) };
        gm.mainLights = new[] { Light("MainLight_1", true, 1f), Light("MainLight_2", true, 1f) };
        gm.redLights = new[] { Light("RedLight_1", false, 2f), Light("RedLight_2", false, 2f) };

        // Sound.
        gm.ambientSource = Audio("Audio_Ambient");
        // Every source comes from Audio, so none plays on its own when the scene starts.
        gm.syncSource = Audio("Audio_Sync");
        gm.sirenSource = Audio("Audio_Siren");
        gm.signalSource = Audio("Audio_Signal");
        gm.dispatcherSource = Audio("Audio_Dispatcher");
        gm.explosionSound = Audio("Audio_Explosion");
        gm.shutdownSource = Audio("Audio_Shutdown");
        gm.rumbleSource = Audio("Audio_Rumble");
        gm.dedicationChimeSource = Audio("Audio_DedicationChime");
        gm.creditsMusicSource = Audio("Audio_CreditsMusic");
        // The three events trigger at 35, 30 and 10, in that order, each with its own named clip.
        gm.dispatcherEvents = new[] { Dispatcher(35f, "dispatcher_35"), Dispatcher(30f, "dispatcher_30"), Dispatcher(10f, "dispatcher_10") };
        gm.explosionEffect = Make("ExplosionEffect", null, new Vector3(0f, 1f, 6f));

        // The player: body with bones, and the camera rig on a pivot outside the body, straight
        // above the body root.
        GameObject body = Make("Player");
        // The Animator writes the bones below the body back to their rest pose each frame, so any
        // turn a script gives Spine2 or Neck starts again from that pose.
        body.AddComponent<Animator>();
        Transform spine = Make("Spine2", body.transform, new Vector3(0f, 1f, 0f)).transform;
        Transform neck = Make("Neck", spine, new Vector3(0f, 1.4f, 0f)).transform;
        // The pivot is a root object, not a child of the body, so turning the body does not carry
        // the camera along.
        Transform pivot = Make("CameraPivot", null, new Vector3(0f, 1.2f, 0f)).transform;
        // The shake object and the rig start at the pivot's position. Because the rig is a child
        // of CameraShake, moving the shake object moves the rig too.
        gm.cameraShake = Make("CameraShake", pivot, pivot.position).AddComponent<CameraShake>();
        GameObject rig = Make("CinemachineCamera", gm.cameraShake.transform, pivot.position);
        CinemachineCamera vcam = rig.AddComponent<CinemachineCamera>();
        rig.AddComponent<CinemachinePanTilt>();
        var axes = rig.AddComponent<CinemachineInputAxisController>();
        // Positive Mouse X adds to pan and positive Mouse Y subtracts from tilt. A negative X
        // angle pitches up, so moving the mouse up looks up.
        axes.Controllers.Add(Axis("Look Orbit X", "Mouse X", 1f));
        axes.Controllers.Add(Axis("Look Orbit Y", "Mouse Y", -1f));
        rig.AddComponent<CameraZoom>();
        rig.AddComponent<ConditionalCameraLimits>();
        // The Main Camera is a separate root object tagged MainCamera. The Cinemachine step copies
        // the rig's pose and field of view onto it.
        GameObject mainCamera = Make("Main Camera", null, pivot.position);
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();

        var bodyTurn = body.AddComponent<BodyTurnCamera>();
        bodyTurn.cameraTransform = rig.transform;
        bodyTurn.characterRoot = body.transform;
        bodyTurn.cameraPivot = pivot;
        var twist = body.AddComponent<TorsoTwistFollow>();
        twist.cameraTransform = rig.transform;
        twist.bodyTurnCamera = bodyTurn;
        twist.spineBone = spine;
        twist.neckBone = neck;

        Transform hud = Canvas("HUD");
        var interact = body.AddComponent<PlayerInteract>();
        interact.gameManager = gm;
        interact.interactionPromptText = Text("InteractionPrompt", hud, "");

        gm.levelStarter = Make("LevelStarter").AddComponent<LevelStarter>();
        gm.levelStarter.playerCamera = rig.transform;
        gm.levelStarter.startingPoint = Make("StartPoint", null, pivot.position).transform;
        // The starting point takes the pivot's position and is pitched 5 degrees down about X.
        gm.levelStarter.startingPoint.rotation = Quaternion.Euler(5f, 0f, 0f);
        gm.levelStarter.fadeScreen = Image("LevelFade", hud, Color.black);

        // Lose screens.
        Transform lose = Canvas("LoseCanvas");
        gm.blackScreenFade = Image("LoseFade", lose, Color.black);
        // The lose fade is built and then switched off, so the scene starts with it inactive.
        gm.blackScreenFade.gameObject.SetActive(false);
        gm.loseScreenGroup = Group("LoseScreen", lose);
        gm.loseScreenText = Text("LoseText", gm.loseScreenGroup.transform, "");
        gm.loseButtonGroup = Group("LoseButtons", lose);

        // Credits.
        Transform credits = Canvas("CreditsCanvas");
        gm.creditsBlackScreen = Image("CreditsBlackScreen", credits, Color.black);
        gm.creditsTextGroup = Group("CreditsTextGroup", credits);
        gm.creditsText = Text("CreditsText", gm.creditsTextGroup.transform, "");
        gm.dedicationGroup = Group("DedicationGroup", credits);
        gm.dedicationPhotoImage = Image("DedicationPhoto", gm.dedicationGroup.transform, Color.white);
        gm.dedicationNamesText = Text("DedicationNames", gm.dedicationGroup.transform, "");
        gm.creditsButtonGroup = Group("CreditsButtons", credits);
        Button("CreditsRestartButton", gm.creditsButtonGroup.transform, gm.RestartFromCredits);
        // Wrapping the main-menu handler in a lambda lets it be wired as an Action even if it
        // returns a value.
        Button("CreditsMainMenuButton", gm.creditsButtonGroup.transform, () => gm.GoToMainMenuFromCredits());

        // The pause menu, on its own always-active object.
        Transform pauseCanvas = Canvas("PauseCanvas");
        pause.pauseMenuPanel = Make("PausePanel", pauseCanvas);
        Button("ResumeButton", pause.pauseMenuPanel.transform, pause.ResumeGame);
        Button("SettingsButton", pause.pauseMenuPanel.transform, pause.OpenSettings);
        Button("MainMenuButton", pause.pauseMenuPanel.transform, pause.LoadMainMenu);
        pause.settingsPanel = Make("SettingsPanel", pauseCanvas);
        Transform settings = pause.settingsPanel.transform;
        pause.volumeSlider = Slider("VolumeSlider", settings, 0f, 1f, 1f, pause.SetVolume);
        pause.resolutionDropdown = Dropdown("ResolutionDropdown", settings, pause.SetResolution);
        pause.fovSlider = Slider("FOVSlider", settings, 30f, 120f, 60f, pause.SetFOV);
        pause.sensitivitySlider = Slider("SensitivitySlider", settings, 0.1f, 3f, 1f, pause.SetSensitivity);
        Button("ResetButton", settings, pause.ResetSettingsToDefault);
        Button("BackButton", settings, pause.CloseSettings);
        pause.virtualCamera = vcam;
        pause.inputController = axes;
        pause.pauseMusic = Audio("Audio_PauseMusic");
    }

    /// <summary>
    /// The parent is set first and the position second, and transform.position is in world space.
    /// The given position is therefore never an offset from the parent, and leaving it out puts the
    /// object at the world origin.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, Vector3 position = default)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = position;
        return go;
    }

    static Transform Canvas(string name)
    {
        GameObject go = Make(name);
        go.AddComponent<Canvas>();
        return go.transform;
    }

    static CanvasGroup Group(string name, Transform parent)
    {
        return Make(name, parent).AddComponent<CanvasGroup>();
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        var label = Make(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    static Image Image(string name, Transform parent, Color color)
    {
        var image = Make(name, parent).AddComponent<Image>();
        image.color = color;
        return image;
    }

    static Button Button(string name, Transform parent, Action onClick)
    {
        var button = Make(name, parent).AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    static void HoverButton(string name, Transform parent, Action onClick)
    {
        var effect = Button(name, parent, onClick).gameObject.AddComponent<ButtonHoverEffect>();
        effect.hoverSound = Clip("hover");
        effect.clickSound = Clip("click");
    }

    static Slider Slider(string name, Transform parent, float min, float max, float value, Action<float> onChange)
    {
        var slider = Make(name, parent).AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        // The value is set before the listener is added, so building a slider does not call the
        // setter with its start value.
        slider.value = value;
        slider.onValueChanged.AddListener(onChange);
        return slider;
    }

    static TMP_Dropdown Dropdown(string name, Transform parent, Action<int> onChange)
    {
        var dropdown = Make(name, parent).AddComponent<TMP_Dropdown>();
        // The dropdown is built with no options; only its change listener is wired.
        dropdown.onValueChanged.AddListener(onChange);
        return dropdown;
    }

    static GameObject Control(string name, Transform desk, float x)
    {
        // Each control sits at world height 0.8 and depth 1 at its own x, whatever the desk's
        // position. Its 8-centimetre box collider is what Physics.Raycast can hit.
        GameObject control = Make(name, desk, new Vector3(x, 0.8f, 1f));
        control.AddComponent<BoxCollider>().size = new Vector3(0.08f, 0.08f, 0.08f);
        return control;
    }

    static void Oscilloscope(string name, Transform parent, GameManager gm, int tumblerId, OscilloscopeScreen.DataType data, float maxValue)
    {
        var screen = Make(name, parent).AddComponent<OscilloscopeScreen>();
        screen.gameManager = gm;
        screen.powerTumblerId = tumblerId;
        screen.dataTypeToDisplay = data;
        screen.maxValue = maxValue;
        // The LineRenderer is not added here, so OscilloscopeScreen must bring one. The white set
        // on the shared material is copied into the renderer's own material on its first read, so
        // it is the colour Host shows until that copy is changed.
        screen.GetComponent<LineRenderer>().sharedMaterial.SetColor("_BaseColor", Color.white);
    }

    static Light Light(string name, bool on, float intensity)
    {
        var light = Make(name, null, new Vector3(0f, 2.8f, 0f)).AddComponent<Light>();
        light.enabled = on;
        light.intensity = intensity;
        return light;
    }

    static AudioSource Audio(string name)
    {
        var source = Make(name).AddComponent<AudioSource>();
        // A new AudioSource has playOnAwake on, so each source made here turns it off.
        source.playOnAwake = false;
        return source;
    }

    static AudioClip Clip(string name)
    {
        // The clip is only a named object with no sound data.
        return new AudioClip { name = name };
    }

    static GameManager.DispatcherEvent Dispatcher(float time, string clip)
    {
        return new GameManager.DispatcherEvent { triggerTime = time, clip = Clip(clip) };
    }

    static CinemachineInputAxisController.Controller Axis(string name, string input, float gain)
    {
        return new CinemachineInputAxisController.Controller
        {
            Name = name,
            Input = new CinemachineInputAxisController.Reader { LegacyInput = input, LegacyGain = gain }
        };
    }
}
