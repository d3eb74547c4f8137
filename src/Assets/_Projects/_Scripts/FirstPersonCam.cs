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
		Vector3 currentVector = sourcePose.b().ToVector3();
		Quaternion currentQuaternion = sourcePose.C().ToQuaternion();
		Quaternion currentQuaternion1 = pose.C().ToQuaternion();
		currentQuaternion1 = Quaternion.Slerp(currentQuaternion1, currentQuaternion, FirstPersonDamping * deltaTime);
		currentVector -= currentQuaternion1*FirstPersonOffset;

		if (!IsFirstPersonFlying && IsJitterActive)
		{
			float speedFactor = TargetVelocity.magnitude - 10f;
			speedFactor = ((speedFactor >= 0f) ? (speedFactor/30f) : 0f);
			float jitter = FirstPersionJitter*speedFactor;
			float jitterX = Random.value*jitter - jitter*0.5f;
			float jitterY = Random.value*jitter - jitter*0.5f;
			Vector3 vector = currentQuaternion1.eulerAngles;
			vector.x += jitterX;
			vector.y += jitterY;
			currentQuaternion1.eulerAngles = vector;
		}

		currentVector.y += 0.3f;
		pose.A(new Geometry.Vector3D(currentVector), new Geometry.DoubleQuaternion(currentQuaternion1));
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
			currentVector = sourcePose.b().ToVector3();
			currentQuaternion = sourcePose.C().ToQuaternion();
		}

		SetPoseFromTarget(currentVector, currentQuaternion);

		if (!Pause)
		{
			cachedTransform.position = pose.b().ToVector3();
			cachedTransform.rotation = pose.C().ToQuaternion();
		}
	}

	private void SetPoseFromTarget(Vector3 position, Quaternion rotation)
	{
		Vector3 currentVector = position;
		Quaternion currentQuaternion = rotation;

		currentVector -= currentQuaternion*FirstPersonOffset;
		pose.A(new Geometry.Vector3D(currentVector));
		pose.A(new Geometry.DoubleQuaternion(currentQuaternion));
	}
}
