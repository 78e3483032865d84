/*
 * Jitters this transform's local position with Perlin noise whose strength eases toward intensity,
 * set directly or through SetIntensity. Update moves currentIntensity toward that target. It then
 * offsets X and Y from the position captured in Start, or eases back to that position once the
 * strength reaches 0.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    [Tooltip("Целевая сила тряски (0 = выключено). Управляется извне.")]
    [Range(0f, 1f)]
    public float intensity = 0f;

    [Tooltip("Максимальное смещение камеры в локальных координатах при intensity = 1")]
    public float maxOffset = 0.03f;
    public float noiseSpeed = 25f;

    [Header("Настройки плавности")]
    [Tooltip("Скорость плавного затухания тряски, когда её выключают")]
    public float fadeOutSpeed = 1.2f;
    [Tooltip("Скорость нарастания тряски")]
    public float fadeInSpeed = 4f;

    private Vector3 originalLocalPosition;
    private float seedX;
    private float seedY;
    /// <summary>
    /// Strength actually applied; with defaults it rises from 0 to 1 in 0.25 s and falls back in
    /// about 0.83 s.
    /// </summary>
    private float currentIntensity = 0f;

    void Start()
    {
        originalLocalPosition = transform.localPosition;
        // Separate random rows of the noise field keep X and Y from moving in step.
        seedX = Random.value * 100f;
        seedY = Random.value * 100f;
    }

    void Update()
    {
        // Плавное изменение силы тряски
        if (currentIntensity < intensity)
        {
            currentIntensity = Mathf.MoveTowards(currentIntensity, intensity, Time.deltaTime * fadeInSpeed);
        }
        else
        {
            currentIntensity = Mathf.MoveTowards(currentIntensity, intensity, Time.deltaTime * fadeOutSpeed);
        }

        // Если тряска полностью затихла, возвращаем камеру в идеальную точку слежения
        if (currentIntensity <= 0f)
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, originalLocalPosition, Time.deltaTime * 5f);
            return;
        }

        // Шумовая функция строго для локальных смещений
        float offsetX = (Mathf.PerlinNoise(Time.time * noiseSpeed, seedX) - 0.5f) * 2f * maxOffset * currentIntensity;
        float offsetY = (Mathf.PerlinNoise(Time.time * noiseSpeed, seedY) - 0.5f) * 2f * maxOffset * currentIntensity;

        // Применяем шум только к локальной позиции (смещение внутри модели игрока)
        transform.localPosition = originalLocalPosition + new Vector3(offsetX, offsetY, 0f);
    }

    // Метод для приема данных извне
    public void SetIntensity(float value, bool immediate = false)
    {
        intensity = Mathf.Clamp01(value);
        // immediate skips the fade; the return to rest after reaching 0 still eases.
        if (immediate)
        {
            currentIntensity = intensity;
        }
    }
}
