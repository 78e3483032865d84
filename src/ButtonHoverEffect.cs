using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    [Header("Настройки увеличения")]
    public float hoverScaleMultiplier = 1.1f;
    public float scaleSpeed = 15f;

    [Header("Звуки")]
    public AudioClip hoverSound; // Звук наведения
    public AudioClip clickSound; // Звук нажатия

    private Vector3 originalScale;
    private Vector3 targetScale;
    /// <summary>
    /// Shared by all buttons and kept across scenes, so it is created only once per run.
    /// </summary>
    private static AudioSource sfxSource; // Статический источник для всех кнопок, чтобы звуки не обрывались

    void Start()
    {
        originalScale = transform.localScale;
        targetScale = originalScale;

        // Создаем аудиоплеер один раз, если его еще нет
        if (sfxSource == null)
        {
            GameObject sfxObj = new GameObject("UI_SFX_Player");
            sfxSource = sfxObj.AddComponent<AudioSource>();
            sfxSource.playOnAwake = false;
            sfxSource.spatialBlend = 0; // 2D-звук (UI не имеет позиции)
            sfxSource.ignoreListenerPause = true; // Звук будет играть даже при паузе
            DontDestroyOnLoad(sfxObj); // Не уничтожать при смене сцен
        }
    }

    void Update()
    {
        // Unscaled time keeps the hover scaling working while timeScale is 0, for example in a
        // pause menu.
        transform.localScale = Vector3.Lerp(transform.localScale, targetScale, Time.unscaledDeltaTime * scaleSpeed);
    }

    // Срабатывает, когда курсор навелся на объект
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Scales from the size captured in Start, so repeated enters never compound.
        targetScale = originalScale * hoverScaleMultiplier;
        
        // Воспроизводим звук наведения
        if (hoverSound != null)
        {
            // PlayOneShot overlaps clips, so a quick hover then click doesn't cut off the first
            // sound.
            sfxSource.PlayOneShot(hoverSound);
        }
    }

    // Срабатывает, когда курсор ушел с объекта
    public void OnPointerExit(PointerEventData eventData)
    {
        targetScale = originalScale;
    }

    // Срабатывает в момент клика
    public void OnPointerDown(PointerEventData eventData)
    {
        // Воспроизводим звук нажатия
        if (clickSound != null)
        {
            sfxSource.PlayOneShot(clickSound);
        }
    }
}
