/*
 * Runs a reactor-console game as a phase state machine. The tumblers must be switched on in order
 * 1-2-3. Then power and pressure must be held inside their tolerances for stabilizationTime, which
 * starts a timed emergency countdown. Update passes each frame to the logic of the current phase,
 * while the public entry points (PressTumbler, the four power/pressure adjusters, EmergencyClick,
 * BaitButtonClick) branch on the same currentPhase. Letting the countdown reach zero wins and
 * plays an epilogue and credits; pressing the AZ-5 bait button, or intervening at
 * tumblerWarningCutoffTime or below, runs a fake-relief sequence, an explosion and a lose screen.
 * Coroutines drive every timed light, audio and UI change, and RestartGame returns phase, values,
 * flags, lights and UI to the idle tumbler state.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Public static so other scripts can read it; only LoseGame sets it false, and Start, WinGame,
    /// the credits paths and RestartGame set it back to true.
    /// </summary>
    public static bool canPause = true;
    /// <summary>
    /// True only between the start and the end of ShowCreditsSequence; HideCreditsUI and
    /// GoToMainMenuFromCredits also clear it.
    /// </summary>
    public static bool isCreditsPlaying = false;
    /// <summary>
    /// Seconds the system has been held inside tolerance in Phase 2; it grows at real time while
    /// stabilized, drains at 1.5x while not, and returns to zero on a Phase 2 tumbler press or a
    /// restart.
    /// </summary>
    private float currentStabTimer = 0f;
    /// <summary>
    /// Update only runs per-frame logic for Phase2_Power, Phase3_Emergency and Lose; the Phase 4
    /// values are entered by EmergencyClick (manual intervention, Meltdown) and BaitButtonClick
    /// (AZ-5, Silence), and during them only coroutines act.
    /// </summary>
    private enum GamePhase
    {
        Phase1_Tumblers,
        Phase2_Power,
        Phase3_Emergency,
        Phase4_Meltdown,
        Phase4_Silence,
        Win,
        Lose
    }

    /// <summary>
    /// currentTumblerProgress holds the 1-based id of the next tumbler that must be switched on;
    /// once it passes 3, Phase 2 starts, so only ids 1 to 3 advance it.
    /// </summary>
    [Header("Настройки Фазы 1 (Тумблеры)")]
    private int currentTumblerProgress = 1; // 1, 2 или 3

    /// <summary>
    /// The starting power and pressure values are cached by Start for resets, but StartPhase2
    /// overwrites them at random below target. The green zone is the target plus or minus the
    /// tolerance, inclusive: with defaults, power 3000 to 3400 and pressure 58 to 82.
    /// </summary>
    [Header("Настройки Фазы 2 (Мини-игра: Баланс)")]
    public float currentPower = 1500f;
    public float targetPower = 3200f;
    public float powerTolerance = 200f;
    public float powerChangeSpeed = 400f;
    /// <summary>
    /// Highest rate, in MW per second, at which a pressure error can pull power in Phase 2.
    /// </summary>
    public float maxPowerDriftPerSecond = 250f;
    /// <summary>
    /// A pressure error smaller than this, in atm, exerts no pull on power.
    /// </summary>
    public float pressureDeadzone = 4f;
    public float currentPressure = 40f;
    public float targetPressure = 70f;
    public float pressureTolerance = 12f;
    public float pressureChangeSpeed = 10f;
    
    // ВОЛНА ДАВЛЕНИЯ
    public float pressureWaveAmplitude = 5f;
    /// <summary>
    /// Feeds Mathf.Sin(Time.time * frequency), so with 0.8 one wave period lasts about 7.85 s, and
    /// the amplitude is a rate: pressure changes by at most 5 atm per second from the wave.
    /// </summary>
    public float pressureWaveFrequency = 0.8f;

    // Обратная связь дрейфа стрелок
    public float maxPressureDriftPerSecond = 6f;
    /// <summary>
    /// A power error smaller than this, in MW, exerts no pull on pressure.
    /// </summary>
    public float powerDeadzone = 100f;

    /// <summary>
    /// Also the divisor for the sync sound volume, so that sound reaches full volume exactly when
    /// the hold completes.
    /// </summary>
    [Header("Настройки Стабилизации")]
    public float stabilizationTime = 3f;

    [Header("Настройки Фазы 3 (Авария)")]
    public float emergencyTimer = 40f;
    [Tooltip("Угол по Z (локальные градусы), при котором стекло полностью откинуто")]
    public float az5GlassOpenAngleZ = -90f;
    [Tooltip("Сколько секунд длится откидывание стекла")]
    public float az5GlassOpenDuration = 1f;
    [Tooltip("Сколько секунд занимает быстрое захлопывание крышки АЗ-5 после ручного вмешательства на последних 10 секундах")]
    public float az5GlassEmergencyCloseDuration = 0.25f;

    [Header("Фаза 3: Тексты-провокации (Блок А)")]
    [TextArea] public string blockA1Text = "АВАРИЙНЫЙ СИГНАЛ.\nПРОВЕРЬТЕ ПОКАЗАНИЯ ПРИБОРОВ";
    [TextArea] public string blockA2Text = "ПОКАЗАТЕЛИ НЕСТАБИЛЬНЫ";
    /// <summary>
    /// Written into the status text on every frame while the timer is at or below 9 s and above 6
    /// s.
    /// </summary>
    [TextArea] public string baitPromptText = "АЗ-5: ГОТОВНОСТЬ\nОЖИДАНИЕ КОМАНДЫ";

    [Header("Фаза 3: предупреждение при нажатии тумблеров")]
    [Tooltip("Пока на таймере БОЛЬШЕ этого значения, ручное вмешательство не приводит к взрыву, а показывает предупреждение. При 10 сек и ниже вмешательство становится необратимым.")]
    public float tumblerWarningCutoffTime = 10f;
    [Tooltip("Сколько секунд показывать предупреждение о ручном вмешательстве")]
    public float tumblerWarningDuration = 2f;
    [TextArea] public string tumblerWarningText = "РУЧНОЕ ВМЕШАТЕЛЬСТВО ОТКЛОНЕНО!";

    [Header("Настройки Взрыва (После СВЯЗЬ ПОТЕРЯНА)")]
    [Tooltip("Задержка в секундах перед взрывом после потери связи")]
    public float explosionDelay = 2.5f;
    [Tooltip("Время в секундах, за которое волна взрыва визуально доходит до игрока")]
    public float timeToReachPlayer = 1.2f;

    [Header("UI (Экраны на пульте)")]
    public TMP_Text powerCurrentText;
    public TMP_Text powerTargetText;
    public TMP_Text pressureCurrentText;
    public TMP_Text pressureTargetText;
    public TMP_Text statusText;
    /// <summary>
    /// All colliders under this object, inactive ones included, are switched on or off by
    /// SetAz5InteractionEnabled to allow or block pressing the button.
    /// </summary>
    public GameObject baitButton;

    [Header("АЗ-5: Стеклянная крышка кнопки")]
    [Tooltip("Transform стекла, закрывающего кнопку АЗ-5. Откидывается на петле поворотом по оси Z")]
    public Transform az5GlassCover;

    [Tooltip("Угол по Z (локальные градусы), при котором стекло закрыто")]
    public float az5GlassClosedAngleZ = 0f;

    [Tooltip("Текущий угол поворота стекла по Z — видно в инспекторе во время игры")]
    public float az5GlassCurrentAngleZ = 0f;
    /// <summary>
    /// Handle of the single running glass animation; every starter stops the previous one first so
    /// two lerps never write the same transform, and each glass coroutine clears it when it
    /// finishes.
    /// </summary>
    private Coroutine az5GlassCoroutine;

    [Header("Свет и камера")]
    public Light emergencyBeacon;
    public Light[] consoleLights;
    public CameraShake cameraShake;
    /// <summary>
    /// Fraction of each console light's cached base intensity applied at 10 s; 0.4 turns an
    /// intensity of 2 into 0.8.
    /// </summary>
    [Range(0f, 1f)] public float consoleDimIntensity = 0.4f;

    [Header("Аварийный свет (отсчёт)")]
    [Tooltip("Основной свет помещения — гаснет на время отсчёта")]
    public Light[] mainLights;
    [Tooltip("Красный аварийный свет — включается и крутится на время отсчёта")]
    public Light[] redLights;
    [Tooltip("Скорость вращения красного света, градусов в секунду")]
    public float redLightRotationSpeed = 120f;

    [Header("АЗ-5: включение белого света")]
    [Tooltip("Пауза в секундах перед включением белого света после нажатия АЗ-5")]
    public float az5WhiteLightDelay = 1f;
    [Tooltip("Сколько секунд белый свет мигает перед тем, как остаться включённым")]
    public float az5WhiteLightFlickerDuration = 0.5f;

    [Header("Звуки: Фаза 2 и Фоновые")]
    [Tooltip("Постоянный гул реактора. Работает всегда, кроме момента синхронизации и глушения.")]
    public AudioSource ambientSource;
    [Tooltip("Звук, который играет, пока система удерживается в норме (синхронизация).")]
    public AudioSource syncSource;

    [Header("Звуки: Фаза 3 (Авария)")]
    [Tooltip("Вой сирены АЗ-5 — теперь звучит всю Фазу 3")]
    public AudioSource sirenSource;
    [Tooltip("Резкий сигнал/писк, включающийся на 10 секундах (вместе с красной кнопкой)")]
    public AudioSource signalSource;
    [Tooltip("Голос диспетчера по громкой связи")]
    public AudioSource dispatcherSource;

    /// <summary>
    /// One timed voice line; Phase3Logic fires it once on the first frame when emergencyTimer is at
    /// or below triggerTime.
    /// </summary>
    [System.Serializable]
    public class DispatcherEvent
    {
        [Tooltip("Время до сброса (emergencyTimer), когда сработает реплика")]
        public float triggerTime;
        public AudioClip clip;

        /// <summary>
        /// Set when the line fires so it plays once per Phase 3 run; ResetPhase3State clears it.
        /// </summary>
        [HideInInspector] public bool triggered;
    }

    [Tooltip("Настрой любые реплики диспетчера по времени. Например: 35, 30, 10 секунд.")]
    public DispatcherEvent[] dispatcherEvents;
    [Tooltip("Звук взрыва")]
    public AudioSource explosionSound;
    [Tooltip("Объект с эффектом взрыва (Particle System, вспышка света и т.д.)")]
    public GameObject explosionEffect;

    [Header("Звуки: Фаза 4")]
    [Tooltip("Звук глушения реактора (когда нажата кнопка АЗ-5)")]
    public AudioSource shutdownSource;
    [Header("Звуки: Фаза 4 (Фальшивое спасение)")]
    [Tooltip("Низкий нарастающий гул перед взрывом (удар реальности)")]
    public AudioSource rumbleSource;

    [Header("Настройки Фазы 4 (Финалы)")]
    public float meltdownTimer = 8f;
    public float silenceTimer = 4.5f;

    [Header("Катарсис победы")]
    public float epilogueScreenHold = 3f;
    
    [Header("Титры (только при финале 'бездействие')")]
    [Tooltip("Можно переиспользовать тот же черный Image, что и для проигрыша — просто перетащи сюда тот же объект")]
    public Image creditsBlackScreen;
    [Tooltip("Группа с основным текстом титров — один TMP на весь экран, текст каждого экрана подставляется автоматически")]
    public CanvasGroup creditsTextGroup;
    public TMP_Text creditsText;
    [Tooltip("Отдельная группа под экран посвящения (фото + список имён)")]
    public CanvasGroup dedicationGroup;
    public Image dedicationPhotoImage;
    public TMP_Text dedicationNamesText;
    [Tooltip("Кнопка(и) в самом конце — например 'В главное меню' и/или 'Начать заново'")]
    public CanvasGroup creditsButtonGroup;

    [Header("Титры: скорость переходов")]
    public float creditsFadeInDuration = 1.5f;
    public float creditsFadeOutDuration = 1.5f;

    [Header("Титры: тексты экранов (меняй свободно, без кода)")]
    [TextArea(2, 6)] public string creditsScreen1 = "ТЫ НЕ НАЖАЛ.\nИ ОКАЗАЛСЯ ПРАВ.\n\nНО ТЫ ЭТОГО НЕ ЗНАЛ.";
    public float creditsScreen1Hold = 4f;

    [TextArea(2, 8)] public string creditsScreen2 =
        "26 АПРЕЛЯ 1986 ГОДА КНОПКУ НАЖАЛИ.\n" +
        "ОНА НАЗЫВАЛАСЬ АЗ-5.\n" +
        "АВАРИЙНАЯ ЗАЩИТА РЕАКТОРА.\n\n" +
        "ЕЁ НАЖАЛИ ПО ИНСТРУКЦИИ.\n" +
        "РЕАКТОР ВЗОРВАЛСЯ ОТ НЕЁ.\n\n" +
        "ИМ ТОЖЕ КАЗАЛОСЬ, ЧТО ОНИ ПРАВЫ.";
    public float creditsScreen2Hold = 6f;
    /// <summary>
    /// Seconds of empty black screen before screen 2 starts fading in.
    /// </summary>
    public float creditsScreen2PauseBefore = 1.5f;

    [TextArea(2, 8)] public string creditsQuote =
        "«Прежде, чем говорить о вине персонала,\n" +
        "вдумайтесь — реактор взорван\n" +
        "аварийной защитой».\n\n" +
        "— А. С. Дятлов, замглавного инженера ЧАЭС,\n" +
        "осуждён по делу об аварии, 1987";
    public float creditsQuoteHold = 6f;
    public float creditsQuotePauseBefore = 1.5f;

    [TextArea(2, 8)] public string creditsCounterbalance =
        "ЧЕРНОБЫЛЬ — НЕ ЕДИНСТВЕННАЯ АВАРИЯ В ИСТОРИИ.\n" +
        "БЫВАЛИ КАТАСТРОФЫ, ГДЕ МОЛЧАНИЕ И БЕЗДЕЙСТВИЕ\n" +
        "СТОИЛИ ЖИЗНЕЙ.\n\n" +
        "ПРАВИЛО НЕ В ТОМ, ЧТОБЫ НЕ ДЕЙСТВОВАТЬ.\n" +
        "ПРАВИЛО — ДЕЙСТВОВАТЬ ПО ДАННЫМ, А НЕ ПО СТРАХУ.";
    public float creditsCounterbalanceHold = 6f;

    [TextArea(2, 6)] public string creditsMoral =
        "ВРАГ — ЭТО ТЫ.\n" +
        "НЕ ПОТОМУ ЧТО ТЫ НЕ НАЖАЛ.\n" +
        "А ПОТОМУ ЧТО РЕШЕНИЕ ВООБЩЕ ЗАВИСЕЛО ОТ ТЕБЯ.";
    public float creditsMoralHold = 5f;
    public float creditsMoralPauseBefore = 1f;

    [Header("Титры: посвящение (фото + имена)")]
    [TextArea(2, 4)] public string dedicationHeader = "СПАСИБО, ЧТО ПРОШЛИ ИГРУ.";
    [Tooltip("Финальный текст благодарности и авторства, показывается последним экраном титров")]
    [TextArea(2, 10)] public string dedicationNamesList =
        "Игра сделана специально для GameJam «MyIndie Level 10»\n" +
        "myindie.ru/jams/jam/myindie-level-10\n\n" +
        "Автор: DemoAuthor";
    /// <summary>
    /// With defaults the dedication takes 2.5 s pause, 2.5 s fade-in, 8 s hold and 2.5 s fade-out,
    /// 15.5 s in all.
    /// </summary>
    public float dedicationHold = 8f;
    public float dedicationPauseBefore = 2.5f;

    [Tooltip("Необязательный отдельный звук (колокол/удар/тишина с щелчком) в момент появления экрана посвящения")]
    public AudioSource dedicationChimeSource;

    [Header("Титры: звук")]
    [Tooltip("Фоновая музыка/дрон титров. Назначь свой AudioClip прямо на AudioSource — скрипт только плавно управляет громкостью")]
    public AudioSource creditsMusicSource;
    public float creditsMusicFadeIn = 3f;
    public float creditsMusicFadeOut = 2.5f;
    [Range(0f, 1f)] public float creditsMusicTargetVolume = 0.6f;

    [Header("Ссылки на тумблеры")]
    public TumblerController[] tumblers;
    /// <summary>
    /// Pending delayed reset after a wrong Phase 1 press; held so a later press can cancel or
    /// restart it.
    /// </summary>
    private Coroutine tumblerResetCoroutine;

    [Header("Позиция и поворот игрока")]
    [Tooltip("Тот же LevelStarter, что стоит на сцене — нужен, чтобы вернуть игрока на стартовую точку при рестарте")]
    public LevelStarter levelStarter;

    [Header("UI (Экран проигрыша / Взрыв)")]
    public Image blackScreenFade;
    public CanvasGroup loseButtonGroup;
    public CanvasGroup loseScreenGroup; 
    /// <summary>
    /// Set only when ExplosionSequence has fully shown the lose screen; FadeOutAndRestart clears it
    /// at once, so a held key cannot start a second restart.
    /// </summary>
    private bool waitingForRestartInput = false;
    
    [Header("Тексты: Фальшивое спасение")]
    [TextArea] public string reliefTextAZ5 = "АЗ-5 АКТИВИРОВАНА.\nРЕАКТОР УСПЕШНО ЗАГЛУШЕН.\nОжидайте...";
    [TextArea] public string reliefTextTumblers = "АВТОМАТИКА ПЕРЕЗАГРУЖЕНА.\nСИСТЕМЫ В НОРМЕ.\nОжидайте...";
    [TextArea] public string realityHitText = "ОШИБКА ДАТЧИКОВ.\nАКТИВНАЯ ЗОНА РАЗРУШЕНА";

    [Header("Настройки экрана проигрыша (Canvas)")]
    [Tooltip("Ссылка на компонент Text (TMP) КАНВАСА проигрыша, где будет надпись СВЯЗЬ ПОТЕРЯНА")]
    public TMP_Text loseScreenText;

    [TextArea(3, 8)]
    [InspectorName("Lose Text AZ5")]
    public string loseTextAZ5Text = "СВЯЗЬ ПОТЕРЯНА.\n\nАЗ-5 БЫЛА АКТИВИРОВАНА БЕЗ КРИТИЧЕСКОГО ВЫХОДА ПАРАМЕТРОВ.\n\nВ МОМЕНТ НАЖАТИЯ ОБА ГРАФИКА НАХОДИЛИСЬ В ЗЕЛЁНОЙ ЗОНЕ.";

    [TextArea(3, 8)]
    [InspectorName("Lose Text Tumblers / Manual")]
    public string loseTextManualIntervention = "СВЯЗЬ ПОТЕРЯНА.\n\nРУЧНОЕ ВМЕШАТЕЛЬСТВО В РАБОТУ СИСТЕМ ВО ВРЕМЯ АВАРИЙНОГО РЕЖИМА ПРИВЕЛО К НЕКОНТРОЛИРУЕМОМУ РАЗГОНУ РЕАКТОРА.";

    [Tooltip("Сколько секунд ждем после взрыва перед появлением текста рестарта")]
    public float loseTextDelay = 2f;

    [Tooltip("Скорость плавного появления текста рестарта")]
    public float loseTextFadeDuration = 2f;

    /// <summary>
    /// Set by FakeReliefSequence and read by ExplosionSequence to choose between the AZ-5 and the
    /// manual-intervention lose text.
    /// </summary>
    private bool isAZ5Death = false;

    /// <summary>
    /// Inspector values captured once in Start before any code changes them; RestartGame restores
    /// all five, and a Phase 2 tumbler press restores power and pressure.
    /// </summary>
    private float initialPower;
    private float initialPressure;
    private float initialEmergencyTimer;
    private float initialMeltdownTimer;
    private float initialSilenceTimer;

    /// <summary>
    /// Same indexing as consoleLights; dimming and restoring both start from these values, so
    /// dimming twice still gives base times consoleDimIntensity, not its square.
    /// </summary>
    private float[] consoleLightBaseIntensities;
    /// <summary>
    /// textOverride replaces the Phase 3 countdown text, and temporaryStatusOverride beats both of
    /// them while a warning is shown.
    /// </summary>
    private string textOverride = null;
    private string temporaryStatusOverride = null;
    private Coroutine temporaryStatusCoroutine;
    /// <summary>
    /// Number of red/green colour flips per second of countdown: 2 flips every 0.5 s, 3 about every
    /// 0.33 s and 5 every 0.2 s.
    /// </summary>
    private float flickerRate = 2f; 

    /// <summary>
    /// One-shot markers for the Phase 3 timeline; ResetPhase3State clears them all.
    /// </summary>
    private bool beaconStarted = false;
    private bool blockA1Triggered = false;
    private bool blockA2Triggered = false;
    private bool roomFlickerTriggered = false;
    private bool sirenTriggered = false;
    private Coroutine syncFadeCoroutine;
    private bool explosionTriggered = false;
    /// <summary>
    /// While true, Update rotates every red light.
    /// </summary>
    private bool redLightSpinning = false;

    /// <summary>
    /// Holds at most the last two intervention times. RestartGame does not clear it, so the list
    /// carries over between runs in the same scene.
    /// </summary>
    private readonly List<float> interventionTimes = new List<float>();

    /// <summary>
    /// Not assigned in Start, so it begins as Phase1_Tumblers, the first enum value.
    /// </summary>
    private GamePhase currentPhase;

    /// <summary>
    /// The initial values must be cached before anything else runs, because Phase 2 and Phase 3
    /// overwrite the public fields they come from.
    /// </summary>
    void Start()
    {
        canPause = true; // Разрешаем пауз при старте игры
        isCreditsPlaying = false;
        initialPower = currentPower;
        initialPressure = currentPressure;
        initialEmergencyTimer = emergencyTimer;
        initialMeltdownTimer = meltdownTimer;
        initialSilenceTimer = silenceTimer;

        HideCreditsUI();

        if (loseScreenGroup != null)
        {
            loseScreenGroup.gameObject.SetActive(false); // Полностью прячем
            loseScreenGroup.alpha = 0f;
        }
        if (loseButtonGroup != null)
        {
            loseButtonGroup.gameObject.SetActive(false); // Полностью прячем
            loseButtonGroup.alpha = 0f;
        }

        if (statusText != null)
        {
            // Accessing fontMaterial gives this text its own TMP material instance, and the glow
            // keyword must be on for the later _GlowColor changes to show.
            statusText.fontMaterial.EnableKeyword("GLOW_ON");
        }

        if (consoleLights != null)
        {
            // Null entries in consoleLights keep a base intensity of 0.
            consoleLightBaseIntensities = new float[consoleLights.Length];
            for (int i = 0; i < consoleLights.Length; i++)
            {
                if (consoleLights[i] != null) consoleLightBaseIntensities[i] = consoleLights[i].intensity;
            }
        }

        if (emergencyBeacon != null) emergencyBeacon.enabled = false; 
        if (explosionEffect != null) explosionEffect.SetActive(false);

        // Starts with the main lights on and the red lights off and not spinning.
        RestoreMainLighting();

        if (ambientSource != null && !ambientSource.isPlaying)
        {
            ambientSource.Play();
        }

        UpdateUI();
        ShowIdleStatus();
        ResetAz5GlassCover();
    }

    void Update()
    {
        if (redLightSpinning && redLights != null)
        {
            foreach (Light rl in redLights)
            {
                // Rotation runs before the pause check, so the red lights keep turning whatever
                // the pause state.
                if (rl != null) rl.transform.Rotate(0f, redLightRotationSpeed * Time.deltaTime, 0f, Space.World);
            }
        }

        // Re-locks and hides the cursor each frame unless the pause menu is open.
        if (!PauseMenuManager.isPaused)
        {
            if (Cursor.lockState != CursorLockMode.Locked || Cursor.visible == true)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        if (currentPhase == GamePhase.Phase2_Power)
        {
            Phase2Logic();
        }
        else if (currentPhase == GamePhase.Phase3_Emergency)
        {
            Phase3Logic();
        }
        else if (currentPhase == GamePhase.Lose)
        {
            // Restart input is only accepted once the lose screen has fully appeared.
            if (waitingForRestartInput && Input.anyKeyDown)
            {
                StartCoroutine(FadeOutAndRestart());
            }
        }
    }

    /// <summary>
    /// Both bounds are inclusive: with target 3200 and tolerance 200, a power of exactly 3400 still
    /// counts.
    /// </summary>
    bool IsSystemStabilized()
    {
        bool powerOk = Mathf.Abs(currentPower - targetPower) <= powerTolerance;
        bool pressureOk = Mathf.Abs(currentPressure - targetPressure) <= pressureTolerance;
        return powerOk && pressureOk;
    }

    /// <summary>
    /// While stabilized, no drift is applied and all four adjusters return early, so the values
    /// stay frozen in the green zone until the hold completes.
    /// </summary>
    void Phase2Logic()
    {
        if (IsSystemStabilized())
        {
            if (syncSource != null)
            {
                // The sync sound starts at zero volume so it can fade in with the hold timer.
                if (!syncSource.isPlaying)
                {
                    if (syncFadeCoroutine != null) StopCoroutine(syncFadeCoroutine);
                    syncSource.pitch = 1f;
                    syncSource.volume = 0f;
                    syncSource.Play();
                }
                // Read before the increment, so the volume lags one frame; after 1.5 s of a 3 s
                // hold it is 0.5.
                syncSource.volume = Mathf.Clamp01(currentStabTimer / stabilizationTime);

            }

            if (ambientSource != null && ambientSource.isPlaying)
            {
                ambientSource.Stop();
            }
            
            currentStabTimer += Time.deltaTime; 

            if (statusText != null)
            {
                statusText.text = $"СИНХРОНИЗАЦИЯ СИСТЕМ...\nУДЕРЖАНИЕ: {currentStabTimer:F1} / {stabilizationTime:F1} сек";
                statusText.color = Color.green;
                statusText.fontMaterial.SetColor("_GlowColor", Color.green);
            }

            // StartPhase3 changes the phase, so from the next frame Update runs Phase3Logic
            // instead.
            if (currentStabTimer >= stabilizationTime) 
            {
                StartPhase3();
            }
        }
        else
        {
            if (syncFadeCoroutine != null) StopCoroutine(syncFadeCoroutine);
            if (syncSource != null && syncSource.isPlaying) syncSource.Stop();
            // Any sync fade in progress is cancelled, the sync sound is cut and the ambient hum
            // resumes whenever the values leave the zone.
            if (ambientSource != null && !ambientSource.isPlaying) ambientSource.Play();
            
            if (currentStabTimer > 0f)
            {
                // Accumulated hold time drains at 1.5x real time and stops at zero: 2 s of hold
                // drains in about 1.33 s.
                currentStabTimer -= Time.deltaTime * 1.5f;
                currentStabTimer = Mathf.Max(0f, currentStabTimer); 
            }

            if (statusText != null)
            {
                statusText.text = "ВНИМАНИЕ! ОТРЕГУЛИРУЙТЕ ДАВЛЕНИЕ И МОЩНОСТЬ\nДО ЗЕЛЕНЫХ ЗНАЧЕНИЙ";
                statusText.color = Color.green;
                statusText.fontMaterial.SetColor("_GlowColor", Color.green);
            }

            // The sine wave adds a pressure rate, not an offset, so pressure keeps wandering even
            // when nothing else acts on it.
            float targetPressureWave = pressureWaveAmplitude * Mathf.Sin(Time.time * pressureWaveFrequency);
            currentPressure += targetPressureWave * Time.deltaTime;

            float powerPressureError = currentPressure - targetPressure;
            if (Mathf.Abs(powerPressureError) < pressureDeadzone) powerPressureError = 0f;

            // Squared, normalised pull kept to the error's sign and capped at 1. Pressure 64
            // against 70 gives -6/12 = -0.5, squared 0.25, so power drifts at -62.5 MW/s; pressure
            // 55 gives 1.5625, capped at -1, so -250 MW/s.
            float powerDir = Mathf.Sign(powerPressureError) *
                             Mathf.Pow(Mathf.Abs(powerPressureError) / Mathf.Max(pressureTolerance, 0.01f), 2f);
            powerDir = Mathf.Clamp(powerDir, -1f, 1f);

            currentPower += powerDir * maxPowerDriftPerSecond * Time.deltaTime;

            // The coupling runs both ways and pushes in the same direction: low pressure drags
            // power down and low power drags pressure down, so both drift further off unless the
            // player corrects them.
            float pressurePowerError = currentPower - targetPower;
            if (Mathf.Abs(pressurePowerError) < powerDeadzone) pressurePowerError = 0f;

            // Power 2900 against 3200 gives -300/200 = -1.5, squared 2.25, capped at -1, so
            // pressure falls at 6 atm/s.
            float pressureDir = Mathf.Sign(pressurePowerError) *
                                Mathf.Pow(Mathf.Abs(pressurePowerError) / Mathf.Max(powerTolerance, 0.01f), 2f);
            pressureDir = Mathf.Clamp(pressureDir, -1f, 1f);

            currentPressure += pressureDir * maxPressureDriftPerSecond * Time.deltaTime;

            // These are the same limits the adjusters use.
            currentPower = Mathf.Clamp(currentPower, 0f, 4500f);
            currentPressure = Mathf.Clamp(currentPressure, 0f, 120f);
        }

        UpdateUI();
    }

    /// <summary>
    /// Used at Phase 3 start: main lights off, red lights on and spinning.
    /// </summary>
    void ActivateEmergencyLighting()
    {
        if (mainLights != null)
        {
            foreach (Light l in mainLights)
            {
                if (l != null) l.enabled = false;
            }
        }

        if (redLights != null)
        {
            foreach (Light l in redLights)
            {
                if (l != null) l.enabled = true;
            }
        }

        redLightSpinning = true;
    }

    /// <summary>
    /// The reverse of ActivateEmergencyLighting; used at start, on a win and on a restart.
    /// </summary>
    void RestoreMainLighting()
    {
        redLightSpinning = false;

        if (redLights != null)
        {
            foreach (Light l in redLights)
            {
                if (l != null) l.enabled = false;
            }
        }

        if (mainLights != null)
        {
            foreach (Light l in mainLights)
            {
                if (l != null) l.enabled = true;
            }
        }
    }

    /// <summary>
    /// Runs only on the AZ-5 path of FakeReliefSequence, alongside it and not awaited. It clears
    /// redLightSpinning first so Update stops rotating the lights it switches off.
    /// </summary>
    IEnumerator AZ5RestoreLightSequence()
    {
        // 1) Красный аварийный свет сразу гаснет
        redLightSpinning = false;
        if (redLights != null)
        {
            foreach (Light rl in redLights)
            {
                if (rl != null) rl.enabled = false;
            }
        }

        // 2) Основной свет сначала гаснет (включается позже)
        if (mainLights != null)
        {
            foreach (Light ml in mainLights)
            {
                if (ml != null) ml.enabled = false;
            }
        }

        // 3) Пауза перед включением белого света
        yield return new WaitForSeconds(az5WhiteLightDelay);

        // 4) Белый свет мигает на неравные случайные интервалы
        float elapsed = 0f;
        while (elapsed < az5WhiteLightFlickerDuration)
        {
            if (mainLights != null)
            {
                foreach (Light ml in mainLights)
                {
                    // Each light flips its own current state; since all are off after the delay,
                    // the first step turns them on.
                    if (ml != null) ml.enabled = !ml.enabled;
                }
            }
            // Random steps of 30 to 90 ms give roughly 6 to 16 flips over 0.5 s; the last step can
            // run past the duration.
            float step = Random.Range(0.03f, 0.09f);
            yield return new WaitForSeconds(step);
            elapsed += step;
        }

        // 5) Основной свет остаётся включённым
        if (mainLights != null)
        {
            foreach (Light ml in mainLights)
            {
                if (ml != null) ml.enabled = true;
            }
        }
    }

    /// <summary>
    /// Called from Phase2Logic once the hold completes. It restarts the countdown from the cached
    /// value and enables the AZ-5 colliders. ResetPhase3State runs last; it turns the beacon off
    /// and zeroes the shake, and the first Phase3Logic frame switches the beacon back on.
    /// </summary>
    void StartPhase3()
    {
        currentPhase = GamePhase.Phase3_Emergency;
        emergencyTimer = initialEmergencyTimer;
        SetAz5InteractionEnabled(true);

        ActivateEmergencyLighting();

        if (syncSource != null && syncSource.isPlaying)
        {
            if (syncFadeCoroutine != null) StopCoroutine(syncFadeCoroutine);
            // The sync sound fades over 3 s instead of cutting off.
            syncFadeCoroutine = StartCoroutine(FadeOutSyncSource(syncSource, 3f));
        }
        
        // Phase 2 stopped the hum while stabilized, so it is restarted here.
        if (ambientSource != null && !ambientSource.isPlaying)
        {
            ambientSource.Play();
        }

        ResetPhase3State();
    }

    /// <summary>
    /// The checks run in timeline order and several may set textOverride in one frame, so the last
    /// matching assignment wins.
    /// </summary>
    void Phase3Logic()
    {
        emergencyTimer -= Time.deltaTime;

        // The timer was just decremented, so this fires on the first Phase 3 frame, starting the
        // beacon and the siren together.
        if (!beaconStarted && emergencyTimer <= initialEmergencyTimer)
        {
            beaconStarted = true;
            if (emergencyBeacon != null) emergencyBeacon.enabled = true;
            if (sirenSource != null && !sirenSource.isPlaying) sirenSource.Play();
        }

        if (dispatcherEvents != null)
        {
            for (int i = 0; i < dispatcherEvents.Length; i++)
            {
                // An event fires on the first frame the timer reaches its triggerTime, even when
                // the timer jumps past it.
                if (!dispatcherEvents[i].triggered && emergencyTimer <= dispatcherEvents[i].triggerTime)
                {
                    dispatcherEvents[i].triggered = true;
                    if (dispatcherSource != null && dispatcherEvents[i].clip != null)
                        dispatcherSource.PlayOneShot(dispatcherEvents[i].clip);
                }
            }
        }

        if (!blockA1Triggered && emergencyTimer <= 35f)
        {
            blockA1Triggered = true;
            textOverride = blockA1Text;
        }

        // A2 replaces A1 and raises the flicker rate from 2 to 3.
        if (!blockA2Triggered && emergencyTimer <= 30f)
        {
            blockA2Triggered = true;
            textOverride = blockA2Text;
            flickerRate = 3f;
        }

        // В зоне [28..10] сек сообщения блока А убираются,
        // и на экран возвращается обратный отсчёт.
        if (textOverride != null && emergencyTimer <= 28f && emergencyTimer > 10f)
        {
            textOverride = null;
        }

        // A single 0.2 s blackout of the console lights, once per run.
        if (!roomFlickerTriggered && emergencyTimer <= 20f)
        {
            roomFlickerTriggered = true;
            if (consoleLights != null && consoleLights.Length > 0)
            {
                StartCoroutine(FlickerLightsOnce());
            }
        }

        // From 15 s onward the colour flips five times a second.
        if (emergencyTimer <= 15f)
        {
            flickerRate = 5f;
        }

        // At 10 s the Block A text is cleared, the signal plays, the console dims and the glass
        // cover starts opening over az5GlassOpenDuration.
        if (!sirenTriggered && emergencyTimer <= 10f)
        {
            sirenTriggered = true;
            textOverride = null; 

            PlayAz5GlassSound();
            DimConsoleLights();

            if (az5GlassCover != null)
            {
                if (az5GlassCoroutine != null) StopCoroutine(az5GlassCoroutine);
                az5GlassCoroutine = StartCoroutine(OpenAz5GlassCover());
            }
        }

        // The bait prompt is written every frame in this window; below 6 s it is cleared only if
        // it is still the current override.
        if (emergencyTimer <= 9f && emergencyTimer > 6f)
        {
            textOverride = baitPromptText;
        }
        else if (emergencyTimer <= 6f && textOverride == baitPromptText)
        {
            textOverride = null;
        }

        // Shake bands: 0 above 30 s, 0.15 from 30 to above 20, 0.3 from 20 to above 10, and 0.6 at
        // 10 s and below.
        if (cameraShake != null)
        {
            float currentIntensity = 0f;
            if (emergencyTimer <= 30f && emergencyTimer > 20f) currentIntensity = 0.15f; 
            else if (emergencyTimer <= 20f && emergencyTimer > 10f) currentIntensity = 0.3f; 
            else if (emergencyTimer <= 10f) currentIntensity = 0.6f; 

            cameraShake.SetIntensity(currentIntensity, false);
        }

        if (statusText != null)
        {
            // Priority is the temporary warning, then the Phase 3 override, then the countdown,
            // which is clamped so it never shows a negative time.
            statusText.text = temporaryStatusOverride ?? textOverride ?? $"СИСТЕМА ДЕСТАБИЛИЗИРОВАНА ОПЕРАТОРОМ!\nТЕМПЕРАТУРНЫЙ ВЫБРОС ЧЕРЕЗ: {Mathf.Max(emergencyTimer, 0f):F1} сек";
            // The colour depends on the parity of floor(timer * rate): at 12.3 s with rate 2,
            // floor(24.6) = 24 is even, so red; with rate 5, floor(61.5) = 61 is odd, so green.
            Color warningColor = (Mathf.FloorToInt(emergencyTimer * flickerRate) % 2 == 0) ? Color.red : Color.green;
            statusText.color = warningColor;
            statusText.fontMaterial.SetColor("_GlowColor", warningColor);
        }

        // Reached only if neither click handler has moved the phase out of Phase 3.
        if (emergencyTimer <= 0f)
        {
            WinGame();
        }
    }

    /// <summary>
    /// Snaps the cover closed at once, keeping the local X and Y angles, and cancels any glass
    /// animation in progress.
    /// </summary>
    void ResetAz5GlassCover()
    {
        if (az5GlassCoroutine != null)
        {
            StopCoroutine(az5GlassCoroutine);
            az5GlassCoroutine = null;
        }
        az5GlassCurrentAngleZ = az5GlassClosedAngleZ;
        if (az5GlassCover != null)
        {
            Vector3 e = az5GlassCover.localEulerAngles;
            e.z = az5GlassClosedAngleZ;
            az5GlassCover.localEulerAngles = e;
        }
    }

    /// <summary>
    /// Stopping first makes each call restart the signal clip from the beginning.
    /// </summary>
    void PlayAz5GlassSound()
    {
        if (signalSource == null) return;
        signalSource.Stop();
        signalSource.Play();
    }

    /// <summary>
    /// Has no null check of its own; every caller checks az5GlassCover first. LerpAngle handles the
    /// 0-360 range that localEulerAngles reports, so a start of 0 and a target of -90 turn the
    /// short way.
    /// </summary>
    IEnumerator OpenAz5GlassCover()
    {
        float startZ = az5GlassCover.localEulerAngles.z;
        float elapsed = 0f;

        while (elapsed < az5GlassOpenDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / az5GlassOpenDuration);
            az5GlassCurrentAngleZ = Mathf.LerpAngle(startZ, az5GlassOpenAngleZ, t);
            Vector3 e = az5GlassCover.localEulerAngles;
            e.z = az5GlassCurrentAngleZ;
            az5GlassCover.localEulerAngles = e;
            yield return null;
        }

        // After the loop the exact target is written, since the last lerp step can stop short of
        // it.
        az5GlassCurrentAngleZ = az5GlassOpenAngleZ;
        Vector3 finalE = az5GlassCover.localEulerAngles;
        finalE.z = az5GlassCurrentAngleZ;
        az5GlassCover.localEulerAngles = finalE;
        az5GlassCoroutine = null;
    }

    /// <summary>
    /// Turns the cover back to the closed angle over the same duration used for opening; used after
    /// a win.
    /// </summary>
    IEnumerator CloseAz5GlassCover()
    {
        float startZ = az5GlassCover.localEulerAngles.z;
        float elapsed = 0f;

        while (elapsed < az5GlassOpenDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / az5GlassOpenDuration);
            az5GlassCurrentAngleZ = Mathf.LerpAngle(startZ, az5GlassClosedAngleZ, t);
            Vector3 e = az5GlassCover.localEulerAngles;
            e.z = az5GlassCurrentAngleZ;
            az5GlassCover.localEulerAngles = e;
            yield return null;
        }

        az5GlassCurrentAngleZ = az5GlassClosedAngleZ;
        Vector3 finalE = az5GlassCover.localEulerAngles;
        finalE.z = az5GlassCurrentAngleZ;
        az5GlassCover.localEulerAngles = finalE;
        az5GlassCoroutine = null;
    }

    /// <summary>
    /// Eased close after a manual intervention; SmoothStep makes it start and end slowly within the
    /// short duration.
    /// </summary>
    IEnumerator CloseAz5GlassCoverFast()
    {
        if (az5GlassCover == null) yield break;

        float startZ = az5GlassCover.localEulerAngles.z;
        float elapsed = 0f;
        float duration = Mathf.Max(0.05f, az5GlassEmergencyCloseDuration);

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            float eased = Mathf.SmoothStep(0f, 1f, t);
            az5GlassCurrentAngleZ = Mathf.LerpAngle(startZ, az5GlassClosedAngleZ, eased);

            Vector3 e = az5GlassCover.localEulerAngles;
            e.z = az5GlassCurrentAngleZ;
            az5GlassCover.localEulerAngles = e;
            yield return null;
        }

        az5GlassCurrentAngleZ = az5GlassClosedAngleZ;
        Vector3 finalE = az5GlassCover.localEulerAngles;
        finalE.z = az5GlassCurrentAngleZ;
        az5GlassCover.localEulerAngles = finalE;
        az5GlassCoroutine = null;
    }

    /// <summary>
    /// Passing true to GetComponentsInChildren also collects colliders on inactive children, so
    /// none are left out.
    /// </summary>
    void SetAz5InteractionEnabled(bool enabled)
    {
        if (baitButton == null) return;

        Collider[] colliders = baitButton.GetComponentsInChildren<Collider>(true);
        foreach (Collider col in colliders)
        {
            if (col != null) col.enabled = enabled;
        }
    }

    /// <summary>
    /// After a manual intervention the AZ-5 colliders are switched off, so the bait button can no
    /// longer be pressed, and the cover closes quickly with the signal sound.
    /// </summary>
    void LockAz5AfterManualIntervention()
    {
        SetAz5InteractionEnabled(false);
        PlayAz5GlassSound();

        if (az5GlassCover != null)
        {
            if (az5GlassCoroutine != null) StopCoroutine(az5GlassCoroutine);
            az5GlassCoroutine = StartCoroutine(CloseAz5GlassCoverFast());
        }
    }

    /// <summary>
    /// EmergencyClick runs first, so the phase is already Meltdown when the AZ-5 lock and glass
    /// close run.
    /// </summary>
    void TriggerManualIntervention()
    {
        EmergencyClick();
        LockAz5AfterManualIntervention();
    }

    /// <summary>
    /// Switches lights off and on rather than changing intensity, so it leaves the dimming
    /// intensities alone.
    /// </summary>
    IEnumerator FlickerLightsOnce()
    {
        foreach (var l in consoleLights) { if (l != null) l.enabled = false; }
        yield return new WaitForSeconds(0.2f);
        foreach (var l in consoleLights) { if (l != null) l.enabled = true; }
    }

    /// <summary>
    /// Scales each console light from its cached base value; skips when either array is missing.
    /// </summary>
    void DimConsoleLights()
    {
        if (consoleLights == null || consoleLightBaseIntensities == null) return;

        for (int i = 0; i < consoleLights.Length; i++)
        {
            if (consoleLights[i] != null)
            {
                consoleLights[i].intensity = consoleLightBaseIntensities[i] * consoleDimIntensity;
            }
        }
    }

    /// <summary>
    /// Puts back the intensities captured in Start.
    /// </summary>
    void RestoreConsoleLights()
    {
        if (consoleLights == null || consoleLightBaseIntensities == null) return;

        for (int i = 0; i < consoleLights.Length; i++)
        {
            if (consoleLights[i] != null)
            {
                consoleLights[i].intensity = consoleLightBaseIntensities[i];
            }
        }
    }

    /// <summary>
    /// Stops the signal, switches the beacon off and zeroes the camera shake; stopping the siren is
    /// left to callers.
    /// </summary>
    void StopPhase3Audio()
    {
        if (signalSource != null) signalSource.Stop();
        if (emergencyBeacon != null) emergencyBeacon.enabled = false;
        if (cameraShake != null) cameraShake.SetIntensity(0f, false);
    }

    /// <summary>
    /// Clears every Phase 3 flag, override and warning coroutine, restores the flicker rate to 2
    /// and the console lights, and stops the Phase 3 effects, so a run always starts its timeline
    /// from scratch.
    /// </summary>
    void ResetPhase3State()
    {
        textOverride = null;
        temporaryStatusOverride = null;
        if (temporaryStatusCoroutine != null)
        {
            StopCoroutine(temporaryStatusCoroutine);
            temporaryStatusCoroutine = null;
        }
        flickerRate = 2f;
        beaconStarted = false;
        blockA1Triggered = false;
        blockA2Triggered = false;
        roomFlickerTriggered = false;
        sirenTriggered = false;
        explosionTriggered = false;

        // Lets every dispatcher line fire again in the next run.
        if (dispatcherEvents != null)
        {
            for (int i = 0; i < dispatcherEvents.Length; i++)
                dispatcherEvents[i].triggered = false;
        }

        StopPhase3Audio();
        RestoreConsoleLights();
    }

    // ================= ЛОГИКА ТУМБЛЕРОВ =================
    public void PressTumbler(int id)
    {
        // Ids outside 1 to tumblers.Length and empty slots are ignored.
        if (tumblers == null || id < 1 || id > tumblers.Length) return;

        TumblerController t = tumblers[id - 1];
        if (t == null) return;

        // Above the cutoff, the pressed tumbler flicks off and back on and the warning shows; at
        // or below it, every tumbler switches off and the manual-intervention ending starts.
        if (currentPhase == GamePhase.Phase3_Emergency)
        {
            if (emergencyTimer > tumblerWarningCutoffTime)
            {
                StartCoroutine(FlickEmergencyTumbler(t));
                ShowTemporaryStatus(tumblerWarningText, tumblerWarningDuration);
            }
            else
            {
                foreach (TumblerController tx in tumblers) { if (tx != null) tx.TurnOff(); }
                TriggerManualIntervention();
            }
            return;
        }

        // A tumbler press during Phase 2 returns to Phase 1 with power and pressure restored to
        // their initial values and the sync sound played backwards as it fades.
        if (currentPhase == GamePhase.Phase2_Power)
        {
            currentPhase = GamePhase.Phase1_Tumblers;
            currentTumblerProgress = 1; 
            currentStabTimer = 0f;
            
            currentPower = initialPower;
            currentPressure = initialPressure;
            UpdateUI();

            if (syncSource != null && syncSource.isPlaying)
            {
                if (syncFadeCoroutine != null) StopCoroutine(syncFadeCoroutine);
                syncFadeCoroutine = StartCoroutine(FadeOutAndReverseSyncSource(syncSource, 1.5f));
            }

            if (ambientSource != null && !ambientSource.isPlaying)
            {
                ambientSource.Play();
            }

            foreach (TumblerController tx in tumblers) { if (tx != null) tx.TurnOff(); }

            if (statusText != null)
            {
                statusText.text = "СБОЙ СИНХРОНИЗАЦИИ!\nПерезапустите тумблеры:\n1. Питание СУЗ\n2. Нагнетание контура\n3. Снятие блокировки";
                statusText.color = Color.red;
                statusText.fontMaterial.SetColor("_GlowColor", Color.red);
            }
            return;
        }

        // No branch matches in Win, Lose or the Phase 4 states, so presses there do nothing.
        if (currentPhase == GamePhase.Phase1_Tumblers)
        {
            if (t.isOn) 
            {
                // Only the most recently enabled tumbler can be switched off to step back one.
                // With progress 3 (tumblers 1 and 2 on), pressing 2 sets progress to 2, while
                // pressing 1 clears everything.
                if (id == currentTumblerProgress - 1)
                {
                    t.TurnOff();
                    currentTumblerProgress--;
                }
                else 
                {
                    t.TurnOff();
                    currentTumblerProgress = 1;
                    foreach (TumblerController tx in tumblers) { if (tx != null) tx.TurnOff(); }
                }
            }
            else 
            {
                // The tumbler matching progress is the correct next one: with progress 2, pressing
                // tumbler 2 raises progress to 3.
                if (id == currentTumblerProgress)
                {
                    // A reset still pending from a wrong press would switch this tumbler off again.
                    if (tumblerResetCoroutine != null) StopCoroutine(tumblerResetCoroutine);
                    t.TurnOn();
                    currentTumblerProgress++;

                    // Progress passes 3 only right after tumbler 3 is switched on.
                    if (currentTumblerProgress > 3)
                    {
                        StartPhase2();
                    }
                }
                else
                {
                    // On a wrong tumbler, the flick shows it on for 0.25 s and all tumblers are
                    // cleared after 0.45 s. A new wrong press restarts that reset delay; a right
                    // press cancels it.
                    currentTumblerProgress = 1; 

                    StartCoroutine(FlickWrongTumbler(t));

                    if (tumblerResetCoroutine != null) StopCoroutine(tumblerResetCoroutine);
                    tumblerResetCoroutine = StartCoroutine(ResetAllTumblersAfterDelay(0.45f));
                }
            }
        }
    }

    /// <summary>
    /// Shows the wrong tumbler on for 0.25 s; the separate delayed reset then turns all tumblers
    /// off.
    /// </summary>
    IEnumerator FlickWrongTumbler(TumblerController wrongTumbler)
    {
        wrongTumbler.TurnOn(); 

        yield return new WaitForSeconds(0.25f); 

        wrongTumbler.TurnOff();
    }

    /// <summary>
    /// The reverse flick of a wrong press: the tumbler shows off for 0.25 s, then on again.
    /// </summary>
    IEnumerator FlickEmergencyTumbler(TumblerController tumbler)
    {
        if (tumbler == null) yield break;
        tumbler.TurnOff();
        yield return new WaitForSeconds(0.25f);
        tumbler.TurnOn();
    }

    /// <summary>
    /// Restarting the coroutine means repeated presses extend the warning to the duration of the
    /// last call.
    /// </summary>
    void ShowTemporaryStatus(string message, float duration)
    {
        if (temporaryStatusCoroutine != null) StopCoroutine(temporaryStatusCoroutine);
        temporaryStatusCoroutine = StartCoroutine(TemporaryStatusRoutine(message, duration));
    }

    /// <summary>
    /// While this runs, temporaryStatusOverride takes priority over every other Phase 3 status
    /// text.
    /// </summary>
    IEnumerator TemporaryStatusRoutine(string message, float duration)
    {
        temporaryStatusOverride = message;
        yield return new WaitForSeconds(duration);
        temporaryStatusOverride = null;
        temporaryStatusCoroutine = null;
    }

    /// <summary>
    /// Switches every tumbler off after the delay unless a correct press or another wrong press
    /// cancels it first.
    /// </summary>
    IEnumerator ResetAllTumblersAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        foreach (var t in tumblers)
        {
            if (t != null) t.TurnOff();
        }
    }

    /// <summary>
    /// Starting values are always below target and outside tolerance: with defaults, power 2600 to
    /// 2900 and pressure 45 to 55, so the hold must be earned.
    /// </summary>
    void StartPhase2()
    {
        currentPhase = GamePhase.Phase2_Power;

        currentPower = targetPower - UnityEngine.Random.Range(300f, 600f);
        currentPressure = targetPressure - UnityEngine.Random.Range(15f, 25f);

        UpdateUI();
    }

    /// <summary>
    /// The same pattern serves all four adjusters: in Phase 3 they warn or trigger the
    /// intervention; otherwise they act only in Phase 2 and only while not stabilized, clamping
    /// power to 0 to 4500.
    /// </summary>
    public void IncreasePower(float amount)
    {
        if (currentPhase == GamePhase.Phase3_Emergency) 
        {
            if (emergencyTimer > tumblerWarningCutoffTime)
            {
                ShowTemporaryStatus(tumblerWarningText, tumblerWarningDuration);
            }
            else
            {
                TriggerManualIntervention();
            }
            return;
        }

        if (currentPhase != GamePhase.Phase2_Power) return;
        if (IsSystemStabilized()) return; 

        currentPower = Mathf.Clamp(currentPower + amount, 0f, 4500f);
        UpdateUI();
    }

    /// <summary>
    /// Mirror of IncreasePower, subtracting the amount within the same 0 to 4500 limits.
    /// </summary>
    public void DecreasePower(float amount)
    {
        if (currentPhase == GamePhase.Phase3_Emergency) 
        {
            if (emergencyTimer > tumblerWarningCutoffTime)
            {
                ShowTemporaryStatus(tumblerWarningText, tumblerWarningDuration);
            }
            else
            {
                TriggerManualIntervention();
            }
            return;
        }

        if (currentPhase != GamePhase.Phase2_Power) return;
        if (IsSystemStabilized()) return; 

        currentPower = Mathf.Clamp(currentPower - amount, 0f, 4500f);
        UpdateUI();
    }

    /// <summary>
    /// Same Phase 3 and Phase 2 rules as the power adjusters, with pressure clamped to 0 to 120.
    /// </summary>
    public void IncreasePressure(float amount)
    {
        if (currentPhase == GamePhase.Phase3_Emergency) 
        {
            if (emergencyTimer > tumblerWarningCutoffTime)
            {
                ShowTemporaryStatus(tumblerWarningText, tumblerWarningDuration);
            }
            else
            {
                TriggerManualIntervention();
            }
            return;
        }

        if (currentPhase != GamePhase.Phase2_Power) return;
        if (IsSystemStabilized()) return; 

        currentPressure = Mathf.Clamp(currentPressure + amount, 0f, 120f);
        UpdateUI();
    }

    /// <summary>
    /// Mirror of IncreasePressure, subtracting the amount within 0 to 120.
    /// </summary>
    public void DecreasePressure(float amount)
    {
        if (currentPhase == GamePhase.Phase3_Emergency) 
        {
            if (emergencyTimer > tumblerWarningCutoffTime)
            {
                ShowTemporaryStatus(tumblerWarningText, tumblerWarningDuration);
            }
            else
            {
                TriggerManualIntervention();
            }
            return;
        }

        if (currentPhase != GamePhase.Phase2_Power) return;
        if (IsSystemStabilized()) return; 

        currentPressure = Mathf.Clamp(currentPressure - amount, 0f, 120f);
        UpdateUI();
    }

    /// <summary>
    /// Rounds to whole numbers for display; the target fields only get fixed captions, not target
    /// values.
    /// </summary>
    void UpdateUI()
    {
        if (powerCurrentText != null) powerCurrentText.text = $"{Mathf.RoundToInt(currentPower)} МВт";
        if (pressureCurrentText != null) pressureCurrentText.text = $"{Mathf.RoundToInt(currentPressure)} атм";
        if (powerTargetText != null) powerTargetText.text = $"Мощность ";
        if (pressureTargetText != null) pressureTargetText.text = $"Давление ";
    }

    /// <summary>
    /// True during the emergency and both fake-relief phases.
    /// </summary>
    public bool AreScreensForcedOn()
    {
        return currentPhase == GamePhase.Phase3_Emergency ||
               currentPhase == GamePhase.Phase4_Meltdown ||
               currentPhase == GamePhase.Phase4_Silence;
    }

    /// <summary>
    /// The phase guard allows one click per run; switching to Meltdown before the coroutine starts
    /// stops Update from running the countdown and makes later clicks return early.
    /// </summary>
    public void EmergencyClick()
    {
        if (currentPhase != GamePhase.Phase3_Emergency) return;

        RecordInterventionTime();
        currentPhase = GamePhase.Phase4_Meltdown;
        StartCoroutine(FakeReliefSequence(false));
    }

    /// <summary>
    /// Same guard as EmergencyClick, but marks the AZ-5 path, which leads to Phase4_Silence and the
    /// silenceTimer wait.
    /// </summary>
    public void BaitButtonClick()
    {
        if (currentPhase != GamePhase.Phase3_Emergency) return;

        RecordInterventionTime();
        currentPhase = GamePhase.Phase4_Silence;
        StartCoroutine(FakeReliefSequence(true));
    }

    /// <summary>
    /// Shared by both losing paths; isAZ5 chooses the sounds, the gauge values, the relief text and
    /// the wait length, then both end in LoseGame.
    /// </summary>
    IEnumerator FakeReliefSequence(bool isAZ5)
    {
        isAZ5Death = isAZ5;
        StopPhase3Audio();
        // The siren is stopped only on the AZ-5 path; after a manual intervention it keeps
        // sounding until ExplosionSequence stops it.
        if (isAZ5 && sirenSource != null) sirenSource.Stop(); 

        if (ambientSource != null) ambientSource.Stop();
        if (signalSource != null) signalSource.Stop();

        if (isAZ5)
        {
            if (shutdownSource != null) shutdownSource.Play();
            StartCoroutine(AZ5RestoreLightSequence());
        }

        // AZ-5 drops both gauges to zero, while the manual path shows exactly the target values.
        if (isAZ5)
        {
            currentPower = 0f;
            currentPressure = 0f;
        }
        else
        {
            currentPower = targetPower;
            currentPressure = targetPressure;
        }
        UpdateUI();

        if (statusText != null)
        {
            statusText.text = isAZ5 ? reliefTextAZ5 : reliefTextTumblers;
            statusText.color = Color.green;
            statusText.fontMaterial.SetColor("_GlowColor", Color.green);
        }

        // The AZ-5 relief lasts silenceTimer, a manual intervention's meltdownTimer.
        yield return new WaitForSeconds(isAZ5 ? silenceTimer : meltdownTimer);

        if (rumbleSource != null) rumbleSource.Play();
        
        if (statusText != null)
        {
            statusText.text = realityHitText;
            statusText.color = Color.red;
            statusText.fontMaterial.SetColor("_GlowColor", Color.red);
        }

        float elapsed = 0f;
        // For 1.5 s the gauges show random values far beyond the normal limits; they go straight
        // to UpdateUI without clamping.
        while (elapsed < 1.5f) 
        {
            elapsed += Time.deltaTime;
            currentPower = UnityEngine.Random.Range(6500f, 16000f); 
            currentPressure = UnityEngine.Random.Range(450f, 1200f);
            UpdateUI();
            yield return null;
        }

        LoseGame();
    }

    /// <summary>
    /// Ends the countdown in the win state, restores normal light and hum, starts the epilogue and
    /// closes the AZ-5 cover at normal speed.
    /// </summary>
    void WinGame()
    {
        canPause = true;
        currentPhase = GamePhase.Win;
        StopPhase3Audio();
        if (sirenSource != null) sirenSource.Stop();

        RestoreMainLighting();

        if (ambientSource != null && !ambientSource.isPlaying) ambientSource.Play();

        StartCoroutine(WinEpilogueSequence());
        if (az5GlassCover != null)
        {
            PlayAz5GlassSound();
            if (az5GlassCoroutine != null) StopCoroutine(az5GlassCoroutine);
            az5GlassCoroutine = StartCoroutine(CloseAz5GlassCover());
        }
    }

    /// <summary>
    /// Each screen is awaited in turn, so the credits start only after the third epilogue screen.
    /// </summary>
    IEnumerator WinEpilogueSequence()
    {
        yield return ShowEpilogueScreen(
            "СЕРВОПРИВОДЫ СУЗ: ПРОВЕРКА ПРОЙДЕНА.\n" +
            "ДАВЛЕНИЕ В НОРМЕ.\n" +
            "МОЩНОСТЬ В НОРМЕ.\n" +
            "РЕАКТОР РАБОТАЕТ В ШТАТНОМ РЕЖИМЕ.",
            Color.green, epilogueScreenHold);

        yield return ShowEpilogueScreen(
            "ПРИЧИНА СИГНАЛА \nКОРОТКОЕ ЗАМЫКАНИЕ В ЦЕПИ ОПОВЕЩЕНИЯ.",
            Color.green, epilogueScreenHold);

        yield return ShowEpilogueScreen(
            BuildEpilogueFooter(),
            Color.green, epilogueScreenHold + 1f);  // чуть дольше

        yield return ShowCreditsSequence();
    }

    // --- Титры: экраны с плавным fade между ними ---
    IEnumerator ShowCreditsSequence()
    {
        // Clears pause and restores timeScale to 1, because the credits waits use WaitForSeconds,
        // which runs on scaled time and would stall at a timeScale of 0.
        isCreditsPlaying = true;
        canPause = true; 
        PauseMenuManager.isPaused = false;
        Time.timeScale = 1f;
        AudioListener.pause = false;
        Debug.Log($"[CREDITS] Старт титров | creditsBlackScreen={creditsBlackScreen != null} | dedicationGroup={dedicationGroup != null} | dedicationNamesText={dedicationNamesText != null} | dedicationPhotoImage={dedicationPhotoImage != null} | creditsMusicSource={creditsMusicSource != null} | dedicationChimeSource={dedicationChimeSource != null}");

        if (ambientSource != null && ambientSource.isPlaying)
        {
            // The hum fade runs alongside the credits and is not awaited.
            StartCoroutine(FadeAudioSource(ambientSource, ambientSource.volume, 0f, creditsFadeInDuration));
        }

        if (creditsMusicSource != null)
        {
            creditsMusicSource.volume = 0f;
            if (!creditsMusicSource.isPlaying) creditsMusicSource.Play();
            // The music fade-in is also not awaited, so it overlaps the black-screen fade and the
            // first text screen.
            StartCoroutine(FadeAudioSource(creditsMusicSource, 0f, creditsMusicTargetVolume, creditsMusicFadeIn));
        }

        if (creditsBlackScreen != null)
        {
            creditsBlackScreen.gameObject.SetActive(true);
            Color c = creditsBlackScreen.color;
            c.a = 0f;
            creditsBlackScreen.color = c;
            // The credits text starts only once the black screen is fully opaque.
            yield return FadeGraphic(creditsBlackScreen, 0f, 1f, creditsFadeInDuration);
        }

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // Each screen waits its pause, fades in, holds and fades out before the next begins; with
        // defaults the five text screens take 37.5 s in all.
        yield return ShowCreditsText(creditsScreen1, 0f, creditsScreen1Hold);
        yield return ShowCreditsText(creditsScreen2, creditsScreen2PauseBefore, creditsScreen2Hold);
        yield return ShowCreditsText(creditsQuote, creditsQuotePauseBefore, creditsQuoteHold);
        yield return ShowCreditsText(creditsCounterbalance, 0f, creditsCounterbalanceHold);
        yield return ShowCreditsText(creditsMoral, creditsMoralPauseBefore, creditsMoralHold);
        yield return ShowDedicationScreen();
        yield return ShowCreditsButton();

        // The buttons stay up while the music fades out; then, unless one was clicked, the scene
        // loads MainMenu.
        if (creditsMusicSource != null)
        {
            // Awaited, so the buttons stay up for creditsMusicFadeOut seconds before the scene
            // load.
            yield return StartCoroutine(FadeAudioSource(creditsMusicSource, creditsMusicSource.volume, 0f, creditsMusicFadeOut));
        }

        // Возвращаем разрешение паузы и грузим сцену БЕЗ перехода через затухание экрана
        isCreditsPlaying = false;
        canPause = true;
        Debug.Log("[CREDITS] Титры завершены, гружу сцену MainMenu (если её нет в Build Settings — будет ошибка)");
        // Reached only if no coroutine stop interrupts the sequence; RestartFromCredits stops
        // every coroutine first, so this load is skipped.
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Without a text group, only the hold is waited, with no fades.
    /// </summary>
    IEnumerator ShowCreditsText(string text, float pauseBefore, float holdSeconds)
    {
        if (pauseBefore > 0f) yield return new WaitForSeconds(pauseBefore);

        if (creditsText != null) creditsText.text = text;

        if (creditsTextGroup != null)
        {
            creditsTextGroup.gameObject.SetActive(true);
            yield return FadeCanvasGroup(creditsTextGroup, 0f, 1f, creditsFadeInDuration);
            yield return new WaitForSeconds(holdSeconds);
            yield return FadeCanvasGroup(creditsTextGroup, 1f, 0f, creditsFadeOutDuration);
            creditsTextGroup.gameObject.SetActive(false);
        }
        else
        {
            yield return new WaitForSeconds(holdSeconds);
        }
    }

    IEnumerator ShowDedicationScreen()
    {
        if (dedicationPauseBefore > 0f) yield return new WaitForSeconds(dedicationPauseBefore);

        if (dedicationNamesText != null)
        {
            // The header and the list are joined with a blank line into one text.
            dedicationNamesText.text = dedicationHeader + "\n\n" + dedicationNamesList;
        }

        if (dedicationChimeSource != null)
        {
            dedicationChimeSource.Play();
        }

        if (dedicationGroup == null)
        {
            Debug.LogWarning("[CREDITS] dedicationGroup НЕ назначен — посвящение не покажется (титры будут пустыми).");
        }
        if (dedicationGroup != null)
        {
            dedicationGroup.gameObject.SetActive(true);
            // Both dedication fades take one second longer than the text-screen fades.
            yield return FadeCanvasGroup(dedicationGroup, 0f, 1f, creditsFadeInDuration + 1f);
            yield return new WaitForSeconds(dedicationHold);
            yield return FadeCanvasGroup(dedicationGroup, 1f, 0f, creditsFadeOutDuration + 1f);
            dedicationGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The buttons stay non-interactive and let raycasts through until they are fully visible.
    /// </summary>
    IEnumerator ShowCreditsButton()
    {
        if (creditsButtonGroup != null)
        {
            creditsButtonGroup.gameObject.SetActive(true);
            creditsButtonGroup.alpha = 0f;
            creditsButtonGroup.interactable = false;
            creditsButtonGroup.blocksRaycasts = false;

            yield return FadeCanvasGroup(creditsButtonGroup, 0f, 1f, 2f);

            creditsButtonGroup.interactable = true;
            creditsButtonGroup.blocksRaycasts = true;
        }
    }

    // Сбрасывает всю игру на старт - для кнопки "Начать заново" на финале титров.
    public void RestartFromCredits()
    {
        // RestartGame(true) stops all coroutines, including the credits sequence, so the scene
        // does not load MainMenu afterwards.
        HideCreditsUI();
        RestartGame(true);
    }

    // Вызов из кнопки «На главную»
    public void GoToMainMenuFromCredits(string mainMenuSceneName = "MainMenu")
    {
        // Loads the given scene at once; the default matches the scene used at the end of the
        // credits.
        isCreditsPlaying = false;
        canPause = true; 
        SceneManager.LoadScene(mainMenuSceneName);
    }

    /// <summary>
    /// Returns every credits element to hidden and transparent and stops the credits music.
    /// </summary>
    void HideCreditsUI()
    {
        isCreditsPlaying = false;
        if (creditsBlackScreen != null) creditsBlackScreen.gameObject.SetActive(false);
        if (creditsTextGroup != null)
        {
            creditsTextGroup.alpha = 0f;
            creditsTextGroup.gameObject.SetActive(false);
        }
        if (dedicationGroup != null)
        {
            dedicationGroup.alpha = 0f;
            dedicationGroup.gameObject.SetActive(false);
        }
        if (creditsButtonGroup != null)
        {
            creditsButtonGroup.alpha = 0f;
            creditsButtonGroup.interactable = false;
            creditsButtonGroup.blocksRaycasts = false;
            creditsButtonGroup.gameObject.SetActive(false);
        }
        if (creditsMusicSource != null) creditsMusicSource.Stop();
    }

    /// <summary>
    /// Uses unscaled time, yet frames while PauseMenuManager.isPaused is set add nothing, so the
    /// fade freezes under the pause menu. Mathf.Lerp clamps, so the last frame cannot overshoot the
    /// target.
    /// </summary>
    IEnumerator FadeCanvasGroup(CanvasGroup group, float from, float to, float duration)
    {
        if (group == null) yield break;
        group.alpha = from;
        float t = 0f;
        while (t < duration)
        {
            if (PauseMenuManager.isPaused)
            {
                yield return null;
                continue;
            }

            t += Time.unscaledDeltaTime;
            group.alpha = Mathf.Lerp(from, to, t / duration);
            yield return null;
        }
        group.alpha = to;
    }

    /// <summary>
    /// Keeps the graphic's RGB and changes only alpha; it does not set the starting alpha itself,
    /// so the caller does that.
    /// </summary>
    IEnumerator FadeGraphic(Graphic graphic, float fromAlpha, float toAlpha, float duration)
    {
        if (graphic == null) yield break;
        float t = 0f;
        Color c = graphic.color;
        while (t < duration)
        {
            if (PauseMenuManager.isPaused)
            {
                yield return null;
                continue;
            }

            t += Time.unscaledDeltaTime;
            c.a = Mathf.Lerp(fromAlpha, toAlpha, t / duration);
            graphic.color = c;
            yield return null;
        }
        c.a = toAlpha;
        graphic.color = c;
    }

    /// <summary>
    /// Sets the volume to from at once, then ramps it to to with the same pause-aware unscaled
    /// timing as the other fades.
    /// </summary>
    IEnumerator FadeAudioSource(AudioSource source, float from, float to, float duration)
    {
        if (source == null) yield break;
        float t = 0f;
        source.volume = from;
        while (t < duration)
        {
            if (PauseMenuManager.isPaused)
            {
                yield return null;
                continue;
            }

            t += Time.unscaledDeltaTime;
            source.volume = Mathf.Lerp(from, to, t / duration);
            yield return null;
        }
        source.volume = to;
    }

    /// <summary>
    /// The first call turns on auto-sizing, using the current font size as the maximum and 6 as the
    /// minimum, so longer epilogue texts shrink to fit; the check stops later calls from
    /// overwriting that maximum.
    /// </summary>
    IEnumerator ShowEpilogueScreen(string text, Color color, float holdSeconds)
    {
        if (statusText != null)
        {
            statusText.text = text;
            statusText.color = color;
            statusText.fontMaterial.SetColor("_GlowColor", color);
            statusText.fontMaterial.EnableKeyword("GLOW_ON");

            if (!statusText.enableAutoSizing)
            {
                statusText.fontSizeMax = statusText.fontSize;
                statusText.fontSizeMin = 6f;
                statusText.enableAutoSizing = true;
            }
        }

        yield return new WaitForSeconds(holdSeconds);
    }

    /// <summary>
    /// Stores the timer clamped to its range and rounded to one decimal: 7.46 becomes 74.6, rounds
    /// to 75, and is stored as 7.5. Only the two newest entries are kept.
    /// </summary>
    void RecordInterventionTime()
    {
        float value = Mathf.Clamp(emergencyTimer, 0f, initialEmergencyTimer);
        value = Mathf.Round(value * 10f) / 10f;

        interventionTimes.Add(value);
        if (interventionTimes.Count > 2)
        {
            interventionTimes.RemoveRange(0, interventionTimes.Count - 2);
        }
    }

    /// <summary>
    /// A winning run never records an intervention, so any times shown here come from earlier lost
    /// runs in this scene.
    /// </summary>
    string BuildEpilogueFooter()
    {
        if (interventionTimes.Count == 0)
        {
            return "Попыток вмешательства в работу блока:\n" +
                   "не зафиксировано.";
        }

        if (interventionTimes.Count == 1)
        {
            float only = interventionTimes[interventionTimes.Count - 1];
            return $"Последняя попытка вмешательства:\n{only:F1} сек.";
        }

        float first = interventionTimes[interventionTimes.Count - 2];
        float second = interventionTimes[interventionTimes.Count - 1];
        return $"Последние попытки вмешательства:\n{first:F1} сек / {second:F1} сек.";
    }

    /// <summary>
    /// Disables pausing, moves to Lose and starts the explosion; Update then waits for
    /// waitingForRestartInput.
    /// </summary>
    void LoseGame()
    {
        canPause = false; 
        currentPhase = GamePhase.Lose;
        explosionTriggered = true;
        StartCoroutine(ExplosionSequence());
    }

    /// <summary>
    /// With defaults the timeline runs 1.2 s of explosion, a cut to black, 1.5 s of black, a 3.5 s
    /// panel fade, 3 s of waiting and a 2 s button fade, about 11.2 s before a key restarts.
    /// </summary>
    IEnumerator ExplosionSequence()
    {
        if (rumbleSource != null) rumbleSource.Stop(); 
        if (sirenSource != null) sirenSource.Stop();   

        if (statusText != null)
        {
            statusText.text = "СВЯЗЬ ПОТЕРЯНА.";
            statusText.color = Color.red;
            statusText.fontMaterial.SetColor("_GlowColor", Color.red);
        }

        if (loseScreenText != null)
        {
            // The lose text is chosen here from isAZ5Death, before the panel is shown.
            loseScreenText.text = isAZ5Death ? loseTextAZ5Text : loseTextManualIntervention;
        }

        if (explosionSound != null) explosionSound.Play();
        if (explosionEffect != null) explosionEffect.SetActive(true);
        if (cameraShake != null) cameraShake.SetIntensity(1.0f, true);

        // These first two waits use scaled time; the panel and button fades further down use
        // unscaled time.
        yield return new WaitForSeconds(timeToReachPlayer);

        if (blackScreenFade != null)
        {
            blackScreenFade.gameObject.SetActive(true);
            // Set fully opaque at once, so it is a hard cut, not a fade.
            blackScreenFade.color = Color.black; 
        }

        if (cameraShake != null) cameraShake.SetIntensity(0f, true);
        if (explosionEffect != null) explosionEffect.SetActive(false); 

        if (explosionSound != null) explosionSound.Stop();

        yield return new WaitForSeconds(1.5f);

        if (loseScreenGroup != null)
        {
            loseScreenGroup.gameObject.SetActive(true);
            loseScreenGroup.alpha = 0f;
        }
        if (loseButtonGroup != null)
        {
            loseButtonGroup.alpha = 0f;
            loseButtonGroup.interactable = false;
            loseButtonGroup.blocksRaycasts = false;
        }

        float panelTimer = 0f;
        float panelFadeDuration = 3.5f; 
        while (panelTimer < panelFadeDuration)
        {
            panelTimer += Time.unscaledDeltaTime; 
            float t = panelTimer / panelFadeDuration;
            // SmoothStep eases the panel in, starting and ending slowly.
            if (loseScreenGroup != null) loseScreenGroup.alpha = Mathf.SmoothStep(0f, 1f, t); 
            yield return null;
        }
        if (loseScreenGroup != null) loseScreenGroup.alpha = 1f;

        // The black screen is hidden only after the panel reaches full opacity.
        if (blackScreenFade != null) blackScreenFade.gameObject.SetActive(false);
        yield return new WaitForSecondsRealtime(1f);
        // The two real-time waits add up to 1 s plus loseTextDelay before the buttons appear.
        yield return new WaitForSecondsRealtime(loseTextDelay);

        if (loseButtonGroup != null)
        {
            loseButtonGroup.gameObject.SetActive(true);
            loseButtonGroup.alpha = 0f;
            
            float buttonTimer = 0f;
            while (buttonTimer < loseTextFadeDuration)
            {
                buttonTimer += Time.unscaledDeltaTime; 
                loseButtonGroup.alpha = Mathf.Lerp(0f, 1f, buttonTimer / loseTextFadeDuration);
                yield return null;
            }

            loseButtonGroup.alpha = 1f;
        }

        // From here Update accepts any key to start FadeOutAndRestart.
        waitingForRestartInput = true;
    }

    /// <summary>
    /// Idle instructions shown at start and after every restart.
    /// </summary>
    void ShowIdleStatus()
    {
        if (statusText != null)
        {
            statusText.text = "СИСТЕМА ОЖИДАЕТ ЗАПУСКА\nВключите тумблеры:\n1. Питание СУЗ\n2. Нагнетание контура\n3. Снятие блокировки";
            statusText.color = Color.green;
            statusText.fontMaterial.SetColor("_GlowColor", Color.green);
        }
    }

    /// <summary>
    /// When called from FadeOutAndRestart with false, the calling coroutine survives and the black
    /// screen stays active, so that coroutine can fade it out over the freshly reset scene.
    /// </summary>
    public void RestartGame(bool stopCoroutines = true)
    {
        canPause = true;
        if (stopCoroutines) StopAllCoroutines(); 

        // The handle is cleared even when its coroutine is not stopped.
        tumblerResetCoroutine = null;
        currentPhase = GamePhase.Phase1_Tumblers;
        currentTumblerProgress = 1; 
        currentStabTimer = 0f;
        
        currentPower = initialPower;
        currentPressure = initialPressure;
        emergencyTimer = initialEmergencyTimer;
        meltdownTimer = initialMeltdownTimer;
        silenceTimer = initialSilenceTimer;

        if (syncFadeCoroutine != null && stopCoroutines) StopCoroutine(syncFadeCoroutine);
        // Pitch is set back to 1 in case a reversed fade was cut short.
        if (syncSource != null) { syncSource.Stop(); syncSource.pitch = 1f; }
        if (shutdownSource != null) shutdownSource.Stop();
        if (sirenSource != null) sirenSource.Stop();
        if (explosionEffect != null) explosionEffect.SetActive(false);
        
        if (ambientSource != null && !ambientSource.isPlaying) ambientSource.Play();
        
        // Clears the Phase 3 flags and effects so the next Phase 3 starts its timeline from the
        // top.
        ResetPhase3State();

        if (tumblers != null)
        {
            foreach (var t in tumblers) { if (t != null) t.ResetInstant(); }
        }

        ResetAz5GlassCover();
        // Restores the AZ-5 colliders a manual intervention disabled.
        SetAz5InteractionEnabled(true);

        if (levelStarter != null) levelStarter.SnapToStartingPoint();
        RestoreMainLighting();

        if (stopCoroutines && blackScreenFade != null) blackScreenFade.gameObject.SetActive(false);

        if (loseScreenGroup != null)
        {
            loseScreenGroup.alpha = 0f;
            loseScreenGroup.gameObject.SetActive(false); // Полностью прячем
        }
        if (loseButtonGroup != null)
        {
            loseButtonGroup.alpha = 0f;
            loseButtonGroup.interactable = false;
            loseButtonGroup.blocksRaycasts = false;
        }

        HideCreditsUI();

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        waitingForRestartInput = false; 

        UpdateUI();
        ShowIdleStatus();
    }

    /// <summary>
    /// Fades on scaled time and stops playback at the end; the volume is left at 0, and Phase2Logic
    /// sets it again before replaying.
    /// </summary>
    IEnumerator FadeOutSyncSource(AudioSource source, float duration)
    {
        float startVolume = source.volume;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // The check comes after the frame wait, so a source destroyed mid-fade ends the
            // coroutine.
            if (source == null) yield break;
            source.volume = Mathf.Lerp(startVolume, 0f, elapsed / duration);
            yield return null;
        }
        source.Stop();
    }

    IEnumerator FadeOutAndReverseSyncSource(AudioSource source, float duration)
    {
        float startVolume = source.volume;
        float elapsed = 0f;
        // A negative pitch plays the clip backwards while it fades; pitch returns to 1 after it
        // stops.
        source.pitch = -1f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            if (source == null) yield break;
            source.volume = Mathf.Lerp(startVolume, 0f, elapsed / duration);
            yield return null;
        }
        source.Stop();
        source.pitch = 1f; 
    }

    /// <summary>
    /// The lose panel and buttons fade out over 1.5 s, the game resets with coroutines kept alive,
    /// and then the black cover fades from opaque to clear over another 1.5 s to show the reset
    /// scene.
    /// </summary>
    IEnumerator FadeOutAndRestart()
    {
        waitingForRestartInput = false;
        
        if (blackScreenFade != null)
        {
            blackScreenFade.gameObject.SetActive(true);
            blackScreenFade.color = Color.black;
        }

        float timer = 0f;
        float fadeTime = 1.5f; 

        while (timer < fadeTime)
        {
            timer += Time.unscaledDeltaTime; 
            float t = timer / fadeTime;
            
            if (loseScreenGroup != null) loseScreenGroup.alpha = 1f - t;
            if(loseButtonGroup != null) loseButtonGroup.alpha = 1f - t;
            
            yield return null;
        }
        if (loseScreenGroup != null) loseScreenGroup.alpha = 0f; 
        if(loseButtonGroup != null) loseButtonGroup.alpha = 0f;

        // False keeps this coroutine alive through the reset, so the fade-in below can still run.
        RestartGame(false); 

        if (blackScreenFade != null)
        {
            blackScreenFade.gameObject.SetActive(true);
            blackScreenFade.color = Color.black;
            
            timer = 0f;
            
            while (timer < fadeTime)
            {
                timer += Time.unscaledDeltaTime; 
                blackScreenFade.color = new Color(0, 0, 0, 1f - (timer / fadeTime));
                yield return null;
            }
            blackScreenFade.gameObject.SetActive(false);
        }
    }
}
