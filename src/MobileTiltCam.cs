/*
 * Rolls this object's transform around its local Z axis to follow the device's sideways tilt.
 * Start must run before Enabled can be switched on. Each LateUpdate eases Angle toward the negated
 * accelerometer X value and maps it to degrees.
 */
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
[AddComponentMenu("Camera-Control/Tilt Cam")]
public class MobileTiltCam : MonoBehaviour
{
	public bool Enabled
	{
		get
		{
			return _enabled;
		}
		set
		{
			// Before Start sets _hasAccelerometer, writes to Enabled are ignored.
			if (!_hasAccelerometer)
			{
				return;
			}
			_enabled = value;
			if (!_enabled && _transform != null)
			{
				_transform.localRotation = Quaternion.identity;
				Angle = 0f;
			}
		}
	}

	public void LateUpdate()
	{
		if (!Enabled)
		{
			return;
		}
		if (_hasAccelerometer)
		{
			var tilt = -Input.acceleration.x;
			if (Damping > 0f)
			{
				// Damping times deltaTime is the lerp fraction, e.g. with Damping 1 and a frame of
				// 0.02 s, Angle covers 2% of the gap each frame.
				Angle = Mathf.Lerp(Angle, tilt, Damping * Time.deltaTime);
			}
			else
			{
				Angle = tilt;
			}
		}
		var localRotation = default(Quaternion);
		// Angle is scaled so that 1 gives 90 degrees, e.g. an acceleration.x of 0.5 gives -45
		// degrees.
		localRotation.eulerAngles = new Vector3(0f, 0f, Angle * 90f);
		_transform.localRotation = localRotation;
	}

	public void Start()
	{
		_transform = transform;
		_hasAccelerometer = true;
	}

	public float Angle;

	public float Damping = 1f;

	private bool _enabled;

	private bool _hasAccelerometer;

	private Transform _transform;
}
