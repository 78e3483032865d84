using UnityEngine;

/// <summary>
/// Постоянное вращение габаритного маяка вокруг его вертикальной оси.
/// Крутится только пока источник света включён.
/// </summary>
[RequireComponent(typeof(Light))]
public class RotatingBeacon : MonoBehaviour
{
    [Tooltip("Градусов в секунду")]
    public float rotationSpeed = 60f;

    private Light beaconLight;

    void Awake()
    {
        beaconLight = GetComponent<Light>();
    }

    void Update()
    {
        // Only Light.enabled is checked. Turning off just the light component stops the rotation
        // and keeps the current angle.
        if (beaconLight != null && beaconLight.enabled)
        {
            // At 60 degrees per second one full turn takes 6 s.
            transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime, Space.Self);
        }
    }
}
