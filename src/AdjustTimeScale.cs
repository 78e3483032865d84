using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The mouse wheel changes Time.timeScale in steps of 0.1, between about 0.1 and 1, and shows the
/// value in the attached text.
/// </summary>
public class AdjustTimeScale : MonoBehaviour
{
    private TextMeshProUGUI textMesh;

    // Start is called before the first frame update
    void Start()
    {
        textMesh = this.GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetAxis("Mouse ScrollWheel") > 0f )
        {
            if (Time.timeScale < 1f)
            {
                // Starting from 1, the steps go 1, 0.9 … 0.1; the add happens only below 1.
                Time.timeScale += 0.1f;
            }

            // Keeps physics at 50 steps per real second. At scale 0.5 the step is 0.01 game
            // seconds, which is 0.02 real seconds.
            Time.fixedDeltaTime = 0.02f * Time.timeScale;

            if (textMesh != null)
            {
                textMesh.text = "Time Scale : " + Math.Round(Time.timeScale, 2).ToString();
            }
        }
        else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
        {
            // Subtracts only from about 0.2 or above, so the scale never reaches 0. Eight float
            // steps down from 1 land just under 0.2, hence the half-step margin.
            if (Time.timeScale >= 0.15f)
            {
                Time.timeScale -= 0.1f;
            }

            Time.fixedDeltaTime = 0.02f * Time.timeScale;

            if (textMesh != null)
            {
                textMesh.text = "Time Scale : " + Math.Round(Time.timeScale, 2).ToString();
            }
        }
    }

    private void OnApplicationQuit()
    {
        // Restores scale 1 and the 0.02 fixed step on quit.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
    }
}
