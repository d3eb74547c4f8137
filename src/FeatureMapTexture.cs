using UnityEngine;

/// <summary>
/// Sits on the feature-map camera: the light map seen from above that tints the skier where he is,
/// blended towards a colour, with the ambient colour for the skier's materials.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class FeatureMapTexture : MonoBehaviour
{
	/// <summary>
	/// Plain data component with no behaviour; these fields are only read elsewhere.
	/// </summary>
	public Texture2D FeatureMap;
	public Color BlendColor = Color.white;
	public float BlendFactor;
	public bool UseAmbient;
	public Color Ambient = Color.grey;
}
