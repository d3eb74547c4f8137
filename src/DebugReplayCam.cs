/*
 * Flies a free debug camera around a target. W, A, S and D move it along its own forward and
 * sideways axes, X and Y move it up and down, the left mouse button yaws and pitches it, and the
 * right button rolls it. The pose builds up in lastPos and in three rotation quaternions, and each
 * ApplyTime writes that pose to the transform. A downward raycast lifts moves that end too low and
 * undoes moves with no collider below.
 */
using System;
using Core;
using UnityEngine;

public class DebugReplayCam : TargetCameraBase {
 public bool ResetPositionEnabled;
 private Vector3 backupPos;
 private Vector3 backupMousePos;
 private float vert;
 private float horiz;
 private float up;
 private float down;
 private float forward;
 private float backward;
 private float deltaTime;
 private float lastTime;
 private Vector3 lastPos;
 private Quaternion lastRot;
 private bool CheckReplayBounds;

 private float moveSpeed = 0.5f;
 private float heightAdjustment = 0.5f;
 private float maxDistance = 1000f;
 private float rotationSpeed = 0.5f;
 private Quaternion localRotateX = Quaternion.identity;
 private Quaternion localRotateY = Quaternion.identity;
 private Quaternion localRotateZ = Quaternion.identity;

 protected override void ApplyTime(float deltaTime) {
  if(!Target || Pause) return;
  // Timing uses real time rather than the deltaTime argument, so the camera still moves while game
  // time is slowed or stopped.
  this.deltaTime = Globals.RealtimeSinceStartup() - lastTime;
  lastTime = Globals.RealtimeSinceStartup();

  ManualMovement(KeyCode.W, new Vector3(0, 0, 1), 1, ref forward);
  ManualMovement(KeyCode.S, new Vector3(0, 0, 1), -1, ref backward);
  ManualMovement(KeyCode.A, new Vector3(1, 0, 0), -1, ref vert);
  ManualMovement(KeyCode.D, new Vector3(1, 0, 0), 1, ref horiz);

  ManualMovement(KeyCode.X, new Vector3(0, 1, 0), 1, ref up);
  ManualMovement(KeyCode.Y, new Vector3(0, 1, 0), -1, ref down);

  //Set the starting position of mouse on mouse down
  if(Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1))
   backupMousePos = Input.mousePosition;

  // With CheckReplayBounds false, rotation follows the mouse movement since the last frame at
  // rotationSpeed degrees per pixel, so 10 px gives 5 degrees. With it true, the offset from the
  // press point is scaled by frame time, and the camera keeps turning while the mouse is held away
  // from that point.
  float calcRotationSpeed = (!CheckReplayBounds) ? rotationSpeed : rotationSpeed * this.deltaTime;

  Vector3 mousePos = Input.mousePosition;

  if(Input.GetKey(KeyCode.Mouse0)) {
   Vector3 delta = (mousePos - backupMousePos) * calcRotationSpeed;

   Quaternion rotateX = Quaternion.AngleAxis(delta.x, Vector3.up);
   Quaternion rotateY = Quaternion.AngleAxis(delta.y, Vector3.left);

   //Make sure rotation is always in same order
   localRotateY *= rotateY;
   localRotateX *= rotateX;
  }

  if(Input.GetKey(KeyCode.Mouse1)) {
   Vector3 delta = (mousePos - backupMousePos) * calcRotationSpeed;

   Quaternion rotateZ = Quaternion.AngleAxis(delta.x, Vector3.forward);
   localRotateZ *= rotateZ;
  }

  //Use custom camera rotation
  lastRot = localRotateX * localRotateY * localRotateZ;

  if(!CheckReplayBounds)
   backupMousePos = mousePos;

  base.transform.position = lastPos;
  base.transform.rotation = lastRot;

  // Start sets ResetPositionEnabled, so the first active frame snaps to the target, and ResetView
  // clears it again.
  if(ResetPositionEnabled || Input.GetKey(KeyCode.R)) ResetView();
 }

 public override void Start() {
  base.Start();

  if(GetComponent<Rigidbody>())
   GetComponent<Rigidbody>().freezeRotation = true;

  ResetPositionEnabled = true;
 }

 public void PlaceCamera(Vector3 position) {
  Vector3 forward = lastRot * Vector3.forward;

  // A view that points upward is mirrored downward and split back into yaw, pitch and roll parts,
  // so later mouse input continues from it.
  if(forward.y > 0) {
   forward.y = -forward.y;
   lastRot.SetLookRotation(forward);
   localRotateX = Quaternion.Euler(0, lastRot.eulerAngles.y, 0);
   localRotateY = Quaternion.Euler(lastRot.eulerAngles.x, 0, 0);
   localRotateZ = Quaternion.Euler(0, 0, lastRot.eulerAngles.z);
  }
  lastPos = position - forward * 15;
  base.transform.position = lastPos;
  base.transform.rotation = lastRot;
 }

 /// <summary>
 /// Returns the lifted height (ground hit plus heightAdjustment) when the camera is too low,
 /// Single.MaxValue when the ray cast down from maxDistance above hits nothing, and 0 otherwise.
 /// </summary>
 private float CheckBounds() {
  RaycastHit hit;
  Ray ray = new Ray(new Vector3(lastPos.x, lastPos.y + maxDistance, lastPos.z), -Vector3.up);
  if(UnityEngine.Physics.Raycast(ray, out hit)) {
   if(lastPos.y < hit.point.y + heightAdjustment)
    return hit.point.y + heightAdjustment;
  } else
   return Single.MaxValue;
  return 0;
 }

 private void ResetLocalCamValues() { lastPos = backupPos; }

 private void ResetView() {
  // Mathf.LerpAngle clamps t to 1, so both angles become the target's angle plus 10 degrees, and
  // the camera sits 5 units back along that view.
  float newXAngle = Mathf.LerpAngle(base.transform.eulerAngles.x, Target.eulerAngles.x + 10, 5);
  float newYAngle = Mathf.LerpAngle(base.transform.eulerAngles.y, Target.eulerAngles.y + 10, 5);
  float zoomValue = 5f;
  base.transform.rotation = Quaternion.Euler(newXAngle, newYAngle, 0);
  base.transform.position = Target.position - base.transform.rotation * Vector3.forward * zoomValue;

  lastPos = base.transform.position;
  lastRot = base.transform.rotation;
  localRotateX = Quaternion.Euler(0, newYAngle, 0);
  localRotateY = Quaternion.Euler(newXAngle, 0, 0);
  localRotateZ = Quaternion.identity;
  ResetPositionEnabled = false;
 }

 /// <summary>
 /// lastVal is this key's speed. It is zero on the first held frame and then grows by moveSpeed
 /// times frame time, about 0.5 per second held. It resets when the key is released or a move is
 /// undone, and operation gives the sign of the move.
 /// </summary>
 private void ManualMovement(KeyCode key, Vector3 direction, int operation, ref float lastVal) {
  if(Input.GetKey(key)) {
   direction *= lastVal;
   direction = lastRot * direction;
   lastPos += direction * operation;
   float boundCheck = CheckBounds();
   if(CheckBounds() != 0) {
    if(boundCheck == Single.MaxValue) {
     ResetLocalCamValues();
     lastVal = 0f;
    } else
     lastPos = new Vector3(lastPos.x, boundCheck, lastPos.z);
   }
   backupPos = lastPos;
   lastVal = lastVal + moveSpeed * this.deltaTime;
  } else
   lastVal = 0f;
 }
}
