using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Sequence: fade in from black, wait, show the prompt, then any key or ContinueToGame fades out
/// and loads nextSceneName.
/// </summary>
public class BriefingManager : MonoBehaviour
{
    [Header("Настройки экрана")]
    public Image fadeScreen;
    public string nextSceneName = "MainGame";
    public float fadeDuration = 1.5f;

    [Header("Настройки текста продолжения")]
    public CanvasGroup continueTextGroup; // Сюда перетащишь объект Continue_Text
    [Tooltip("Сколько секунд ждем перед появлением текста")]
    public float textDelay = 2f;
    [Tooltip("Скорость плавного появления текста")]
    public float textFadeDuration = 1f;

    private bool isTransitioning = false;
    private bool canSkip = false; // Пока false, пропуск заблокирован

    void Start()
    {
        // При старте делаем текст полностью прозрачным (скрываем)
        if (continueTextGroup != null)
        {
            continueTextGroup.alpha = 0f;
        }
        
        StartCoroutine(BriefingSequence());
    }

    void Update()
    {
        // Проверяем нажатие любой клавиши ТОЛЬКО если canSkip равно true
        if (canSkip && !isTransitioning && Input.anyKeyDown)
        {
            ContinueToGame();
        }
    }

    public void ContinueToGame()
    {
        if (!isTransitioning && canSkip)
        {
            StartCoroutine(FadeOutAndLoad());
        }
    }

    IEnumerator BriefingSequence()
    {
        // Blocks skipping while the opening fade runs.
        isTransitioning = true;

        // 1. Плавное исчезновение черного экрана
        if (fadeScreen != null)
        {
            Color startColor = fadeScreen.color;
            Color endColor = new Color(startColor.r, startColor.g, startColor.b, 0f);
            float timer = 0f;

            // A fadeDuration of 0 or less skips the loop, so the screen keeps its starting alpha.
            while (timer < fadeDuration)
            {
                timer += Time.deltaTime;
                fadeScreen.color = Color.Lerp(startColor, endColor, timer / fadeDuration);
                yield return null;
            }
        }

        // Skipping still waits for canSkip, which is set only after the prompt has fully appeared.
        isTransitioning = false;

        // 2. Ждем заданное время (чтобы игрок успел прочитать текст)
        yield return new WaitForSeconds(textDelay);

        // 3. Плавно выводим текст "Press any key"
        if (continueTextGroup != null)
        {
            float textTimer = 0f;
            while (textTimer < textFadeDuration)
            {
                textTimer += Time.deltaTime;
                // Плавно меняем альфа текста с 0 a 1
                continueTextGroup.alpha = Mathf.Lerp(0f, 1f, textTimer / textFadeDuration);
                yield return null;
            }
            // Гарантируем, что текст полностью виден в конце
            continueTextGroup.alpha = 1f;
        }

        // 4. Теперь открываем возможность нажать кнопку для пропуска
        canSkip = true;
    }

    IEnumerator FadeOutAndLoad()
    {
        isTransitioning = true;
        // Clearing both flags stops a second key press from starting another fade and load.
        canSkip = false; // Выключаем пропуск, чтобы нельзя было нажать дважды

        if (PersistentMusic.instance != null)
        {
            PersistentMusic.instance.FadeOutMusic(fadeDuration);
        }

        // Текст может быть уже полностью видим. Плавно гасим и его, и черный экран.
        float startTextAlpha = continueTextGroup != null ? continueTextGroup.alpha : 0f;

        if (fadeScreen != null)
        {
            // The black screen catches pointer input during fade out, so UI under it can't be
            // clicked.
            fadeScreen.raycastTarget = true;

            Color startColor = fadeScreen.color;
            Color endColor = new Color(startColor.r, startColor.g, startColor.b, 1f); // Делаем экран полностью черным (alpha = 1)
            float timer = 0f;

            while (timer < fadeDuration)
            {
                timer += Time.deltaTime;
                float normalizedT = timer / fadeDuration;
                fadeScreen.color = Color.Lerp(startColor, endColor, normalizedT);
                if (continueTextGroup != null)
                {
                    continueTextGroup.alpha = Mathf.Lerp(startTextAlpha, 0f, normalizedT);
                }
                yield return null;
            }
        }

      
        // Loads even when fadeScreen is missing, but only without a fade.
        SceneManager.LoadScene(nextSceneName);
    }
}
