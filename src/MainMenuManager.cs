/*
 * Runs the main menu: on Start it unlocks and shows the cursor, shows the main panel, and copies
 * saved volume, FOV, sensitivity and resolution from SettingsManager.Instance into the settings
 * controls. The public methods are handlers for UI buttons and controls. The setters forward
 * values to SettingsManager only when an instance exists. Panel switches and quitting wait briefly
 * in coroutines, and PlayGame fades a screen to opaque before loading "BriefingScene".
 * mainMenuPanel and settingsPanel must be assigned, since Start and the panel coroutines use them
 * without null checks.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class MainMenuManager : MonoBehaviour
{
    [Header("Панели")]
    public GameObject mainMenuPanel;
    public GameObject settingsPanel;

    [Header("Элементы настроек")]
    public Slider volumeSlider;
    public TMP_Dropdown resolutionDropdown;
    public Slider fovSlider;
    public Slider sensitivitySlider;

    [Header("Переход между сценами")]
    public Image fadeScreen;
    public float fadeDuration = 1.5f;

    private void Start()
    {
        // PauseMenuManager.ResumeGame locks and hides the cursor, and its LoadMainMenu does not
        // restore it, so the menu has to unlock and show it here.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        mainMenuPanel.SetActive(true);
        settingsPanel.SetActive(false);

        SettingsManager settings = SettingsManager.Instance;

        // Without a SettingsManager, every step below is skipped: the controls keep their
        // inspector values and AudioListener.volume is left unchanged.
        if (settings == null)
        {
            Debug.LogWarning("SettingsManager не найден на сцене. Добавь пустой GameObject с этим скриптом на первую сцену игры.");
            return;
        }

        // Звук
        float savedVolume = settings.GetVolume();
        // The volume is applied to the listener directly, so it takes effect even when no slider
        // is assigned.
        AudioListener.volume = savedVolume;
        if (volumeSlider != null)
        {
            // Assigning Slider.value fires its change event, so if that event is wired to
            // SetVolume, this line also sends the value back to SettingsManager.
            volumeSlider.value = savedVolume;
        }

        // FOV
        if (fovSlider != null)
        {
            fovSlider.value = settings.GetFOV();
        }

        // Чувствительность
        if (sensitivitySlider != null)
        {
            sensitivitySlider.value = settings.GetSensitivity();
        }

        // Разрешение
        if (resolutionDropdown != null)
        {
            // The options are rebuilt from the settings labels before the index is set, so the
            // index refers to the new list and not to options set in the inspector.
            resolutionDropdown.ClearOptions();
            resolutionDropdown.AddOptions(settings.GetResolutionLabels());

            int resolutionIndex = settings.GetResolutionIndex();
            resolutionDropdown.value = resolutionIndex;
            resolutionDropdown.RefreshShownValue();
            // The loaded index is passed back to SettingsManager after the dropdown displays it.
            settings.SetResolutionIndex(resolutionIndex);
        }
    }

    public void PlayGame()
    {
        StartCoroutine(PlayGameRoutine());
    }

    // Корутина для плавного затухания меню перед загрузкой
    private IEnumerator PlayGameRoutine()
    {
        // Unlike LevelStarter, this fade starts from the image's current alpha and goes up to 1.
        if (fadeScreen != null)
        {
            fadeScreen.gameObject.SetActive(true);
            fadeScreen.raycastTarget = true;

            Color startColor = fadeScreen.color;
            Color endColor = new Color(startColor.r, startColor.g, startColor.b, 1f); // Полная непрозрачность
            float timer = 0f;

            // The loop uses scaled Time.deltaTime, and the scene loads only after it ends. With
            // fadeDuration at 0 or less the scene loads on the first step.
            while (timer < fadeDuration)
            {
                timer += Time.deltaTime;
                fadeScreen.color = Color.Lerp(startColor, endColor, timer / fadeDuration);
                yield return null;
            }
        }
        else
        {
            // Without a fade image, a short delay in scaled time stands in for the fade.
            yield return new WaitForSeconds(0.3f); // Фолбэк, если экран не назначен
        }

        // The scene is loaded by name, so a scene called "BriefingScene" must be in the build.
        SceneManager.LoadScene("BriefingScene");
    }

    // Открытие настроек с задержкой 0.15с для красоты кнопок
    public void OpenSettings()
    {
        StartCoroutine(OpenSettingsRoutine());
    }

    private IEnumerator OpenSettingsRoutine()
    {
        // WaitForSeconds counts scaled time, so these delays would never end while Time.timeScale
        // is 0.
        yield return new WaitForSeconds(0.15f);
        mainMenuPanel.SetActive(false);
        settingsPanel.SetActive(true);
    }

    public void SetFOV(float fov)
    {
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.SetFOV(fov);
        }
    }

    public void SetSensitivity(float sensitivity)
    {
        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.SetSensitivity(sensitivity);
        }
    }

    public void QuitGame()
    {
        // Даем 0.3 секунды прочитать наведение мыши, и закрываем игру
        StartCoroutine(QuitGameRoutine());
    }

    private IEnumerator QuitGameRoutine()
    {
        yield return new WaitForSeconds(0.3f);
        Debug.Log("Выход из игры...");
        Application.Quit();
    }

    public void CloseSettings()
    {
        // Даем 0.15 секунды прочитать наведение мыши
        StartCoroutine(CloseSettingsRoutine());
    }

    private IEnumerator CloseSettingsRoutine()
    {
        yield return new WaitForSeconds(0.15f);
        settingsPanel.SetActive(false);
        mainMenuPanel.SetActive(true);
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

    public void ResetSettingsToDefault()
    {
        SettingsManager settings = SettingsManager.Instance;
        // Without a SettingsManager, reset does nothing and the controls keep their current
        // values.
        if (settings == null) return;

        settings.ResetToDefaults();

        if (volumeSlider != null)
        {
            volumeSlider.value = settings.GetVolume();
        }

        if (fovSlider != null)
        {
            fovSlider.value = settings.GetFOV();
        }

        if (sensitivitySlider != null)
        {
            sensitivitySlider.value = settings.GetSensitivity();
        }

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
