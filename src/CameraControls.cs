/*
 * Flies the camera with keyboard and mouse and can keep its position inside an
 * AdjustableBoundingBox. Each Update first latches the held keys into boolean flags and reads the
 * mouse deltas. MoveCamera and TurnCamera then consume and clear those flags in the same frame.
 * Movement and rotation scale with unscaled delta time, so they keep working when Time.timeScale
 * is zero. Every position write goes through SetPosition, where the bounds clamp happens. Yaw and
 * pitch live in fields, so InnitializeRotationValues has to resync them whenever something else
 * rotates the transform.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraControls : MonoBehaviour
{
    [SerializeField]
    private float moveSpeed = 20;
    [SerializeField]
    private float sprintSpeed = 40;
    [SerializeField]
    private float rotationSensitivity = 160;

    [Space()]
    [SerializeField]
    private AdjustableBoundingBox limitMovementBoundingBox = null;

    /// <summary>
    /// While false, Update reads no input, so keys and mouse are ignored; it is changed through
    /// ToggleIsEnabled.
    /// </summary>
    private bool isEnabled = true;

    private bool wasLeftPressed;
    private bool wasRightPressed;
    private bool wasForwardPressed;
    private bool wasBackPressed;
    private bool wasUpPressed;
    private bool wasDownPressed;
    private bool wasSprintPressed;

    private float mouseMovementX;
    private float mouseMovementY;

    private bool wasMouse2Active;
    /// <summary>
    /// Pitch and yaw in degrees, kept here rather than read back from the transform so that pitch
    /// can be clamped to -90..90 and yaw wrapped into 0..360 before the rotation is rebuilt.
    /// </summary>
    private float verticalRotation;
    private float horizontalRotation;

    private void Awake()
    {
        InnitializeRotationValues();
    }

    private void Start()
    {
        // Clamps the starting position into the bounding box, in case the camera was placed
        // outside it.
        SetPosition(transform.position);
    }

    private void Update()
    {
        if(isEnabled)
        {
            UpdateInputInfo();

            MoveCamera();
            TurnCamera();
        }
    }

    public void InnitializeRotationValues()
    {
        // eulerAngles.x comes back in 0..360, and DeltaAngle maps it to -180..180. A camera tilted
        // up 10 degrees reads 350 and becomes -10, which the later clamp to -90..90 keeps instead
        // of forcing it to 90.
        verticalRotation = Mathf.DeltaAngle(0, transform.eulerAngles.x);
        horizontalRotation = transform.eulerAngles.y;
    }

    private void UpdateInputInfo()
    {
        // Left/Right movement, with both WASD and Arrow keys
        if (Input.GetKey(KeyCode.A) == true || Input.GetKey(KeyCode.LeftArrow))
        {
            wasLeftPressed = true;
        }
        if (Input.GetKey(KeyCode.D) == true || Input.GetKey(KeyCode.RightArrow))
        {
            wasRightPressed = true;
        }

        // Forward/Back movement, with both WASD and Arrow keys
        if (Input.GetKey(KeyCode.W) == true || Input.GetKey(KeyCode.UpArrow))
        {
            wasForwardPressed = true;
        }
        if (Input.GetKey(KeyCode.S) == true || Input.GetKey(KeyCode.DownArrow))
        {
            wasBackPressed = true;
        }

        // Up/Down movement
        if (Input.GetKey(KeyCode.Space))
        {
            wasUpPressed = true;
        }
        if (Input.GetKey(KeyCode.LeftShift) == true || Input.GetKey(KeyCode.RightShift))
        {
            wasDownPressed = true;
        }

        // Sprint
        if (Input.GetKey(KeyCode.LeftControl) == true || Input.GetKey(KeyCode.RightControl))
        {
            wasSprintPressed = true;
        }

        // Rotation
        if (Input.GetMouseButton(1) == true)
        {
            wasMouse2Active = true;
        }

        // Read every frame regardless of the right mouse button; TurnCamera uses them only while
        // the button is held.
        mouseMovementX = Input.GetAxis("Mouse X");
        mouseMovementY = Input.GetAxis("Mouse Y");
    }

    private void MoveCamera()
    {
        // Get the flattened vectors, representing the direction we're pointing in while ignoring the vertical rotation
        Vector3 flattenedForward = new Vector3(transform.forward.x, 0, transform.forward.z).normalized;
        // Negated right vector, so this points left: adding it moves left and subtracting it moves
        // right. Both vectors drop their vertical part, so looking up or down does not make the
        // camera climb or sink.
        Vector3 flattenedRight = new Vector3(-transform.right.x, 0, -transform.right.z).normalized;

        Vector3 calculatedPosition = transform.position;

        // Change movement speed if we're sprinting
        float usedMoveSpeed = moveSpeed;
        if (wasSprintPressed == true)
        {
            usedMoveSpeed = sprintSpeed;
            wasSprintPressed = false;
        }

        // Move left
        if (wasLeftPressed == true)
        {
            // Directions add independently, so holding forward and left together moves about 1.41
            // times the chosen speed.
            calculatedPosition += flattenedRight * usedMoveSpeed * Time.unscaledDeltaTime;
            wasLeftPressed = false;
        }

        // Move right
        if (wasRightPressed == true)
        {
            calculatedPosition -= flattenedRight * usedMoveSpeed * Time.unscaledDeltaTime;
            wasRightPressed = false;
        }

        // Move forwards
        if (wasForwardPressed == true)
        {
            calculatedPosition += flattenedForward * usedMoveSpeed * Time.unscaledDeltaTime;
            wasForwardPressed = false;
        }

        // Move back
        if (wasBackPressed == true)
        {
            calculatedPosition -= flattenedForward * usedMoveSpeed * Time.unscaledDeltaTime;
            wasBackPressed = false;
        }

        // Move up
        if (wasUpPressed == true)
        {
            calculatedPosition += Vector3.up * usedMoveSpeed * Time.unscaledDeltaTime;
            wasUpPressed = false;
        }

        // Move down
        if (wasDownPressed == true)
        {
            calculatedPosition += Vector3.down * usedMoveSpeed * Time.unscaledDeltaTime;
            wasDownPressed = false;
        }

        // The summed move is clamped as a single position, so pushing against one face of the box
        // still lets the other axes slide.
        SetPosition(calculatedPosition);
    }

    private void TurnCamera()
    {
        if (wasMouse2Active == true)
        {
            // Mouse up lowers pitch because a negative x rotation tilts a Unity camera upward.
            verticalRotation -= (mouseMovementY * rotationSensitivity) * Time.unscaledDeltaTime;
            horizontalRotation += (mouseMovementX * rotationSensitivity) * Time.unscaledDeltaTime;

            // Loops rather than subtracting once, so any large yaw change still lands in 0..360;
            // for example, 725 becomes 5.
            while (horizontalRotation >= 360)
            {
                horizontalRotation -= 360;
            }
            while (horizontalRotation < 0)
            {
                horizontalRotation += 360;
            }

            verticalRotation = Mathf.Clamp(verticalRotation, -90, 90);

            // Roll is fixed at zero, so the camera never tilts sideways.
            transform.rotation = Quaternion.Euler(verticalRotation, horizontalRotation, 0);

            wasMouse2Active = false;
        }
    }

    public void SetPosition(Vector3 inputPosition)
    {
        Vector3 calculatedPosition = inputPosition;

        if (limitMovementBoundingBox != null)
        {
            // A size change of 0 clamps to the box faces exactly.
            calculatedPosition = limitMovementBoundingBox.LimitPositionToBounds(calculatedPosition, 0);
        }

        transform.position = calculatedPosition;
    }

    public void ToggleIsEnabled(bool enable)
    {
        isEnabled = enable;

        // Clears the movement flags and the mouse state so nothing latched earlier carries over
        // once input resumes.
        if (enable == false)
        {
            wasLeftPressed = false;
            wasRightPressed = false;
            wasForwardPressed = false;
            wasBackPressed = false;
            wasUpPressed = false;
            wasDownPressed = false;
            mouseMovementX = 0;
            mouseMovementY = 0;
            wasMouse2Active = false;
        }
    }
}
