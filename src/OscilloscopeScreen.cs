/*
 * Draws a scrolling trace of GameManager's currentPower or currentPressure on a LineRenderer in
 * local space, bent toward negative local z at the centre to look like a curved screen. Each
 * Update first checks power: the screen is lit only if the tumbler at powerTumblerId is on or
 * GameManager forces screens on. When unlit, the line is hidden and the sample buffer is filled
 * with the current value. When lit, the buffer shifts one step and takes a new sample with a small
 * sine wobble. DrawGraph then maps the samples to vertices with Perlin noise, and UpdateColor
 * picks green or red against the target and tolerance. Start must run before Update, because it
 * creates dataPoints.
 */
using UnityEngine;
using Unity.Cinemachine;

[RequireComponent(typeof(LineRenderer))]
public class OscilloscopeScreen : MonoBehaviour
{
    [Header("Связь с логикой")]
    public GameManager gameManager;
    
    // Состояние экрана определяется конкретным тумблером
    [Header("Питание экрана (Цепь)")]
    [Tooltip("Номер тумблера (1, 2 или 3), который подает фазу на этот монитор")]
    public int powerTumblerId = 1;
    
    /// <summary>
    /// Chooses which GameManager value is read, and which target and tolerance the color check
    /// uses.
    /// </summary>
    public enum DataType { Power, Pressure }
    public DataType dataTypeToDisplay;

    [Header("Настройки графика")]
    public int resolution = 100;
    public float graphWidth = 2f;
    public float graphHeight = 1f;
    
    // ПАРАМЕТР ВЫПУКЛОСТИ ЭКРАНА
    [Header("Выпуклость монитора")]
    public float curveDepth = 0.1f; 
    
    public float maxValue = 120f;
    [Header("Масштаб значений")]
    public float minValue = 0f;

    [Header("Аналоговый шум (ЭЛТ)")]
    public float noiseAmplitude = 0.05f;
    public float noiseSpeed = 20f;

    [Header("Оживление графика (Имитация сигнала)")]
    [Tooltip("Скорость бегущей волны")]
    public float visualWaveSpeed = 5f; 
    [Tooltip("Размер волны (в процентах от шкалы), чтобы линия не казалась мертвой при заморозке")]
    public float visualWaveSize = 0.03f; 

    [Header("Цвета")]
    [ColorUsage(true, true)] public Color normalColor = Color.green;
    [ColorUsage(true, true)] public Color dangerColor = Color.red;

    private LineRenderer lineRenderer;
    private float[] dataPoints;
    private Material lineMaterial;
    private Color currentLineColor;

    // Следим за изменением состояния питания (включили/выключили), чтобы сразу применить цвет
    private bool wasActiveLastFrame = false;

    void Start()
    {
        resolution = Mathf.Max(2, resolution);
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = resolution; 
        lineRenderer.useWorldSpace = false; 
        lineMaterial = lineRenderer.material;
        currentLineColor = normalColor;

        // The color keys are white, so the gradient only changes alpha: transparent at the left
        // end (the oldest samples), fully opaque from 70% of the length onward.
        Gradient grad = new Gradient();
        grad.SetKeys(
            new GradientColorKey[] { 
                new GradientColorKey(Color.white, 0.0f), 
                new GradientColorKey(Color.white, 1.0f) 
            },
            new GradientAlphaKey[] { 
                new GradientAlphaKey(0.0f, 0.0f), 
                new GradientAlphaKey(1.0f, 0.7f), 
                new GradientAlphaKey(1.0f, 1.0f) 
            }
        );
        lineRenderer.colorGradient = grad;

        dataPoints = new float[resolution];
        // The line stays hidden until Update finds that the screen has power.
        lineRenderer.enabled = false; // Выключаем при инициализации
    }

    void Update()
    {
        // Блокировка, если менеджера нет
        if (gameManager == null) 
        {
            lineRenderer.enabled = false;
            wasActiveLastFrame = false;
            return;
        }

        // Проверяем питание этого конкретного экрана:
        // Он горит, если ИЛИ тумблер этого монитора запитан, ИЛИ глобальный флаг форса активен
        bool hasPhase = false;
        // powerTumblerId is 1-based; if it is out of range or the array is null, only the forced
        // flag can light the screen.
        if (gameManager.tumblers != null && powerTumblerId > 0 && powerTumblerId <= gameManager.tumblers.Length)
        {
            TumblerController t = gameManager.tumblers[powerTumblerId - 1];
            hasPhase = (t != null && t.isOn);
        }

        bool isScreenReallyActive = hasPhase || gameManager.AreScreensForcedOn();

        if (!isScreenReallyActive)
        {
            lineRenderer.enabled = false;
            wasActiveLastFrame = false;

            // Заполняем буфер текущим значением для мгновенного рендера после включения
            float deadValue = GetCurrentValue();
            for (int i = 0; i < resolution; i++)
            {
                dataPoints[i] = deadValue;
            }
            return;
        }

        lineRenderer.enabled = true;

        // --- 1. ИСТОРИЯ ДАННЫХ ---
        for (int i = 0; i < resolution - 1; i++)
        {
            dataPoints[i] = dataPoints[i + 1];
        }

        // --- 2. ВИЗУАЛЬНАЯ ИМИТАЦИЯ ---
        float physicalValue = GetCurrentValue();
        float scaleRange = maxValue - minValue;
        // With the defaults, at the moment the sine is 1 the sample is raised by 3.6; the wobble
        // keeps a steady value from drawing as a dead straight line.
        float waveOffset = Mathf.Sin(Time.time * visualWaveSpeed) * (scaleRange * visualWaveSize);
        float finalGraphValue = physicalValue + waveOffset;

        dataPoints[resolution - 1] = finalGraphValue;

        // --- 3. ОТРИСОВКА ---
        DrawGraph();
        // The color is judged on the value without the wobble, so the wobble alone cannot push it
        // out of tolerance.
        UpdateColor(physicalValue, !wasActiveLastFrame); // Цвет по значению без волны
        wasActiveLastFrame = true;
    }

    private float GetCurrentValue()
    {
        if (gameManager == null) return 0f;
        return (dataTypeToDisplay == DataType.Power) ? gameManager.currentPower : gameManager.currentPressure;
    }

    private void UpdateColor(float logicalValue, bool snapColor)
    {
        if (gameManager == null) return;

        bool isInRange = false;
        // A value is in range when it is within tolerance of the target: with a target of 100 and
        // a tolerance of 5, 104 is green and 106 is red.
        if (dataTypeToDisplay == DataType.Power)
            isInRange = Mathf.Abs(logicalValue - gameManager.targetPower) <= gameManager.powerTolerance;
        else
            isInRange = Mathf.Abs(logicalValue - gameManager.targetPressure) <= gameManager.pressureTolerance;

        Color targetColor = isInRange ? normalColor : dangerColor;

        if (snapColor)
            currentLineColor = targetColor;
        else
            currentLineColor = Color.Lerp(currentLineColor, targetColor, Time.deltaTime * 5f);

        // Only materials with a _BaseColor property are tinted; any other material keeps its own
        // color.
        if (lineMaterial.HasProperty("_BaseColor"))
        {
            lineMaterial.SetColor("_BaseColor", currentLineColor);
        }
    }

    private void DrawGraph()
    {
        for (int i = 0; i < resolution; i++)
        {
            // Sample 0 lands at the left edge (-graphWidth/2), and the last sample at the right
            // edge.
            float xPos = Mathf.Lerp(-graphWidth / 2f, graphWidth / 2f, (float)i / (resolution - 1));
            float yNormalized = Mathf.InverseLerp(minValue, maxValue, dataPoints[i]);
            float yPos = Mathf.Lerp(-graphHeight / 2f, graphHeight / 2f, yNormalized);

            // Perlin noise in 0..1 is shifted to -0.5..0.5 and scaled, giving ±0.025 with the
            // defaults; the i * 0.1 input makes each vertex jitter differently.
            float noiseOffset = (Mathf.PerlinNoise(Time.time * noiseSpeed, i * 0.1f) - 0.5f) * noiseAmplitude;
            yPos += noiseOffset;

            float normalizedX = xPos / (graphWidth / 2f);
            float normalizedY = yPos / (graphHeight / 2f);
            float x2 = normalizedX * normalizedX;
            float y2 = normalizedY * normalizedY;
            // depth is 1 at the centre and 0 on the edges where |x| or |y| is 1; so the centre
            // point gets z = -curveDepth (-0.1 by default) and the edges stay at z = 0.
            float depth = (1f - x2) * (1f - y2); 
            float zPos = -depth * curveDepth; 

            lineRenderer.SetPosition(i, new Vector3(xPos, yPos, zPos));
        }
    }
}
