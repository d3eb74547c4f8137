/*
 * Bakes per-avatar copies of shared textures and switches avatar feature variations to match an
 * AvatarAppearance. TexturePairKeys and TexturePairValues are parallel lists: a key is a source
 * texture, and the value at the same index is the copy that materials draw and that one
 * DigitCompositor paints patches onto. ApplyAppearance pushes appearance values into the features
 * and runs BuildTextureCache once. That step makes or reuses the copies through a cache shared by
 * all instances, after which the selected patch variations are baked. LateUpdate ticks the shared
 * cache, and OnDestroy releases this instance's hold on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Appearances;
using Core;
using D;
using Skiing;
using UnityEngine;

namespace CustomAvatar
{
	[Serializable]
	[ObfuscatorSkipMonoBehaviour]
	public class AvatarCustomizer : MonoBehaviour
	{

		public List<AvatarFeature> AvatarFeatures;
		public List<Shader> PossibleShaders;
		public List<string> PossibleTextureIds;
		public List<Texture2D> TexturePairKeys;
		public List<Texture2D> TexturePairValues;
		public List<DigitCompositor> TextureBakeries;

		private bool[] m_textureBakeryValueIsInstantiated;
		private bool _inited;
		private bool _initialAppearance = true;

		private static TextureCache s_cachedTextures = new TextureCache();

		private List<CachedTexture> m_cachedTextures = new List<CachedTexture>();

		public const float BRIGHTNESS_MIN = 0.098f;
		public const float BRIGHTNESS_MAX = 0.745f;

		public AvatarCustomizer()
		{
			// Fills any list Unity has not set, so later code can iterate and index these lists
			// without null checks.
			if (AvatarFeatures == null)
			{
				AvatarFeatures = new List<AvatarFeature>();
			}
			if (TexturePairKeys == null)
			{
				TexturePairKeys = new List<Texture2D>();
			}
			if (TexturePairValues == null)
			{
				TexturePairValues = new List<Texture2D>();
			}
			if (TextureBakeries == null)
			{
				TextureBakeries = new List<DigitCompositor>();
			}
			if (PossibleShaders == null)
			{
				PossibleShaders = new List<Shader>();
			}
			if (PossibleTextureIds == null)
			{
				PossibleTextureIds = new List<string>();
			}
			AvatarFeature feature = FindFeature(FeatureId.StartingNumber);
			if (feature != null)
			{
				feature.needsRefresh = false;
			}
		}

		/// <summary>
		/// Runs once per instance, and _inited is set first so a repeat call returns at once. The
		/// material scan must happen before TexturePairValues is cleared, because a material may
		/// already point at an old value texture, which shares its key's index.
		/// </summary>
		public void BuildTextureCache(AvatarAppearance appearance)
		{
			if (this._inited)
			{
				return;
			}

			this._inited = true;
			s_cachedTextures.Attach(this);

			List<Material> list = new List<Material>();
			List<string> list2 = new List<string>();
			List<int> list3 = new List<int>();
			foreach (MaterialSwitcher component in base.gameObject.GetComponentsInChildren<MaterialSwitcher>(true))
			{
				foreach (Material material in component.Materials)
				{
					for (int i = 0; i < this.PossibleShaders.Count; i++)
					{
						Shader value = this.PossibleShaders[i];
						string value2 = this.PossibleTextureIds[i];
						// PossibleShaders and PossibleTextureIds are read at the same index, so
						// the id list must be at least as long as the shader list. Each material
						// is recorded once, at its first matching pair.
						if (!(material == null) && material.shader.name == value.name)
						{
							Texture texture = material.GetTexture(value2);
							if (texture && texture is Texture2D)
							{
								Texture2D item = (Texture2D)texture;
								int num = this.TexturePairKeys.IndexOf(item);
								if (num >= 0)
								{
									if (list.IndexOf(material) < 0)
									{
										list.Add(material);
										list2.Add(value2);
										list3.Add(num);
									}
								}
								else
								{
									num = this.TexturePairValues.IndexOf(item);
									if (num >= 0 && list.IndexOf(material) < 0)
									{
										list.Add(material);
										list2.Add(value2);
										list3.Add(num);
									}
								}
							}
						}
					}
				}
			}
			this.TexturePairValues.Clear();
			this.m_textureBakeryValueIsInstantiated = new bool[this.TexturePairKeys.Count];
			// The cache key combines the appearance text, the transform path and the texture name.
			// Two avatars share a copy only when both look and hierarchy path match.
			string arg = $"{appearance}-{Globals.GetTransformPath(base.gameObject.transform)}-";
			int num2 = 0;
			foreach (Texture2D textureBakeryValueKey in this.TexturePairKeys)
			{
				if (textureBakeryValueKey)
				{
					string texKey = arg + textureBakeryValueKey.name;
					CachedTexture cachedTexture = s_cachedTextures.Get(texKey);

					if (cachedTexture == null)
					{
						// Makes a fresh copy of the key texture with mipmaps, keeping its size,
						// format, filter and wrap settings.
						Texture2D texture2D = new Texture2D(textureBakeryValueKey.width, textureBakeryValueKey.height, textureBakeryValueKey.format, true);
						texture2D.filterMode = textureBakeryValueKey.filterMode;
						texture2D.wrapMode = textureBakeryValueKey.wrapMode;
						texture2D.SetPixels32(textureBakeryValueKey.GetPixels32());
						texture2D.Apply();

						cachedTexture = s_cachedTextures.Add(texKey, texture2D);
					}
					else
					{
						// A copy taken from the cache already holds baked patches, so this flag
						// makes ApplyAppearance skip baking it.
						this.m_textureBakeryValueIsInstantiated[num2] = true;
					}

					cachedTexture.AttachAvatarCustomizer(this);

					this.m_cachedTextures.Add(cachedTexture);
					this.TexturePairValues.Add(cachedTexture.Texture);
				}
				else
				{
					// A null key keeps a null value, so indices stay aligned.
					this.TexturePairValues.Add(null);
				}
				num2++;
			}
			for (int i = 0; i < list.Count; i++)
			{
				// Points every recorded material at the copy for its index.
				list[i].SetTexture(list2[i], TexturePairValues[list3[i]]);
			}
		}

		public void ApplyAppearance(AvatarAppearance appearance)
		{
			// Does nothing unless at least one feature reports that it needs a refresh.
			bool flag = this.AvatarFeatures.Any(item => item.IsRefreshNeeded());
			if (!flag)
			{
				return;
			}

			SkierStartingNumber[] componentsInChildren = base.gameObject.GetComponentsInChildren<SkierStartingNumber>(true);
			AvatarFeature feature = this.FindFeature(FeatureId.StartingNumber);
			if (appearance != null)
			{
				this.UpdateFromAppearance(appearance);
				if (feature != null && feature.IsRefreshNeeded())
				{
					foreach (SkierStartingNumber skierStartingNumber in componentsInChildren)
					{
						skierStartingNumber.Number = appearance.StartingNumber;
					}
				}
			}
			else
			{
				Globals.AssertWithMessage(feature == null || !feature.IsRefreshNeeded(), "Dirty starting number and no appearance passed to the AvatarCustomizer!!!");
			}
			this.BuildTextureCache(appearance);
			foreach (SkierStartingNumber skierStartingNumber2 in componentsInChildren)
			{
				skierStartingNumber2.Redraw();
			}
			// Bakers are created after BuildTextureCache so each wraps the copy at its index. They
			// are created only while the list is empty, so later calls reuse the same bakers.
			if (TextureBakeries.Count == 0)
			{
				foreach (Texture2D key in TexturePairValues)
				{
					TextureBakeries.Add(new DigitCompositor(key));
				}
			}
			// Tracks which bakers have started in this pass, so Start runs once per texture before
			// its first patch even when several features patch the same texture.
			bool[] array2 = new bool[TextureBakeries.Count];
			using (List<AvatarFeature>.Enumerator enumerator3 = AvatarFeatures.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					AvatarFeature feature2 = enumerator3.Current;
					feature2.ApplySwitchers(this._initialAppearance);
					int num2 = feature2.GetSelectedIndex();
					foreach (TexturePatch texturePatch in feature2.Patches)
					{
						int num = this.TexturePairKeys.IndexOf(texturePatch.AffectedTexture);
						if (num >= 0)
						{
							if (!this.m_textureBakeryValueIsInstantiated[num])
							{
								Texture2D texture2D = this.TexturePairValues[num];
								// The variation is picked by the feature's selected index. For
								// example, index 2 paints Variations[2] at (Left, Top) with the
								// patch's blend type.
								Texture2D texture2D2 = texturePatch.Variations[num2];
								DigitCompositor textureBakery = this.TextureBakeries[num];
								if (!(texture2D == null) && !(texture2D2 == null))
								{
									if (!array2[num])
									{
										Texture2D texture2D3 = this.TexturePairKeys[num];
										bool flag2 = texture2D3 == null;
										bool flag3 = texture2D == null;
										// Start receives the key texture as the base to paint on.
										textureBakery.Start((!(flag2 || flag3)) ? texture2D3 : null);
										array2[num] = true;
									}
									textureBakery.ApplyTexture(texture2D2, texturePatch.Left, texturePatch.Top, texturePatch.BlendType);
								}
							}
						}
					}
				}
			}
			// Every baker finishes and the cache flags are cleared, so the next ApplyAppearance
			// bakes every copy again.
			int num3 = 0;
			foreach (DigitCompositor textureBakery2 in TextureBakeries)
			{
				textureBakery2.Finish(true);
				this.m_textureBakeryValueIsInstantiated[num3++] = false;
			}
		}

		public AvatarFeature FindFeature(FeatureId id)
		{
			return this.AvatarFeatures.FirstOrDefault(p => p != null && p.Id == id);
		}

		public bool TryGetFeature(FeatureId id, out AvatarFeature avatarFeature)
		{
			avatarFeature = this.FindFeature(id);
			return avatarFeature != null;
		}

		/// <summary>
		/// Every live customizer ticks the static cache with real time each frame.
		/// </summary>
		public void LateUpdate()
		{
			s_cachedTextures.Update(Globals.RealtimeSinceStartup(), 1f);
		}

		public void OnDestroy()
		{
			// Releases this instance's hold on each cached texture it used, then detaches from the
			// cache.
			foreach (var cachedTexture in this.m_cachedTextures)
			{
				cachedTexture.RemoveAvatarCustomizer(this);
			}
			s_cachedTextures.Detach(this);
		}

		private void UpdateFromAppearance(AvatarAppearance appearance)
		{
			for (FeatureId featureId = FeatureId.Dress; (int)featureId < 16; featureId++)
			{
				switch (featureId)
				{
					case FeatureId.DressColor1:
					case FeatureId.DressColor2:
						continue;
					case FeatureId.StartingNumber:
						continue;
					case FeatureId.SkinTone:
						{
							if (this.TryGetFeature(featureId, out var feature))
							{
								// Skin tone has two variations per tone, one per player model:
								// SkinTone 3 with PlayerModel 1 selects index 7.
								feature.SetSelectedIndex(appearance.SkinTone * 2 + appearance.PlayerModel);
							}

							continue;
						}
				}

				if (this.TryGetFeature(featureId, out var feature2))
				{
					// Other features use the appearance's integer directly as the variation index.
					// The unboxing cast would throw for a Color, which is why the colors are
					// skipped above.
					feature2.SetSelectedIndex((int)appearance[featureId]);
				}
			}
		}

		public void AssignSwitchers(GameObject forWhat)
		{
			// Links every non-null feature to the switchers on forWhat whose Id matches. Each
			// feature's variation count is then set from the first texture switcher's texture
			// count.
			var texSwitchers = forWhat.GetComponents<AvatarFeatureTextureSwitcher>();
			var colSwitchers = forWhat.GetComponents<ColorSwitcher>();

			foreach (var f in AvatarFeatures)
			{
				if (f != null)
				{
					f.TextureSwitchers = texSwitchers.Where(x => x.Id == f.Id).ToArray();
					f.ColorSwitchers = colSwitchers.Where(x => x.Id == f.Id).ToArray();

					if (f.TextureSwitchers.Length > 0)
						f.EnsureVariationCount(f.TextureSwitchers[0].Textures.Count);
				}
			}
		}

		public bool ContainsTexture(Texture2D texture)
		{
			return this.TexturePairKeys.IndexOf(texture) >= 0 ||
					 this.TexturePairValues.IndexOf(texture) >= 0 ||
					 AvatarFeatures.Any(x => x.Patches.Any(y => y.ContainsTexture(texture)));
		}

		public void RemoveTexturePairByKey(Texture2D key)
		{
			int index = this.TexturePairKeys.IndexOf(key);
			Globals.AssertWithMessage(index >= 0, "AvatarCustomizer.RemoveTexturePairByKey: Key to be removed not found");
			// Removing at one index from both lists keeps them parallel.
			this.TexturePairKeys.RemoveAt(index);
			this.TexturePairValues.RemoveAt(index);
		}

		public void RemoveTextureValue(Texture2D value)
		{
			int index = this.TexturePairValues.IndexOf(value);
			Globals.AssertWithMessage(index >= 0, "AvatarCustomizer.RemoveTextureValue: Value to be removed not found");
			// Keeps the slot with a null value, so later indices do not shift.
			this.TexturePairValues[index] = null;
		}

		public void SetTexturePair(Texture2D key, Texture2D value)
		{
			int index = this.TexturePairKeys.IndexOf(key);
			if (index >= 0)
			{
				TexturePairValues[index] = value;
			}
			else
			{
				TexturePairKeys.Add(key);
				TexturePairValues.Add(value);
			}
		}

		public void ReplaceTexturePairKey(Texture2D oldKey, Texture2D newKey)
		{
			if (oldKey == newKey)
			{
				return;
			}
			int index = this.TexturePairKeys.IndexOf(oldKey);
			Globals.AssertWithMessage(index >= 0, "AvatarCustomizer.ReplaceTexturePairKey: Key to be replaced not found");
			this.TexturePairKeys[index] = newKey;
			// The old copy belongs to the old key, so the value is cleared.
			this.TexturePairValues[index] = null;
		}

		/// <summary>
		/// Reshapes each copy to its key's size and format with mipmaps, so the next bake starts
		/// from textures matching their keys.
		/// </summary>
		private void ReleaseTextureBakeries()
		{
			for (int index = 0; index < this.TexturePairKeys.Count; ++index)
			{
				var tex = this.TexturePairKeys[index];
				var dest = this.TexturePairValues[index];
				if (tex != null)
				{
					if (dest != null)
					{
						dest.Resize(tex.width, tex.height, tex.format, true);
					}
				}
			}
		}

		public void RefreshAppearance()
		{
			this.ReleaseTextureBakeries();

			// _initialAppearance is false only during this call, so switchers receive false.
			// Passing null skips reading an appearance and asserts that the starting number is not
			// dirty.
			this._initialAppearance = false;
			this.ApplyAppearance(null);
			this._initialAppearance = true;
		}
	}
}
