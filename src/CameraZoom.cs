/*
 * Scroll wheel input shifts a target field of view within minFOV..maxFOV, and the Cinemachine lens
 * FOV eases toward it each frame.
 */
using UnityEngine;
using Unity.Cinemachine;

[RequireComponent(typeof(CinemachineCamera))]
public class CameraZoom : MonoBehaviour
{
    [Header("Настройки зума (FOV)")]
    [Tooltip("Стандартный угол обзора (отдаление)")]
    public float maxFOV = 60f; 
    [Tooltip("Минимальный угол обзора (максимальное приближение)")]
    public float minFOV = 20f; 

    [Header("Настройки скорости")]
    [Tooltip("Насколько сильно колесико меняет цель приближения")]
    public float zoomSensitivity = 30f; 
    [Tooltip("Скорость плавного перетекания камеры к цели")]
    public float zoomSmoothness = 10f; 

    private CinemachineCamera vCam;
    private float targetFOV;

    void Start()
    {
        vCam = GetComponent<CinemachineCamera>();
        if (vCam != null)
        {
            targetFOV = vCam.Lens.FieldOfView;
        }
    }

    void Update()
    {
        float scrollInput = Input.GetAxis("Mouse ScrollWheel");
        
        if (Mathf.Abs(scrollInput) > 0.01f)
        {
            // Scrolling forward lowers the FOV to zoom in; a 0.1 step with sensitivity 30 moves
            // the target by 3 degrees.
            targetFOV -= scrollInput * zoomSensitivity;
            targetFOV = Mathf.Clamp(targetFOV, minFOV, maxFOV);
        }

        if (vCam != null)
        {
            // Covers deltaTime × zoomSmoothness of the remaining gap, about a sixth per frame at
            // 60 fps with the default 10.
            vCam.Lens.FieldOfView = Mathf.Lerp(vCam.Lens.FieldOfView, targetFOV, Time.deltaTime * zoomSmoothness);
        }
    }
}
