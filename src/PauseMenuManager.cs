/*
 * Pauses and resumes gameplay on Escape, and keeps the pause and settings panels drawn above other
 * canvases. Pausing sets Time.timeScale to 0, pauses the AudioListener and plays pause music that
 * ignores that pause; resuming undoes these and locks the cursor. Start copies saved settings into
 * the UI and applies FOV to the Cinemachine lens. It also applies sensitivity to input gains,
 * scaled from base gains read in Start. The static isPaused is the shared pause flag, and
 * GameManager.canPause decides whether pausing is allowed. Escape has a set order: it closes
 * settings first, then resumes, and pauses only if neither applies.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Unity.Cinemachine;

public class PauseMenuManager : MonoBehaviour
{
    [Header("Панели")]
    public GameObject pauseMenuPanel;
    public GameObject settingsPanel;

    [Header("Элементы настроек")]
    public Slider volumeSlider;
    public TMP_Dropdown resolutionDropdown;
    public Slider fovSlider;
    public Slider sensitivitySlider;

    [Header("Ссылки на Cinemachine")]
    public CinemachineCamera virtualCamera;
    public CinemachineInputAxisController inputController;

    [Header("Отрисовка поверх финальных экранов")]
    [Tooltip("Sorting Order, который временный Canvas меню паузы получит поверх титров/финальных экранов.")]
    public int pauseSortingOrder = 32000;

    [Header("Звук паузы")]
    public AudioSource pauseMusic;

    /// <summary>
    /// The flag is static, so other scripts can read it and it outlives a scene load; Awake and
    /// LoadMainMenu reset it.
    /// </summary>
    public static bool isPaused;

    /// <summary>
    /// These base gains are read from the input controllers in Start; SetSensitivity multiplies
    /// them, so repeated calls do not compound.
    /// </summary>
    private float basePanGain = 1f;
    private float baseTiltGain = 1f;

    private void Awake()
    {
        // Сбрасываем в Awake, чтобы генератор точно стартовал
        isPaused = false;
        // Time.timeScale and AudioListener.pause are global and carry over between scenes, so a
        // scene left while paused would otherwise start frozen and silent.
        Time.timeScale = 1f;
        AudioListener.pause = false;
    }

    private void Start()
    {
        // Панели выключаем
        if (pauseMenuPanel != null)
        {
            pauseMenuPanel.SetActive(false);
        }

        if (settingsPanel != null)
        {
            settingsPanel.SetActive(false);
        }

        // Защита: скрипт не должен быть ВНУТРИ pauseMenuPanel.
        // Иначе при SetActive(false) Update() больше не будет выполняться.
        if (pauseMenuPanel != null)
        {
            if (gameObject == pauseMenuPanel || transform.IsChildOf(pauseMenuPanel.transform))
            {
                Debug.LogError("[PAUSE] PauseMenuManager находится внутри pauseMenuPanel. Когда панель выключается, Update() тоже перестаёт работать. Перенеси PauseMenuManager на отдельный всегда активный GameObject.");
            }
        }

        // Запоминаем базовые множители мыши
        if (inputController != null && inputController.Controllers.Count >= 2)
        {
            basePanGain = inputController.Controllers[0].Input.LegacyGain;
            baseTiltGain = inputController.Controllers[1].Input.LegacyGain;

            if (basePanGain == 0f) basePanGain = 1f;
            if (baseTiltGain == 0f) baseTiltGain = 1f;
        }

        SettingsManager settings = SettingsManager.Instance;

        if (settings == null)
        {
            Debug.LogWarning("SettingsManager не найден на сцене. Настройки UI не синхронизированы, но пауза продолжит работать.");
        }
        else
        {
            // Звук
            float savedVolume = settings.GetVolume();
            AudioListener.volume = savedVolume;

            if (volumeSlider != null)
            {
                volumeSlider.value = savedVolume;
            }

            if (resolutionDropdown != null)
            {
                resolutionDropdown.ClearOptions();
                resolutionDropdown.AddOptions(settings.GetResolutionLabels());

                int resolutionIndex = settings.GetResolutionIndex();
                resolutionDropdown.value = resolutionIndex;
                resolutionDropdown.RefreshShownValue();
                settings.SetResolutionIndex(resolutionIndex);
            }

            float savedFOV = settings.GetFOV();

            if (fovSlider != null)
            {
                fovSlider.value = savedFOV;
            }

            // Calling SetFOV also writes the value back to SettingsManager and sets it on the
            // virtual camera's lens.
            SetFOV(savedFOV);

            float savedSensitivity = settings.GetSensitivity();

            if (sensitivitySlider != null)
            {
                sensitivitySlider.value = savedSensitivity;
            }

            // This applies the saved multiplier to the base gains just captured, for example base
            // 2 × 1.5 = 3.
            SetSensitivity(savedSensitivity);
        }

        if (pauseMusic != null)
        {
            // With ignoreListenerPause set, this source keeps playing while PauseGame has
            // AudioListener.pause on.
            pauseMusic.ignoreListenerPause = true;
        }
    }

    private void Update()
    {
        // Update still runs when Time.timeScale is 0, so Escape is read both while paused and
        // while unpaused.
        if (!Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }

        Debug.Log(
            $"[PAUSE] ESC | canPause={GameManager.canPause} | isPaused={isPaused} | " +
            $"pausePanel=" + (pauseMenuPanel != null ? pauseMenuPanel.activeInHierarchy.ToString() : "NULL")
        );

        // Если открыты настройки, Esc возвращает в pause menu
        if (settingsPanel != null && settingsPanel.activeSelf)
        {
            CloseSettings();
            return;
        }

        if (isPaused)
        {
            ResumeGame();
            return;
        }

        if (!GameManager.canPause)
        {
            Debug.LogWarning("[PAUSE] Нажатие ESC получено, но GameManager.canPause == false.");
            return;
        }

        PauseGame();
    }

    public void PauseGame()
    {
        // The check is repeated here because PauseGame is public and can be called from outside
        // Update.
        if (!GameManager.canPause)
        {
            return;
        }

        if (pauseMenuPanel == null)
        {
            Debug.LogError("[PAUSE] pauseMenuPanel не назначен в Inspector.");
            return;
        }

        // The panel is raised and made interactive before time stops, so its buttons can take
        // clicks at once.
        ShowPanelAboveEverything(pauseMenuPanel);

        if (settingsPanel != null)
        {
            settingsPanel.SetActive(false);
        }

        isPaused = true;
        // Scaled Time.deltaTime becomes 0, so movement based on it and WaitForSeconds delays stop
        // until ResumeGame sets the scale back.
        Time.timeScale = 0f;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        AudioListener.pause = true;

        if (pauseMusic != null)
        {
            pauseMusic.Play();
        }

        Debug.Log("[PAUSE] Пауза открыта.");
    }

    public void ResumeGame()
    {
        if (pauseMenuPanel != null)
        {
            pauseMenuPanel.SetActive(false);
        }

        if (settingsPanel != null)
        {
            settingsPanel.SetActive(false);
        }

        Time.timeScale = 1f;
        isPaused = false;

        // Resuming always locks and hides the cursor.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        AudioListener.pause = false;

        if (pauseMusic != null)
        {
            pauseMusic.Stop();
        }

        Debug.Log("[PAUSE] Пауза закрыта.");
    }

    /// <summary>
    /// Makes a panel visible and clickable on top: it activates the panel, moves it to last sibling
    /// and gives it a Canvas with override sorting. A nested Canvas only gets clicks with its own
    /// GraphicRaycaster, so one is added. A CanvasGroup is set to full alpha, interactive and
    /// blocking raycasts, so an earlier fade or block cannot keep the panel hidden or unclickable.
    /// Components added here remain on the panel, so later calls reuse them.
    /// </summary>
    private void ShowPanelAboveEverything(GameObject panel)
    {
        if (panel == null)
        {
            return;
        }

        panel.SetActive(true);

        // На случай, если этот обычный Canvas менеджер меню паузы оказался ниже временной EndScene/CreditsScene overlay.
        panel.transform.SetAsLastSibling();

        Canvas canvas = panel.GetComponent<Canvas>();

        if (canvas == null)
        {
            canvas = panel.AddComponent<Canvas>();
        }

        canvas.overrideSorting = true;
        canvas.sortingOrder = pauseSortingOrder;

        if (panel.GetComponent<GraphicRaycaster>() == null)
        {
            panel.AddComponent<GraphicRaycaster>();
        }

        CanvasGroup group = panel.GetComponent<CanvasGroup>();

        if (group == null)
        {
            group = panel.AddComponent<CanvasGroup>();
        }

        group.alpha = 1f;
        group.interactable = true;
        group.blocksRaycasts = true;
    }

    public void LoadMainMenu()
    {
        // Time and listener pause are reset before loading, because both are global and would
        // otherwise carry into the menu scene.
        Time.timeScale = 1f;
        isPaused = false;

        AudioListener.pause = false;
        SceneManager.LoadScene("MainMenu");
    }

    public void OpenSettings()
    {
        if (pauseMenuPanel != null)
        {
            pauseMenuPanel.SetActive(false);
        }

        // The settings panel gets the same canvas treatment as the pause panel, so it also draws
        // on top.
        ShowPanelAboveEverything(settingsPanel);
    }

    public void CloseSettings()
    {
        if (settingsPanel != null)
        {
            settingsPanel.SetActive(false);
        }

        ShowPanelAboveEverything(pauseMenuPanel);
    }

    public void SetVolume(float volume)
    {
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.SetVolume(volume);
        }
    }

    public void SetResolution(int resolutionIndex)
    {
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.SetResolutionIndex(resolutionIndex);
        }
    }

    public void SetFOV(float fov)
    {
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.SetFOV(fov);
        }

        if (virtualCamera != null)
        {
            // The lens is read, changed and assigned back as a whole, because LensSettings is a
            // struct and its field cannot be set through the property.
            LensSettings lens = virtualCamera.Lens;
            lens.FieldOfView = fov;
            virtualCamera.Lens = lens;
        }
    }

    public void SetSensitivity(float sensitivityMultiplier)
    {
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.SetSensitivity(sensitivityMultiplier);
        }

        if (inputController != null)
        {
            foreach (var controller in inputController.Controllers)
            {
                var reader = controller.Input;

                // A name containing "X" or "Pan" is treated as pan even if it also contains "Y";
                // controllers whose names match neither keep their gain, but are still written
                // back.
                if (controller.Name.Contains("X") || controller.Name.Contains("Pan"))
                {
                    reader.LegacyGain = basePanGain * sensitivityMultiplier;
                }
                else if (controller.Name.Contains("Y") || controller.Name.Contains("Tilt"))
                {
                    reader.LegacyGain = baseTiltGain * sensitivityMultiplier;
                }

                // The reader is assigned back to the controller, so the changed gain applies even
                // when Input returns a copy.
                controller.Input = reader;
            }
        }
    }

    public void ResetSettingsToDefault()
    {
        SettingsManager settings = SettingsManager.Instance;
        if (settings == null) return;

        // After reset, each setting is re-applied through SetFOV and SetSensitivity, so the camera
        // and gains change along with the controls.
        settings.ResetToDefaults();

        if (volumeSlider != null)
        {
            volumeSlider.value = settings.GetVolume();
        }

        if (fovSlider != null)
        {
            fovSlider.value = settings.GetFOV();
        }

        SetFOV(settings.GetFOV());

        if (sensitivitySlider != null)
        {
            sensitivitySlider.value = settings.GetSensitivity();
        }

        SetSensitivity(settings.GetSensitivity());

        if (resolutionDropdown != null)
        {
            // The dropdown's options are not rebuilt here, so the default index must fit the list
            // built in Start.
            resolutionDropdown.value = settings.GetResolutionIndex();
            resolutionDropdown.RefreshShownValue();
            settings.SetResolutionIndex(settings.GetResolutionIndex());
        }
    }
}
