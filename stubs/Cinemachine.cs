// Stand-in for Cinemachine (Unity.Cinemachine): a camera with a lens, pan and tilt axes, and an
// input controller that turns the legacy mouse axes into pan and tilt. The engine's Cinemachine
// step (after LateUpdate) turns the camera to its pan and tilt and makes the main Camera follow.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public struct InputAxis
    {
        public float Value;
        public float Center;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        public LensSettings Lens = new LensSettings { FieldOfView = 60f };
        public bool PreviousStateIsValid;

        internal void UpdateCameraState(Camera output)
        {
            CinemachinePanTilt panTilt = GetComponent<CinemachinePanTilt>();
            if (panTilt != null)
            {
                transform.localRotation = Quaternion.Euler(panTilt.TiltAxis.Value, panTilt.PanAxis.Value, 0f);
            }
            if (output == null) return;
            output.transform.position = transform.position;
            output.transform.rotation = transform.rotation;
            output.fieldOfView = Lens.FieldOfView;
        }
    }

    public class CinemachinePanTilt : MonoBehaviour
    {
        public InputAxis PanAxis;
        public InputAxis TiltAxis;
    }

    /// <summary>
    /// Each frame adds Input.GetAxis(LegacyInput) × LegacyGain to the pan ("Look Orbit X") or the
    /// tilt ("Look Orbit Y") of the pan-tilt beside it; the pan wraps to -180..180.
    /// </summary>
    public class CinemachineInputAxisController : MonoBehaviour
    {
        public struct Reader
        {
            public string LegacyInput;
            public float LegacyGain;
        }

        public class Controller
        {
            public string Name;
            public Reader Input;
        }

        public List<Controller> Controllers = new List<Controller>();

        void Update()
        {
            CinemachinePanTilt panTilt = GetComponent<CinemachinePanTilt>();
            if (panTilt == null) return;
            foreach (Controller c in Controllers)
            {
                float delta = UnityEngine.Input.GetAxis(c.Input.LegacyInput) * c.Input.LegacyGain;
                if (c.Name == "Look Orbit X") panTilt.PanAxis.Value = Mathf.DeltaAngle(0f, panTilt.PanAxis.Value + delta);
                else if (c.Name == "Look Orbit Y") panTilt.TiltAxis.Value += delta;
            }
        }
    }
}
