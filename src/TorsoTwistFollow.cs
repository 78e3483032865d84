using UnityEngine;
using Unity.Cinemachine;

/// <summary>
/// Humanoid torso and neck follow the first-person camera direction.
///
///   lookAngle = difference between the camera's pan output (Pan Tilt value relative to
///               its center) and the yaw the body has already turned to
///               (BodyTurnCamera.CurrentBodyYaw).
///
/// lookAngle is split between the spine and the neck by spineWeight / neckWeight, each
/// part is clamped per bone and smoothed, then applied as a rotation about world-space Y
/// on top of the pose the bone already has this frame.
/// </summary>
public class TorsoTwistFollow : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Same CinemachineCamera object (with Cinemachine Pan Tilt) that BodyTurnCamera uses.")]
    public Transform cameraTransform;
    [Tooltip("The BodyTurnCamera component on this rig. Used to read how much the chair has already turned this frame.")]
    public BodyTurnCamera bodyTurnCamera;
    [Tooltip("Optional, e.g. mixamorig:Spine2. Leave empty to skip spine twist and put everything on the neck.")]
    public Transform spineBone;
    [Tooltip("e.g. mixamorig:Neck.")]
    public Transform neckBone;

    [Header("Distribution")]
    [Tooltip("Share of the remaining look angle given to the spine.")]
    [Range(0f, 1f)]
    public float spineWeight = 0.35f;
    [Tooltip("Share of the remaining look angle given to the neck. spineWeight + neckWeight " +
             "should add up to roughly 1 so the head ends up actually facing the look direction.")]
    [Range(0f, 1f)]
    public float neckWeight = 0.65f;

    [Header("Safety clamps (degrees)")]
    [Tooltip("Fast mouse flicks can transiently push the target beyond freeLookAngle before the " +
             "chair catches up - these caps stop the twist from ever looking anatomically broken.")]
    public float maxSpineTwist = 40f;
    public float maxNeckTwist = 80f;

    [Header("Smoothing")]
    [Tooltip("Seconds to ease toward the target twist. Keep this close to BodyTurnCamera's own " +
             "smoothing so the chair and the torso/neck feel like one connected motion.")]
    [Range(0.01f, 1f)]
    public float smoothTime = 0.1f;

    private CinemachinePanTilt panTilt;
    private bool initialized;

    private float spineTwistCurrent;
    private float spineTwistVelocity;
    private float neckTwistCurrent;
    private float neckTwistVelocity;

    void LateUpdate()
    {
        // Until the references are found, Initialize is retried and logs an error every frame.
        if (!initialized && !Initialize()) return;

        // Camera pan relative to the axis center, and the part of it the body has not turned yet.
        float panOutput = Mathf.DeltaAngle(panTilt.PanAxis.Center, panTilt.PanAxis.Value);
        // For example, pan 50 and body yaw 30 give lookAngle 20; with the default weights that is
        // 7 for the spine and 13 for the neck.
        float lookAngle = Mathf.DeltaAngle(bodyTurnCamera.CurrentBodyYaw, panOutput);

        // The clamp comes after weighting. With lookAngle 150 the spine gets 52.5 capped to 40 and
        // the neck 97.5 capped to 80, so the head turns 120, not 150.
        float targetSpineTwist = Mathf.Clamp(lookAngle * spineWeight, -maxSpineTwist, maxSpineTwist);
        float targetNeckTwist = Mathf.Clamp(lookAngle * neckWeight, -maxNeckTwist, maxNeckTwist);

        // Ease toward the target twist.
        spineTwistCurrent = Mathf.SmoothDampAngle(spineTwistCurrent, targetSpineTwist, ref spineTwistVelocity, smoothTime);
        neckTwistCurrent = Mathf.SmoothDampAngle(neckTwistCurrent, targetNeckTwist, ref neckTwistVelocity, smoothTime);

        // World-space Y rotation applied on top of whatever pose the bone already has this frame.
        if (spineBone != null)
        {
            // Left multiplication rotates about world Y, not the bone's own local axis.
            spineBone.rotation = Quaternion.AngleAxis(spineTwistCurrent, Vector3.up) * spineBone.rotation;
        }
        if (neckBone != null)
        {
            neckBone.rotation = Quaternion.AngleAxis(neckTwistCurrent, Vector3.up) * neckBone.rotation;
        }
    }

    private bool Initialize()
    {
        // The spine bone is optional; without it only the neck twists.
        if (cameraTransform == null || bodyTurnCamera == null || neckBone == null)
        {
            Debug.LogError("TorsoTwistFollow: assign Camera Transform, Body Turn Camera and at least Neck Bone.", this);
            return false;
        }

        panTilt = cameraTransform.GetComponent<CinemachinePanTilt>();
        if (panTilt == null)
        {
            Debug.LogError("TorsoTwistFollow: Cinemachine Pan Tilt was not found on Camera Transform.", this);
            return false;
        }

        initialized = true;
        return true;
    }
}
