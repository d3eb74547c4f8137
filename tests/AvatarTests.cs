using System;
using Appearances;
using CustomAvatar;
using UnityEngine;
using Xunit;

// Avatar customisation: the skier's features, textures and starting number put on as a skier scene holds them,
// and the appearance kept with the profile.
public class AvatarTests : GameTest
{
    private static Texture2D Filled(string name, int width, int height, Color color)
    {
        Texture2D texture = new Texture2D(width, height) { name = name };
        Color[] pixels = new Color[width * height];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
        texture.SetPixels(pixels);
        return texture;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    [Fact]
    public void ApplyingAnAppearancePutsTheChosenHelmetAndStartingNumberOnTheSkier()
    {
        GameObject skier = new GameObject("Skier");
        MeshRenderer helmet = Child(skier, "Helmet").AddComponent<MeshRenderer>();
        helmet.material = new Material();
        AvatarFeatureTextureSwitcher helmets = skier.AddComponent<AvatarFeatureTextureSwitcher>();
        helmets.Id = FeatureId.Helmet;
        helmets.Target = helmet;
        helmets.Textures.AddRange(new[] { Filled("h0", 1, 1, Color.red), Filled("h1", 1, 1, Color.green), Filled("h2", 1, 1, Color.blue) });

        SkierStartingNumber bib = Child(skier, "Bib").AddComponent<SkierStartingNumber>();
        bib.Base = Filled("bib", 6, 2, Color.white);
        bib.Target = new Texture2D(6, 2);
        bib.TwoDigitSpot1 = new Vector2i { x = 3, y = 0 };
        bib.EnsureDigitSlots();
        for (int digit = 0; digit < 10; digit++) bib.Digits[digit] = Filled("digit" + digit, 2, 2, new Color(digit / 10f, 0f, 0f));

        AvatarCustomizer customizer = skier.AddComponent<AvatarCustomizer>();
        customizer.AvatarFeatures.Add(new AvatarFeature { Id = FeatureId.Helmet });
        customizer.AvatarFeatures.Add(new AvatarFeature { Id = FeatureId.StartingNumber });
        customizer.AssignSwitchers(skier);

        customizer.ApplyAppearance(new AvatarAppearance { Helmet = 2, StartingNumber = 42 });

        Assert.Same(helmets.Textures[2], helmet.material.GetTexture("_MainTex"));
        Assert.Equal(42, bib.Number);
        Assert.Equal(new Color(0.4f, 0f, 0f), bib.Target.GetPixel(1, 1));
        Assert.Equal(new Color(0.2f, 0f, 0f), bib.Target.GetPixel(4, 0));
        Assert.Equal(Color.white, bib.Target.GetPixel(2, 1));
    }

    // A skier whose material shows the jersey texture, with a helmet feature that patches a logo onto it.
    private static AvatarCustomizer PatchedSkier(Texture2D jersey, Texture2D logo)
    {
        GameObject skier = new GameObject("Skier");
        skier.SetActive(false);
        Material material = new Material { shader = Shader.Find("Skier") };
        material.SetTexture("_MainTex", jersey);
        skier.AddComponent<MaterialSwitcher>().Materials = new[] { material };
        AvatarCustomizer customizer = skier.AddComponent<AvatarCustomizer>();
        customizer.PossibleShaders.Add(Shader.Find("Skier"));
        customizer.PossibleTextureIds.Add("_MainTex");
        customizer.TexturePairKeys.Add(jersey);
        AvatarFeature feature = new AvatarFeature { Id = FeatureId.Helmet };
        TexturePatch patch = feature.AddPatch();
        feature.SetVariationTexture(patch, 0, logo);
        patch.AffectedTexture = jersey;
        patch.Left = 1;
        customizer.AvatarFeatures.Add(feature);
        customizer.AssignSwitchers(skier);
        skier.SetActive(true);
        return customizer;
    }

    [Fact]
    public void PatchesAreBakedIntoACopyThatSkiersOfOneLookShareUntilTheLastIsGone()
    {
        Texture2D jersey = Filled("jersey", 4, 4, Color.white);
        Texture2D logo = Filled("logo", 2, 2, new Color(0f, 0f, 1f, 0.5f));
        AvatarCustomizer first = PatchedSkier(jersey, logo);
        first.ApplyAppearance(new AvatarAppearance());

        Texture2D baked = (Texture2D)first.GetComponent<MaterialSwitcher>().Materials[0].GetTexture("_MainTex");
        Assert.NotSame(jersey, baked);
        Assert.Equal(new Color(0.5f, 0.5f, 1f), baked.GetPixel(1, 2));
        Assert.Equal(Color.white, baked.GetPixel(1, 1));
        Assert.Equal(Color.white, jersey.GetPixel(1, 2));

        AvatarCustomizer second = PatchedSkier(jersey, logo);
        second.ApplyAppearance(new AvatarAppearance());
        Assert.Same(baked, second.GetComponent<MaterialSwitcher>().Materials[0].GetTexture("_MainTex"));

        UnityEngine.Object.DestroyImmediate(first.gameObject);
        FrameLoop.RunFrame();
        Assert.True(baked != null);
        UnityEngine.Object.DestroyImmediate(second.gameObject);
        FrameLoop.RunFrame();
        Assert.True(baked == null);
    }

    [Fact]
    public void MaterialSwitcherPutsTheModesMaterialOnTheRenderersAndMovesThemToTheGhostLayer()
    {
        GameObject skier = new GameObject("Skier");
        skier.SetActive(false);
        Material opaque = new Material { name = "opaque" };
        MeshRenderer body = Child(skier, "Body").AddComponent<MeshRenderer>();
        body.sharedMaterial = opaque;
        body.gameObject.layer = 5;
        MaterialSwitcher switcher = skier.AddComponent<MaterialSwitcher>();
        switcher.Materials = new[] { opaque, new Material { name = "transparent" }, new Material { name = "legacy" }, new Material { name = "customizer" } };
        switcher.OriginalMaterial = opaque;
        skier.SetActive(true);
        FrameLoop.RunFrame();
        Assert.Equal("opaque", body.sharedMaterial.name);
        Assert.NotSame(opaque, body.sharedMaterial);

        switcher.SetMaterialMode(MaterialSwitcher.EMaterial.TRANSPARENT, false);
        Assert.Same(switcher.Materials[1], body.sharedMaterial);
        Assert.False(body.enabled);
        Assert.Equal(20, body.gameObject.layer);

        switcher.SetMaterialMode(MaterialSwitcher.EMaterial.CUSTOMIZER, true);
        Assert.Same(switcher.Materials[3], switcher.GetActiveMaterial());
        Assert.Same(switcher.Materials[3], body.sharedMaterial);
        Assert.Equal(5, body.gameObject.layer);

        switcher.SetMaterialMode(MaterialSwitcher.EMaterial.INVISIBLE_SHADOW_CASTER, true);
        Assert.Same(switcher.Materials[3], body.sharedMaterial);
    }

    [Fact]
    public void FeatureMapSamplesThePixelUnderAPositionMirroredAndNothingOutsideItsMesh()
    {
        GameObject map = new GameObject("posMap0");
        map.SetActive(false);
        map.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(0, 0, 20), new Vector3(10, 0, 20) } };
        FeatureMap featureMap = map.AddComponent<FeatureMap>();
        featureMap.Bitmap = new Texture2D(2, 2);
        featureMap.Bitmap.SetPixels(new[] { Color.red, Color.green, Color.blue, Color.white });
        map.SetActive(true);

        Color color;
        Assert.True(featureMap.TrySample(new Geometry.Vector2d(7.5, 15), out color));
        Assert.Equal(Color.red, color);
        Assert.True(featureMap.TrySample(new Geometry.Vector2d(7.5, 15), out color, true));
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), color);
        Assert.False(featureMap.TrySample(new Geometry.Vector2d(11, 5), out color));
    }

    [Fact]
    public void FeatureMapModulatorTintsTheSkiersMaterialAndSnowWithTheLightUnderHim()
    {
        GameObject featureCamera = new GameObject("CameraFeatureMap");
        featureCamera.transform.position = new Vector3(0, 10, 0);
        featureCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
        featureCamera.AddComponent<Camera>().fieldOfView = 90;
        FeatureMapTexture light = featureCamera.AddComponent<FeatureMapTexture>();
        light.FeatureMap = new Texture2D(2, 1);
        light.FeatureMap.SetPixels(new[] { new Color(0.2f, 0.2f, 0.2f), new Color(0.6f, 0.6f, 0.6f) });

        GameObject skier = new GameObject("Skier");
        skier.SetActive(false);
        Material material = new Material();
        material.SetFloat("_Intensity", 1f);
        material.SetFloat("_Specular", 0.8f);
        MaterialSwitcher switcher = skier.AddComponent<MaterialSwitcher>();
        switcher.Materials = new[] { material };
        SkierSetup setup = skier.AddComponent<SkierSetup>();
        setup.CamTargetRoot = Child(skier, "CamTarget").transform;
        setup.CamTargetRoot.position = new Vector3(5, 0, 0);
        ParticleEmitter snow = Child(skier, "Snow").AddComponent<ParticleEmitter>();
        snow.gameObject.AddComponent<ParticleAnimator>();
        setup.SkierSnowParticles = new[] { snow };
        setup.SkierLargeSnowParticles = new ParticleEmitter[0];
        skier.AddComponent<FeatureMapModulator>().SkierSetupScript = setup;
        skier.SetActive(true);
        FrameLoop.Run(2);

        Assert.Equal(0.6f, skier.GetComponent<FeatureMapModulator>().Intensity, 3);
        Assert.Equal(0.6f, switcher.GetActiveMaterial().GetFloat("_Intensity"), 3);
        Assert.Equal(0.48f, switcher.GetActiveMaterial().GetFloat("_Specular"), 3);
        Assert.Equal(new Color(0.7f, 0.7f, 0.7f), snow.GetComponent<ParticleAnimator>().colorAnimation[0]);
    }

    [Fact]
    public void AppearanceReadsTheProfileSettingsRejectsWrongValuesAndSurvivesARaceRecord()
    {
        XmlDictionary<string> settings = new XmlDictionary<string>();
        settings["Helmet"] = "3";
        settings["Boots"] = "three";
        settings["DressColor1"] = "FF000080";
        settings["DressColor2"] = "red";
        AvatarAppearance appearance = new AvatarAppearance(settings);
        Assert.Equal(3, appearance.Helmet);
        Assert.Equal(0, appearance.Boots);
        Assert.Equal(new Color(1f, 0f, 0f, 128 / 255f), appearance.DressColor1);
        Assert.Equal(default(Color), appearance.DressColor2);
        Assert.Throws<FormatException>(() => appearance[FeatureId.Dress] = Color.red);

        // as a race record holds it: under its contract base, as the game sets the serializer up
        App.Serialization.MagicSerializer.InitializeContractTypes();
        byte[] record = App.Serialization.MagicSerializer.Serialize(appearance);
        AvatarAppearance copy = (AvatarAppearance)App.Serialization.MagicSerializer.Deserialize<Records.IAppearanceData>(record);
        Assert.Equal(3, copy.Helmet);
        Assert.Equal(new Color(1f, 0f, 0f), copy.DressColor1);
    }
}
