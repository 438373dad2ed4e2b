using UnityEngine;

// Sits on the camera rig in the main scene; the main camera is its child. The rig moves on the
// ground plane and turns about world up, the camera tilts (local x rotation) and zooms along its
// own forward. PlayerMovement forwards every camera input here.
public class CameraManager : MonoBehaviour
{
    public static CameraManager Instance { get; private set; }

    [SerializeField] private Camera cam;

    // GameManager speeds are scaled by these factors. Keyboard values are per second, so with the
    // default preferences: move 0.3 * 50 = 15 units/s, turn 0.75 * 120 = 90 deg/s, tilt
    // 0.1 * 300 = 30 deg/s. Mouse values are per pixel of mouse delta.
    [Header("Speed Factors")]
    [SerializeField] private float moveSpeedFactor = 50f;
    [SerializeField] private float rotateSpeedFactor = 120f;
    [SerializeField] private float tiltSpeedFactor = 300f;
    [SerializeField] private float mousePanFactor = 0.5f; // 0.15 units per pixel at default speed
    [SerializeField] private float mouseRotateFactor = 0.004f; // 0.2 deg per pixel at default speed
    [SerializeField] private float mouseTiltFactor = 2f; // 0.2 deg per pixel at default speed
    [SerializeField] private float zoomStepFactor = 1f; // 5 units per scroll step at default speed
    [SerializeField] private float shiftMultiplier = 3f;

    [Header("Limits")]
    [SerializeField] private float minTilt = 10f;
    [SerializeField] private float maxTilt = 85f;
    [SerializeField] private float minZoomDistance = 2f;
    [SerializeField] private float maxZoomDistance = 200f;

    // Held keyboard values: the input system sends a value on press and zero on release.
    private Vector2 moveInput;
    private float rotateInput;
    private float tiltInput;
    private bool isHoldingMoveBtn, isHoldingLookBtn, isHoldingShift, isHoldingControl;

    // Poses the scene started with, for reset.
    private Vector3 startRigPosition, startCamLocalPosition;
    private Quaternion startRigRotation, startCamLocalRotation;

    private void Awake()
    {
        // A second copy destroys only this component, not its GameObject, and keeps the first Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;

        if (cam == null)
        {
            cam = GetComponentInChildren<Camera>();
        }

        startRigPosition = transform.position;
        startRigRotation = transform.rotation;
        startCamLocalPosition = cam.transform.localPosition;
        startCamLocalRotation = cam.transform.localRotation;
    }

    private void Update()
    {
        // Without GameManager there are no speeds, so nothing moves.
        GameManager gm = GameManager.Instance;
        if (gm == null)
        {
            return;
        }

        float dt = Time.deltaTime;
        float sprint = isHoldingShift ? shiftMultiplier : 1f;
        Pan(moveInput * (gm.playerMoveSpeed * moveSpeedFactor * sprint * dt));
        Turn(rotateInput * gm.playerKeyboardHorizontalRotationSpeed * rotateSpeedFactor * dt);
        Tilt(tiltInput * gm.playerVerticalRotationSpeed * tiltSpeedFactor * dt);
    }

    private void ClearHeldInputs()
    {
        moveInput = Vector2.zero;
        rotateInput = 0f;
        tiltInput = 0f;
    }

    // Moves the rig along its own yaw: x to the right, y forward, flattened on the ground plane.
    private void Pan(Vector2 _delta)
    {
        Vector3 forward = new Vector3(transform.forward.x, 0f, transform.forward.z).normalized;
        Vector3 right = new Vector3(transform.right.x, 0f, transform.right.z).normalized;
        transform.position += right * _delta.x + forward * _delta.y;
    }

    // Positive degrees turn the rig to the right about world up.
    private void Turn(float _degrees)
    {
        transform.rotation = Quaternion.AngleAxis(_degrees, Vector3.up) * transform.rotation;
    }

    // Positive degrees tilt the camera up (towards the horizon), within minTilt..maxTilt pitch.
    private void Tilt(float _degrees)
    {
        Vector3 euler = cam.transform.localEulerAngles;
        float pitch = euler.x > 180f ? euler.x - 360f : euler.x;
        pitch = Mathf.Clamp(pitch - _degrees, minTilt, maxTilt);
        cam.transform.localRotation = Quaternion.Euler(pitch, euler.y, euler.z);
    }

    public void OnMove(Vector2 _value) { moveInput = _value; }
    public void OnRotate(float _value) { rotateInput = _value; }
    public void OnTiltCamera(float _value) { tiltInput = _value; }
    public void OnMoveMouseButton(bool _pressed) { isHoldingMoveBtn = _pressed; }
    public void OnLookMouseButton(bool _pressed) { isHoldingLookBtn = _pressed; }
    public void OnModifierShift(bool _pressed) { isHoldingShift = _pressed; }
    public void OnModifierControl(bool _pressed) { isHoldingControl = _pressed; }

    // One scroll step, applied at once. Negative brings the camera nearer (PlayerMovement negates
    // the scroll, so scrolling up zooms in); the value is clamped to -1..1 so any wheel scale works.
    public void OnZoom(float _value)
    {
        GameManager gm = GameManager.Instance;
        if (gm == null)
        {
            return;
        }

        Transform camTransform = cam.transform;
        Vector3 forward = camTransform.localRotation * Vector3.forward;
        // Distance ahead of the camera to the rig's point on its view line; kept in range so the
        // camera neither passes the rig nor goes too far (a start outside the range is kept).
        float along = -Vector3.Dot(camTransform.localPosition, forward);
        float target = along + Mathf.Clamp(_value, -1f, 1f) * gm.playerZoomSpeed * zoomStepFactor;
        target = Mathf.Clamp(target, Mathf.Min(minZoomDistance, along), Mathf.Max(maxZoomDistance, along));
        camTransform.localPosition += forward * (along - target);
    }

    // Mouse delta in pixels: pans with the move button (dragging the ground), turns with the look
    // button, or tilts instead while Control is held.
    public void OnMouseMove(Vector2 _delta)
    {
        GameManager gm = GameManager.Instance;
        if (gm == null)
        {
            return;
        }

        if (isHoldingMoveBtn)
        {
            Pan(-_delta * (gm.playerMoveSpeed * mousePanFactor));
        }
        if (isHoldingLookBtn)
        {
            if (isHoldingControl)
            {
                Tilt(_delta.y * gm.playerVerticalRotationSpeed * mouseTiltFactor);
            }
            else
            {
                Turn(_delta.x * gm.playerMouseHorizRotationSpeed * mouseRotateFactor);
            }
        }
    }

    public void OnResetOriginalPosition()
    {
        transform.position = startRigPosition;
        transform.rotation = startRigRotation;
        cam.transform.localPosition = startCamLocalPosition;
        cam.transform.localRotation = startCamLocalRotation;
        ClearHeldInputs();
    }

    // Rig in world space, camera in the rig's local space with its rotation as Euler angles.
    public void GetPositionRotation(out Vector3 _rigPos, out Quaternion _rigRot, out Vector3 _camPos, out Vector3 _camRot)
    {
        _rigPos = transform.position;
        _rigRot = transform.rotation;
        _camPos = cam.transform.localPosition;
        _camRot = cam.transform.localEulerAngles;
    }

    public void SetPositionRotation(Vector3 _rigPos, Quaternion _rigRot, Vector3 _camPos, Vector3 _camRot)
    {
        transform.position = _rigPos;
        transform.rotation = _rigRot;
        cam.transform.localPosition = _camPos;
        cam.transform.localRotation = Quaternion.Euler(_camRot);
        ClearHeldInputs();
    }
}
