/*
 * Selects the texture whose TextureId matches, loading it from the asset bundle on first use and
 * caching it in TexturePath at the same index; TextureAssetPath must have an entry at each
 * selected index.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

public class TextureSwitchAndLoad : MagicBehaviour
{
	public Texture2D Texture;

	public List<string> TextureAssetPath = new List<string>();

	public List<string> TextureId = new List<string>();

	public List<Texture2D> TexturePath = new List<Texture2D>();

	public bool SelectTexture(string textureId)
	{
		bool result;

		// Ids and cached textures are paired by index, so their counts must match.
		if (TextureId.Count != TexturePath.Count)
		{
			Globals.ReportError("TextureSwitchAndLoad: TextureId.Count != TexturePath.Count", null);
			result = false;
		}
		else
		{
			for (int index = 0; index < TextureId.Count; index++)
			{
				if (TextureId[index] == textureId)
				{
					return LoadTexture(index);
				}
			}

			Globals.ReportError("TextureSwitchAndLoad: TextureId: " + textureId + " not found.", null);
			result = false;
		}
		return result;
	}

	private bool LoadTexture(int index)
	{
		// Only empty slots are loaded, so later selections reuse the cached texture; a load that
		// yields null is retried next time.
		if (null == TexturePath[index])
		{
			TexturePath[index] = AssetBundleManager.LoadBundledAsset(this, TextureAssetPath[index], true) as Texture2D;
		}

		Texture = TexturePath[index];
		return true;
	}
}
