using UnityEngine;

public class FlyCamera : MonoBehaviour
{
    [Header("Настройки скорости")]
    public float moveSpeed = 10f;       // Обычная скорость полета
    public float sprintSpeed = 30f;     // Скорость полета с Shift

    [Header("Настройки мыши")]
    public float lookSensitivity = 2f;  // Чувствительность мыши

    /// <summary>
    /// The accumulated pitch and yaw replace the starting rotation on the first frame.
    /// </summary>
    private float rotationX = 0f;
    private float rotationY = 0f;

    void Start()
    {
        // Блокируем курсор в центре экрана
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Update()
    {
        // --- ЛОГИКА ПОВОРОТА МЫШЬЮ ---
        rotationY += Input.GetAxis("Mouse X") * lookSensitivity;
        rotationX -= Input.GetAxis("Mouse Y") * lookSensitivity;
        
        // Ограничиваем поворот вверх-вниз (чтобы не перевернуться через голову)
        rotationX = Mathf.Clamp(rotationX, -90f, 90f);
        
        // Применяем поворот к камере
        transform.localRotation = Quaternion.Euler(rotationX, rotationY, 0f);

        // --- ЛОГИКА ПЕРЕМЕЩЕНИЯ ---
        float currentSpeed = Input.GetKey(KeyCode.LeftShift) ? sprintSpeed : moveSpeed;

        float moveX = Input.GetAxis("Horizontal"); // Управляется клавишами A/D
        float moveZ = Input.GetAxis("Vertical");   // Управляется клавишами W/S
        float moveY = 0f;

        // Управление высотой на клавиши Q (вниз) и E (вверх)
        if (Input.GetKey(KeyCode.E)) moveY = 1f;
        // When both keys are held, Q wins.
        if (Input.GetKey(KeyCode.Q)) moveY = -1f;

        // Вычисляем направление движения относительно того, куда смотрит камера
        Vector3 moveDirection = (transform.right * moveX) + (transform.up * moveY) + (transform.forward * moveZ);
        
        // Применяем движение
        transform.position += moveDirection * currentSpeed * Time.deltaTime;
    }
}
