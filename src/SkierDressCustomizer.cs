using UnityEngine;

// the skier model's dress: the colours go to every material of its MaterialSwitcher
[ObfuscatorSkipMonoBehaviour]
public class SkierDressCustomizer : DressCustomizer
{
	protected override void SetShaderColor( string property, Color color )
	{
		// Without a MaterialSwitcher the colour is dropped and nothing is tinted.
		if ( materialSwitcher != null )
		{
			foreach ( Material material in materialSwitcher.Materials )
			{
				material.SetColor( property, color );
			}
		}
	}
}
