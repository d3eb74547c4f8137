/*
 * Exercises avatar customisation end to end. Helpers build bare skier hierarchies out of named
 * GameObjects, flat-colour textures and components. Each test then drives the customiser, material
 * switcher, feature maps, dress customiser or the avatar screen, and checks pixels, materials,
 * layers and profile settings. The screen tests keep one order: StartGame sets up the roots and
 * the game, AvatarScene builds the objects the screen looks up by name, and the screen is then
 * added and given frames before anything is found or clicked. Profile tests read and write the
 * current profile's Settings, so what one start saves is what the start after the reset reads
 * back.
 */
using System;
using Appearances;
using CustomAvatar;
using UnityEngine;
using Xunit;

// Avatar customisation: the skier's features, textures and starting number put on as a skier scene holds them,
// and the appearance kept with the profile.
public class AvatarTests : GameTest
{
    /// <summary>
    /// Builds a texture with every pixel in one colour, so a test can tell which texture landed
    /// somewhere by reading any single pixel; all width*height pixels are written in one SetPixels
    /// call.
    /// </summary>
    private static Texture2D Filled(string name, int width, int height, Color color)
    {
        Texture2D texture = new Texture2D(width, height) { name = name };
        Color[] pixels = new Color[width * height];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
        texture.SetPixels(pixels);
        return texture;
    }

    /// <summary>
    /// Creates a named GameObject under the given parent, so it can be reached later through
    /// transform.Find and through component searches under the parent.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    // the skier's helmet, and its switcher with a texture for each of three variations
    private static AvatarFeatureTextureSwitcher Helmets(GameObject skier)
    {
        MeshRenderer helmet = Child(skier, "Helmet").AddComponent<MeshRenderer>();
        // The helmet gets its own material so that GetTexture on it later shows exactly what the
        // switcher set.
        helmet.material = new Material();
        AvatarFeatureTextureSwitcher helmets = skier.AddComponent<AvatarFeatureTextureSwitcher>();
        helmets.Id = FeatureId.Helmet;
        helmets.Target = helmet;
        // The list index is the variation number: an appearance with Helmet 2 selects h2, the blue
        // one.
        helmets.Textures.AddRange(new[] { Filled("h0", 1, 1, Color.red), Filled("h1", 1, 1, Color.green), Filled("h2", 1, 1, Color.blue) });
        return helmets;
    }

    [Fact]
    public void ApplyingAnAppearancePutsTheChosenHelmetAndStartingNumberOnTheSkier()
    {
        GameObject skier = new GameObject("Skier");
        AvatarFeatureTextureSwitcher helmets = Helmets(skier);

        SkierStartingNumber bib = Child(skier, "Bib").AddComponent<SkierStartingNumber>();
        bib.Base = Filled("bib", 6, 2, Color.white);
        bib.Target = new Texture2D(6, 2);
        // The second digit of a two-digit number starts at x 3, y 0 on the 6x2 bib; the pixel
        // checks below show the first digit starting at the origin.
        bib.TwoDigitSpot1 = new Vector2i { x = 3, y = 0 };
        // Digits is indexed by digit value, and its slots must exist before the loop writes into
        // them.
        bib.EnsureDigitSlots();
        // Digit d's texture is red at d/10, so the red channel of a stamped pixel tells which
        // digit is there.
        for (int digit = 0; digit < 10; digit++) bib.Digits[digit] = Filled("digit" + digit, 2, 2, new Color(digit / 10f, 0f, 0f));

        AvatarCustomizer customizer = skier.AddComponent<AvatarCustomizer>();
        customizer.AvatarFeatures.Add(new AvatarFeature { Id = FeatureId.Helmet });
        customizer.AvatarFeatures.Add(new AvatarFeature { Id = FeatureId.StartingNumber });
        // Called after both features are added and before ApplyAppearance; the test relies on this
        // order.
        customizer.AssignSwitchers(skier);

        customizer.ApplyAppearance(new AvatarAppearance { Helmet = 2, StartingNumber = 42 });

        // Variation 2 puts the third texture on the helmet's _MainTex.
        Assert.Same(helmets.Textures[2], helmets.Target.material.GetTexture("_MainTex"));
        Assert.Equal(42, bib.Number);
        // For 42, digit 4 fills the first 2x2 slot, so pixel (1,1) reads 0.4 red, and digit 2
        // fills the slot at x 3, so pixel (4,0) reads 0.2 red; column 2 lies between the two slots
        // and keeps the white base.
        Assert.Equal(new Color(0.4f, 0f, 0f), bib.Target.GetPixel(1, 1));
        Assert.Equal(new Color(0.2f, 0f, 0f), bib.Target.GetPixel(4, 0));
        Assert.Equal(Color.white, bib.Target.GetPixel(2, 1));
    }

    // A skier whose material shows the jersey texture, with a helmet feature that patches a logo onto it.
    private static AvatarCustomizer PatchedSkier(Texture2D jersey, Texture2D logo)
    {
        GameObject skier = new GameObject("Skier");
        // The skier stays inactive while its components are filled in, and is activated only at
        // the end, after AssignSwitchers.
        skier.SetActive(false);
        Material material = new Material { shader = Shader.Find("Skier") };
        material.SetTexture("_MainTex", jersey);
        skier.AddComponent<MaterialSwitcher>().Materials = new[] { material };
        AvatarCustomizer customizer = skier.AddComponent<AvatarCustomizer>();
        // Only the listed shader, texture property and source texture are candidates for patching;
        // the jersey is the key for the baked copy that the next test expects skiers of one look
        // to share.
        customizer.PossibleShaders.Add(Shader.Find("Skier"));
        customizer.PossibleTextureIds.Add("_MainTex");
        customizer.TexturePairKeys.Add(jersey);
        AvatarFeature feature = new AvatarFeature { Id = FeatureId.Helmet };
        TexturePatch patch = feature.AddPatch();
        // Variation 0 of the helmet draws the 2x2 logo onto the jersey, shifted to start at column
        // 1.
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
        // A half-transparent blue logo, so the blend with the white jersey can be checked.
        Texture2D logo = Filled("logo", 2, 2, new Color(0f, 0f, 1f, 0.5f));
        AvatarCustomizer first = PatchedSkier(jersey, logo);
        first.ApplyAppearance(new AvatarAppearance());

        Texture2D baked = (Texture2D)first.GetComponent<MaterialSwitcher>().Materials[0].GetTexture("_MainTex");
        Assert.NotSame(jersey, baked);
        // White under blue at alpha 0.5 blends to (0.5, 0.5, 1): each channel is jersey*0.5 +
        // logo*0.5, so red and green are 1*0.5 + 0*0.5 and blue is 1*0.5 + 1*0.5.
        Assert.Equal(new Color(0.5f, 0.5f, 1f), baked.GetPixel(1, 2));
        // Pixel (1,1) lies outside the patched area and keeps the jersey's white.
        Assert.Equal(Color.white, baked.GetPixel(1, 1));
        // The bake writes only into the copy; the source jersey, shared by every skier using it,
        // stays white.
        Assert.Equal(Color.white, jersey.GetPixel(1, 2));

        AvatarCustomizer second = PatchedSkier(jersey, logo);
        second.ApplyAppearance(new AvatarAppearance());
        // A second skier with the same jersey and appearance gets the very same baked texture
        // rather than a new bake.
        Assert.Same(baked, second.GetComponent<MaterialSwitcher>().Materials[0].GetTexture("_MainTex"));

        // The copy outlives the first skier and is released only once the last user is destroyed
        // and a frame has run; Unity's overloaded == reports a destroyed texture as null.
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
        // Materials is indexed by mode in the order the asserts use: opaque, transparent, legacy,
        // customizer.
        switcher.Materials = new[] { opaque, new Material { name = "transparent" }, new Material { name = "legacy" }, new Material { name = "customizer" } };
        switcher.OriginalMaterial = opaque;
        skier.SetActive(true);
        FrameLoop.RunFrame();
        // After activation and one frame, the renderer holds a copy of the opaque material: it has
        // the same name but is a different object.
        Assert.Equal("opaque", body.sharedMaterial.name);
        Assert.NotSame(opaque, body.sharedMaterial);

        // In transparent mode with false, the renderer takes Materials[1], is disabled and moves
        // from layer 5 to layer 20.
        switcher.SetMaterialMode(MaterialSwitcher.EMaterial.TRANSPARENT, false);
        Assert.Same(switcher.Materials[1], body.sharedMaterial);
        Assert.False(body.enabled);
        Assert.Equal(20, body.gameObject.layer);

        // Customizer mode with true makes Materials[3] the active material and puts the renderer
        // back on its original layer 5.
        switcher.SetMaterialMode(MaterialSwitcher.EMaterial.CUSTOMIZER, true);
        Assert.Same(switcher.Materials[3], switcher.GetActiveMaterial());
        Assert.Same(switcher.Materials[3], body.sharedMaterial);
        Assert.Equal(5, body.gameObject.layer);

        // Asking for the invisible shadow caster after customizer mode leaves Materials[3] on the
        // renderer.
        switcher.SetMaterialMode(MaterialSwitcher.EMaterial.INVISIBLE_SHADOW_CASTER, true);
        Assert.Same(switcher.Materials[3], body.sharedMaterial);
    }

    [Fact]
    public void FeatureMapSamplesThePixelUnderAPositionMirroredAndNothingOutsideItsMesh()
    {
        GameObject map = new GameObject("posMap0");
        map.SetActive(false);
        // The mesh spans x 0 to 10 and z 0 to 20; samples are taken against that extent.
        map.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(0, 0, 20), new Vector3(10, 0, 20) } };
        FeatureMap featureMap = map.AddComponent<FeatureMap>();
        featureMap.Bitmap = new Texture2D(2, 2);
        // In SetPixels order, index 0 is pixel (0,0), 1 is (1,0), 2 is (0,1) and 3 is (1,1).
        featureMap.Bitmap.SetPixels(new[] { Color.red, Color.green, Color.blue, Color.white });
        map.SetActive(true);

        Color color;
        // Position (7.5, 15) is inside the mesh and is expected to read red, pixel (0,0); the
        // mirrored read gives mid grey instead of another pixel's colour.
        Assert.True(featureMap.TrySample(new Geometry.Vector2d(7.5, 15), out color));
        Assert.Equal(Color.red, color);
        Assert.True(featureMap.TrySample(new Geometry.Vector2d(7.5, 15), out color, true));
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), color);
        // x 11 is past the mesh's right edge at 10, so no sample is given.
        Assert.False(featureMap.TrySample(new Geometry.Vector2d(11, 5), out color));
    }

    [Fact]
    public void FeatureMapModulatorTintsTheSkiersMaterialAndSnowWithTheLightUnderHim()
    {
        GameObject featureCamera = new GameObject("CameraFeatureMap");
        featureCamera.transform.position = new Vector3(0, 10, 0);
        // Euler 90 about x points the camera straight down from height 10, with a 90 degree view
        // over the ground.
        featureCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
        featureCamera.AddComponent<Camera>().fieldOfView = 90;
        FeatureMapTexture light = featureCamera.AddComponent<FeatureMapTexture>();
        light.FeatureMap = new Texture2D(2, 1);
        // A two-pixel light map: 0.2 on the left half and 0.6 on the right.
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
        // The camera target at x 5 sits right of the camera's centre, under the 0.6 pixel.
        setup.CamTargetRoot.position = new Vector3(5, 0, 0);
        ParticleEmitter snow = Child(skier, "Snow").AddComponent<ParticleEmitter>();
        snow.gameObject.AddComponent<ParticleAnimator>();
        setup.SkierSnowParticles = new[] { snow };
        setup.SkierLargeSnowParticles = new ParticleEmitter[0];
        skier.AddComponent<FeatureMapModulator>().SkierSetupScript = setup;
        skier.SetActive(true);
        // Two frames are enough for the sampled light to reach the material and the snow.
        FrameLoop.Run(2);

        Assert.Equal(0.6f, skier.GetComponent<FeatureMapModulator>().Intensity, 3);
        Assert.Equal(0.6f, switcher.GetActiveMaterial().GetFloat("_Intensity"), 3);
        // 0.48 is the material's specular of 0.8 times the sampled 0.6, and _Intensity takes the
        // 0.6 directly.
        Assert.Equal(0.48f, switcher.GetActiveMaterial().GetFloat("_Specular"), 3);
        Assert.Equal(new Color(0.7f, 0.7f, 0.7f), snow.GetComponent<ParticleAnimator>().colorAnimation[0]);
    }

    [Fact]
    public void AppearanceReadsTheProfileSettingsRejectsWrongValuesAndSurvivesARaceRecord()
    {
        XmlDictionary<string> settings = new XmlDictionary<string>();
        settings["Helmet"] = "3";
        // Values that don't parse fall back: "three" gives Boots 0, and "red" gives the default
        // all-zero Color.
        settings["Boots"] = "three";
        // Colours are read as eight hex digits RRGGBBAA, so FF000080 is full red with alpha
        // 128/255.
        settings["DressColor1"] = "FF000080";
        settings["DressColor2"] = "red";
        AvatarAppearance appearance = new AvatarAppearance(settings);
        Assert.Equal(3, appearance.Helmet);
        Assert.Equal(0, appearance.Boots);
        Assert.Equal(new Color(1f, 0f, 0f, 128 / 255f), appearance.DressColor1);
        Assert.Equal(default(Color), appearance.DressColor2);
        // The indexer rejects a Color for Dress with a FormatException, since Dress holds a
        // number.
        Assert.Throws<FormatException>(() => appearance[FeatureId.Dress] = Color.red);

        // as a race record holds it: under its contract base
        byte[] record = App.Serialization.MagicSerializer.Serialize(appearance);
        // The copy keeps the helmet, but DressColor1 comes back with alpha 1, so the record does
        // not carry the colour's alpha.
        AvatarAppearance copy = (AvatarAppearance)App.Serialization.MagicSerializer.Deserialize<Records.IAppearanceData>(record);
        Assert.Equal(3, copy.Helmet);
        Assert.Equal(new Color(1f, 0f, 0f), copy.DressColor1);
    }

    // the application whose skin the screen's controls take their styles from
    public class AvatarTestApplication : MagicApplication
    {
    }

    // the shipped settings and edition (its flags and free avatar items), the player's profile and the bundle loader
    private static void StartGame()
    {
        ControlNode.EnsureRoot();
        State.EnsureRoot<ScreenManager>();
        // The screens' controls take their styles from this skin, so it is set before the game
        // starts.
        State.EnsureRoot<AvatarTestApplication>().GuiSkin = GUI.skin;
        StartTheGame();
        Add<MenuBarManager>();
    }

    // the avatar scene as it loads: its camera and the skier's place, and the skier with a helmet in three variations
    private static Texture2D[] AvatarScene()
    {
        // These names are the ones the screen looks up; the tests later find the skier as
        // OptionsAvatarSkierModel, the name it has once the screen has taken it in.
        GameObject options = new GameObject("OptionsAvatar");
        Child(options, "OptionsAvatarCamera").AddComponent<Camera>();
        Child(options, "SkierPosition");
        new GameObject("SkierScene");

        GameObject skier = new GameObject("SkierModel");
        skier.SetActive(false);
        SkierSetup setup = skier.AddComponent<SkierSetup>();
        setup.Models = new[] { Child(skier, "Male").transform, Child(skier, "Female").transform };
        Child(skier, "Skier").AddComponent<Animation>();
        AvatarFeatureTextureSwitcher helmets = Helmets(skier);
        GameObject body = Child(skier, "Body");
        // Index 3 carries the dress shader and is the material the dress tests read as the dress.
        body.AddComponent<MaterialSwitcher>().Materials = new[] { new Material(), new Material(), new Material(), new Material { shader = Shader.Find("Dynamic Dress Shader") } };
        body.AddComponent<SkierDressCustomizer>().ColorblendTextures = new System.Collections.Generic.List<Texture2D> { Filled("d0", 1, 1, Color.white), Filled("d1", 1, 1, Color.grey) };
        AvatarCustomizer customizer = skier.AddComponent<AvatarCustomizer>();
        customizer.AvatarFeatures.Add(new AvatarFeature { Id = FeatureId.Helmet });
        AvatarFeature jersey = new AvatarFeature { Id = FeatureId.Jersey };
        // Gives the jersey six variation slots.
        jersey.EnsureVariationCount(6);
        customizer.AvatarFeatures.Add(jersey);
        skier.SetActive(true);
        // The helmet textures are returned so tests can compare by reference against the index
        // picked on screen.
        return helmets.Textures.ToArray();
    }

    // the screen opened on a handheld, as the menu opens it, once its scene and skier are in
    private static StateGameAvatar OpenScreen(out Texture2D[] helmets, out Renderer helmet)
    {
        // Set before StartGame so everything started afterwards sees a handheld platform.
        Application.platform = RuntimePlatform.Android;
        StartGame();
        helmets = AvatarScene();
        StateGameAvatar screen = Add<StateGameAvatar>();
        // Thirty frames let the screen load its scene and place the skier before the helmet is
        // looked up.
        FrameLoop.Run(30);
        helmet = GameObject.Find("OptionsAvatarSkierModel").transform.Find("Helmet").GetComponent<Renderer>();
        return screen;
    }

    // opens a feature's list and taps one of its items once the list has come to rest
    private static void Pick(StateGameAvatar screen, Magic.Gui.Unity.Controls.Button feature, string item)
    {
        // Sixty frames let the opened list come to rest before its item's centre is read.
        Click(feature.GetCenter());
        FrameLoop.Run(60);
        Vector2 point = ((Magic.Gui.Unity.Controls.Control)screen.RootControl).GetControlById<Magic.Gui.Unity.Controls.Canvas>(item).GetCenter();
        // A tap is a touch that begins, ends and is then cancelled at one point.
        Touch(point, TouchPhase.Began);
        Touch(point, TouchPhase.Ended);
        Touch(point, TouchPhase.Canceled);
        FrameLoop.Run(5);
    }

    [Fact]
    public void TheAvatarScreenListsAFeaturesItemsPutsThePickedOneOnTheSkierAndKeepsItInTheProfile()
    {
        Texture2D[] helmets;
        Renderer helmet;
        StateGameAvatar screen = OpenScreen(out helmets, out helmet);
        Assert.Same(helmets[0], helmet.material.GetTexture("_MainTex"));
        Transform skier = helmet.transform.parent;
        // PlayerModel "1" selects the female model, and only the matching model is active.
        bool female = State.EnsureRoot<ProfileManager>().CurrentProfile.Settings["PlayerModel"] == "1";
        Assert.Equal(female, skier.Find("Female").gameObject.activeSelf);
        Assert.Equal(!female, skier.Find("Male").gameObject.activeSelf);

        Pick(screen, screen.ButtonHelmet, "CanvasContentHelmet2");
        Assert.False(screen.CanvasMain.Visible);
        // There is one canvas per helmet texture: three items for three variations.
        Assert.Equal(3, ((Magic.Gui.Unity.Controls.Control)screen.RootControl).FindControlsByIdPrefix<Magic.Gui.Unity.Controls.Canvas>("CanvasContentHelmet").Count);
        Assert.Same(helmets[2], helmet.material.GetTexture("_MainTex"));

        // Okay returns to the main canvas and stores the index in the profile as the string "2".
        Click(screen.ButtonOkay.GetCenter());
        Assert.True(screen.CanvasMain.Visible);
        Assert.Equal("2", State.EnsureRoot<ProfileManager>().CurrentProfile.Settings["Helmet"]);
    }

    [Fact]
    public void CancelTakesBackTheChoiceAndTheStartingNumberStepsWithinItsRange()
    {
        Texture2D[] helmets;
        Renderer helmet;
        StateGameAvatar screen = OpenScreen(out helmets, out helmet);

        Pick(screen, screen.ButtonHelmet, "CanvasContentHelmet1");
        Assert.Same(helmets[1], helmet.material.GetTexture("_MainTex"));
        // Cancel puts back the texture of the profile's helmet 0, and the profile keeps "0".
        Click(screen.ButtonCancel.GetCenter());
        FrameLoop.Run(5);
        Assert.Same(helmets[0], helmet.material.GetTexture("_MainTex"));
        Assert.Equal("0", State.EnsureRoot<ProfileManager>().CurrentProfile.Settings["Helmet"]);

        Click(screen.ButtonStartingNumber.GetCenter());
        // At 99 the plus button changes nothing, so 99 is the top of the range; minus then gives
        // 98, which Okay saves.
        screen.SliderStartingNumber.Value = 99;
        Click(screen.ButtonOnePlus.GetCenter());
        Assert.Equal("99", screen.LabelStartingNumber.GetText());
        Click(screen.ButtonOneMinus.GetCenter());
        FrameLoop.Run(40);
        Click(screen.ButtonOkay.GetCenter());
        Assert.Equal("98", State.EnsureRoot<ProfileManager>().CurrentProfile.Settings["StartingNumber"]);
    }

    [Fact]
    public void TheDressColourIsPickedOnTheWheelPutOnTheDressAndKeptForTheNextStart()
    {
        Texture2D[] helmets;
        Renderer helmet;
        StateGameAvatar screen = OpenScreen(out helmets, out helmet);
        Material dress = helmet.transform.parent.Find("Body").GetComponent<MaterialSwitcher>().Materials[3];

        Click(screen.ButtonDress.GetCenter());
        Assert.True(screen.CanvasDressColors.Visible);
        // a finger right of the wheel's centre, half way out: red at half saturation
        Vector2 point = screen.ImageColorWheel.GetCenter() + new Vector2(screen.ImageColorWheel.GetBounds().width / 4f, 0f);
        // The wheel follows a held mouse button with a touch that begins and moves at one point;
        // releasing and cancelling end the drag.
        Input.SetKey(KeyCode.Mouse0, true);
        Touch(point, TouchPhase.Began);
        Touch(point, TouchPhase.Moved);
        Input.SetKey(KeyCode.Mouse0, false);
        Touch(point, TouchPhase.Canceled);

        // The pick lands in the dress material's _Color, read back as hue and saturation.
        ColorPicking.HsbColor picked = ColorPicking.HsbColor.FromColor(dress.GetColor("_Color"));
        Assert.Equal(0f, picked.hue, 2);
        Assert.Equal(0.5f, picked.saturation, 2);
        Click(screen.ButtonOkay.GetCenter());
        // The kept value is compared in the profile's own string form, made by the same converter.
        string kept = Magic.Game.Common.Profile.XmlProfile.ColorToString(dress.GetColor("_Color"));
        Assert.Equal(kept, State.EnsureRoot<ProfileManager>().CurrentProfile.Settings["DressColor1"]);

        // the next start's skier wears it
        FrameLoop.Reset();
        // Opening again after the reset builds a new skier, whose dress must carry the kept
        // colour.
        OpenScreen(out helmets, out helmet);
        dress = helmet.transform.parent.Find("Body").GetComponent<MaterialSwitcher>().Materials[3];
        Assert.Equal(kept, Magic.Game.Common.Profile.XmlProfile.ColorToString(dress.GetColor("_Color")));
    }

    [Fact]
    public void TheFirstStartGivesAFreeLookThatIsSavedWithTheProfileAndRestoredOnTheNextStart()
    {
        StartGame();
        AvatarCustomization.AvatarSettings settings = AvatarCustomization.AvatarSettings.GetInstance();
        // On a fresh profile the snapshot writes a starting look: helmet and dress among the first
        // two, and a dress colour with brightness from 0.09 to 0.75.
        settings.SnapshotAvatar();
        AvatarAppearance first = new AvatarAppearance(State.EnsureRoot<ProfileManager>().CurrentProfile.Settings);
        Assert.InRange(first.Helmet, 0, 1);
        Assert.InRange(first.Dress, 0, 1);
        Assert.InRange(new ColorPicking.HsbColor(first.DressColor1).brightness, 0.09f, 0.75f);

        AvatarAppearance chosen = new AvatarAppearance { Helmet = 2, Boots = 1, StartingNumber = 42, Jersey = 3, DressColor1 = Color.red, DressColor2 = Color.blue };
        // SaveFeatures writes the look into the profile, and save() persists it for the next
        // start.
        settings.SaveFeatures(chosen);
        State.EnsureRoot<ProfileManager>().save();

        FrameLoop.Reset();
        StartGame();
        AvatarAppearance restored = new AvatarAppearance();
        // LoadFeatures fills restored from the profile; the test compares the two looks by their
        // text form.
        settings.LoadFeatures(ref restored, new AvatarAppearance());
        Assert.Equal(chosen.ToString(), restored.ToString());
    }

    [Fact]
    public void TheDressTakesItsPatternAndColoursAndMergesThemIntoOneTexture()
    {
        StartGame();
        GameObject body = new GameObject("Body");
        body.SetActive(false);
        Material dressMaterial = new Material { shader = Shader.Find("Dynamic Dress Shader") };
        dressMaterial.SetTexture("_MainTex", null);
        dressMaterial.SetTexture("_ShirtTex", null);
        dressMaterial.SetTexture("_ColorDetailTex", Filled("detail", 2, 1, Color.clear));
        MaterialSwitcher switcher = body.AddComponent<MaterialSwitcher>();
        switcher.Materials = new[] { new Material(), new Material(), new Material(), dressMaterial };
        SkierDressCustomizer dress = body.AddComponent<SkierDressCustomizer>();
        dress.ColorblendTextures = new System.Collections.Generic.List<Texture2D>();
        // Eleven blend textures, so that indices 1 and 9 both exist; index 1 then gets a black
        // right half.
        for (int i = 0; i < 11; i++) dress.ColorblendTextures.Add(Filled("blend" + i, 2, 1, Color.white));
        dress.ColorblendTextures[1].SetPixels(new[] { Color.white, Color.black });
        body.SetActive(true);
        Material material = switcher.Materials[3];

        // Blend 9 is expected to switch to the no-pattern shader, and blend 1 to switch back to
        // the patterned one.
        dress.ColorblendTexture = 9;
        Assert.Equal("Dynamic Dress Shader (no pattern)", material.shader.name);
        dress.ColorblendTexture = 1;
        Assert.Equal("Dynamic Dress Shader", material.shader.name);
        // With _ShirtTex still null, there is nothing to merge and null comes back.
        Assert.Null(dress.MergeTextures());

        Texture2D pattern = new Texture2D(2, 1);
        pattern.SetPixels(new[] { Color.clear, Color.green });
        material.SetTexture("_ShirtTex", pattern);
        dress.Color0 = Color.red;
        dress.Color1 = Color.blue;
        // Setting Color0 writes _Color at once.
        Assert.Equal(Color.red, material.GetColor("_Color"));
        // Where the pattern is clear, at (0,0), Color0 red shows; where it is green, at (1,0), the
        // pattern wins; the merged texture becomes _MainTex.
        Texture2D merged = dress.MergeTextures();
        Assert.Equal(Color.red, merged.GetPixel(0, 0));
        Assert.Equal(Color.green, merged.GetPixel(1, 0));
        Assert.Same(merged, material.GetTexture("_MainTex"));
    }
}
