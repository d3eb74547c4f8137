/*
 * Renders the listed cameras into a screen-sized render texture. After this camera renders, it
 * runs each enabled effect in PostFx order, feeding each output into the next, and publishes the
 * last result as TargetTexture, which FinalBlitToScreen copies to the screen.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;

public class ImageEffectChain : MonoBehaviour {

	public List<Camera> Cameras;
	public List<ImageEffectBase> PostFx;

	private RenderTexture m_RenderTexture;
	private RenderTexture m_TargetTexture;
	public RenderTexture TargetTexture
	{
		get { return m_TargetTexture; }
		private set { m_TargetTexture = value; }
	}

	public void Start ()
	{
		if (!SystemInfo.supportsRenderTextures)
		{
			Globals.WarnMessage("System does not support RenderTextures.", this);
			enabled = false;
			return;
		}
	}

	// Called when the effect needs to be removed
	public void OnDisable ()
	{
		// Cameras are pointed back at the screen before their texture is destroyed. Unity then
		// compares the destroyed texture equal to null, so Update makes a new one after
		// re-enabling.
		SetTargetForCameras(null);
		DestroyImmediate(m_RenderTexture);
	}
	
	public void OnDestroy()
	{
		DestroyImmediate(m_RenderTexture);
	}

	private void SetTargetForCameras(RenderTexture Texture)
	{
		foreach (Camera cam in Cameras)
		{
			cam.targetTexture = Texture;
		}
	}

	public void Update()
	{
		// Recreated when missing or when the screen size changes, with a 16-bit depth buffer, and
		// reassigned to every camera.
		if (m_RenderTexture == null || m_RenderTexture.width != Screen.width || m_RenderTexture.height != Screen.height)
		{
			DestroyImmediate(m_RenderTexture);
			m_RenderTexture = new RenderTexture(Screen.width, Screen.height, 16);
			m_RenderTexture.hideFlags = HideFlags.HideAndDontSave;

			SetTargetForCameras(m_RenderTexture);
		}
	}
	
	public void OnPostRender() {

		RenderTexture source = m_RenderTexture;
		if (source == null) return;

		foreach (ImageEffectBase fx in PostFx)
		{
			if (!fx.enabled) continue;
			
			// An effect that returns null is reported, and the loop continues with that null.
			source = fx.ApplyEffect(source);

			if (source == null)
				Globals.ReportError("Postprocessing effect returned null RenderTexture", null);
		}
		
		TargetTexture = source;
	}
}
