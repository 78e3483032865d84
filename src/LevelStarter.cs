/*
 * Moves a chosen transform to a start point when the scene begins and, if a fade image is set,
 * fades that image from opaque to transparent over fadeDuration. SnapToStartingPoint copies the
 * start point's position and rotation. It then clears Cinemachine's previous-frame state and
 * writes the start angles into the PanTilt axes, so the camera components agree with the new pose.
 * Start calls the snap first, then begins the fade coroutine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Unity.Cinemachine;

public class LevelStarter : MonoBehaviour
{
    [Header("Настройки позиции")]
    [Tooltip("Объект, который нужно переместить (Main Camera, Player, или сам Cinemachine-виртуальный camera)")]
    public Transform playerCamera;
    
    [Tooltip("Точка, куда нужно поставить камеру на старте")]
    public Transform startingPoint;

    [Header("Настройки появления")]
    [Tooltip("Тот самый черный экран в Canvas")]
    public Image fadeScreen;
    public float fadeDuration = 2.0f; // Время затухания черного экрана

    private void Start()
    {
        SnapToStartingPoint();

        if (fadeScreen != null)
        {
            StartCoroutine(FadeInRoutine());
        }
    }

    public void SnapToStartingPoint()
    {
        // If either reference is unassigned the snap does nothing, and the camera keeps its scene
        // position.
        if (playerCamera == null || startingPoint == null) return;

        // Переносим позицию и поворот оригинального объекта
        playerCamera.position = startingPoint.position;
        playerCamera.rotation = startingPoint.rotation;

        // Сбрасываем историю позиций Cinemachine, если она есть на камере
        CinemachineCamera vCam = playerCamera.GetComponent<CinemachineCamera>();
        if (vCam != null)
        {
            // Marking the previous state invalid makes Cinemachine treat the next frame as a cut,
            // so it does not blend or damp from the old position.
            vCam.PreviousStateIsValid = false;
        }

        // Синхронизируем углы обзора Cinemachine PanTilt
        CinemachinePanTilt panTilt = playerCamera.GetComponent<CinemachinePanTilt>();
        if (panTilt != null)
        {
            // Конвертируем мировой поворот стартовой точки в локальные
            // эйлеровы углы относительно родителя
            Vector3 localEulers = startingPoint.eulerAngles;
            
            // Without a parent, local and world rotation are the same, so the world Euler angles
            // set above are used unchanged.
            if (playerCamera.parent != null)
            {
                // Находим пространственное значение
                localEulers = (Quaternion.Inverse(playerCamera.parent.rotation) * startingPoint.rotation).eulerAngles;
            }

            // eulerAngles are in 0..360, so values above 180 are turned into signed angles: a yaw
            // of 350 becomes -10, and a yaw of 90 stays 90.
            float panValue = localEulers.y > 180 ? localEulers.y - 360 : localEulers.y;
            float tiltValue = localEulers.x > 180 ? localEulers.x - 360 : localEulers.x;

            panTilt.PanAxis.Value = panValue;
            panTilt.TiltAxis.Value = tiltValue;
        }
    }

    private IEnumerator FadeInRoutine()
    {
        fadeScreen.gameObject.SetActive(true);
        // While fading, the image catches raycasts, so UI elements behind it cannot be clicked.
        fadeScreen.raycastTarget = true;

        Color startColor = fadeScreen.color;
        // Alpha is forced to 1 whatever the image's inspector color was; only the RGB channels are
        // kept.
        startColor.a = 1f;
        fadeScreen.color = startColor;

        Color endColor = new Color(startColor.r, startColor.g, startColor.b, 0f);
        float timer = 0f;

        // On the last pass t is 1 or more and Color.Lerp clamps it, so the image ends fully
        // transparent. If fadeDuration is 0 or less the loop never runs and the image keeps alpha
        // 1.
        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            float t = timer / fadeDuration;
            fadeScreen.color = Color.Lerp(startColor, endColor, t);
            yield return null;
        }

        // The image stays active at alpha 0 but stops blocking clicks.
        fadeScreen.raycastTarget = false;
    }
}
