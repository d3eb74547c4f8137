/*
 * Holds one customizable avatar feature: a selected variation index plus lists that are kept
 * parallel per variation (EconomyId, TheOneDescriptiveColor and each patch's Variations). Editing
 * methods grow or shrink all of these lists together and raise needsRefresh. ApplySwitchers later
 * hands the selected index to every switcher and clears the flag. The variation count comes from
 * the first texture switcher's texture list when it has one, otherwise from EconomyId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CustomAvatar
{
	[Serializable]
	[ObfuscatorSkipTypeName]
	[ObfuscatorSkipFields]
	public class AvatarFeature
	{
		/// <summary>
		/// Only fills lists that are still null, so every later method can use Count and Add
		/// without null checks.
		/// </summary>
		public AvatarFeature()
		{
			if (EconomyId == null)
			{
				EconomyId = new List<string>();
			}
			if (TheOneDescriptiveColor == null)
			{
				TheOneDescriptiveColor = new List<Color>();
			}
			if (Patches == null)
			{
				Patches = new List<TexturePatch>();
			}
		}

		public int GetSelectedIndex()
		{
			return _currentIndex;
		}

		public void SetSelectedIndex(int index)
		{
			// Clamps to the valid range, e.g. with 3 variations an index of 7 becomes 2 and -1
			// becomes 0; the flag is raised only on a real change.
			index = Mathf.Clamp(index, 0, GetVariationCount() - 1);
			if (_currentIndex != index)
			{
				_currentIndex = index;
				needsRefresh = true;
			}
		}

		public bool IsRefreshNeeded()
		{
			return needsRefresh;
		}

		public void MarkRefreshNeeded(bool needed)
		{
			// Can only raise the flag; ApplySwitchers is the only place that clears it.
			needsRefresh = (needsRefresh || needed);
		}

		public int GetVariationCount()
		{
			// The first texture switcher's texture count takes priority, so EconomyId may be
			// shorter or longer than the count reported here.
			if (TextureSwitchers != null && TextureSwitchers.Length > 0 && TextureSwitchers[0].Textures != null)
			{
				return TextureSwitchers[0].Textures.Count;
			}
			return EconomyId.Count;
		}

		public TexturePatch AddPatch()
		{
			var texturePatch = new TexturePatch();
			// Pads the new patch with null slots so its Variations lines up with the current
			// variation count.
			while (texturePatch.Variations.Count < GetVariationCount())
			{
				texturePatch.Variations.Add(null);
			}
			Patches.Add(texturePatch);
			return texturePatch;
		}

		public void RemovePatch(TexturePatch patch)
		{
			// IndexOf returns -1 for a patch that is not in the list, and then nothing is removed.
			var index = Patches.IndexOf(patch);
			if (_currentIndex >= index)
			{
				needsRefresh = true;
			}
			if (index >= 0)
			{
				Patches.RemoveAt(index);
			}
		}

		public void SetVariationTexture(TexturePatch patch, int index, Texture2D texture)
		{
			// Grows every parallel list until index is valid, with new ids null and new colors
			// white, so the assignment below cannot go out of range.
			while (EconomyId.Count <= index)
			{
				EconomyId.Add(null);
			}
			while (TheOneDescriptiveColor.Count <= index)
			{
				TheOneDescriptiveColor.Add(Color.white);
			}
			using (var enumerator = Patches.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var texturePatch = enumerator.Current;
					while (texturePatch.Variations.Count <= index)
					{
						texturePatch.Variations.Add(null);
					}
				}
			}
			if (patch != null)
			{
				patch.Variations[index] = texture;
			}
			needsRefresh = true;
		}

		public void RemoveVariation(int index)
		{
			// Removes the same slot from every parallel list; index must be valid in all of them,
			// or List.RemoveAt throws.
			using (var enumerator = Patches.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var texturePatch = enumerator.Current;
					texturePatch.Variations.RemoveAt(index);
				}
			}
			EconomyId.RemoveAt(index);
			TheOneDescriptiveColor.RemoveAt(index);
			needsRefresh = true;
		}

		internal void ApplySwitchers(bool applyTextures)
		{
			// Colors are always reapplied, but textures only when asked.
			if (applyTextures)
			{
				var array = TextureSwitchers;
				foreach (var avatarFeatureTextureSwitcher in array)
				{
					avatarFeatureTextureSwitcher.A(_currentIndex);
				}
			}
			var colorSwitchers = ColorSwitchers;
			foreach (var colorSwitcher in colorSwitchers)
			{
				colorSwitcher.A(_currentIndex);
			}
			needsRefresh = false;
		}

		/// <summary>
		/// Pads like SetVariationTexture but up to count and without raising the refresh flag;
		/// longer lists are left as they are.
		/// </summary>
		public void EnsureVariationCount(int count)
		{
			while (EconomyId.Count < count)
			{
				EconomyId.Add(null);
			}
			while (TheOneDescriptiveColor.Count < count)
			{
				TheOneDescriptiveColor.Add(Color.white);
			}
			using (var enumerator = Patches.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var texturePatch = enumerator.Current;
					while (texturePatch.Variations.Count < count)
					{
						texturePatch.Variations.Add(null);
					}
				}
			}
		}

		public FeatureId Id;

		public List<string> EconomyId;

		public List<Color> TheOneDescriptiveColor;

		public List<TexturePatch> Patches;

		[HideInInspector]
		public bool Editor_FeatureClosed;

		public AvatarFeatureTextureSwitcher[] TextureSwitchers;

		public ColorSwitcher[] ColorSwitchers;

		/// <summary>
		/// Starts true so the first ApplySwitchers pass always runs.
		/// </summary>
		internal bool needsRefresh = true;

		private int _currentIndex;
	}
}
