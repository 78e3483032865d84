/*
 * Each frame casts a ray from the center of the main camera's view. When the ray hits a control,
 * recognized by object name or the Button tag, it shows a press or hold prompt and turns left
 * clicks into GameManager calls. Tumbler_N objects call PressTumbler with the parsed number.
 * Bait_Button and other Button-tagged objects fire one click. The four power and pressure objects
 * start a hold that changes the value every frame until the mouse is released. Hold state is kept
 * apart from hover state, so a hold keeps running after the ray leaves the button, while pause and
 * credits clear both and skip all input.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerInteract : MonoBehaviour
{
    [Header("Ссылка на менеджер игры")]
    public GameManager gameManager;

    [Header("Настройки луча")]
    public float interactDistance = 3f;

    [Header("Подсказка возле прицела")]
    [Tooltip("TMP-текст на Canvas возле центрального прицела")]
    public TMP_Text interactionPromptText;
    [Tooltip("Текст при наведении на тумблеры и АЗ-5")]
    public string pressPromptText = "НАЖАТЬ";
    [Tooltip("Текст при наведении на кнопки изменения мощности/давления")]
    public string holdPromptText = "ЗАЖАТЬ";

    private string currentPromptText; // null = подсказка скрыта
    /// <summary>
    /// Mirrors the CanvasGroup alpha, so alpha is written only when visibility actually changes,
    /// not every frame.
    /// </summary>
    private bool promptVisible;
    private CanvasGroup interactionPromptCanvasGroup;

    /// <summary>
    /// Подсказка показывается и скрывается через alpha у CanvasGroup на тексте подсказки.
    /// </summary>
    void Start()
    {
        // Camera.main may still be null here; Update retries until a camera exists.
        mainCam = Camera.main;

        // Блокируем курсор по центру экрана при запуске
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (gameManager == null)
        {
            // Falls back to the first GameManager in the scene when none is assigned in the
            // inspector.
            gameManager = FindFirstObjectByType<GameManager>();
        }

        if (interactionPromptText != null)
        {
            // Подсказка не участвует в раскладке родителя.
            LayoutElement promptLayout = interactionPromptText.GetComponent<LayoutElement>();
            // A LayoutElement already on the prompt is reused; one is added only if missing.
            if (promptLayout == null)
            {
                promptLayout = interactionPromptText.gameObject.AddComponent<LayoutElement>();
            }
            promptLayout.ignoreLayout = true;

            // The prompt must not catch UI raycasts, or it could intercept clicks meant for other
            // UI elements.
            interactionPromptText.raycastTarget = false;
            // The text component stays enabled; showing and hiding is done only through the
            // CanvasGroup alpha.
            interactionPromptText.enabled = true;

            // Видимостью подсказки управляет CanvasGroup: готовый из сцены берётся как есть,
            // иначе добавляется. При старте подсказка скрыта.
            interactionPromptCanvasGroup = interactionPromptText.GetComponent<CanvasGroup>();
            if (interactionPromptCanvasGroup == null)
            {
                interactionPromptCanvasGroup = interactionPromptText.gameObject.AddComponent<CanvasGroup>();
            }
            interactionPromptCanvasGroup.alpha = 0f;
            interactionPromptCanvasGroup.interactable = false;
            interactionPromptCanvasGroup.blocksRaycasts = false;
        }

        // Starts in step with alpha 0, which UpdateInteractionPrompt and HideInteractionPrompt
        // rely on.
        promptVisible = false;
        currentPromptText = null;
    }

    void Update()
    {
        // Во время паузы (открыто меню настроек) подсказка скрыта, зажатие сбрасывается.
        if (PauseMenuManager.isPaused)
        {
            ResetHover();
            HideInteractionPrompt();
            activeHoldName = "";
            activeHoldController = null;
            return;
        }

        // Во время титров пульт не интерактивен.
        if (GameManager.isCreditsPlaying)
        {
            ResetHover();
            HideInteractionPrompt();
            activeHoldName = "";
            activeHoldController = null;
            currentButtonController = null;
            return;
        }

        // Камера могла появиться уже после Start.
        if (mainCam == null)
        {
            mainCam = Camera.main;
            if (mainCam == null)
            {
                // Without a camera the whole frame is skipped, including any running hold.
                return;
            }
        }

        // Отпускание ЛКМ завершает зажатие, даже если курсор за пределами Collider-а.
        if (Input.GetMouseButtonUp(0))
        {
            // Checked before the raycast, so a release ends the hold in the same frame, before the
            // hold block at the end of Update.
            activeHoldName = "";
            activeHoldController = null;
        }

        // Viewport point (0.5, 0.5) is the screen center; a hit farther than interactDistance
        // counts as a miss and resets hover.
        RaycastHit hit;
        // Кидаем луч ровно из центра экрана (прицела)
        if (Physics.Raycast(mainCam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)), out hit, interactDistance))
        {
            GameObject hoveredObject = hit.collider.gameObject;
            string objName = hoveredObject.name;

            // Проверяем, наводим ли мы курсор на кнопки/тумблеры
            if (objName.StartsWith("Tumbler_") || objName == "Power_Plus" || objName == "Power_Minus" || objName == "Pressure_Plus" || objName == "Pressure_Minus" || objName == "Bait_Button" || hit.collider.CompareTag("Button"))
            {
                // The controller is looked up only when a new object is hovered, not every frame;
                // it stays null if the object has no PhysicalButtonController.
                if (lastHoveredObject != hoveredObject)
                {
                    lastHoveredObject = hoveredObject;
                    currentButtonController = hoveredObject.GetComponent<PhysicalButtonController>();
                }

                UpdateInteractionPrompt(objName);
            }
            else
            {
                ResetHover();
            }

            // Если нажали ЛКМ, выполняем соответствующее действие
            if (Input.GetMouseButtonDown(0))
            {
                if (objName.StartsWith("Tumbler_"))
                {
                    // For example "Tumbler_12" gives "12" and branchId 12; a non-numeric suffix is
                    // ignored without any call.
                    string numberPart = objName.Replace("Tumbler_", "");
                    if (int.TryParse(numberPart, out int branchId))
                    {
                        gameManager.PressTumbler(branchId);
                    }
                }
                else if (objName == "Bait_Button" || hit.collider.CompareTag("Button"))
                {
                    // Power and pressure buttons tagged Button are excluded here so they never
                    // fire EmergencyClick; they go to the hold branch below.
                    if (objName != "Power_Plus" && objName != "Power_Minus" && objName != "Pressure_Plus" && objName != "Pressure_Minus")
                    {
                        // Одиночное нажатие кнопки АЗ-5
                        if (currentButtonController != null) currentButtonController.SingleClick();
                        // Bait_Button goes to BaitButtonClick; every other Button-tagged object
                        // triggers EmergencyClick.
                        if (objName == "Bait_Button") gameManager.BaitButtonClick(); else gameManager.EmergencyClick();
                    }
                }

                // Matched by name alone, so a hold starts even on an untagged power or pressure
                // object.
                if (objName == "Power_Plus" || objName == "Power_Minus" || objName == "Pressure_Plus" || objName == "Pressure_Minus")
                {
                    activeHoldName = objName;
                    // The hold keeps the controller it started on, independent of what is hovered
                    // later.
                    activeHoldController = currentButtonController;
                }
            }
        }
        else
        {
            ResetHover();
        }

        // Непрерывное изменение мощности или давления, пока кнопка зажата
        if (Input.GetMouseButton(0) && activeHoldName != "")
        {
            // The amount scales with frame time. For example, a powerChangeSpeed of 10 at 60 fps
            // adds about 0.167 per frame, so about 10 per second at any frame rate.
            if (activeHoldName == "Power_Plus") gameManager.IncreasePower(gameManager.powerChangeSpeed * Time.deltaTime);
            else if (activeHoldName == "Power_Minus") gameManager.DecreasePower(gameManager.powerChangeSpeed * Time.deltaTime);
            else if (activeHoldName == "Pressure_Plus") gameManager.IncreasePressure(gameManager.pressureChangeSpeed * Time.deltaTime);
            else if (activeHoldName == "Pressure_Minus") gameManager.DecreasePressure(gameManager.pressureChangeSpeed * Time.deltaTime);

            // Кнопка остаётся нажатой, пока её держат.
            if (activeHoldController != null)
            {
                // Called every frame of the hold so the button stays visually pressed.
                activeHoldController.HoldDown();
            }
        }
    }

    private bool IsHoldControl(string objName)
    {
        return objName == "Power_Plus" || objName == "Power_Minus" || objName == "Pressure_Plus" || objName == "Pressure_Minus";
    }

    private void UpdateInteractionPrompt(string objName)
    {
        if (interactionPromptText == null)
        {
            return;
        }

        // Hold controls get holdPromptText; tumblers, Bait_Button and Button-tagged objects get
        // pressPromptText.
        string desiredText = IsHoldControl(objName) ? holdPromptText : pressPromptText;
        if (currentPromptText != desiredText)
        {
            currentPromptText = desiredText;
            interactionPromptText.text = desiredText;
        }

        // Показываем подсказку, если она была скрыта.
        if (!promptVisible)
        {
            promptVisible = true;
            if (interactionPromptCanvasGroup != null)
            {
                interactionPromptCanvasGroup.alpha = 1f;
            }
        }
    }

    private void HideInteractionPrompt()
    {
        if (interactionPromptText == null)
        {
            return;
        }

        if (promptVisible)
        {
            promptVisible = false;
            if (interactionPromptCanvasGroup != null)
            {
                interactionPromptCanvasGroup.alpha = 0f;
            }
        }
    }

    private void ResetHover()
    {
        HideInteractionPrompt();
        // Clearing the last object forces the controller to be looked up again on the next hover,
        // even for the same object.
        lastHoveredObject = null;
        currentButtonController = null;
    }

    private GameObject lastHoveredObject;
    private PhysicalButtonController currentButtonController;
    /// <summary>
    /// An empty string means no hold is active; Update compares against "" rather than null.
    /// </summary>
    private string activeHoldName = "";
    private PhysicalButtonController activeHoldController;
    private Camera mainCam;
}
