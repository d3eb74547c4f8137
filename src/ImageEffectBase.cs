using UnityEngine;

// A post-processing step of an ImageEffectChain: takes the picture so far and hands on the result
// (this base hands it on as it is).
public class ImageEffectBase : MonoBehaviour {

	/// <summary>
	/// Overrides must return a texture; whatever comes back feeds the next step.
	/// </summary>
	public virtual RenderTexture ApplyEffect(RenderTexture source)
	{
		return source;
	}
}
