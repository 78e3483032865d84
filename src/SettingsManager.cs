using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Глобальный менеджер игровых настроек (PlayerPrefs):
/// громкость, поле зрения, чувствительность мыши, разрешение экрана.
/// Методы SetVolume и т.д. вызываются элементами меню настроек.
/// </summary>
public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// Вариант разрешения экрана, задаётся в инспекторе.
    /// </summary>
    [System.Serializable]
    public class ResolutionOption
    {
        public string label = "Full HD (1920x1080)";
        public int width = 1920;
        public int height = 1080;
    }

    [Header("Настройки ПО УМОЛЧАНИЮ (только для первого запуска)")]
    [Range(0f, 1f)]
    public float defaultVolume = 1.0f;
    [Range(30f, 120f)]
    public float defaultFOV = 60f;
    [Range(0.1f, 3f)]
    public float defaultSensitivity = 1.0f;
    [Tooltip("Используется, только если 'Авто-подбор разрешения' выключен ниже.")]
    public int defaultResolutionIndex = 0;

    [Header("Разрешение экрана")]
    [Tooltip("Если включено — проверяет, подходит ли монитору игрока хотя бы один пункт из списка ниже по соотношению сторон. Если да — он и станет разрешением по умолчанию. Если нет (например, ultrawide-монитор 21:9, а в списке только Full HD/2K 16:9) — родное разрешение игрока добавляется в список отдельным пунктом \"Родное (WxH)\", чтобы игра не запускалась с чёрными полосами по бокам. Если выключено — всегда используется Default Resolution Index.")]
    public bool autoDetectResolutions = true;
    [Header("Доступные варианты разрешения (редактируется тут, не в коде)")]
    public List<ResolutionOption> resolutionOptions = new List<ResolutionOption>
    {
        new ResolutionOption { label = "Full HD (1920x1080)", width = 1920, height = 1080 },
        new ResolutionOption { label = "2K (2560x1440)", width = 2560, height = 1440 }
    };

    // Варианты для этого устройства: нативное разрешение монитора и строки resolutionOptions.
    // Заполняется в Awake.
    private List<ResolutionOption> activeOptions;
    /// <summary>
    /// Always 0, because the native entry is added first.
    /// </summary>
    private int nativeResolutionIndex;

    // Ключи PlayerPrefs
    private const string KEY_VOLUME = "GameVolume";
    private const string KEY_FOV = "GameFOV";
    private const string KEY_SENSITIVITY = "MouseSensitivity";
    /// <summary>
    /// The stored value is an index into activeOptions. Reordering or removing resolutionOptions
    /// rows changes which resolution a saved index selects.
    /// </summary>
    private const string KEY_RESOLUTION = "GameResolution_v2";
    private const string KEY_INITIALIZED = "SettingsInitialized";

    /// <summary>
    /// Единственный экземпляр менеджера.
    /// </summary>
    public static SettingsManager Instance { get; private set; }

    /// <summary>
    /// Создаёт менеджер до загрузки первой сцены: из префаба Resources/SettingsManager,
    /// а если его нет — запасной объект с дефолтами из кода.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap()
    {
        // If an instance already exists, nothing is created.
        if (Instance != null) return;

        SettingsManager prefab = Resources.Load<SettingsManager>("SettingsManager");
        if (prefab != null)
        {
            // The prefab copy's own Awake sets Instance.
            Instantiate(prefab);
            return;
        }

        Debug.LogWarning("SettingsManager: префаб 'Resources/SettingsManager' не найден. " +
                         "Создаю запасной объект с дефолтами из кода. Чтобы задавать дефолты из инспектора, " +
                         "создай префаб — см. комментарий над классом SettingsManager.");
        new GameObject("SettingsManager (auto)").AddComponent<SettingsManager>();
    }

    void Awake()
    {
        // A second copy, for example one placed in a scene, destroys itself, so the first instance
        // and its options survive scene loads.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // Must run before ApplySavedResolution, which indexes into activeOptions.
        BuildResolutionOptions();

        // Первый запуск: сохраняем дефолты из инспектора в PlayerPrefs один раз —
        // после этого правки в инспекторе больше не влияют, пока не нажата кнопка сброса.
        EnsureFirstRunDefaults();

        ApplySavedResolution();

    }

    /// <summary>
    /// Собирает набор вариантов для этого устройства: первым идёт нативное разрешение
    /// монитора, за ним строки resolutionOptions из инспектора.
    /// </summary>
    private void BuildResolutionOptions()
    {
        // Read once in Awake, so a monitor or mode change later in the session is not reflected in
        // the native entry.
        int nativeW = Screen.currentResolution.width;
        int nativeH = Screen.currentResolution.height;

        activeOptions = new List<ResolutionOption>
        {
            // Пункт «По умолчанию» — нативное разрешение монитора.
            new ResolutionOption
            {
                label = string.Format("По умолчанию ({0}x{1})", nativeW, nativeH),
                width = nativeW,
                height = nativeH
            }
        };

        // Строки из инспектора добавляются как есть.
        if (resolutionOptions != null)
        {
            foreach (ResolutionOption option in resolutionOptions)
            {
                // Null rows are skipped, so an entry's index can differ from its row in the
                // inspector list.
                if (option == null)
                {
                    continue;
                }
                // Copied so that later edits to the inspector list do not change the active
                // options.
                activeOptions.Add(new ResolutionOption
                {
                    label = option.label,
                    width = option.width,
                    height = option.height
                });
            }
        }

        nativeResolutionIndex = 0;
    }

    /// <summary>
    /// Возвращает индекс первого варианта из активного набора, подходящего по соотношению
    /// сторон (с допуском 0.02), или -1 если ни один вариант не подошёл.
    /// </summary>
    private int FindMatchingAspectIndex(int width, int height)
    {
        // For example, 1920/1080 and 2560/1440 both give about 1.778 and match each other, while
        // 3440/1440 gives about 2.389 and does not.
        float targetRatio = (float)width / height;
        for (int i = 0; i < activeOptions.Count; i++)
        {
            float optionRatio = (float)activeOptions[i].width / activeOptions[i].height;
            if (Mathf.Abs(optionRatio - targetRatio) < 0.02f)
            {
                return i;
            }
        }
        return -1;
    }

    private void EnsureFirstRunDefaults()
    {
        bool changed = false;
        // Volume, FOV and sensitivity are written only on the first run. Later inspector changes
        // reach players only through ResetToDefaults.
        if (!PlayerPrefs.HasKey(KEY_INITIALIZED))
        {
            PlayerPrefs.SetFloat(KEY_VOLUME, defaultVolume);
            PlayerPrefs.SetFloat(KEY_FOV, defaultFOV);
            PlayerPrefs.SetFloat(KEY_SENSITIVITY, defaultSensitivity);
            PlayerPrefs.SetInt(KEY_INITIALIZED, 1);
            changed = true;
        }

        // Ключ разрешения проверяется отдельно от KEY_INITIALIZED — чтобы игрок, у которого
        // настройки уже сохранены без разрешения, тоже получил значение по умолчанию
        // (= «По умолчанию», нативное разрешение монитора).
        if (!PlayerPrefs.HasKey(KEY_RESOLUTION))
        {
            // Index 0 is always the native entry built in BuildResolutionOptions.
            PlayerPrefs.SetInt(KEY_RESOLUTION, nativeResolutionIndex);
            changed = true;
        }

        if (changed)
        {
            PlayerPrefs.Save();
        }
    }

    public float GetVolume() => PlayerPrefs.GetFloat(KEY_VOLUME, defaultVolume);
    public float GetFOV() => PlayerPrefs.GetFloat(KEY_FOV, defaultFOV);
    public float GetSensitivity() => PlayerPrefs.GetFloat(KEY_SENSITIVITY, defaultSensitivity);
    /// <summary>
    /// The fallback applies only while the key is missing; after Awake, EnsureFirstRunDefaults has
    /// written it.
    /// </summary>
    public int GetResolutionIndex() => PlayerPrefs.GetInt(KEY_RESOLUTION, nativeResolutionIndex);

    /// <summary>
    /// Подписи доступных вариантов разрешения для выпадающего списка.
    /// </summary>
    public List<string> GetResolutionLabels()
    {
        List<string> labels = new List<string>();
        foreach (ResolutionOption opt in activeOptions)
        {
            labels.Add(opt.label);
        }
        return labels;
    }

    private void ApplySavedResolution()
    {
        if (activeOptions == null || activeOptions.Count == 0)
        {
            return;
        }

        // The clamp covers a saved index beyond the current list. For example, a saved 3 with
        // three options becomes 2.
        int index = Mathf.Clamp(GetResolutionIndex(), 0, activeOptions.Count - 1);
        ResolutionOption target = activeOptions[index];
        // Always borderless full-screen window, whatever mode was active before.
        Screen.SetResolution(target.width, target.height, FullScreenMode.FullScreenWindow);
    }

    // Колбэки элементов меню настроек — сохраняют в PlayerPrefs,
    // чтобы значение переживало перезапуск игры.

    public void SetVolume(float volume)
    {
        // Volume is applied immediately here, while FOV and sensitivity are only stored and take
        // effect where their getters are read.
        AudioListener.volume = volume;
        PlayerPrefs.SetFloat(KEY_VOLUME, volume);
        PlayerPrefs.Save();
    }

    public void SetFOV(float fov)
    {
        // Здесь только сохраняется значение.
        PlayerPrefs.SetFloat(KEY_FOV, fov);
        PlayerPrefs.Save();
    }

    public void SetSensitivity(float sensitivity)
    {
        PlayerPrefs.SetFloat(KEY_SENSITIVITY, sensitivity);
        PlayerPrefs.Save();
    }

    public void SetResolutionIndex(int index)
    {
        // An out-of-range index is ignored: nothing is saved or applied.
        if (index < 0 || index >= activeOptions.Count) return;

        PlayerPrefs.SetInt(KEY_RESOLUTION, index);
        PlayerPrefs.Save();

        // Немедленное применение, не требующее перезагрузки.
        ResolutionOption target = activeOptions[index];
        Screen.SetResolution(target.width, target.height, FullScreenMode.FullScreenWindow);
    }

    /// <summary>
    /// Полный сброс всех настроек к значениям из инспектора (вызывается кнопкой в меню).
    /// </summary>
    public void ResetToDefaults()
    {
        PlayerPrefs.SetFloat(KEY_VOLUME, defaultVolume);
        PlayerPrefs.SetFloat(KEY_FOV, defaultFOV);
        PlayerPrefs.SetFloat(KEY_SENSITIVITY, defaultSensitivity);
        // Index 0 resets to the native monitor entry.
        PlayerPrefs.SetInt(KEY_RESOLUTION, nativeResolutionIndex);
        PlayerPrefs.Save();

        // Only the resolution is re-applied here; the other values take effect where they are
        // read.
        ApplySavedResolution();
    }
}
