/*
 * Abstract Unity component that colors and textures a skier's dress through the one
 * MaterialSwitcher whose material list has an entry at index 3. Awake picks that switcher and
 * reads the edition's default shirt texture and per-dress shirt textures; afterwards, setting
 * Color0, Color1 and ColorblendTexture pushes colors and textures into the materials, with
 * subclasses deciding how colors reach the shaders. MergeTextures bakes the current colors, color
 * map and shirt pattern into one RGBA texture and puts it back as the main texture of every
 * material.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Core;

#pragma warning disable 109


[RequireComponent( typeof( MaterialSwitcher )) ]
[ObfuscatorSkipMonoBehaviour]
public abstract class DressCustomizer : MonoBehaviour
{
	// the color part of the textures should be filled in the A/Red color channel, in grayscale
	public List<Texture2D> ColorblendTextures;

	// the base color
	protected Color colorPrimary;

	// the second color
	protected Color colorSecondary;

	// the current texture
	protected int colorblendIndex;

	/// <summary>
	/// Default shirt texture, loaded from the asset bundle on the first ColorblendTexture set that
	/// needs it and reused afterwards.
	/// </summary>
	protected Texture2D shirtTexture;

	protected string defaultShirtTextureId;
	protected MaterialSwitcher materialSwitcher;

	/// <summary>
	/// Maps a colorblend index to the asset id of a shirt texture that replaces the default for
	/// that dress.
	/// </summary>
	protected Dictionary<int, string> dressTextureIds = new Dictionary<int, string>();

	/// <summary>
	/// Setting either color stores it and forwards it to the subclass under the shader property
	/// _Color or _SecColor.
	/// </summary>
	public Color Color0
	{
		get
		{
			return colorPrimary;
		}
		set
		{
			colorPrimary = value;

			this.SetShaderColor( "_Color", Color0 );
		}
	}         

	public Color Color1
	{
		get
		{
			return colorSecondary;
		}
		set
		{
			colorSecondary = value;

			this.SetShaderColor( "_SecColor", Color1 );
		}
	}        

	public int ColorblendTexture
	{
		get
		{
			return colorblendIndex;
		}
		set
		{
			colorblendIndex = value;

			// An out-of-range index is still stored and still drives the shirt lookup below; only
			// the main texture update is skipped and an error reported.
			if ( ColorblendTexture >= 0 && ColorblendTexture < ColorblendTextures.Count )
			{
				bool pattern = false;

				// Indices 9 and 10 count as patterns, which makes SetShaderTexture move Dynamic
				// Dress materials to their no-pattern shader variant.
				if ( ColorblendTexture >= 9 && ColorblendTexture <= 10 )
				{
					pattern = true;
				}

				this.SetShaderTexture( "_MainTex",  ColorblendTextures[ColorblendTexture], pattern );
			}
			else
			{
				Globals.ReportError( "There is no ColorblendTexture with index " + ColorblendTexture, gameObject );
			}

			// Without a default shirt id, which Awake sets only when the edition supplies one, no
			// shirt texture is applied.
			if ( string.IsNullOrEmpty( defaultShirtTextureId ) )
			{
				return;
			}

			if ( shirtTexture == null )
			{
				shirtTexture = AssetBundleManager.LoadBundledAsset( null, defaultShirtTextureId, true ) as Texture2D;

				if ( shirtTexture == null )
				{
					return;
				}
			}

			// now load the new texture
			if ( shirtTexture != null )
			{
				Texture2D texture = shirtTexture;
				string textureName = texture.name;

				// Example: with a shirt entry for index 4, setting 4 loads that entry's texture;
				// an index with no entry gets the default shirt.
				if ( dressTextureIds.ContainsKey( colorblendIndex ) )
				{
					textureName = dressTextureIds[ colorblendIndex ];
					texture = AssetBundleManager.LoadBundledAsset( null, textureName, true ) as Texture2D;
				} 

				if ( texture != null )
				{
					this.SetShaderTexture( "_ShirtTex", texture, false );
				}
				else
				{
					Globals.ReportError( "Texture not found: " + textureName, null );
				}
			}
		}
	}

	public void SetMainTexture( Texture2D texture )
	{
		// Needs materialSwitcher, which Awake sets only when exactly one switcher qualifies.
		for ( int i = 0; i < materialSwitcher.Materials.Length; i++ )
		{
			materialSwitcher.Materials[ i ].SetTexture( "_MainTex", texture );
		}
	}

	public void Awake()
	{
		// Only switchers with a non-null material at index 3 qualify, since MergeTextures reads
		// that slot; with none, SetShaderTexture and MergeTextures do nothing.
		MaterialSwitcher[] switchersWithDressmaterial = base.gameObject.GetComponents<MaterialSwitcher>();

		List<MaterialSwitcher> switchers = new List<MaterialSwitcher>();
		if ( switchersWithDressmaterial != null )
		{
			switchers.AddRange( from item in switchersWithDressmaterial
			                    where item.Materials != null && item.Materials.Length > 3 && item.Materials[ 3 ] != null
			                    select item );
		}

		if ( switchers.Count > 1 )
		{
			Globals.ReportError( "There is more than one MaterialSwitcher with a Customizer Material on this object!", gameObject );
		}
		else if ( switchers.Count == 1 )
		{
			materialSwitcher = switchers[ 0 ];
		}

		XmlGameEdition edition = State.EnsureRoot<GameArgumentsBase>().Edition as XmlGameEdition;

		if ( edition != null && edition.FreeAvatarItems != null )
		{
			defaultShirtTextureId = edition.FreeAvatarItems.DefaultShirtTextureId;

			if ( string.IsNullOrEmpty( defaultShirtTextureId ) )
			{
				return;
			}

			foreach ( XmlGameShirt shirt in edition.FreeAvatarItems.Shirts )
			{
				// Dictionary.Add throws if two shirts share a DressId.
				dressTextureIds.Add( shirt.DressId, shirt.TextureId );
			}
		}
	}

	public Texture2D MergeTextures()
	{
		if ( materialSwitcher == null )
		{
			return null;
		}

		Material material = materialSwitcher.Materials[ 3 ];
		Texture2D dressTexture = material.GetTexture( "_MainTex" ) as Texture2D;
		Texture2D colormapTexture = material.GetTexture( "_ColorDetailTex" ) as Texture2D;
		Texture2D patternTexture = material.GetTexture( "_ShirtTex" ) as Texture2D;

		if ( dressTexture == null || colormapTexture == null || patternTexture == null )
		{
			Globals.ReportError( "Cannot Merge() textures, at least one is missing", gameObject );
			return null;
		}

		int width = dressTexture.width;
		int height = dressTexture.height;
		// The three textures must match in size because the loop reads all of them at the same
		// pixel position.
		bool equalSizes = width == colormapTexture.width && width == patternTexture.width && height == colormapTexture.height && height == patternTexture.height;
		Globals.AssertWithMessage( equalSizes, string.Format( "{0}: Textures do not have the same size.", GetType().Name ) );

		Color[] dressColors = dressTexture.GetPixels();
		Color[] secondcolorColors = colormapTexture.GetPixels();
		Color[] patternColors = patternTexture.GetPixels();

		Color[] newPixels = new Color[dressColors.Length];
		// Per channel the dress value weights Color0 against Color1, then the color map and the
		// pattern are laid on top by their own alpha, and the dress alpha is kept. Example: a
		// dress red of 0.25 gives 0.25 × Color0.r + 0.75 × Color1.r before the overlays.
		for ( int i = 0; i < dressColors.Length; i++ )
		{
			newPixels[ i ].r = dressColors[ i ].r * Color0.r + ( 1 - dressColors[ i ].r ) * Color1.r;
			newPixels[ i ].g = dressColors[ i ].g * Color0.g + ( 1 - dressColors[ i ].g ) * Color1.g;
			newPixels[ i ].b = dressColors[ i ].b * Color0.b + ( 1 - dressColors[ i ].b ) * Color1.b;

			newPixels[ i ].r = secondcolorColors[ i ].r * secondcolorColors[ i ].a + newPixels[ i ].r * ( 1 - secondcolorColors[ i ].a );
			newPixels[ i ].g = secondcolorColors[ i ].g * secondcolorColors[ i ].a + newPixels[ i ].g * ( 1 - secondcolorColors[ i ].a );
			newPixels[ i ].b = secondcolorColors[ i ].b * secondcolorColors[ i ].a + newPixels[ i ].b * ( 1 - secondcolorColors[ i ].a );

			newPixels[ i ].r = patternColors[ i ].r * patternColors[ i ].a + newPixels[ i ].r * ( 1 - patternColors[ i ].a );
			newPixels[ i ].g = patternColors[ i ].g * patternColors[ i ].a + newPixels[ i ].g * ( 1 - patternColors[ i ].a );
			newPixels[ i ].b = patternColors[ i ].b * patternColors[ i ].a + newPixels[ i ].b * ( 1 - patternColors[ i ].a );

			newPixels[ i ].a = dressColors[ i ].a;
		}

		Texture2D mergedTexture = new Texture2D( width, height, TextureFormat.RGBA32, true );
		mergedTexture.SetPixels( newPixels );
		// Builds mipmaps and frees the CPU copy, so the merged texture can no longer be read back
		// with GetPixels.
		mergedTexture.Apply( true, true );

		// The caller gets the same texture that is now set as _MainTex on every material.
		SetMainTexture( mergedTexture );

		return mergedTexture;
	}

	protected void SetShaderTexture( string property, Texture texture, bool isPattern )
	{
		if ( materialSwitcher != null )
		{
			// Only materials exposing the property are touched; of those, shaders named Dynamic
			// Dress are swapped to the plain or no-pattern variant, staying in the Ghost family
			// for Ghost shaders.
			foreach ( Material material in materialSwitcher.Materials )
			{
				if ( !material.HasProperty( property ) )
				{
					continue;
				}

				material.SetTexture( property, texture );
				string shaderName = material.shader.name;

				if ( !shaderName.StartsWith( "Dynamic Dress" ) )
				{
					continue;
				}

				string shader;

				if ( shaderName.StartsWith( "Dynamic Dress Shader Ghost" ) )
				{
					shader = "Dynamic Dress Shader Ghost";

					if ( isPattern )
					{
						shader = "Dynamic Dress Shader Ghost (no pattern)";
					}

					material.shader = Shader.Find( shader );
				}
				else
				{
					shader = "Dynamic Dress Shader";

					if ( isPattern )
					{
						shader = "Dynamic Dress Shader (no pattern)";
					}

					material.shader = Shader.Find( shader );
				}
			}
		}
	}

	/// <summary>
	/// Subclasses decide how a dress color reaches the materials.
	/// </summary>
	protected abstract void SetShaderColor( string property, Color color );
}
