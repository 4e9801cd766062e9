/*
 * Drives a camera rig. The camera is parented to CameraTarget, so moving or turning the target
 * carries the camera with it. Keyboard input in Update and the gesture handlers do not move
 * anything themselves; they write pending changes into _targetPosition, _cameraDeltaRotation,
 * _cameraDeltaDistance and _momentum. LateUpdate then applies these once per frame: it rotates the
 * target about world Y, slides the camera along its view line, moves the target halfway toward
 * _targetPosition, and then feeds in the decaying momentum. ClampCamera keeps _targetPosition
 * inside CameraTargetBounds on X and Z.
 */
using UnityEngine;

public class GameCameraController : MonoBehaviour
{
    public Transform CameraTarget;
    public Bounds CameraTargetBounds;
    public float MinY;
    public float MaxY;
    private Vector3 _targetPosition;
    private float _cameraDistance;
    private float _cameraDeltaDistance;
    private float _cameraDeltaRotation;
    /// <summary>
    /// World units per screen pixel, halved. It scales drag and pinch deltas.
    /// </summary>
    private float _screenToWorld;
    private float _cameraAngle;
    private Vector3 _momentum;
    private bool _dragging;
    /// <summary>
    /// While set, the end of a drag does not capture momentum. It is cleared 0.5 s after a twist or
    /// pinch ends, through AllowDragMomentum.
    /// </summary>
    private bool _twistingOrPinching;
    /// <summary>
    /// LateUpdate multiplies momentum by this every frame. With 0.9, after 10 frames 0.9^10 ≈ 0.35
    /// of the momentum is left.
    /// </summary>
    public float DragFriction = 0.9f;

    public Camera GameCamera { get; private set; }

    public void Awake()
    {
        GameCamera = GetComponentInChildren<Camera>();
        GameCamera.transform.parent = CameraTarget;

        // Angle between the camera's and the target's world position vectors, measured from the
        // world origin. PanCamera uses it to tilt the forward axis.
        _cameraAngle = Vector3.Angle(GameCamera.transform.position, CameraTarget.position);
        _cameraDeltaRotation = 0f;

        _targetPosition = CameraTarget.localPosition;
        _momentum = Vector3.zero;
        CalculateScreenToWorldRatio();


        ClampCamera();

        // We want to zoom in all the way to a certain min distance but we'll just
        // calc the x and z coords here because our raycast is probably going to miss
        // the game board and not return the y value we need. So we'll find the diff
        // between the current distance and our Max allowable distance and direct
        // the camera to repos by adding that difference times the forward direction.
        GameCamera.transform.LookAt(CameraTarget);
        // Example: at a distance of 80 with MaxY 50, diff is 30, and stepping 30 along forward,
        // which points at the target, leaves the camera 50 away.
        float currentDist = Vector3.Distance(GameCamera.transform.position, CameraTarget.position);
        float diff = currentDist - MaxY;
        GameCamera.transform.position = GameCamera.transform.position + (GameCamera.transform.forward*diff);

        // cache distance from camera target for future computations
        _cameraDistance = MaxY;
        _cameraDeltaDistance = 0f;
    }

    private void Update()
    {
        // Only the keyboard path is gated; the public gesture handlers still run.
        if (!MonoSingleton<InputHandler>.Instance.Active)
        {
            return;
        }

        // capture keypress to pan
        float vert = Input.GetAxis("Vertical");
        float horz = Input.GetAxis("Horizontal");
        if (vert != 0 || horz != 0)
        {
            // Axis values in -1..1 are scaled by 5 and used directly as world units, without
            // _screenToWorld.
            PanCamera(new Vector2(horz, vert)*5f);
            _dragging = true;
        }
        else if (_dragging)
        {
            // When the keys are released, the remaining gap to the target becomes momentum and the
            // target snaps to the current position, so the glide comes from momentum alone.
            _momentum = _targetPosition - CameraTarget.localPosition;
            _targetPosition = CameraTarget.localPosition;
            _dragging = false;
        }

        // capture keypress to zoom or rotate
        float rotate = 0;
        if (Input.GetKey(KeyCode.Q))
        {
            rotate = 1;
        }
        else if (Input.GetKey(KeyCode.E))
        {
            rotate = -1;
        }

        float zoom = 0;
        if (Input.GetKey(KeyCode.Z))
        {
            zoom = 1;
        }
        else if (Input.GetKey(KeyCode.X))
        {
            zoom = -1;
        }

        // If both a rotate key and a zoom key are held, rotation wins for that frame.
        if (rotate != 0f)
        {
            RotateCamera(rotate*5);
        }
        else if (zoom != 0f)
        {
            ZoomCamera(zoom*15);
        }
    }

    public void SnapToHero(HeroBase hero)
    {
        SnapToWorldPosition(hero.transform.position);
    }

    public void SnapToWorldPosition(Vector3 pos)
    {
        ResetTargetPosition();
        // Only X and Z are taken, so the target keeps its current height.
        Vector3 local = CameraTarget.parent.InverseTransformPoint(pos);
        _targetPosition.x = local.x;
        _targetPosition.z = local.z;
    }

    public void OnDrag(DragGesture gesture)
    {
        Vector2 delta = gesture.DeltaMove*_screenToWorld;

        // track pan momentum from the last phase of the drag, unless a twist or pinch just ran
        if (gesture.Phase == ContinuousGesturePhase.Ended && !_twistingOrPinching)
        {
            // The last unapplied gap becomes momentum. Resetting the target makes the rest of the
            // motion come from LateUpdate's momentum step.
            _momentum = _targetPosition - CameraTarget.localPosition;
            _targetPosition = CameraTarget.localPosition;
        }

        PanCamera(delta);
    }

    private void PanCamera(Vector2 delta)
    {
        Vector3 pos = _targetPosition;
        pos += GameCamera.transform.right*delta.x;
        // The camera's forward axis is turned by -_cameraAngle about its right axis, and vertical
        // input moves along that direction.
        Vector3 dir = Quaternion.AngleAxis(-_cameraAngle, GameCamera.transform.right)*GameCamera.transform.forward;
        pos += dir*delta.y;

        _targetPosition = pos;
        ClampCamera();
    }

    public void OnPinch(PinchGesture gesture)
    {
        if (gesture.Phase == ContinuousGesturePhase.Started)
        {
            ResetTargetPosition();
            _twistingOrPinching = true;
        }

        // Cancelling a pending AllowDragMomentum keeps the flag set while the pinch continues.
        CancelInvoke("AllowDragMomentum");
        ZoomCamera(gesture.Delta);

        // allow twist to start moving again
        if (gesture.Phase == ContinuousGesturePhase.Ended)
        {
            CancelInvoke("AllowDragMomentum");
            Invoke("AllowDragMomentum", 0.5f);
        }
    }

    private void ZoomCamera(float delta)
    {
        float diff = delta*_screenToWorld;
        float newDistance = _cameraDistance + diff;
        // Positive deltas move the camera away from the target, because LateUpdate subtracts
        // forward. Example: at distance 45 with diff 10, the new distance 55 clamps to MaxY 50,
        // giving a pending delta of 5.
        newDistance = Mathf.Clamp(newDistance, MinY, MaxY);
        _cameraDeltaDistance = newDistance - _cameraDistance;
    }

    public void OnDoubleDrag(DragGesture gesture)
    {
        // apply twist offset
        if (gesture.Phase == ContinuousGesturePhase.Started)
        {
            ResetTargetPosition();
            _twistingOrPinching = true;
        }

        // Only horizontal finger motion twists, at half a degree per unit.
        float offset = gesture.DeltaMove.x*0.5f;
        RotateCamera(offset);
        
        // allow twist to start moving again
        if (gesture.Phase == ContinuousGesturePhase.Ended)
        {
            CancelInvoke("AllowDragMomentum");
            Invoke("AllowDragMomentum", 0.5f);
        }
    }

    private void RotateCamera(float rotation)
    {
        // Overwrites rather than adds, so only the last rotation set before LateUpdate is applied.
        _cameraDeltaRotation = rotation;
    }

    private void AllowDragMomentum()
    {
        _twistingOrPinching = false;
    }

    public void OnFingerDown(FingerDownEvent fingerEvent)
    {
        // A new touch cancels any glide and any unapplied pan.
        ResetTargetPosition();
    }

    private void ResetTargetPosition()
    {
        _targetPosition = CameraTarget.localPosition;
        _momentum = Vector3.zero;
    }

    private void ClampCamera()
    {
        Vector3 world = CameraTarget.parent.TransformPoint(_targetPosition);
        Bounds b = CameraTargetBounds;
        world.x = Mathf.Clamp(world.x, b.center.x - b.extents.x, b.center.x + b.extents.x);
        world.z = Mathf.Clamp(world.z, b.center.z - b.extents.z, b.center.z + b.extents.z);
        // Height is pinned to the target's current world Y before converting back to local space.
        world.y = CameraTarget.position.y;
        _targetPosition = CameraTarget.parent.InverseTransformPoint(world);
    }

    private void LateUpdate()
    {
        // apply twist offset
        if (_cameraDeltaRotation != 0f)
        {
            // Rotating in world space about Y makes the child camera orbit the target.
            CameraTarget.Rotate(0, _cameraDeltaRotation, 0, Space.World);
            _cameraDeltaRotation = 0f;
        }

        // apply pinch offset
        if (_cameraDeltaDistance != 0f)
        {
            // LookAt runs first so that forward points at the target and the step moves the camera
            // straight along its view line.
            GameCamera.transform.LookAt(CameraTarget);
            GameCamera.transform.position = GameCamera.transform.position - GameCamera.transform.forward*_cameraDeltaDistance;
            _cameraDistance += _cameraDeltaDistance;
            _cameraDeltaDistance = 0f;
        }

        // apply drag offset
        if (CameraTarget.localPosition != _targetPosition)
        {
            // Moves halfway each frame: a gap of 10 becomes 5, then 2.5.
            CameraTarget.localPosition = Vector3.Lerp(CameraTarget.localPosition, _targetPosition, 0.5f);
        }

        // apply momentum after finger released
        if (_momentum != Vector3.zero)
        {
            // Momentum keeps pushing the target past the current position until friction shrinks
            // it.
            _targetPosition = CameraTarget.localPosition + _momentum;
            _momentum *= DragFriction;
            ClampCamera();
        }
    }

    private void CalculateScreenToWorldRatio()
    {
        // Samples the bottom-left and bottom-right viewport corners at a depth equal to the
        // camera's Z position, then divides their world X span by the screen's pixel width.
        Vector3 min = GameCamera.ViewportToWorldPoint(new Vector3(0, 0, GameCamera.transform.position.z));
        Vector3 max = GameCamera.ViewportToWorldPoint(new Vector3(1, 0, GameCamera.transform.position.z));
        _screenToWorld = (max - min).x/Screen.width;
        _screenToWorld *= 0.5f;
    }
}
