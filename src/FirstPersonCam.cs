/*
 * Keeps a camera at a target's position and rotation, pulled back along the camera's facing by
 * FirstPersonOffset. OnTick reads the latest target sample from sourcePose, slerps the camera
 * rotation toward it, optionally shakes it with speed-based jitter, and pushes the result onto
 * pose. ApplyTime and ApplyPose instead set the pose directly through SetPoseFromTarget, so Reset
 * snaps the camera with no smoothing.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/First Person Cam")]
public class FirstPersonCam : TargetCameraBase
{
	public bool IsFirstPersonFlying { get; set; }

	public bool IsJitterActive;

	public float FirstPersionJitter = 0.5f;

	public float FirstPersonDamping = 6f;

	public Vector3 FirstPersonOffset = new Vector3(0f, 0f, 0.3f);

	protected override void ApplyTime(float deltaTime)
	{
		if (!Target || Pause)
		{
			return;
		}

		SetPoseFromTarget(Target.position, Target.rotation);
	}

	public override void Reset()
	{
		base.Reset();
		ApplyPose();
	}

	public override void OnTick(float deltaTime)
	{
		if (isDetached) return;
		Vector3 currentVector = sourcePose.CurrentPosition().ToVector3();
		Quaternion currentQuaternion = sourcePose.CurrentRotation().ToQuaternion();
		Quaternion currentQuaternion1 = pose.CurrentRotation().ToQuaternion();
		// The slerp factor is FirstPersonDamping times deltaTime, e.g. 6 × 0.02 = 0.12 of the way
		// per tick; Slerp clamps the factor at 1, so a long tick snaps straight to the target
		// rotation.
		currentQuaternion1 = Quaternion.Slerp(currentQuaternion1, currentQuaternion, FirstPersonDamping * deltaTime);
		// The offset is rotated by the damped camera rotation, not the target's, so it swings with
		// the camera.
		currentVector -= currentQuaternion1*FirstPersonOffset;

		if (!IsFirstPersonFlying && IsJitterActive)
		{
			// Jitter starts above a speed of 10 and grows linearly with no upper cap: speed 25
			// gives (25 − 10) / 30 = 0.5, and speed 40 gives 1.
			float speedFactor = TargetVelocity.magnitude - 10f;
			speedFactor = ((speedFactor >= 0f) ? (speedFactor/30f) : 0f);
			float jitter = FirstPersionJitter*speedFactor;
			// Each angle gets a uniform value in [−jitter/2, +jitter/2], added in degrees to the
			// Euler angles.
			float jitterX = Random.value*jitter - jitter*0.5f;
			float jitterY = Random.value*jitter - jitter*0.5f;
			Vector3 vector = currentQuaternion1.eulerAngles;
			vector.x += jitterX;
			vector.y += jitterY;
			currentQuaternion1.eulerAngles = vector;
		}

		// This height lift is added only on the tick path; SetPoseFromTarget does not add it.
		currentVector.y += 0.3f;
		pose.PushPose(new Geometry.Vector3D(currentVector), new Geometry.DoubleQuaternion(currentQuaternion1));
	}

	protected virtual void ApplyPose()
	{
		if (!Target) return;
		Vector3 currentVector;
		Quaternion currentQuaternion;

		if (isDetached)
		{
			currentVector = Target.position;
			currentQuaternion = Target.rotation;
		}
		else
		{
			currentVector = sourcePose.CurrentPosition().ToVector3();
			currentQuaternion = sourcePose.CurrentRotation().ToQuaternion();
		}

		SetPoseFromTarget(currentVector, currentQuaternion);

		if (!Pause)
		{
			cachedTransform.position = pose.CurrentPosition().ToVector3();
			cachedTransform.rotation = pose.CurrentRotation().ToQuaternion();
		}
	}

	private void SetPoseFromTarget(Vector3 position, Quaternion rotation)
	{
		Vector3 currentVector = position;
		Quaternion currentQuaternion = rotation;

		currentVector -= currentQuaternion*FirstPersonOffset;
		pose.SetPosition(new Geometry.Vector3D(currentVector));
		pose.SetRotation(new Geometry.DoubleQuaternion(currentQuaternion));
	}
}
