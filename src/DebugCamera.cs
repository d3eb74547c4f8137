/*
 * Free-fly debug camera driven by keyboard and mouse. OnEnable takes the current transform as the
 * starting pose and clears the mouse rotations. Each LateUpdate measures real elapsed time, lets
 * UpdateKeyboardMovement move the stored position along the current orientation, rebuilds the
 * orientation from mouse drags, and writes both to the transform. Movement speed grows while a key
 * is held and drops to zero on release.
 */
using UnityEngine;
using Core;

[ObfuscatorSkipMonoBehaviour]
public class DebugCamera : MonoBehaviour
{
    public float Acceleration = 0.5f;
    public float RotationAcceleration = 0.5f;
    public bool UseRotationAcceleration = false;

    float _DeltaTime;
    float _ForwardAcceleration;
    float _BackwardAcceleration;
    float _LeftAcceleration;
    float _RightAcceleration;
    float _UpAcceleration;
    float _DownAcceleration;
    /// <summary>
    /// Real time of the previous LateUpdate; zero or below means no frame has been measured yet.
    /// </summary>
    float _LastFrameOfReference;
    Vector3 _StartMousePosition = Vector3.zero;

    Quaternion _Rotation = Quaternion.identity;
    Quaternion _MouseRotationX = Quaternion.identity;
    Quaternion _MouseRotationZ = Quaternion.identity;

    Vector3 _Position;
    Quaternion _wRotation;


    public void LateUpdate()
    {
        // The first frame only records the time, so the first delta is not measured from startup.
        if (_LastFrameOfReference <= 0)
        {
            _LastFrameOfReference = Globals.RealtimeSinceStartup();
            return;
        }

        _DeltaTime = Globals.RealtimeSinceStartup() - _LastFrameOfReference;
        _LastFrameOfReference = Globals.RealtimeSinceStartup();

        // Each direction keeps its own speed. Movement here uses the orientation from the previous
        // frame, because _wRotation is rebuilt further down.
        UpdateKeyboardMovement(KeyCode.W, Vector3.forward, 1, ref _ForwardAcceleration);
        UpdateKeyboardMovement(KeyCode.S, Vector3.forward, -1, ref _BackwardAcceleration);
        UpdateKeyboardMovement(KeyCode.A, Vector3.right, -1, ref _LeftAcceleration);
        UpdateKeyboardMovement(KeyCode.D, Vector3.right, 1, ref _RightAcceleration);
        UpdateKeyboardMovement(KeyCode.X, Vector3.up, 1, ref _UpAcceleration);
        UpdateKeyboardMovement(KeyCode.Y, Vector3.up, -1, ref _DownAcceleration);

        if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1))
            _StartMousePosition = Input.mousePosition;

        // Without rotation acceleration the start point is moved to the cursor every frame
        // (below), so rotation follows per-frame mouse motion. With it, the offset is measured
        // from where the button was pressed and scaled by frame time, so holding the cursor away
        // from that point keeps turning.
        var rotationAccelerationFactor = !UseRotationAcceleration ? RotationAcceleration : RotationAcceleration * _DeltaTime;
        var currentMousePosition = Input.mousePosition;

        if (Input.GetKey(KeyCode.Mouse0))
        {
            var mouseOffsetVector = (currentMousePosition - _StartMousePosition)*rotationAccelerationFactor;
            // Left drag: horizontal offset turns around up, vertical offset pitches around left.
            Quaternion deltaRotationZ = Quaternion.AngleAxis(mouseOffsetVector.x, Vector3.up);
            Quaternion deltaRotationX = Quaternion.AngleAxis(mouseOffsetVector.y, Vector3.left);
            _MouseRotationX = _MouseRotationX * deltaRotationX;
            _MouseRotationZ = _MouseRotationZ * deltaRotationZ;
        }
        if (Input.GetKey(KeyCode.Mouse1))
        {
            var mouseOffsetVector = (currentMousePosition - _StartMousePosition) * rotationAccelerationFactor;
            // Right drag: horizontal offset rolls around forward.
            var deltaRotationY = Quaternion.AngleAxis(mouseOffsetVector.x, Vector3.forward);
            _Rotation = _Rotation * deltaRotationY;
        }

        // Pitch is applied in the yawed frame and roll in the pitched frame.
        _wRotation = _MouseRotationZ*_MouseRotationX*_Rotation;
        if (!UseRotationAcceleration)
            _StartMousePosition = currentMousePosition;

        transform.position = _Position;
        transform.rotation = _wRotation;
    }

    public void OnEnable()
    {
        _Position = transform.position;
        _wRotation = transform.rotation;
        _Rotation = Quaternion.identity;
        _MouseRotationZ = Quaternion.identity;
        _MouseRotationX = Quaternion.identity;
    }



    /// <summary>
    /// While the key is held, moves _Position by the direction scaled by the current speed, rotated
    /// into camera orientation and signed, then raises speed by Acceleration per second. Example:
    /// Acceleration 0.5 at 60 fps gives speeds 0, 0.0083, 0.0167…, so the first held frame does not
    /// move. The step per frame is not scaled by delta time.
    /// </summary>
    void UpdateKeyboardMovement(KeyCode key, Vector3 movementVector, int sign, ref float acceleration)
    {
        if (Input.GetKey(key))
        {
            movementVector = movementVector*acceleration;
            movementVector = _wRotation*movementVector;
            _Position = _Position + (movementVector*sign);

            acceleration = acceleration + Acceleration*_DeltaTime;
        }
        else
            acceleration = 0;
    }
}
