/*
 * Swaps the main texture on scene renderers' shared materials for ad textures loaded from asset
 * bundles. It first builds a lookup of loaded textures, keyed by file name without extension, from
 * the ad groups in the ads config section. It then walks every renderer whose material's main
 * texture name matches a key and assigns it a copy of that material with the texture replaced.
 * Each source material is copied at most once per call. Renderers that shared it end up sharing
 * the same copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core;
using UnityEngine;


public class AdMaterialSwitcher : MagicBehaviour {
    /// <summary>
    /// A humanized name for the DLC ads.
    /// </summary>
    public const string DLC_ADS = "Ads";

    /// <summary>
    /// Automatically handle texture switching? This will trigger on Awake().
    /// </summary>
    public bool AutoSwitchOnAwake;

    public override void Awake() {
        base.Awake();
        // The base Awake runs before the switch, so the component is initialised when
        // SwitchAdMaterials uses it as the loading context.
        if (AutoSwitchOnAwake) { SwitchAdMaterials(this); }
    }

    /// <summary>
    /// Assigns in-game ad materials based on the group's active ad materials.
    /// </summary>
    public static void SwitchAdMaterials(MagicBehaviour a_context) => SwitchMaterials(a_context, DLC_ADS, null);

    /// <summary>
    /// Assigns in-game ad materials based on the pack's active ad materials.
    /// </summary>
    public static void SwitchMaterials(MagicBehaviour a_context, string a_pack, string a_overriddenPack) {
        // Get all of the textures in the scene.
        Globals.TraceCategoryMessage(LogCat.DIGA, "Switching materials for ads...", null);
        var materials = GameObject.FindObjectsOfType(typeof(Renderer)) as Renderer[];
        if (materials == null) { return; }

        var pack = Bitwise.AppConfig.GetSection<NewAds.XmlAppSectionAds>();
        var textures = new Dictionary<string, Texture>();
        foreach (var resource in pack.AdGroups) {
            Globals.LogCategoryTrace(LogCat.DIGA, resource.TextureFileResource);
            // Two names are derived from the resource path: "x/sky.png" gives the key "sky",
            // matched later against mainTexture.name, and the load name "sky.png".
            var file = Path.GetFileNameWithoutExtension(resource.TextureFileResource) ?? string.Empty;
            var filename = Path.GetFileName(resource.TextureFileResource);

            // When several groups share a file name, only the first one is loaded.
            if (textures.ContainsKey(file)) { continue; }

            string fullName = null;
            UnityEngine.Object go = null;
            // Only the "AdsMor" override looks in the Mor subfolder first. A miss there, or any
            // other override, falls through to the base folder below.
            if (a_overriddenPack == "AdsMor") {
                fullName = "Ads/Tracks/SourceAssets/MELSABEX_MAIN_MOBILE/Mor/" + filename;
                go = AssetBundleManager.LoadBundledAsset(a_context, fullName, false);
            }

            if (go == null) {
                fullName = "Ads/Tracks/SourceAssets/MELSABEX_MAIN_MOBILE/" + filename;
                go = AssetBundleManager.LoadBundledAsset(a_context, fullName, false);
                // A texture found in neither folder is left out of the lookup, so materials using
                // it keep their current texture.
                if (go == null) { continue; }
            }

            Globals.TraceCategoryMessage(LogCat.DIGA, "Texture found: " + fullName + " = " + go, null);
            var texture = go as Texture;
            textures.Add(file, texture);
        }

        var mappedMaterials = new Dictionary<Material, Material>();
        foreach (var material in materials) {
            if (material.sharedMaterial == null || material.sharedMaterial.mainTexture == null) { continue; }

            Texture mapped;
            if (textures.TryGetValue(material.sharedMaterial.mainTexture.name, out mapped)) {
                Material mapping;
                // The copies are cached by source material, so they are created once per material
                // and the originals stay untouched.
                if (!mappedMaterials.TryGetValue(material.sharedMaterial, out mapping)) {
                    mappedMaterials[material.sharedMaterial] = mapping = new Material(material.sharedMaterial);
                    mapping.mainTexture = mapped;
                }

                material.sharedMaterial = mapping;
            }
        }
    }

    /// <summary>
    /// A null list counts as not containing the name.
    /// </summary>
    public static bool ListContains(List<string> ads, string adName) => ads != null && ads.Contains(adName);
}
