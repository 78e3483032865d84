/*
 * Turns a character body toward where a Cinemachine Pan Tilt camera looks, but only by the part of
 * the look angle beyond a free-look zone, and keeps the camera placed relative to that body.
 * Update retries Initialize until its checks pass. That caches the starting body rotation and the
 * camera-to-body offset. Each frame it then derives a target yaw from the pan axis, eases
 * bodyYawCurrent toward it, applies it over the cached rotation, and moves the pivot in
 * UpdateCameraPosition.
 */
using UnityEngine;
using Unity.Cinemachine;

[DefaultExecutionOrder(10000)]
public class BodyTurnCamera : MonoBehaviour
{
    /// <summary>
    /// Chooses how UpdateCameraPosition rotates the cached offset; FixedWorldOffset has no case
    /// there and so keeps the cached offset unchanged.
    /// </summary>
    public enum CameraPositionMode
    {
        [Tooltip("Keep the real CinemachineCamera at the same body-local offset while the body turns. Recommended for a first-person body.")]
        FollowBodyYaw,
        [Tooltip("Keep the initial camera-to-body X/Y/Z difference unchanged in world space.")]
        FixedWorldOffset,
        [Tooltip("Rotate the initial camera offset with the immediate camera look yaw.")]
        FollowLookYaw,
        [Tooltip("Blend the positional yaw between the smoothed body yaw and the immediate look yaw.")]
        BlendBodyAndLook
    }

    [Header("References")]
    [Tooltip("CinemachineCamera object with Cinemachine Pan Tilt.")]
    public Transform cameraTransform;
    [Tooltip("Object that rotates the character body.")]
    public Transform characterRoot;
    [Tooltip("CameraPivot must stay outside Character Root.")]
    public Transform cameraPivot;
    [Tooltip("Optional. Kept for compatibility; Pan Axis Center is used as the actual center.")]
    public Transform centerReference;

    [Header("Camera Position")]
    [Tooltip("Follow Body Yaw keeps the real camera attached to the rotating body offset. Fixed World Offset keeps the exact world-space X/Y/Z difference.")]
    public CameraPositionMode cameraPositionMode = CameraPositionMode.FollowBodyYaw;
    [Tooltip("Used only by Blend Body And Look. 0 = positional yaw follows the smoothed body; 1 = follows the immediate look yaw. Values above 1 add positional lead.")]
    [Range(0f, 2f)]
    public float cameraPositionLookInfluence;

    [Header("Turning")]
    [Range(0f, 120f)] public float freeLookAngle = 10f;
    [Tooltip("Optional cap on body rotation speed in degrees/second. 0 = no cap.")]
    public float maxBodyAngularSpeed = 0f;

    [Tooltip("Soft zone just outside Free Look. Makes the body smoothly start/finish turning near the center.")]
    [Range(0.1f, 30f)] public float centerBlendAngle = 8f;

    [Tooltip("From this angle toward 180, Free Look is smoothly reduced to 0 so there is no snap at the wrap point.")]
    [Range(90f, 175f)] public float backBlendStartAngle = 120f;

    [Header("Body Inertia / Smoothing")]
    [Tooltip("Seconds for the body to catch up when the target angle is GROWING (turning further away from center). Lower = snappier.")]
    [Range(0.01f, 1f)] public float turnSmoothTime = 0.12f;

    [Tooltip("Seconds for the body to ease back when the target angle is SHRINKING (returning toward center). Higher = softer stop, removes the hard snap.")]
    [Range(0.01f, 1f)] public float returnSmoothTime = 0.25f;

    private CinemachinePanTilt panTilt;
    /// <summary>
    /// Each frame the body is set to this rotation turned by bodyYawCurrent around world up, so the
    /// yaw is absolute rather than accumulated.
    /// </summary>
    private Quaternion initialBodyWorldRotation;
    private Vector3 initialCameraOffsetWorld;
    /// <summary>
    /// Degrees relative to the initial rotation; SmoothDampAngle carries bodyYawVelocity alongside
    /// it between frames.
    /// </summary>
    private float bodyYawCurrent;
    private float bodyYawVelocity;
    /// <summary>
    /// Stays false while any check in Initialize fails, so Initialize runs, and logs its error,
    /// again every frame.
    /// </summary>
    private bool initialized;

    public float CurrentBodyYaw => bodyYawCurrent;

    private void Update()
    {
        if (!initialized && !Initialize())
        {
            return;
        }

        // Signed angle in -180..180 from the pan axis center, so the body turns relative to Center
        // rather than to any transform.
        float lookAngle = Mathf.DeltaAngle(panTilt.PanAxis.Center, panTilt.PanAxis.Value);
        float absLookAngle = Mathf.Abs(lookAngle);

        float target = 0f;

        // Inside the free-look zone target stays 0, so the body eases back to its initial facing.
        if (absLookAngle > freeLookAngle)
        {
            float effectiveFreeLook = freeLookAngle;

            // Reduce Free Look smoothly before 180 to avoid a back flip / singularity.
            float backStart = Mathf.Clamp(Mathf.Max(backBlendStartAngle, freeLookAngle + 1f), 0f, 179f);
            // backStart is at least one degree past freeLookAngle and at most 179, so the
            // InverseLerp range never collapses. With defaults, look 150 gives backT 0.5, still
            // 0.5 after Smooth01, and an effective free look of 5.
            if (absLookAngle > backStart)
            {
                float backT = Mathf.InverseLerp(backStart, 180f, absLookAngle);
                backT = Smooth01(backT);
                effectiveFreeLook = Mathf.Lerp(freeLookAngle, 0f, backT);
            }

            // Look angle beyond the possibly reduced zone, with lookAngle's sign; at 180 the zone
            // is 0 and the target is the whole look angle.
            float overflow = lookAngle - Mathf.Sign(lookAngle) * effectiveFreeLook;
            // Ramps the target in over centerBlendAngle degrees past freeLookAngle. With defaults,
            // look 14 gives overflow 4, blend 4/8 = 0.5, and target 2. Look 30 gives overflow 20,
            // blend 1, and target 20.
            float targetBlend = Mathf.Clamp01(Mathf.Max(0f, absLookAngle - freeLookAngle) / Mathf.Max(0.001f, centerBlendAngle));
            targetBlend = Smooth01(targetBlend);

            target = overflow * targetBlend;
        }

        // Use turnSmoothTime while |target| is growing and returnSmoothTime while it shrinks toward 0.
        float smoothTime = Mathf.Abs(target) < Mathf.Abs(bodyYawCurrent) - 0.001f
            ? returnSmoothTime
            : turnSmoothTime;
        float maxSpeed = maxBodyAngularSpeed > 0f ? maxBodyAngularSpeed : float.PositiveInfinity;
        // SmoothDampAngle moves the shorter way around, so a target flipping between about +180
        // and -180 does not swing the body through a full turn.
        bodyYawCurrent = Mathf.SmoothDampAngle(bodyYawCurrent, target, ref bodyYawVelocity, smoothTime, maxSpeed, Time.deltaTime);

        Quaternion yawDelta = Quaternion.AngleAxis(bodyYawCurrent, Vector3.up);
        // Yaw is multiplied on the left, so the body turns about world up whatever its starting
        // tilt.
        characterRoot.rotation = yawDelta * initialBodyWorldRotation;

        UpdateCameraPosition(lookAngle);
    }

    /// <summary>
    /// Checks that the camera is the pivot or under it; without this, moving the pivot in
    /// UpdateCameraPosition would not carry the camera along.
    /// </summary>
    private bool Initialize()
    {
        if (cameraTransform == null || characterRoot == null || cameraPivot == null)
        {
            Debug.LogError("BodyTurnCamera: assign Camera Transform, Character Root and Camera Pivot.", this);
            return false;
        }

        panTilt = cameraTransform.GetComponent<CinemachinePanTilt>();
        if (panTilt == null)
        {
            Debug.LogError("BodyTurnCamera: Cinemachine Pan Tilt was not found on Camera Transform.", this);
            return false;
        }

        if (cameraTransform != cameraPivot && !cameraTransform.IsChildOf(cameraPivot))
        {
            Debug.LogError("BodyTurnCamera: Camera Transform must be Camera Pivot itself or one of its children.", this);
            return false;
        }

        initialBodyWorldRotation = characterRoot.rotation;
        initialCameraOffsetWorld = cameraTransform.position - characterRoot.position;
        initialized = true;
        return true;
    }

    private void UpdateCameraPosition(float lookAngle)
    {
        Vector3 desiredOffset = initialCameraOffsetWorld;

        switch (cameraPositionMode)
        {
            case CameraPositionMode.FollowBodyYaw:
                desiredOffset = Quaternion.AngleAxis(bodyYawCurrent, Vector3.up) * initialCameraOffsetWorld;
                break;

            case CameraPositionMode.FollowLookYaw:
                desiredOffset = Quaternion.AngleAxis(lookAngle, Vector3.up) * initialCameraOffsetWorld;
                break;

            case CameraPositionMode.BlendBodyAndLook:
                float lookVsBodyDelta = Mathf.DeltaAngle(bodyYawCurrent, lookAngle);
                // Influence 0 gives the body yaw and 1 the look yaw. With body 20, look 30 and
                // influence 0.5 the result is 25. Values above 1 lead past the look.
                desiredOffset = Quaternion.AngleAxis(bodyYawCurrent + lookVsBodyDelta * cameraPositionLookInfluence, Vector3.up) * initialCameraOffsetWorld;
                break;
        }

        Vector3 desiredCameraPosition = characterRoot.position + desiredOffset;

        // Move the whole pivot, not only the child camera. Cinemachine may drive the local transform,
        // but moving the parent preserves the child-local offset without adding a second parenting layer.
        cameraPivot.position += desiredCameraPosition - cameraTransform.position;
    }

    private static float Smooth01(float t)
    {
        t = Mathf.Clamp01(t);
        // Smoothstep maps 0 to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both ends so ramps
        // start and stop without a kink.
        return t * t * (3f - 2f * t);
    }
}
