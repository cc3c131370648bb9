/*
 * Moves a camera to a start point derived from a bounding box and fixed offsets, and sets its
 * rotation. This happens at Start and whenever ResetCameraPositionRotation is called. When a
 * CameraControls is assigned, the position goes through its SetPosition clamp and its stored yaw
 * and pitch are resynced, so mouse turning continues from the reset rotation. Ticking triggerTest
 * in the inspector runs the reset once from OnValidate.
 */
using UnityEngine;

public class ResetCameraTransform : MonoBehaviour
{
    [SerializeField]
    private Transform cameraTransform = null;
    [SerializeField]
    private CameraControls cameraControls = null;

    [Space()]
    [SerializeField]
    private AdjustableBoundingBox alignmentBoundingBox = null;
    [SerializeField]
    private Vector3Int considerBoundingBoxSizeDirections = Vector3Int.zero;

    [Space()]
    [SerializeField]
    private Vector3 resetPositionOffset = Vector3.zero;
    [SerializeField]
    private Vector3 resetRotation = Vector3.zero;

    [Space()]
    [SerializeField]
    private bool triggerTest = false;

    private void Awake()
    {
        AdjustProperties();
    }

    private void Start()
    {
        ResetCameraPositionRotation();
    }

    private void OnValidate()
    {
        AdjustProperties();

        if (triggerTest == true)
        {
            ResetCameraPositionRotation();

            triggerTest = false;
        }
    }

    private void AdjustProperties()
    {
        considerBoundingBoxSizeDirections.Clamp(-Vector3Int.one, Vector3Int.one);
    }

    public void ResetCameraPositionRotation()
    {
        if (cameraTransform != null)
        {
            Vector3 finalPosition = Vector3.zero;

            // If we have a bounding box assigned for alignment, calculate the corner position
            if (alignmentBoundingBox != null)
            {
                Bounds bounds = alignmentBoundingBox.GetBounds();

                finalPosition = bounds.center;
                // For example, directions (1,-1,0) on a 10 by 4 by 10 box centred at the origin
                // give (5,-2,0), the middle of its lower +X edge, before the offset is added.
                finalPosition += new Vector3(
                    considerBoundingBoxSizeDirections.x * bounds.size.x * 0.5f,
                    considerBoundingBoxSizeDirections.y * bounds.size.y * 0.5f,
                    considerBoundingBoxSizeDirections.z * bounds.size.z * 0.5f);
            }
            finalPosition += resetPositionOffset;

            // Set before InnitializeRotationValues, which reads this rotation back into
            // CameraControls' yaw and pitch; in the reverse order the old angles would be kept.
            cameraTransform.rotation = Quaternion.Euler(resetRotation);

            // If we have the camera controls script assigned, we use the in-built position limit code and also reset the rotation valiables
            if (cameraControls != null)
            {
                cameraControls.SetPosition(finalPosition);

                cameraControls.InnitializeRotationValues();
            }
            // If not, just set the objects position
            else
            {
                cameraTransform.position = finalPosition;
            }
        }
    }
}
