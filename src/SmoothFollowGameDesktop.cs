/*
 * Holds two target-following cameras. SmoothFollowGameDesktop computes a chase pose in OnTick and
 * stores it in pose, and ApplyInterpolatedPose samples it every frame, blending in from a fixed
 * start camera after StartTransition; ApplyTime instead sets the transform directly. The chase
 * position trails a smoothed travel direction. _targetPosLast passes the look-at point from
 * GetCenterPos to GetFacingRotation, so GetCenterPos must run first. SmoothLookAtGame turns toward
 * its target with damping and stays a set distance behind it at a damped height.
 */
using System;
using Geometry;
using Scheduling;
using UnityEngine;

[AddComponentMenu("Camera-Control/Smooth Follow Game Desktop")]
public class SmoothFollowGameDesktop : TargetCameraBase {

 public Vector3 CameraOffset = new Vector3(0.0f, 1.37f, -2.26f);
 public Transform FixedStartCamTransform;
 public float FixedStartCamFov = 60f;
 public float FixedStartCamTransitionDuration = 3f;
 public float Height = 5.0f;
 public bool FreezePosition;
 public Vector3 TargetOffset = new Vector3(0.0f, 0.9f, -0.92f);
 public Vector3 TargetOffset2 = new Vector3(0.0f, 0.075f, 0.0f);
 public float VelocityDirLag = 0.1f;
 protected Camera[] Cameras;
 protected float StartFov;
 private float _fov;
 private Vector3 _velocityDir = Vector3.zero;
 private Vector3 _targetPosLast = Vector3.zero;
 private Vector3 _targetPos = Vector3.zero;
 private float _fixedStartCamTransitionRemaining;
 private float _fixedStartCamTransitionRemainingStart;
 protected bool WasTracking;

 protected override void ApplyTime(float deltaTime) {
  if(!Target || Pause) return;

  if(FreezePosition)
    cachedTransform.LookAt(Target);
  else {
   // The current centre passed in is zero, so the hold term in GetCenterPos drops out, and the
   // final LookAt replaces the computed facing.
   cachedTransform.position = GetCenterPos(Target.position + new Vector3(0f, Height, 0f), TargetDirection, TargetVelocity, Vector3.zero);
   cachedTransform.rotation = GetFacingRotation(cachedTransform.position);
   cachedTransform.LookAt(Target);
  }
 }

 public override void LateUpdate() {
  base.LateUpdate();

  // WasTracking restores the start field of view once, on the first frame after the target is lost
  // or the camera pauses.
  if(Pause || Target == null) {
   if(WasTracking) {
    WasTracking = false;
    RestoreFov();
   }

   return;
  }

  WasTracking = true;
 }

 public override void ApplyInterpolatedPose(float deltaTime) {
  if(!Target || Pause || isDetached) return;
  
  Vector3 targetPos = pose.SamplePosition(deltaTime).ToVector3();
  Quaternion targetRot = pose.SampleRotation(deltaTime).ToQuaternion();
  // blendT is the time left in the start transition, interpolated between the previous and current
  // tick values with the same parameter used to sample the pose.
  float blendT = MathUtil.Lerp(_fixedStartCamTransitionRemainingStart, _fixedStartCamTransitionRemaining, deltaTime);

  if(blendT > 0) {
   if(FixedStartCamTransform != null) {
    if(StartFov <= 0) {
     CacheStartFov();
    }
    float x = blendT / FixedStartCamTransitionDuration;
    // t eases from 0 to 1 as the remaining time runs out. With a 3 s duration and 1.5 s left, x =
    // 0.5 and t = 1 - 0.0625 = 0.9375, so the camera is mostly at the follow pose halfway through.
    float t = 1.0f - Mathf.Pow(x, 4f);
    targetPos = Vector3.Lerp(FixedStartCamTransform.position, targetPos, t);
    targetRot = Quaternion.Slerp(FixedStartCamTransform.rotation, targetRot, t);
    _fov = MathUtil.Lerp(FixedStartCamFov, StartFov, t);

    SetDelta(_fov);
   }
  } else if(StartFov > 0 && StartFov != _fov) {
   _fov = StartFov;
   SetDelta(StartFov);
  }

  cachedTransform.position = targetPos;
  cachedTransform.rotation = targetRot;
 }

 public override void Reset() {
  base.Reset();

  FreezePosition = false;
  ApplyPose();
 }

 public override void Start() {
  base.Start();

  Cameras = GetComponentsInChildren<Camera>();
  if(Cameras.Length > 0)
   StartFov = Cameras[0].fieldOfView;
 }

 /// <summary>
 /// Set where the camera is looking to given target
 /// </summary>
 /// <param name="deltaTime">Delta time.</param>
 public override void OnTick(float deltaTime) {
  if(sourcePose == null) return;
  Vector3 targetPos = sourcePose.CurrentPosition().ToVector3();
  Vector3 newPos = pose.CurrentPosition().ToVector3();
  Quaternion targetRot;

  if(!FreezePosition) {
   newPos = GetCenterPos(targetPos, TargetDirection, TargetVelocity, newPos);
   targetRot = GetFacingRotation(newPos);
  } else {
   Vector3 temp = targetPos - newPos;
   targetRot = Quaternion.LookRotation(temp, Vector3.up);
  }

  // Storing the value before the decrement gives ApplyInterpolatedPose both ends of this tick's
  // transition step.
  _fixedStartCamTransitionRemainingStart = _fixedStartCamTransitionRemaining;
  if(_fixedStartCamTransitionRemaining > 0) {
   _fixedStartCamTransitionRemaining -= deltaTime;
  }

  pose.SetPose(new Vector3D(newPos), new DoubleQuaternion(targetRot));
 }

 protected void SetDelta(float fov) {
  if(StartFov <= 0) {
   CacheStartFov(); 
  }
  for(int i = 0; i < Cameras.Length; i++) {
   Cameras[i].fieldOfView = fov;
  }
 }

 protected void ApplyPose() {
  if(!Target) return;
  // Clearing _velocityDir and the look-at point restarts the direction smoothing. Writing pose
  // keeps interpolation from sweeping in from an old position.
  _targetPos = Target.position + new Vector3(0f, Height, 0f);
  _targetPosLast = _targetPos;
  _velocityDir = Vector3.zero;

  if(isDetached && !Pause) {
   cachedTransform.position = Target.position + Target.rotation * CameraOffset;
   _targetPosLast = Target.position + Target.rotation * TargetOffset;
   _targetPos = _targetPosLast;
   cachedTransform.LookAt(Target);
   pose.SetPosition(new Vector3D(cachedTransform.position));
   pose.SetRotation(new DoubleQuaternion(cachedTransform.rotation));
  } else {
   Vector3 pos = sourcePose.CurrentPosition().ToVector3();
   Quaternion rot = sourcePose.CurrentRotation().ToQuaternion();
   Vector3 cameraCenterpos = pos + rot * CameraOffset;
   _targetPosLast = pos + rot * TargetOffset;
   _targetPos = _targetPosLast;
   Quaternion cameraCenterRotation = GetFacingRotation(cameraCenterpos);
   pose.SetPosition(new Vector3D(cameraCenterpos));
   pose.SetRotation(new DoubleQuaternion(cameraCenterRotation));
   if(!Pause) {
    cachedTransform.position = cameraCenterpos;
    cachedTransform.rotation = cameraCenterRotation;
   } 
  }
 }

 protected void CacheStartFov() {
  if(Cameras.Length > 0)
   StartFov = Cameras[0].fieldOfView;
 }

 public void StartTransition() {
  _fixedStartCamTransitionRemaining = FixedStartCamTransitionDuration;
  _fixedStartCamTransitionRemainingStart = _fixedStartCamTransitionRemaining;
 }

 protected void RestoreFov() {
  if(StartFov > 0)
   SetDelta(StartFov);
 }

 private Vector3 GetCenterPos(Vector3 targetPos, Vector3 targetDir, Vector3 targetVelocity, Vector3 cameraCenterPos) {
  //target 
  targetPos += TargetOffset2;

  _targetPos = _targetPosLast;

  // vdAngle is the speed along targetDir, not an angle. Below 6 it is remapped: speeds up to 3 use
  // targetDir alone, and speeds from 3 to 6 blend toward the velocity direction, so 4.5 gives 0.5,
  // an even mix.
  if(targetDir.sqrMagnitude == 0) targetDir = Vector3.forward;

  Vector3 vd = targetVelocity;
  vd.Normalize();
  float vdAngle = Vector3.Dot(targetVelocity, targetDir);

  if(vdAngle < 6.0f) {
   vdAngle /= 6.0f;
   vdAngle = Mathf.Max(0, 2f * (vdAngle - 0.5f));

   vd = targetDir * (1.0f - vdAngle) + vdAngle * vd;
   vd.Normalize();
  }

  // Each call moves the smoothed direction a fraction VelocityDirLag (0.1 by default) toward the
  // new direction.
  vd = _velocityDir * (1f - VelocityDirLag) + vd * VelocityDirLag;
  _velocityDir = vd;

  vd.Normalize();
  Quaternion vq = Quaternion.LookRotation(vd, Vector3.up);

  Vector3 cameraOffset = vq * CameraOffset; //Camera offset origin
  Vector3 cameraPosForWarp = targetPos + cameraOffset;

  // The camera keeps 90 percent of its current position and moves only 10 percent of the way
  // sideways. The gap along the travel direction is closed fully, so the trailing distance holds
  // while lateral motion lags.
  Vector3 cameraTargetPos = 0.9f * cameraCenterPos + 0.1f * cameraPosForWarp;
  cameraTargetPos += Vector3.Dot((cameraPosForWarp - cameraTargetPos), vd) * vd;

  _targetPosLast = targetPos + vq * TargetOffset;
  return cameraTargetPos;
 }

 private Quaternion GetFacingRotation(Vector3 centerPos) {
  Vector3 targetDir = -_targetPosLast + centerPos;
  return Quaternion.LookRotation(-targetDir, Vector3.up);
 }
}
[AddComponentMenu("Camera-Control/Smooth Look At Game")]
public class SmoothLookAtGame : TargetCameraBase {
 public float Damping = 6.0f;
 public float Distance = 10.0f;
 public float Height = 5.0f;
 public float HeightDamping = 2.0f;
 public bool Smooth  = true;

 protected override void ApplyTime(float deltaTime) {
  if(!Target || Pause) return;

  if(Smooth) {
   Quaternion rotation = Quaternion.LookRotation(Target.position - cachedTransform.position);
   // With Damping 6 at 60 frames per second, each frame covers about a tenth of the remaining
   // turn.
   cachedTransform.rotation = Quaternion.Slerp(cachedTransform.rotation, rotation, deltaTime * Damping);
  } else
   cachedTransform.LookAt(Target);

  float wantedHeight = Target.position.y + Height;
  float currentHeight = cachedTransform.position.y;

  // Damp the height
  currentHeight = Mathf.Lerp(currentHeight, wantedHeight, HeightDamping * deltaTime);

  // Adjust our position
  Vector3 position = Target.position;

  // The camera sits Distance behind the target along its own current view, then takes the damped
  // height.
  position -= cachedTransform.rotation * Vector3.forward * Distance;
  position.y = currentHeight;
  cachedTransform.position = position;
 }

 public override void Start() {
  base.Start();

  if(GetComponent<Rigidbody>())
   GetComponent<Rigidbody>().freezeRotation = true;
 }
}
