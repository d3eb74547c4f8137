/*
 * Before this camera renders, blits the chain's final TargetTexture to the screen (a null
 * destination) and then discards that texture's contents; without render-texture support it
 * disables itself.
 */
using UnityEngine;
using Core;

public class FinalBlitToScreen : MonoBehaviour {
	

	public ImageEffectChain ImageEffectChain;

	public void Start ()
	{
		if (!SystemInfo.supportsRenderTextures)
		{
			Globals.WarnMessage("System does not support RenderTextures.", this);
			enabled = false;
			return;
		}
	}

	// Called by the camera to apply the image effect
	public void OnPreRender() {
		if (ImageEffectChain == null) return;
		if (!ImageEffectChain.enabled) return;
		if (ImageEffectChain.TargetTexture == null) return;
		
		RenderTexture dest = null;
		Graphics.Blit(ImageEffectChain.TargetTexture, dest);
		ImageEffectChain.TargetTexture.DiscardContents();
	}
}
