/*
 * Moves a button between its rest position and a pressed offset, and plays a 3D click each time it
 * goes down. It can be pressed in three ways: HoldDown, which must be called every frame because
 * LateUpdate clears it, a timed SingleClick, or a latch when lockOnPress is set. ResetButton
 * clears all three and snaps the button back to rest.
 */
using UnityEngine;

// Заставляем Unity самому добавить AudioSource на этот объект, если его нет
[RequireComponent(typeof(AudioSource))]
public class PhysicalButtonController : MonoBehaviour
{
    [Header("Настройки смещения")]
    [Tooltip("Куда и на сколько сдвигается кнопка при нажатии (в локальных координатах)")]
    public Vector3 pressOffset = new Vector3(0f, 0f, -0.02f); 
    
    public float speed = 20f; 
    
    [Tooltip("Как долго кнопка остается нажатой при обычном клике (если фиксация выключена)")]
    public float autoReleaseTime = 0.15f;

    [Header("Режим работы")]
    [Tooltip("Если true, кнопка зафиксируется в нижнем положении после нажатия")]
    public bool lockOnPress = false;

    [Header("Звук")]
    public AudioClip clickSound;

    private Vector3 startLocalPosition;
    private AudioSource audioSource;

    private bool isHeld = false;    
    private float clickTimer = 0f;    
    private bool isLocked = false;
    
    private bool isPhysicallyDown = false; 

    void Start()
    {
        startLocalPosition = transform.localPosition;
        audioSource = GetComponent<AudioSource>();
        
        // Настраиваем компонент AudioSource программно:
        audioSource.playOnAwake = false;
        // These values override whatever the AudioSource had in the inspector: the click is fully
        // 3D, at full volume within 1 unit and fading out by 5 units.
        audioSource.spatialBlend = 1.0f; // 1.0f = 3D звук (слышно только в мире), 0.0f = 2D звук (везде одинаково)
        audioSource.minDistance = 1f;    // Дистанция до игрока, на которой звук еще максимально громкий
        audioSource.maxDistance = 5f;    // На какой дистанции звук полностью затухнет
    }

    public void HoldDown()
    {
        isHeld = true;
    }

    public void SingleClick()
    {
        if (lockOnPress)
        {
            // A latched button stays down until ResetButton is called.
            isLocked = true; 
        }
        else
        {
            clickTimer = autoReleaseTime; 
        }
    }

    public void ResetButton()
    {
        isLocked = false;
        clickTimer = 0f;
        isHeld = false;
        isPhysicallyDown = false;
        transform.localPosition = startLocalPosition;
    }

    void LateUpdate()
    {
        // The press state is read before the timer is lowered, so a click lasts at least one frame
        // even if autoReleaseTime is shorter than a frame.
        bool shouldBePressed = isHeld || clickTimer > 0f || isLocked;

        if (clickTimer > 0f)
        {
            clickTimer -= Time.deltaTime;
        }

        Vector3 targetPosition = shouldBePressed ? startLocalPosition + pressOffset : startLocalPosition;
        // Each frame the button covers a share of the remaining distance: 20 / 60 ≈ 0.33 at 60
        // fps, so it eases toward the target and does not move at a steady speed.
        transform.localPosition = Vector3.Lerp(transform.localPosition, targetPosition, Time.deltaTime * speed);

        // The sound plays only when the pressed state turns on, so holding or latching does not
        // repeat it.
        if (shouldBePressed && !isPhysicallyDown)
        {
            PlayClick();
        }

        isPhysicallyDown = shouldBePressed;
        // Because LateUpdate runs after every Update, clearing here means a hold lasts only while
        // HoldDown is called again in each frame's Update.
        isHeld = false; 
    }

    private void PlayClick()
    {
        if (clickSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(clickSound);
        }
    }
}
