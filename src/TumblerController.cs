/*
 * Turns a tumbler between two local Euler angles with a coroutine that eases toward the target
 * each frame. A one-shot click plays on each real state change, and ResetInstant snaps back to off
 * without sound. isOn guards TurnOn and TurnOff, so repeated calls do nothing. Each new turn stops
 * the running rotation first, so two coroutines never fight over the transform.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Логика управления тумблерами.
/// Плавный поворот между положениями «выкл»/«вкл» со звуком щелчка.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class TumblerController : MonoBehaviour
{
    [Header("Углы поворота (Rotation)")]
    public Vector3 offRotation;
    public Vector3 onRotation;

    [Header("Настройки")]
    public float rotationSpeed = 15f;

    [Header("Звук")]
    public AudioClip clickSound;

    private Coroutine rotateCoroutine;
    private AudioSource audioSource;
    public bool isOn = false;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1f; // Объемный звук
        audioSource.minDistance = 1f;
        audioSource.maxDistance = 10f;

        // Start forces the off pose and isOn false, whatever the inspector held.
        transform.localRotation = Quaternion.Euler(offRotation);
        isOn = false;
    }

    public void TurnOn()
    {
        if (isOn) return;
        isOn = true;
        if (rotateCoroutine != null) StopCoroutine(rotateCoroutine);
        rotateCoroutine = StartCoroutine(RotateTumbler(onRotation));
        PlayClick();
    }

    public void TurnOff()
    {
        if (!isOn) return;
        isOn = false;
        if (rotateCoroutine != null) StopCoroutine(rotateCoroutine);
        rotateCoroutine = StartCoroutine(RotateTumbler(offRotation));
        PlayClick();
    }

    public void ResetInstant()
    {
        if (rotateCoroutine != null) { StopCoroutine(rotateCoroutine); rotateCoroutine = null; }
        isOn = false;
        transform.localRotation = Quaternion.Euler(offRotation);
    }

    private void PlayClick()
    {
        if (clickSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(clickSound);
        }
    }

    private IEnumerator RotateTumbler(Vector3 targetEuler)
    {
        Quaternion targetRot = Quaternion.Euler(targetEuler);

        while (Quaternion.Angle(transform.localRotation, targetRot) > 0.5f)
        {
            // Each frame covers a fraction of the remaining angle. For example, at 60 fps and
            // speed 15 the tumbler moves a quarter of the way, so the approach slows down and the
            // 0.5-degree cutoff then snaps it exactly onto the target.
            transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRot, Time.deltaTime * rotationSpeed);
            yield return null;
        }
        transform.localRotation = targetRot;
    }
}
