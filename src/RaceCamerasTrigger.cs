/*
 * Forwards Unity's LateUpdate to the assigned rig, when one is set.
 */
using Skiing;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class RaceCamerasTrigger : MonoBehaviour
{
	public RaceCameraRig Target;

	public void LateUpdate()
	{
		if (Target != null) {
			Target.LateUpdate();
		}
	}
}
