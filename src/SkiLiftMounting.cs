/*
 * Rotates each mounting element about its own x axis when the inspector value changes, applying
 * only the change since the last validation.
 */
using UnityEngine;

[AddComponentMenu("SC16/SkiLift/SkiLiftMounting")]
[ObfuscatorSkipMonoBehaviour]
public class SkiLiftMounting : MonoBehaviour
{
	public Transform[] MountingElements;
	public float MountingElementsRotation;


	[SerializeField, HideInInspector]
	private float m_LastMountingElementsRotation;


	public void OnValidate()
	{
    // The last value is serialized, so changing 30 to 45 adds 15 degrees once.
    float offset = MountingElementsRotation - m_LastMountingElementsRotation;

		foreach(Transform element in MountingElements)
			element.localRotation = element.localRotation * Quaternion.AngleAxis(offset, Vector3.right);

		m_LastMountingElementsRotation = MountingElementsRotation;
	}
}
