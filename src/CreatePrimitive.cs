/*
 * Spawns a gravity-affected sphere at this object's position and rotation each time Q is pressed,
 * and pushes it along its local forward axis.
 */
using UnityEngine;
[ObfuscatorSkipMonoBehaviour]
public class CreatePrimitive : MonoBehaviour
{
	private bool wasQPressed;
	public void Update()
	{
		// GetKeyDown is true only on the press frame, so the sphere is created on the following
		// frame, once wasQPressed has been set.
		if (Input.GetKeyDown("q") && !this.wasQPressed)
		{
			this.wasQPressed = true;
			return;
		}
		if (!Input.GetKeyDown("q") && this.wasQPressed)
		{
			this.wasQPressed = false;
			GameObject gameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			gameObject.transform.position = base.transform.position;
			gameObject.transform.localRotation = base.transform.rotation;
			gameObject.AddComponent<Rigidbody>();
			gameObject.GetComponent<Rigidbody>().isKinematic = false;
			gameObject.GetComponent<Rigidbody>().useGravity = true;
			gameObject.GetComponent<Rigidbody>().AddRelativeForce(0f, 0f, 1000f);
		}
	}
}
