/*
 * Orbits a target at an offset that the user edits by dragging with the left mouse button. Where
 * the press starts picks the mode: the bottom strip shifts the camera sideways, the left strip
 * changes height, the right strip changes distance and the rest of the screen rotates. Each frame
 * the offset is rotated by the orbit rotation and added to the target position. A downward raycast
 * can steepen the pitch to keep the camera above ground.
 */
using System;
using UnityEngine;

public class HelicopterCam : TargetCameraBase {
 private float distArea;
 private float heightArea;
 private float offsetArea;
 private int moveMode;
 private Vector2 lastMousePos;
 private Vector2 currentMousePos;
 private Vector3 CheckHeightpos = Vector3.up * 1000f;

 private Vector3 cameraOffset = new Vector3(0f, 0f, -6f);
 private Vector3 rotation = new Vector3();
 public bool CheckAgainstPhysics = true;
 private Quaternion rotation2 = new Quaternion();

 public override void Start() {
  base.Start();

  cameraOffset.Set(0f, 0f, Mathf.Clamp(((XmlGameUserConfig)State.EnsureRoot<UserConfigManager>().Config).FlycamDistance, -99.999f, -2.0f));

  offsetArea = Screen.height * 0.15f;
  heightArea = Screen.width * 0.15f;
  distArea = Screen.width * 0.85f;

  rotation = cachedTransform.eulerAngles;
  rotation2 = cachedTransform.rotation;
 }

 public override void Reset() {
  base.Reset();
  cameraOffset.Set(0f, 0f, Mathf.Clamp(((XmlGameUserConfig)State.EnsureRoot<UserConfigManager>().Config).FlycamDistance, -99.999f, -2.0f));
 }

 protected override void ApplyTime(float deltaTime) {
  if(Pause || Target == null) return;

  lastMousePos = currentMousePos;
  currentMousePos = Input.mousePosition;

  if(Input.GetMouseButtonDown(0)) {
   lastMousePos = currentMousePos;
   moveMode = currentMousePos.y > offsetArea ? ((currentMousePos.x <= heightArea) ? 2 : (((currentMousePos.x >= distArea) ? 3 : 0))) : 1;
  }

  // Dividing by screen height makes drags independent of resolution. Because a press resets
  // lastMousePos, the first frame of a drag has zero delta.
  Vector2 delta = (currentMousePos - lastMousePos) / Screen.height;

  if(Input.GetMouseButton(0)) {
   switch(moveMode) {
    case 0:
     UpdateRotation(delta.x, delta.y);
     break;
    case 1:
     setOffset(delta.x);
     break;
    case 2:
     setHeight(delta.y);
     break;
    case 3:
     setDistance(delta.y);
     break;
   }
  }
  SetCamPos();
 }

 private void setDistance(float delta) {
  // Each step scales with the current distance. At z = -6 and delta 0.1, z becomes -6 + (-21 ×
  // 0.1) = -8.1, so dragging up moves the camera away.
  float newValue = Mathf.Clamp(cameraOffset.z + (cameraOffset.z - 15f) * delta, -150f, -2.0f);
  cameraOffset.Set(cameraOffset.x, cameraOffset.y, newValue);
 }

 private void setHeight(float delta) {
  float newValue = Mathf.Clamp(cameraOffset.y + (cameraOffset.y + 5f) * delta, 0f, 25f);
  cameraOffset.Set(cameraOffset.x, newValue, cameraOffset.z);
 }

 private void setOffset(float delta) {
  float helpheight = cameraOffset.x;
  if(helpheight < 0f)
   helpheight = -helpheight;

  float newValue = Mathf.Clamp(cameraOffset.x + (helpheight + 5f) * delta, -25f, 25f);
  cameraOffset.Set(newValue, cameraOffset.y, cameraOffset.z);
 }

 private void UpdateRotation(float x, float y) {
  // A drag of one full screen height turns 360 degrees. Pitch stays within -30..89.9 and yaw is
  // wrapped into -180..180.
  rotation.Set(Mathf.Clamp(rotation.x + y * -360f, -30f, 89.9f), rotation.y + x * 360f, 0);

  while(rotation.y < -180f)
   rotation.y += 360.0f;

  while(rotation.y > 180f)
   rotation.y -= 360.0f;

  rotation2 = Quaternion.Euler(rotation);
 }

 private void SetCamPos() {
  Vector3 camPos = Target.position + rotation2 * cameraOffset;

  if(CheckHeightChange(camPos))
   camPos = Target.position + rotation2 * cameraOffset;

  cachedTransform.rotation = rotation2;
  cachedTransform.position = camPos;
 }

 private bool CheckHeightChange(Vector3 camPos) {
  RaycastHit hit;
  // If ground plus 0.3 lies above the computed position, the pitch is recomputed to look at the
  // target from that height. SetCamPos then places the camera again using the new rotation.
  if(CheckAgainstPhysics && UnityEngine.Physics.Raycast(new Ray(camPos + CheckHeightpos, -Vector3.up), out hit)) {
   if(hit.point.y + 0.3f > camPos.y) {
    camPos.y = hit.point.y + 0.3f;
    Vector3 dir = Target.position - camPos;
    dir.Normalize();
    float angleX = Mathf.Asin(Vector3.Dot(-Vector3.up, dir)) / Mathf.PI * 180;
    rotation.x = Mathf.Clamp(angleX, -30f, 89.9f);
    rotation2 = Quaternion.Euler(rotation);
    return true;
   }
  }
  return false;
 }
}
