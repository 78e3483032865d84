/*
 * Each LateUpdate clamps the Pan Tilt tilt between upLimit and a downward limit. That limit
 * tightens as the pan turns away from forwardPan. It tightens further at wide FOV, but only while
 * turned away.
 */
using UnityEngine;
using Unity.Cinemachine;

[RequireComponent(typeof(CinemachinePanTilt))]
[RequireComponent(typeof(CinemachineCamera))]
public class ConditionalCameraLimits : MonoBehaviour
{
    private CinemachinePanTilt panTilt;
    private CinemachineCamera vCam;

    [Header("Tilt limits (inverted controls: + is down)")]
    [Tooltip("Maximum downward tilt while looking forward.")]
    public float downLimitForward = 70f;

    [Tooltip("Maximum downward tilt while strongly turned sideways/back.")]
    public float downLimitBack = 30f;

    [Tooltip("Maximum upward tilt. With inverted controls, up is negative.")]
    public float upLimit = -51f;

    [Tooltip("Pan value that corresponds to looking straight forward.")]
    public float forwardPan = 0f;

    [Header("Horizontal turn restriction")]
    [Tooltip("At this horizontal angle from forward, restriction starts.")]
    public float restrictionStartAngle = 60f;

    [Tooltip("At this horizontal angle from forward, full restriction is active.")]
    public float restrictionFullAngle = 120f;

    [Header("FOV compensation ONLY when turned away")]
    [Tooltip("Reference FOV. At this FOV no additional compensation is applied.")]
    public float referenceFOV = 60f;

    [Tooltip("How strongly large FOV reduces downward tilt ONLY while turned sideways/back.")]
    [Range(0f, 1f)]
    public float fovCompensation = 0.5f;

    void Awake()
    {
        panTilt = GetComponent<CinemachinePanTilt>();
        vCam = GetComponent<CinemachineCamera>();
    }

    void LateUpdate()
    {
        if (panTilt == null || vCam == null)
        {
            return;
        }

        float pan = panTilt.PanAxis.Value;

        // DeltaAngle wraps, so a pan of 350 with forwardPan 0 counts as 10 degrees.
        float horizontalDistanceFromForward = Mathf.Abs(Mathf.DeltaAngle(forwardPan, pan));

        // 0 = looking forward, 1 = looking sideways/back
        float restrictionT = Mathf.InverseLerp(
            restrictionStartAngle,
            restrictionFullAngle,
            horizontalDistanceFromForward
        );

        // InverseLerp clamps restrictionT to 0..1. Example: 90 degrees from forward gives 0.5, so
        // downTilt lies halfway from 70 to 30, at 50.
        float downTilt = Mathf.Lerp(downLimitForward, downLimitBack, restrictionT);

        // If current FOV is larger than referenceFOV, reduce max down tilt,
        // but ONLY when restrictionT is also active.
        float compensation = (vCam.Lens.FieldOfView - referenceFOV) * fovCompensation * restrictionT;
        // Continuing the example, FOV 80 gives compensation 20 × 0.5 × 0.5 = 5 and a down limit of
        // 45. A FOV below referenceFOV makes compensation negative and loosens the limit.
        float downLimit = downTilt - compensation;

        // Only the current value is clamped each frame; the axis range itself is left as
        // configured.
        panTilt.TiltAxis.Value = Mathf.Clamp(panTilt.TiltAxis.Value, upLimit, downLimit);
    }
}
