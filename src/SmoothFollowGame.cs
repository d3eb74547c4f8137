/*
 * Keeps a camera Distance behind the target along the target's yaw and Height above it, turned to
 * face the target. CalculatePosition produces that position, either blended toward it using
 * RotationDamping and height damping or, when smooth is false, directly. OnTick feeds it the
 * latest target sample and pushes the result with a look rotation; ApplyPose snaps the pose
 * without smoothing for Reset, and ApplyTime moves the transform directly. FreezePosition keeps
 * the camera in place while it still turns toward the target.
 */
using UnityEngine;
using Geometry;

[AddComponentMenu("Camera-Control/Smooth Follow Game")]
public class SmoothFollowGame : TargetCameraBase
{
	public bool FreezePosition;

	public float Distance = 10f;

	public float Height = 5f;

	public float HeightDamping = 2f;

	public float RotationDamping = 3f;

	public float StartDamping = 2f;

	public float StartDampingSpeedLimit = 30f;

	public float StartDuration = 5f;

	/// <summary>
	/// Time since the last Reset, advanced only by OnTick; it ramps in the start damping.
	/// </summary>
	private float elapsedTime;

	protected override void ApplyTime(float deltaTime)
	{
		if (!Target || Pause)
		{
			return;
		}

		if (FreezePosition)
		{
			cachedTransform.LookAt(Target);
			return;
		}

		cachedTransform.position = CalculatePosition(Target.position, Target.rotation, cachedTransform.position, cachedTransform.rotation, deltaTime, true);
		cachedTransform.LookAt(Target);
	}

	public override void Reset()
	{
		base.Reset();
		FreezePosition = false;
		elapsedTime = 0f;
		ApplyPose();
	}

	public override void OnTick(float deltaTime)
	{
		if (isDetached) return;
		elapsedTime += deltaTime;
		Vector3 currentVector = sourcePose.CurrentPosition().ToVector3();
		Quaternion currentQuaternion1 = sourcePose.CurrentRotation().ToQuaternion();
		Vector3 currentVector2 = pose.CurrentPosition().ToVector3();
		Quaternion currentQuaternion2 = pose.CurrentRotation().ToQuaternion();

		if (!FreezePosition)
		{
			currentVector2 = CalculatePosition(currentVector, currentQuaternion1, currentVector2, currentQuaternion2, deltaTime, true);
		}

		Vector3 vector = currentVector - currentVector2;
		currentQuaternion2 = Quaternion.LookRotation(vector, Vector3.up);
		pose.PushPose(new Geometry.Vector3D(currentVector2), new Geometry.DoubleQuaternion(currentQuaternion2));
	}

	protected virtual void ApplyPose()
	{
		if (!Target) return;

		// When detached, the transform is the reference, so the pose is copied from it after
		// snapping.
		if (isDetached && !Pause)
		{
			cachedTransform.position = CalculatePosition(Target.position, Target.rotation, cachedTransform.position, cachedTransform.rotation, 0f, false);
			cachedTransform.LookAt(Target);
			pose.SetPosition(new Geometry.Vector3D(cachedTransform.position));
			pose.SetRotation(new Geometry.DoubleQuaternion(cachedTransform.rotation));
			return;
		}

		Vector3 currentVector = sourcePose.CurrentPosition().ToVector3();
		Quaternion currentQuaternion1 = sourcePose.CurrentRotation().ToQuaternion();
		Vector3 currentVector2 = pose.CurrentPosition().ToVector3();
		Quaternion currentQuaternion2 = pose.CurrentRotation().ToQuaternion();
		currentVector2 = CalculatePosition(currentVector, currentQuaternion1, currentVector2, currentQuaternion2, 0f, false);
		Vector3 vector = currentVector - currentVector2;
		currentQuaternion2 = Quaternion.LookRotation(vector, Vector3.up);
		pose.SetPosition(new Geometry.Vector3D(currentVector2));
		pose.SetRotation(new Geometry.DoubleQuaternion(currentQuaternion2));

		if (!Pause)
		{
			cachedTransform.position = currentVector2;
			cachedTransform.rotation = currentQuaternion2;
		}
	}

	private Vector3 CalculatePosition(Vector3 targetPosition, Quaternion targetRotation, Vector3 cameraPosition, Quaternion cameraRotation, float deltaTime, bool smooth)
	{
		float targetYaw = targetRotation.eulerAngles.y;
		float targetHeight = targetPosition.y + Height;
		float heightDamping = HeightDamping;

		// Start damping is blended in only when it differs from HeightDamping. The factor is the
		// smaller of speed over StartDampingSpeedLimit and elapsed time over StartDuration: speed
		// 15 of 30 gives 0.5 and 1 s of 5 s gives 0.2, so with StartDamping 1 and HeightDamping 4,
		// damping becomes Lerp(1, 4, 0.2) = 1.6.
		if (StartDamping != HeightDamping)
		{
			float speedFactor = 1f;

			// A limit of zero or less leaves the speed factor at 1, so only elapsed time decides.
			if (this.StartDampingSpeedLimit > 0f)
			{
				speedFactor = this.TargetVelocity.magnitude / this.StartDampingSpeedLimit;
				speedFactor = Mathf.Max(0f, speedFactor);
			}

			float timeFactor = 1f;

			if (this.elapsedTime < this.StartDuration)
			{
				timeFactor = this.elapsedTime / this.StartDuration;
			}

			speedFactor = Mathf.Min(speedFactor, timeFactor);

			if (speedFactor < 1f)
			{
				heightDamping = Mathf.Lerp(StartDamping, heightDamping, speedFactor);
			}
		}

		float yaw = cameraRotation.eulerAngles.y;
		float height = cameraPosition.y;

		if (smooth)
		{
			// LerpAngle takes the short way round, e.g. from 350° toward 10° it passes through 0°;
			// only yaw is followed, and target pitch and roll are ignored.
			yaw = Mathf.LerpAngle(yaw, targetYaw, RotationDamping*deltaTime);
			height = Mathf.Lerp(height, targetHeight, heightDamping*deltaTime);
		}
		else
		{
			yaw = targetYaw;
			height = targetHeight;
		}

		Quaternion quaternion = Quaternion.Euler(0f, yaw, 0f);
		Vector3 vector = targetPosition;
		// Yaw 90 and Distance 10 put the camera 10 units along −x from the target, with the damped
		// height replacing y.
		vector -= quaternion*Vector3.forward*Distance;
		vector.y = height;

		return vector;
	}
}
