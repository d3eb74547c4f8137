/*
 * Builds scene fragments in code, with GameObjects, components and meshes placed as a scene would
 * hold them. It then drives them through FrameLoop frames or direct calls and checks positions,
 * meshes, materials and flags. Every test in WorldTests starts with FrameLoop.Reset, and small
 * factory helpers build the shared pieces such as cameras, splines, replay segments and decal
 * meshes. WorldSceneTests and RaceCameraTests derive from GameTest and exercise objects that need
 * the loader's state or a running race. Frames in RaceCameraTests steps the race world once after
 * each frame.
 */
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Runtime.MeshProcessing;
using Runtime.Splines;
using Runtime.Splines.CustomData;
using Runtime.Vegetation;
using UnityEngine;
using Xunit;

// Cameras, replay and world objects: MonoBehaviours that a scene would hold, set up here as their code expects.
public class WorldTests
{
    /// <summary>
    /// Compares the length of the difference, so the tolerance bounds straight-line distance rather
    /// than each axis. With the default 0.01, (5, 0, 0.006) against (5, 0, 0) passes, but (5,
    /// 0.008, 0.008) is about 0.0113 away and fails.
    /// </summary>
    internal static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
    }

    /// <summary>
    /// The parent is set before the position, and transform.position is world space, so the
    /// argument is a world position whatever the parent's transform is.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.position = position;
        return go;
    }

    /// <summary>
    /// One triangle in the XY plane with corners at the origin, +X and +Y; RecalculateBounds gives
    /// it bounds from (0, 0, 0) to (1, 1, 0).
    /// </summary>
    private static Mesh Triangle()
    {
        Mesh mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, triangles = new[] { 0, 1, 2 } };
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>
    /// The same single material goes into sharedMaterials and sharedMaterial; the LOD tests pass
    /// null because only the renderers' enabled flags matter to them.
    /// </summary>
    private static MeshRenderer MeshObject(GameObject parent, string name, Vector3 position, Material material)
    {
        GameObject go = Child(parent, name, position);
        go.AddComponent<MeshFilter>().sharedMesh = Triangle();
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterials = new[] { material };
        renderer.sharedMaterial = material;
        return renderer;
    }

    /// <summary>
    /// The MainCamera tag is what lets Camera.main find it; tests place it to set distances or view
    /// directions.
    /// </summary>
    private static Camera MainCamera(Vector3 position)
    {
        Camera camera = new GameObject("camera").AddComponent<Camera>();
        camera.tag = "MainCamera";
        camera.transform.position = position;
        return camera;
    }

    // A Bezier spline through the points: control points and segments below one SplineSetup, as a scene holds them.
    private static SplineSetup BezierSpline(params Vector3[] points)
    {
        GameObject root = new GameObject("spline");
        SplineSetup spline = root.AddComponent<SplineSetup>();
        spline.ControlPointsGroup = Child(root, "ControlPoints", Vector3.zero);
        // A segment is created only from the second point on, linking the previous control point
        // to this one, so n points give n - 1 segments and one point gives none.
        ControlPointSetup previous = null;
        for (int i = 0; i < points.Length; i++)
        {
            // Control points go under the ControlPointsGroup child, and segments sit directly
            // under the spline root.
            ControlPointSetup point = Child(spline.ControlPointsGroup, "cp" + i, points[i]).AddComponent<ControlPointSetup>();
            if (previous != null)
            {
                SegmentSetup segment = Child(root, "segment" + i, Vector3.zero).AddComponent<SegmentSetup>();
                segment.ControlPointA = previous;
                segment.ControlPointB = point;
                spline.AddSegment(segment);
            }
            previous = point;
        }
        return spline;
    }

    [Fact]
    public void SplineControllerMovesTheObjectThroughItsNodesAndStopsAtTheEnd()
    {
        FrameLoop.Reset();
        GameObject path = new GameObject("path");
        path.AddComponent<SplineInterpolator>();
        // Nodes are added out of name order. The assertions expect the path 0 → (10, 0, 0) → (10,
        // 0, 10), which follows node names rather than child index.
        Child(path, "node0", new Vector3(0, 0, 0));
        Child(path, "node2", new Vector3(10, 0, 10));
        Child(path, "node1", new Vector3(10, 0, 0));
        SplineController controller = path.AddComponent<SplineController>();
        controller.AutoClose = false;
        controller.OrientationMode = SplineControllerBase.EOrientationMode.TANGENT;
        controller.ControlledObject = new GameObject("skier");

        // After 30 frames the object is expected at node1 facing +Z, the tangent toward node2,
        // with the first node's GameObject switched off.
        FrameLoop.Run(30);
        AssertNear(new Vector3(10, 0, 0), controller.ControlledObject.transform.position);
        AssertNear(Vector3.forward, controller.ControlledObject.transform.forward);
        Assert.False(path.transform.GetChild(0).gameObject.activeSelf);

        // Sixty more frames reach the end; with AutoClose off the object stays on node2 and
        // progress reads 1 to three decimals.
        FrameLoop.Run(60);
        AssertNear(new Vector3(10, 0, 10), controller.ControlledObject.transform.position);
        Assert.Equal(1.0, ((SplineControllerBase)controller).GetProgress(), 3);
    }

    [Fact]
    public void BezierSplineMapsConstantSpeedFindsTheClosestPointAndBlendsCustomData()
    {
        FrameLoop.Reset();
        // Three points give a 10 m leg along +X and a 10 m leg along +Z, 20 m in straight lines;
        // the accepted 20.5 to 22 leaves room for the curve round the corner.
        SplineSetup spline = BezierSpline(new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10));
        ControlPointSetup[] points = spline.ControlPointsGroup.GetComponentsInChildren<ControlPointSetup>();
        points[2].transform.rotation = Quaternion.Euler(0, -90, 0);
        // Custom data values are 2, 4 and 6. At x = 5, halfway along the first leg, the blend is
        // expected to be 3, the midpoint of 2 and 4.
        for (int i = 0; i < points.Length; i++) points[i].gameObject.AddComponent<BaseCustomData>().Value = 2 * (i + 1);
        // The queries come after one frame, so the spline's components have had their per-frame
        // run first.
        FrameLoop.RunFrame();

        Assert.InRange(spline.ArcLength, 20.5f, 22f);
        float t;
        // The probe (5, 0, 3) projects to (5, 0, 0), and t is an arc-length fraction: 5 /
        // ArcLength, about 0.24 for a length near 21.
        AssertNear(new Vector3(5, 0, 0), spline.FindClosestPointOnSpline(out t, new Vector3(5, 0, 3)));
        Assert.Equal(5f / spline.ArcLength, t, 3);
        // GetPositionConstantSpeed takes the same t back to (5, 0, 0), so the closest-point search
        // and the constant-speed queries share one parametrisation.
        AssertNear(new Vector3(5, 0, 0), spline.GetPositionConstantSpeed(t));
        Assert.Equal(3f, spline.GetInterpolatedCustomDataConstantSpeed<BaseCustomData>(t).Value, 2);
        AssertNear(new Vector3(10, 0, 10), spline.GetPositionConstantSpeed(1f));
        Assert.Equal(Vector3.forward, spline.GetVelocityConstantSpeed(1f).normalized);

        // Gizmos.color is shared state, so reading it straight after OnDrawGizmos shows the colour
        // the probe drew with against this spline.
        MinimumDistanceTest probe = new GameObject("probe").AddComponent<MinimumDistanceTest>();
        probe.Spline = spline;
        probe.OnDrawGizmos();
        Assert.Equal(Color.red, Gizmos.color);
    }

    [Fact]
    public void SkiLiftHangsRopesBetweenItsTowersAndPlacesGondolasAlongThem()
    {
        FrameLoop.Reset();
        GameObject lift = new GameObject("lift");
        // Three towers at (0, 10i, 50i), each with a "top" child carrying the config. Child takes
        // world positions, so the tops sit at heights 8, 18 and 28 at z 0, 50 and 100.
        for (int i = 0; i < 3; i++) Child(Child(lift, "tower" + i, new Vector3(0, 10 * i, 50 * i)), "top", new Vector3(0, 10 * i + 8, 50 * i)).AddComponent<SkiLiftTowerConfig>();
        SkiLift skiLift = lift.AddComponent<SkiLift>();
        skiLift.GondolaRef = new GameObject("gondola");
        skiLift.GondolaRef.AddComponent<SkiLiftGondolaConfig>();

        skiLift.RebuildRopes();
        // The rope mesh is found by the path RopeMeshes/<tower name>Mesh. Both counts scale with
        // StepsPerCurve: at 10 steps they would be 2 * (33 + 3) = 72 vertices and 396 indices.
        Mesh rope = lift.transform.Find("RopeMeshes/tower1Mesh").GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(2 * (3 * (skiLift.StepsPerCurve + 1) + 3), rope.vertices.Length);
        Assert.Equal(2 * 18 * (skiLift.StepsPerCurve + 1), rope.triangles.Length);

        // Each side gets 11 gondolas. The first sits on the first tower's left start handle, and
        // the sixth lies by the middle tower (z 45 to 55) yet below that tower's top at 18.
        skiLift.PlaceGondolas();
        Transform left = lift.transform.Find("LeftGondolas");
        Assert.Equal(11, left.childCount);
        SkiLiftTowerConfig first = lift.GetComponentInChildren<SkiLiftTowerConfig>();
        AssertNear(first.LeftStartRopeHandleWorld, left.GetChild(0).position);
        Vector3 between = left.GetChild(5).position;
        Assert.InRange(between.z, 45f, 55f);
        Assert.True(between.y < 18f, "the rope sags between the towers");
        Assert.Equal(11, lift.transform.Find("RightGondolas").childCount);

        // OnValidate is expected to apply MountingElementsRotation as each mounting element's
        // local X angle.
        SkiLiftMounting mounting = lift.AddComponent<SkiLiftMounting>();
        mounting.MountingElements = new[] { first.transform };
        mounting.MountingElementsRotation = 30f;
        mounting.OnValidate();
        Assert.Equal(30f, first.transform.localEulerAngles.x, 2);
    }

    [Fact]
    public void MeshCombinerMergesRenderersPerMaterialAndSlicesAlongASpline()
    {
        FrameLoop.Reset();
        Material snow = new Material { name = "snow" };
        Material rock = new Material { name = "rock" };
        MeshCombiner combiner = new GameObject("scenery").AddComponent<MeshCombiner>();
        // Two snow triangles at x 1 and 5 and one rock triangle at x 15. The combined mesh keeps
        // the materials in first-seen order, and rock's +X corner lands at (16, 0, 0), so vertices
        // end up in world space.
        MeshObject(combiner.gameObject, "a", new Vector3(1, 0, 0), snow);
        MeshObject(combiner.gameObject, "b", new Vector3(5, 0, 0), snow);
        MeshObject(combiner.gameObject, "c", new Vector3(15, 0, 0), rock);

        GameObject combined = combiner.CombineScene();
        Mesh mesh = combined.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(new[] { snow, rock }, combined.GetComponent<MeshRenderer>().sharedMaterials);
        Assert.Equal(9, mesh.vertices.Length);
        Assert.Contains(new Vector3(16, 0, 0), mesh.vertices);
        // The indices run 0 to 8 in order: each source triangle is appended after the previous
        // ones with its winding kept.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, mesh.triangles);

        // With slicing on, a two-point spline from x 0 to 20 splits the result; the expected
        // counts 6 and 3 match the two near objects together and the far one alone.
        combiner.SliceGeometry = true;
        combiner.SlicingGuideSpline = BezierSpline(new Vector3(0, 0, 0), new Vector3(20, 0, 0));
        FrameLoop.RunFrame();
        GameObject sliced = combiner.CombineScene();
        Assert.Equal(new[] { 6, 3 }, sliced.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh.vertices.Length).ToArray());
    }

    [Fact]
    public void MobileTiltCamRollsWithTheDeviceAndLevelsWhenSwitchedOff()
    {
        FrameLoop.Reset();
        MobileTiltCam cam = new GameObject("camera").AddComponent<MobileTiltCam>();
        // The first frame runs with the tilt off; with Damping at 0, a single later frame is
        // expected to reach the full roll.
        FrameLoop.RunFrame();
        cam.Enabled = true;
        cam.Damping = 0f;
        // Expected to roll 45° about Z for this acceleration; the angle is asserted, not derived
        // here.
        Input.acceleration = new Vector3(-0.5f, 0f, -1f);
        FrameLoop.RunFrame();
        Assert.Equal(45f, cam.transform.localEulerAngles.z, 2);

        // Turning Enabled off levels the camera at once, with no frame in between.
        cam.Enabled = false;
        Assert.Equal(Quaternion.identity, cam.transform.localRotation);
    }

    [Fact]
    public void ParticleWrapperKeepsParticlesInsideItsBoxFallingAtItsSpeed()
    {
        FrameLoop.Reset();
        GameObject snow = new GameObject("snowfall");
        ParticleSystem system = snow.AddComponent<ParticleSystem>();
        ParticleWrapper wrapper = snow.AddComponent<ParticleWrapper>();
        // A 10 m box means each axis spans -5 to 5. Particles outside wrap by the box size: x 7
        // becomes -3 and x -6 becomes 4, while y and z inside the box stay the same. The fall
        // speed shows up as velocity (0, -2, 0), not as a position change in this frame.
        wrapper.Size = new Vector3(10, 10, 10);
        wrapper.FallVelocity = 2f;
        system.SetParticles(new[] { new ParticleSystem.Particle { position = new Vector3(7, 0, 0) }, new ParticleSystem.Particle { position = new Vector3(-6, 1, 2) } }, 2);

        FrameLoop.RunFrame();
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[2];
        Assert.Equal(2, system.GetParticles(particles));
        AssertNear(new Vector3(-3, 0, 0), particles[0].position);
        AssertNear(new Vector3(4, 1, 2), particles[1].position);
        AssertNear(new Vector3(0, -2, 0), particles[1].velocity);
    }

    [Fact]
    public void TreeRepoPairsTreesWithTheirBillboardsByName()
    {
        FrameLoop.Reset();
        TreeRepo repo = new GameObject("trees").AddComponent<TreeRepo>();
        GameObject fir = new GameObject("Fir_01");
        // Fir_01 and Fir_billboard share the Fir name. The by-tree list holds only matched pairs,
        // so Birch drops out. The by-billboard list keeps one entry per billboard in list order,
        // with a null tree for Pine.
        repo.Trees3D = new List<GameObject> { fir, new GameObject("Birch_02") };
        Material firBillboard = new Material { name = "Fir_billboard" };
        repo.TreesBillboard = new List<Material> { new Material { name = "Pine_billboard" }, firBillboard };

        TreeRepo.TreePair pair = Assert.Single(repo.GetPairsByTree3D());
        Assert.Same(fir, pair.Tree3D);
        Assert.Same(firBillboard, pair.BillboardMaterial);
        List<TreeRepo.TreePair> byBillboard = repo.GetPairsByBillboard();
        Assert.Null(byBillboard[0].Tree3D);
        Assert.Same(fir, byBillboard[1].Tree3D);
    }

    [Fact]
    public void CreatePrimitiveDropsASphereWithABodyAfterQIsPressed()
    {
        FrameLoop.Reset();
        GameObject spawner = new GameObject("spawner");
        spawner.transform.position = new Vector3(1, 2, 3);
        spawner.AddComponent<CreatePrimitive>();
        // Q is held from the first frame, but the sphere appears only on the second, so creation
        // trails the key by a frame.
        Input.SetKey(KeyCode.Q, true);
        FrameLoop.RunFrame();
        Assert.Null(GameObject.Find("Sphere"));

        FrameLoop.RunFrame();
        GameObject sphere = GameObject.Find("Sphere");
        AssertNear(new Vector3(1, 2, 3), sphere.transform.position);
        Assert.True(sphere.GetComponent<Rigidbody>().useGravity);
    }

    [Fact]
    public void LodShowsTheLevelForTheCameraDistanceScaledByTheFieldOfView()
    {
        FrameLoop.Reset();
        Lod.Enabled = true; // as no mode is loading: a test that ends on a loading screen leaves it off
        Camera camera = MainCamera(new Vector3(0, 0, 8));
        GameObject skier = new GameObject("skier");
        MeshRenderer high = MeshObject(skier, "high", Vector3.zero, null);
        MeshRenderer low = MeshObject(skier, "low", Vector3.zero, null);
        Lod lod = skier.AddComponent<Lod>();
        lod.LodRoot = new List<Transform> { high.transform, low.transform };
        // Distances 10 and 100 bound the two levels, and the camera 8 m away shows only the first.
        lod.Distances = new List<float> { 10, 100 };

        FrameLoop.RunFrame();
        Assert.True(high.enabled);
        Assert.False(low.enabled);

        // Widening the field of view to 120° alone switches to the second level at the same 8 m,
        // so the distance is scaled by the field of view before it is compared with 10 and 100.
        camera.fieldOfView = 120f;
        FrameLoop.RunFrame();
        Assert.False(high.enabled);
        Assert.True(low.enabled);

        camera.fieldOfView = 60f;
        // At 500 m, past the last distance of 100, no level is drawn.
        camera.transform.position = new Vector3(0, 0, 500);
        FrameLoop.RunFrame();
        Assert.False(high.enabled || low.enabled);
    }

    [Fact]
    public void LodGridSortsObjectsIntoCellsAndFindsThemAroundAPoint()
    {
        FrameLoop.Reset();
        LodGrid grid = new GameObject("forest").AddComponent<LodGrid>();
        // Two trees far apart, at (50, 50) and (450, 250) in XZ, each with two renderer children.
        GameObject[] trees = { Child(grid.gameObject, "firA", new Vector3(50, 0, 50)), Child(grid.gameObject, "firB", new Vector3(450, 0, 250)) };
        foreach (GameObject tree in trees)
        {
            MeshObject(tree, tree.name + "_0", tree.transform.position, null);
            MeshObject(tree, tree.name + "_1", tree.transform.position, null);
        }

        // After Rebuild the trees are expected under a child named "single". Queries take XZ
        // points: (60, 60) with radius 100 finds the first tree, (440, 240) with radius 50 finds
        // the second, and (250, 150) is about 223 from both, so radius 50 finds none.
        grid.Rebuild();
        Assert.Same(trees[0].transform.parent, grid.transform.Find("single"));
        Assert.Equal(new[] { trees[0] }, grid.GetObjectsInRadius(new Vector2(60, 60), 100));
        Assert.Equal(new[] { trees[1] }, grid.GetObjectsInRadius(new Vector2(440, 240), 50));
        Assert.Empty(grid.GetObjectsInRadius(new Vector2(250, 150), 50));

        // Only the first renderer child of a tree is switched on; the second stays off.
        grid.SetRenderersEnabled(true);
        Assert.True(trees[1].transform.GetChild(0).GetComponent<Renderer>().enabled);
        Assert.False(trees[1].transform.GetChild(1).GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void DecalMeshBuildsTheMeshOfTheVisibleStripesAndCullsThoseOutOfView()
    {
        FrameLoop.Reset();
        Camera camera = MainCamera(new Vector3(0, 5, -10));
        // The same name is what RaceCameraTests looks up with GameObject.Find to read the skis'
        // tracks.
        GameObject tracks = new GameObject("SkierTracks (DecalMesh)");
        tracks.AddComponent<MeshFilter>().mesh = new Mesh();
        tracks.AddComponent<MeshRenderer>();
        DecalMesh decalMesh = tracks.AddComponent<DecalMesh>();
        DecalStripe stripe = new DecalStripe(50, 50, 1f, 0.5f, 5f, 10f, 2f, false);
        // Three updates at z 0, 1 and 2 with side direction +X. The expected mesh puts a pair of
        // vertices at x ±0.5 for each point.
        for (int z = 0; z < 3; z++) stripe.Update(new Vector3(0, 0, z), Vector3.right);
        decalMesh.AddDecal(stripe);

        FrameLoop.RunFrame();
        Mesh mesh = tracks.GetComponent<MeshFilter>().mesh;
        Assert.Equal(new[] { new Vector3(-0.5f, 0, 0), new Vector3(0.5f, 0, 0), new Vector3(-0.5f, 0, 1), new Vector3(0.5f, 0, 1), new Vector3(-0.5f, 0, 2), new Vector3(0.5f, 0, 2) }, mesh.vertices);
        // Two triangles join each pair of consecutive cross-sections, giving 12 indices for three
        // points; alpha is 0 on the first two pairs and 255 on the last.
        Assert.Equal(new[] { 1, 0, 2, 1, 2, 3, 3, 2, 4, 3, 4, 5 }, mesh.triangles);
        Assert.Equal(new byte[] { 0, 0, 0, 0, 255, 255 }, mesh.colors32.Select(c => c.a).ToArray());

        // The camera at z -10 first looks along +Z at the stripe. Turned 180° it faces away, and
        // the next frame culls the stripe and empties the mesh.
        camera.transform.rotation = Quaternion.Euler(0, 180, 0);
        FrameLoop.RunFrame();
        Assert.Empty(mesh.vertices);
    }

    [Fact]
    public void TreeShadowsBuildAQuadPerDenseEnoughTreeAndTakeTheTreeSystemBlendDistances()
    {
        FrameLoop.Reset();
        TreeSystem system = new GameObject("trees").AddComponent<TreeSystem>();
        system.BlendCrossover = 40f;
        GameObject shadowObject = Child(system.gameObject, "shadows", Vector3.zero);
        MeshFilter filter = shadowObject.AddComponent<MeshFilter>();
        shadowObject.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        TreeShadows shadows = shadowObject.AddComponent<TreeShadows>();
        shadows.Camera = MainCamera(Vector3.zero).gameObject;
        shadows.Density = 0.5f;
        // Two trees with priorities 0.8 and 0.2. With Density 0.5 the expected mesh holds a quad
        // only for the 0.8 tree.
        shadows.AddTreeData(new List<TreeSystem.TreeInstance>
        {
            new TreeSystem.TreeInstance { Position = new Vector3(10, 0, 5), Priority = 0.8f, Scale = new Vector2(1, 2) },
            new TreeSystem.TreeInstance { Position = new Vector3(-3, 0, 7), Priority = 0.2f }
        });

        shadows.CreateShadows();
        Mesh mesh = filter.mesh;
        // The four quad vertices all sit at the tree position, so the mesh bounds collapse onto
        // that point.
        Assert.Equal(Enumerable.Repeat(new Vector3(10, 0, 5), 4), mesh.vertices);
        Assert.Equal(new[] { 0, 2, 1, 3, 2, 1 }, mesh.triangles);
        Assert.Equal(new Vector2(2.5f, 20f), mesh.uv2[3]);
        Assert.Equal(new Vector3(10, 0, 5), mesh.bounds.max);

        // The TreeSystem's crossover of 40 reaches the shadows after a frame, and the material
        // then has _BlendDistFar but not _BlendDistNear.
        FrameLoop.RunFrame();
        Assert.Equal(40f, shadows.BlendDistanceCrossover);
        Assert.True(shadowObject.GetComponent<MeshRenderer>().sharedMaterial.HasProperty("_BlendDistFar"));
        Assert.False(shadowObject.GetComponent<MeshRenderer>().sharedMaterial.HasProperty("_BlendDistNear"));
    }

    // The track's spline, 100 m along x, as the replay cameras measure it.
    private static SplineController StraightTrack()
    {
        GameObject track = new GameObject("track");
        track.AddComponent<SplineInterpolator>();
        Child(track, "n0", Vector3.zero);
        Child(track, "n1", new Vector3(100, 0, 0));
        SplineController trackSpline = track.AddComponent<SplineController>();
        trackSpline.AutoClose = false;
        return trackSpline;
    }

    /// <summary>
    /// Children take the segment's name with _box and _cam suffixes; ControlSegment later finds the
    /// box by that name to widen it.
    /// </summary>
    private static ReplaySegment Segment(GameObject parent, string name, Vector3 center, Vector3 cameraPosition)
    {
        GameObject segment = Child(parent, name, center);
        Child(segment, name + "_box", center).transform.localScale = new Vector3(50, 10, 10);
        Child(segment, name + "_cam", cameraPosition);
        return segment.AddComponent<ReplaySegment>();
    }

    [Fact]
    public void ReplayCameraCutsToTheSegmentAroundTheSkierAndZoomsAlongIt()
    {
        FrameLoop.Reset();
        SplineController trackSpline = StraightTrack();
        GameObject replay = new GameObject("replay");
        Segment(replay, "start", new Vector3(25, 0, 0), new Vector3(25, 10, -10));
        ReplaySegment finish = Segment(replay, "finish", new Vector3(75, 0, 0), new Vector3(75, 5, 5));
        finish.FovStart = 40f;
        finish.FovEnd = 80f;
        ReplayCamera replayCamera = replay.AddComponent<ReplayCamera>();
        replayCamera.Enabled = true;
        replayCamera.TrackSpline = trackSpline;
        replayCamera.Target = new GameObject("skier");
        Camera camera = new GameObject("replayCam").AddComponent<Camera>();
        replayCamera.ControlledCamera = camera.gameObject;

        // At x 30 the skier is in the start segment. The camera cuts to (25, 10, -10) and looks
        // along (30, 0, 0) - (25, 10, -10) = (5, -10, 10), with the default 60° field of view.
        replayCamera.Target.transform.position = new Vector3(30, 0, 0);
        FrameLoop.RunFrame();
        AssertNear(new Vector3(25, 10, -10), camera.transform.position);
        AssertNear(new Vector3(5, -10, 10).normalized, camera.transform.forward);
        Assert.Equal(60f, camera.fieldOfView);

        // In the finish segment the field of view runs from FovStart 40 toward FovEnd 80. At x 60
        // it is above 40 and at most 60, and at x 90 it is at least 10 higher but still below 80.
        replayCamera.Target.transform.position = new Vector3(60, 0, 0);
        FrameLoop.RunFrame();
        AssertNear(new Vector3(75, 5, 5), camera.transform.position);
        float fovNearStart = camera.fieldOfView;
        replayCamera.Target.transform.position = new Vector3(90, 0, 0);
        FrameLoop.RunFrame();
        Assert.InRange(fovNearStart, 40.1f, 60f);
        Assert.InRange(camera.fieldOfView, fovNearStart + 10f, 79.9f);
    }

    [Fact]
    public void DebugCameraFliesForwardOnWAndTurnsWithTheMouse()
    {
        FrameLoop.Reset();
        // DebugCamera is built with the control root present, as DebugReplayCam is below.
        ControlNode.EnsureRoot();
        DebugCamera debugCamera = new GameObject("debugCamera").AddComponent<DebugCamera>();
        Input.SetKey(KeyCode.W, true);
        // Holding W for 10 frames moves the camera along +Z only.
        FrameLoop.Run(10);
        Vector3 position = debugCamera.transform.position;
        Assert.True(position.z > 0f);
        Assert.Equal(0f, position.x);

        Input.SetKey(KeyCode.W, false);
        // The button goes down on one frame at the old mouse position, then the mouse moves 10
        // pixels right. The expected yaw of 5° is half a degree per pixel, and the position does
        // not change.
        Input.SetKey(KeyCode.Mouse0, true);
        FrameLoop.RunFrame();
        Input.mousePosition = new Vector3(10, 0, 0);
        FrameLoop.RunFrame();
        Assert.Equal(5f, debugCamera.transform.eulerAngles.y, 2);
        AssertNear(position, debugCamera.transform.position);
    }

    [Fact]
    public void CameraFullscreenAspectFixesAndReleasesTheCameraAspect()
    {
        FrameLoop.Reset();
        Camera camera = new GameObject("camera").AddComponent<Camera>();
        CameraFullscreenAspect fullscreen = camera.gameObject.AddComponent<CameraFullscreenAspect>();
        // ResetFixedAspect goes back to the screen's width over height.
        fullscreen.SetFixedAspect(2f);
        Assert.Equal(2f, camera.aspect);
        fullscreen.ResetFixedAspect();
        Assert.Equal((float)Screen.width / Screen.height, camera.aspect);
    }

    [Fact]
    public void LightmapTransporterHandsTheSourceLightmapToItsTargets()
    {
        FrameLoop.Reset();
        MeshRenderer source = new GameObject("lightmapSource").AddComponent<MeshRenderer>();
        // The source has lightmap index 3 and tiling (1, 1, 0.5, 0) and is hidden, while the
        // target starts at index -1.
        source.lightmapIndex = 3;
        source.lightmapTilingOffset = new Vector4(1, 1, 0.5f, 0);
        source.enabled = false;
        MeshRenderer target = new GameObject("house").AddComponent<MeshRenderer>();
        LightmapTransporter transporter = source.gameObject.AddComponent<LightmapTransporter>();
        transporter.Targets.Add(target.transform);

        // ShowSource swaps visibility: true shows the source and hides the targets, false does the
        // reverse.
        transporter.ShowSource = true;
        Assert.True(source.enabled);
        Assert.False(target.enabled);
        transporter.ShowSource = false;
        Assert.True(target.enabled);
        Assert.Equal(-1, target.lightmapIndex);

        // ApplyTransfer copies the index and tiling offset to each target and hides the source.
        transporter.ApplyTransfer();
        Assert.Equal(3, target.lightmapIndex);
        Assert.Equal(new Vector4(1, 1, 0.5f, 0), target.lightmapTilingOffset);
        Assert.False(source.enabled);

        // The second OnValidate is expected to restore the target that the first one saw, after
        // its slot was set to null.
        transporter.OnValidate();
        transporter.Targets[0] = null;
        transporter.OnValidate();
        Assert.Same(target.transform, transporter.Targets[0]);
    }

    [Fact]
    public void ModelPrefabInstancingKeepsInstancesOnTheirLocationsAndDropsStrayOnes()
    {
        FrameLoop.Reset();
        ModelPrefabInstancing instancing = new GameObject("prefabs").AddComponent<ModelPrefabInstancing>();
        Transform a = new GameObject("a").transform, b = new GameObject("b").transform;
        // Two locations are registered for Fir.prefab. Only fir at a is kept: birch at b, whose
        // name does not match, and stray at the unregistered c compare equal to null afterwards,
        // as destroyed objects do.
        instancing.AddLocation("Fir.prefab", a);
        instancing.AddLocation("Fir.prefab", b);
        GameObject fir = new GameObject("Fir_PREFAB"), birch = new GameObject("Birch_PREFAB"), stray = new GameObject("Fir_PREFAB");
        instancing.AddInstance(a, fir);
        instancing.AddInstance(b, birch);
        instancing.AddInstance(new GameObject("c").transform, stray);

        Assert.Equal(new[] { a, b }, instancing.PrefabLocations["Fir.prefab"]);
        Assert.Equal(new[] { fir }, instancing.InstancedPrefabsGo);
        Assert.True(birch == null && stray == null);

        // A new id passed to SetId leaves Done false even though DoneInternal was set just before.
        instancing.DoneInternal = true;
        instancing.SetId("track2");
        Assert.False(instancing.Done);
    }

    [Fact]
    public void TriggerRendererScriptShowsItsTargetsOnlyWhileEnabled()
    {
        // The target's renderer follows the trigger's enabled flag as soon as it changes, with no
        // frame needed.
        FrameLoop.Reset();
        MeshRenderer sign = new GameObject("sign").AddComponent<MeshRenderer>();
        TriggerRendererScript trigger = new GameObject("trigger").AddComponent<TriggerRendererScript>();
        trigger.Targets.Add(sign.gameObject);
        trigger.enabled = false;
        Assert.False(sign.enabled);
        trigger.enabled = true;
        Assert.True(sign.enabled);
    }

    [Fact]
    public void ShaderDatabaseLaysOutAPreviewCubePerMaterialInFrontOfTheMainCamera()
    {
        FrameLoop.Reset();
        Camera camera = MainCamera(new Vector3(0, 2, 0));
        GameObject level = new GameObject("level");
        Material snow = new Material { name = "snow" }, rock = new Material { name = "rock" };
        MeshObject(level, "hill", Vector3.zero, snow);
        MeshObject(level, "cliff", Vector3.zero, rock);
        // Three meshes share two materials, so there is one preview cube per material under the
        // camera, in first-seen order. Rock is second, at local (0, 0, 4.5).
        MeshObject(level, "slope", Vector3.zero, snow);
        ShaderDatabase database = Child(level, "shaders", Vector3.zero).AddComponent<ShaderDatabase>();

        database.ShowMaterialPreviews();
        Assert.Equal(2, camera.transform.childCount);
        Assert.Same(rock, camera.transform.GetChild(1).GetComponent<Renderer>().material);
        Assert.Equal(new Vector3(0, 0, 4.5f), camera.transform.GetChild(1).localPosition);

        // The children disappear only after a frame, as Destroy takes effect at the end of a
        // frame.
        database.ClearPreviews();
        FrameLoop.RunFrame();
        Assert.Equal(0, camera.transform.childCount);
    }

    [Fact]
    public void ImageEffectChainSwitchesOffWithoutRenderTexturesAndOtherwiseRunsItsEffects()
    {
        FrameLoop.Reset();
        Camera camera = new GameObject("camera").AddComponent<Camera>();
        ImageEffectChain chain = new GameObject("effects").AddComponent<ImageEffectChain>();
        chain.Cameras = new List<Camera> { camera };
        chain.PostFx = new List<ImageEffectBase> { chain.gameObject.AddComponent<ImageEffectBase>() };
        FinalBlitToScreen blit = camera.gameObject.AddComponent<FinalBlitToScreen>();
        blit.ImageEffectChain = chain;

        // In the frame loop, without render textures, the chain and the final blit are expected to
        // switch themselves off.
        FrameLoop.RunFrame();
        Assert.False(chain.enabled);
        Assert.False(blit.enabled);

        // Update and OnPostRender called directly still run the chain. The camera gets a target
        // texture as wide as the screen, and the chain reports it as TargetTexture.
        chain.Update();
        Assert.Equal(Screen.width, camera.targetTexture.width);
        chain.OnPostRender();
        Assert.Same(camera.targetTexture, chain.TargetTexture);
    }

    [Fact]
    public void TextureSwitchAndLoadSelectsTheTextureById()
    {
        FrameLoop.Reset();
        TextureSwitchAndLoad switcher = new GameObject("billboard").AddComponent<TextureSwitchAndLoad>();
        Texture2D day = new Texture2D(1, 1), night = new Texture2D(1, 1);
        switcher.TextureId = new List<string> { "day", "night" };
        switcher.TexturePath = new List<Texture2D> { day, night };

        // Ids map by index to TexturePath. An unknown id returns false and keeps the current
        // texture, and an id with no texture at its index, such as dusk at index 2, also returns
        // false.
        Assert.True(switcher.SelectTexture("night"));
        Assert.Same(night, switcher.Texture);
        Assert.False(switcher.SelectTexture("dusk"));
        Assert.Same(night, switcher.Texture);
        switcher.TextureId.Add("dusk");
        Assert.False(switcher.SelectTexture("dusk"));
    }

    [Fact]
    public void ScriptParticleInstancerBakesAQuadPerParticleAndStopsTheEmitter()
    {
        FrameLoop.Reset();
        GameObject quad = new GameObject("spectator");
        // A 2 by 2 quad template with UVs; with AlignToView off, the baked vertices all sit at
        // each particle's position, four per particle.
        quad.AddComponent<MeshFilter>().sharedMesh = new Mesh
        {
            vertices = new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 2, 0), new Vector3(-1, 2, 0) },
            uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) }
        };
        GameObject crowd = new GameObject("crowd");
        crowd.AddComponent<MeshFilter>().mesh = new Mesh();
        ParticleEmitter emitter = crowd.AddComponent<ParticleEmitter>();
        emitter.particles = new[] { new Particle { position = new Vector3(1, 0, 0) }, new Particle { position = new Vector3(0, 0, 5) } };
        ScriptParticleInstancer instancer = crowd.AddComponent<ScriptParticleInstancer>();
        instancer.AlignToView = false;
        instancer.InstanceGeometry = new[] { quad };
        instancer.ParticeSystemEmitter = emitter;

        FrameLoop.RunFrame();
        Mesh mesh = crowd.GetComponent<MeshFilter>().mesh;
        Assert.Equal(Enumerable.Repeat(new Vector3(1, 0, 0), 4).Concat(Enumerable.Repeat(new Vector3(0, 0, 5), 4)), mesh.vertices);
        // Each quad uses 0, 2, 1, 0, 3, 2, offset by 4 for the second particle.
        Assert.Equal(new[] { 0, 2, 1, 0, 3, 2, 4, 6, 5, 4, 7, 6 }, mesh.triangles);
        // After baking, the emitter has stopped emitting and is disabled.
        Assert.False(emitter.emit || emitter.enabled);
    }

    [Fact]
    public void CollisionSoundPlaysTheSoundOfTheHardestTriggerTheImpactPassed()
    {
        FrameLoop.Reset();
        GameObject fence = new GameObject("fence");
        CollisionSound collisionSound = fence.AddComponent<CollisionSound>();
        // Triggers 2 and 8 each get their own sound, in ascending order, and each sound group is
        // tied to the SoundGroupManager.
        foreach (float trigger in new[] { 2f, 8f })
        {
            GameObject soundObject = Child(fence, "hit" + trigger, Vector3.zero);
            soundObject.AddComponent<AudioSource>();
            ScriptSoundGroup sound = soundObject.AddComponent<ScriptSoundGroup>();
            sound.SetManager(State.EnsureRoot<SoundGroupManager>());
            collisionSound.Sounds.Add(sound);
            collisionSound.VelocityTriggerValue.Add(trigger);
        }

        // An impact of 10 passes both triggers, and only the sound for the higher one, 8, plays.
        // An impact of 5 passes only 2, so the first sound plays.
        collisionSound.OnCollisionEnter(new Collision { relativeVelocity = new Vector3(0, 0, 10) });
        Assert.False(collisionSound.Sounds[0].IsPlaying);
        Assert.True(collisionSound.Sounds[1].IsPlaying);

        // The second sound is stopped first so the later check sees only the first one.
        collisionSound.Sounds[1].StopPlayback();
        collisionSound.OnCollisionEnter(new Collision { relativeVelocity = new Vector3(0, 0, 5) });
        Assert.True(collisionSound.Sounds[0].IsPlaying);
    }

    /// <summary>
    /// Adds the camera component and a Camera to one object, sets the target and runs a frame, so
    /// the component has started before the test uses it.
    /// </summary>
    private static T CameraOn<T>(Transform target) where T : TargetCameraBase
    {
        T camera = new GameObject(typeof(T).Name).AddComponent<T>();
        camera.gameObject.AddComponent<Camera>();
        camera.Target = target;
        FrameLoop.RunFrame();
        return camera;
    }

    [Fact]
    public void SmoothFollowGameSnapsBehindTheSkierAndThenTrailsItsHeightSmoothly()
    {
        FrameLoop.Reset();
        Transform skier = new GameObject("skier").transform;
        // The skier faces +X. Reset places the camera 10 behind and 5 above at (-10, 5, 0),
        // looking down along (10, -5, 0).
        skier.rotation = Quaternion.Euler(0, 90, 0);
        SmoothFollowGame follow = CameraOn<SmoothFollowGame>(skier);

        follow.Reset();
        AssertNear(new Vector3(-10, 5, 0), follow.transform.position);
        AssertNear(Vector3.Normalize(new Vector3(10, -5, 0)), follow.transform.forward);

        // The skier moves 10 up and 20 along Z. Z is followed at once, but height gains only 2/60
        // of the 10 m rise in one frame: 5 + 0.333 ≈ 5.33.
        skier.position = new Vector3(0, 10, 20);
        FrameLoop.RunFrame();
        AssertNear(new Vector3(-10, 5 + 10 * 2f / 60f, 20), follow.transform.position);

        // While paused the camera stays at z 20 although the skier moved to 40.
        follow.Pause = true;
        skier.position = new Vector3(0, 10, 40);
        FrameLoop.RunFrame();
        Assert.Equal(20f, follow.transform.position.z, 3);
    }

    [Fact]
    public void FirstPersonCamRidesAtTheSkiersEyesAndInterpolatesBetweenTicks()
    {
        FrameLoop.Reset();
        Transform skier = new GameObject("skier").transform;
        FirstPersonCam eyes = CameraOn<FirstPersonCam>(skier);
        Interpolator source = new Interpolator(true);
        // The pose starts at (0, 1, 0), and SetSource places the eyes 0.3 behind it at (0, 1,
        // -0.3).
        source.SetPose(new Vector3D(0, 1, 0), new DoubleQuaternion(Quaternion.identity));

        eyes.SetSource(source);
        AssertNear(new Vector3(0, 1, -0.3f), eyes.transform.position);
        // After a pose pushed at z 10 and one tick, the interpolation runs z from -0.3 to 9.7
        // while y gains 0.3: at 0.5 that gives (0, 1.15, 4.7), and at 1 it gives (0, 1.3, 9.7).
        source.PushPose(new Vector3D(0, 1, 10), new DoubleQuaternion(Quaternion.identity));
        eyes.OnTick(1f / 60f);
        eyes.ApplyInterpolatedPose(0.5f);
        AssertNear(new Vector3(0, 1.15f, 4.7f), eyes.transform.position);
        eyes.ApplyInterpolatedPose(1f);
        AssertNear(new Vector3(0, 1.3f, 9.7f), eyes.transform.position);
    }

    [Fact]
    public void SmoothLookAtGameKeepsItsDistanceAndTurnsTowardsTheSkier()
    {
        FrameLoop.Reset();
        Transform skier = new GameObject("skier").transform;
        skier.position = new Vector3(0, 0, 30);
        SmoothLookAtGame lookAt = CameraOn<SmoothLookAtGame>(skier);
        // With smoothing off, one frame puts the camera between z 20 and 21, 9 to 10 m short of
        // the skier at z 30, above it and in line on X, facing it.
        lookAt.Smooth = false;

        FrameLoop.RunFrame();
        Assert.Equal(0f, lookAt.transform.position.x, 3);
        Assert.InRange(lookAt.transform.position.z, 20f, 21f);
        Assert.True(lookAt.transform.position.y > 0f);
        Assert.True(Vector3.Dot(lookAt.transform.forward, (skier.position - lookAt.transform.position).normalized) > 0.99f);
    }

    [Fact]
    public void SmoothFollowGameDesktopFramesTheSkierFromItsOffsetWhenAttached()
    {
        FrameLoop.Reset();
        Transform skier = new GameObject("skier").transform;
        SmoothFollowGameDesktop desktop = CameraOn<SmoothFollowGameDesktop>(skier);
        Interpolator source = new Interpolator(true);
        // From a pose at z 50 facing +Z, the camera is placed 2.26 behind and 1.37 up, at (0,
        // 1.37, 47.74).
        source.SetPose(new Vector3D(0, 0, 50), new DoubleQuaternion(Quaternion.identity));

        desktop.SetSource(source);
        AssertNear(new Vector3(0, 1.37f, 47.74f), desktop.transform.position);
        Assert.True(desktop.transform.forward.z > 0.9f);

        // After a tick toward z 60 the camera must not fall behind its start at 47.74, and it must
        // stay at least 2.26 behind the new pose, so z is at most 57.74.
        desktop.TargetDirection = Vector3.forward;
        desktop.TargetVelocity = new Vector3(0, 0, 20);
        source.PushPose(new Vector3D(0, 0, 60), new DoubleQuaternion(Quaternion.identity));
        desktop.OnTick(0.1f);
        desktop.ApplyInterpolatedPose(1f);
        Vector3 position = desktop.transform.position;
        Assert.InRange(position.z, 47.74f, 60f - 2.26f);
        Assert.Equal(0f, position.x, 3);
    }

    /// <summary>
    /// Both segments are centred at x 50 and widened to 100 along X, so each covers the whole track
    /// and only CameraType tells them apart.
    /// </summary>
    private static ReplaySegment ControlSegment(GameObject root, string name, ReplaySegment.CamType type, Vector3 cameraPosition)
    {
        ReplaySegment segment = Segment(root, name, new Vector3(50, 0, 0), cameraPosition);
        segment.transform.Find(name + "_box").localScale = new Vector3(100, 10, 10);
        segment.CameraType = type;
        return segment;
    }

    [Fact]
    public void ReplayCameraControlPicksTheSegmentOfTheCurrentCameraTypeAroundTheSkier()
    {
        FrameLoop.Reset();
        SplineController trackSpline = StraightTrack();
        GameObject segments = new GameObject("segments");
        ControlSegment(segments, "replay", ReplaySegment.CamType.REPLAY, new Vector3(50, 20, -20));
        ControlSegment(segments, "crash", ReplaySegment.CamType.CRASH, new Vector3(50, 2, 5));
        Transform skier = new GameObject("skier").transform;
        skier.position = new Vector3(40, 0, 0);
        ReplayCameraControl control = new GameObject("replayControl").AddComponent<ReplayCameraControl>();
        control.gameObject.AddComponent<Camera>();
        control.TrackSpline = trackSpline;
        control.ReplaySegmentRoot = segments;
        control.Target = skier;

        FrameLoop.RunFrame();
        AssertNear(new Vector3(50, 20, -20), control.transform.position);
        control.CurrentCamType = ReplaySegment.CamType.CRASH;
        FrameLoop.RunFrame();
        AssertNear(new Vector3(50, 2, 5), control.transform.position);
        // SPECIAL has no segment here, so the camera keeps the crash position and still looks at
        // the skier.
        control.CurrentCamType = ReplaySegment.CamType.SPECIAL;
        FrameLoop.RunFrame();
        AssertNear(new Vector3(50, 2, 5), control.transform.position);
        Assert.True(Vector3.Dot(control.transform.forward, (skier.position - control.transform.position).normalized) > 0.99f);
    }

    [Fact]
    public void DebugReplayCamStartsBehindTheSkierAndCanBePlacedAtAPoint()
    {
        FrameLoop.Reset();
        ControlNode.EnsureRoot();
        Transform skier = new GameObject("skier").transform;
        skier.position = new Vector3(0, 0, 100);
        DebugReplayCam debugCam = CameraOn<DebugReplayCam>(skier);
        // It starts 5 m from the skier with pitch and yaw of 10°, and PlaceCamera then puts it 15
        // m from the given point.
        Assert.Equal(5f, Vector3.Distance(skier.position, debugCam.transform.position), 3);
        Assert.Equal(10f, debugCam.transform.eulerAngles.x, 2);
        Assert.Equal(10f, debugCam.transform.eulerAngles.y, 2);

        debugCam.PlaceCamera(new Vector3(30, 0, 0));
        Assert.Equal(15f, Vector3.Distance(new Vector3(30, 0, 0), debugCam.transform.position), 3);
    }

    [Fact]
    public void DSplineControllerAdvancesTheObjectAlongItsNodesUpToTheEnd()
    {
        FrameLoop.Reset();
        GameObject path = new GameObject("finishCurve");
        path.AddComponent<DSplineInterpolator>();
        Child(path, "p0", Vector3.zero);
        Child(path, "p1", new Vector3(0, 0, 10));
        Child(path, "p2", new Vector3(0, 0, 20));
        DSplineController controller = path.AddComponent<DSplineController>();
        controller.AutoClose = false;
        controller.ControlledObject = new GameObject("skier");
        // Progress is a fraction of the whole path. Advance(0.5) on three evenly spaced nodes
        // reaches the middle one at z 10, and Advance(2) overshoots and is clamped to 1 at the
        // last node.
        FrameLoop.RunFrame();

        controller.Advance(0.5f);
        AssertNear(new Vector3(0, 0, 10), controller.ControlledObject.transform.position);
        controller.Advance(2f);
        Assert.Equal(1.0, controller.GetProgress());
        AssertNear(new Vector3(0, 0, 20), controller.ControlledObject.transform.position);
        AssertNear(new Vector3(0, 0, 10), controller.SplineInterp.GetPositionAt(0.5).ToVector3());
    }

    /// <summary>
    /// Nothing hands this mesh to RacingLine or ShadowBlobCaster, so they find it through the
    /// GameObject name given here.
    /// </summary>
    private static Mesh DecalMeshNamed(string name)
    {
        GameObject decals = new GameObject(name);
        decals.AddComponent<MeshFilter>().mesh = new Mesh();
        decals.AddComponent<MeshRenderer>();
        decals.AddComponent<DecalMesh>();
        return decals.GetComponent<MeshFilter>().mesh;
    }

    [Fact]
    public void RacingLineDrawsAStripeInItsColourBetweenTheEndpointsItIsGiven()
    {
        FrameLoop.Reset();
        MainCamera(new Vector3(0, 5, -10));
        Mesh mesh = DecalMeshNamed("RacingLines (DecalMesh)");
        RacingLine line = new GameObject("racingLine").AddComponent<RacingLine>();
        FrameLoop.RunFrame();

        for (int z = 0; z < 4; z++)
        {
            // Four target pairs 2 m apart along Z, each running from (0, 0, 2z) to (1, 0, 2z),
            // with an endpoint update after each.
            line.SetTargets(new Vector3D(0, 0, 2 * z), new Vector3D(1, 0, 2 * z));
            line.UpdateEndpoints(1f);
        }
        FrameLoop.RunFrame();
        // the fourth point carries on in a straight line: the stripe stretches its last quad instead of adding one
        Assert.Equal(6, mesh.vertices.Length);
        Assert.Equal(12, mesh.triangles.Length);
        Assert.All(mesh.colors32, c => Assert.Equal("RGBA(255, 0, 0, 128)", c.ToString()));
        AssertNear(new Vector3(0, 0, 6) + new Vector3(1, 0, 6).normalized * 0.05f, mesh.vertices[5]);
    }

    [Fact]
    public void ShadowBlobCasterLaysItsBlobOnTheGroundScaledByTheHeight()
    {
        FrameLoop.Reset();
        MainCamera(new Vector3(0, 5, -10));
        Mesh mesh = DecalMeshNamed("ShadowBlobs (DecalMesh)");
        GameObject skier = new GameObject("skier");
        MeshRenderer blobRenderer = skier.AddComponent<MeshRenderer>();
        blobRenderer.sharedMaterial = new Material();
        blobRenderer.sharedMaterial.color = Color.black;
        // The blob material is black, and the decal's alpha comes out at 255.
        ShadowBlobCaster caster = skier.AddComponent<ShadowBlobCaster>();
        caster.Source = skier.transform;
        caster.ManualMode = true;
        GameObject ground = new GameObject("ground");
        ground.AddComponent<Collider>();
        // The ground collider is handed over before the first frame, and the manual targets follow
        // after it.
        caster.CollectColliders(new List<GameObject> { ground });
        FrameLoop.RunFrame();

        // Two targets are set before one UpdateManual, and the expected quad is the second one: 1
        // by 1 around (0, 0, 2), lifted to y 0.1, with the skier's own renderer switched off.
        caster.SetManualTargets(new Vector3D(0, 0, 0), new Vector3D(0, 1, 0), 0.5f);
        caster.SetManualTargets(new Vector3D(0, 0, 2), new Vector3D(0, 1, 0), 5.5f);
        caster.UpdateManual(1f);
        FrameLoop.RunFrame();
        Assert.False(blobRenderer.enabled);
        Assert.Equal(new[] { new Vector3(-0.5f, 0.1f, 1.5f), new Vector3(0.5f, 0.1f, 1.5f), new Vector3(0.5f, 0.1f, 2.5f), new Vector3(-0.5f, 0.1f, 2.5f) }, mesh.vertices);
        Assert.Equal(new[] { 1, 0, 2, 2, 3, 0 }, mesh.triangles);
        Assert.Equal(255, mesh.colors32[0].a);

        // a hidden ghost's blob goes, and comes back when it is shown again
        caster.enabled = false;
        FrameLoop.RunFrame();
        Assert.Empty(mesh.vertices);
        caster.enabled = true;
        // After re-enabling, another UpdateManual is needed before the blob is back.
        caster.UpdateManual(1f);
        FrameLoop.RunFrame();
        Assert.Equal(4, mesh.vertices.Length);
    }

    [Fact]
    public void GhostAlphaBlenderFadesTheGhostAsThePlayerComesClose()
    {
        FrameLoop.Reset();
        GameObject ghost = new GameObject("ghost");
        // The ghost stays inactive until the switcher and blender are fully configured, so
        // activating it finds the complete setup.
        ghost.SetActive(false);
        Material original = new Material { name = "skin" };
        MeshRenderer body = Child(ghost, "body", Vector3.zero).AddComponent<MeshRenderer>();
        body.sharedMaterial = original;
        MaterialSwitcher switcher = ghost.AddComponent<MaterialSwitcher>();
        Material transparent = new Material { name = "transparent" };
        transparent.color = Color.white;
        switcher.Materials = new[] { new Material { name = "opaque" }, transparent, new Material { name = "legacy" } };
        switcher.OriginalMaterial = original;
        GhostAlphaBlender blender = ghost.AddComponent<GhostAlphaBlender>();
        blender.Target = new GameObject("player").transform;
        ghost.SetActive(true);

        // At 20 m the ghost is fully opaque with the first material. At 6.5 m the alpha is 0.5,
        // carried by the transparent material. At 2 m the alpha is 0 and the renderer is off.
        blender.Target.position = new Vector3(0, 0, 20);
        FrameLoop.RunFrame();
        Assert.Equal(1f, blender.Alpha);
        Assert.Same(switcher.Materials[0], body.sharedMaterial);

        blender.Target.position = new Vector3(0, 0, 6.5f);
        FrameLoop.RunFrame();
        Assert.Equal(0.5f, blender.Alpha, 4);
        Assert.Same(switcher.Materials[1], body.sharedMaterial);
        Assert.Equal(0.5f, body.sharedMaterial.color.a, 4);
        Assert.True(body.enabled);

        blender.Target.position = new Vector3(0, 0, 2f);
        FrameLoop.RunFrame();
        Assert.Equal(0f, blender.Alpha);
        Assert.False(body.enabled);
    }
}

// World objects that a scene being loaded holds: they need the loader's settings and saved data.
public class WorldSceneTests : GameTest
{
    /// <summary>
    /// An empty State, used only to call LoadScene2 from a node under the root.
    /// </summary>
    public class SceneUser : State
    {
    }

    [Fact]
    public void PlaymodePersistScriptNamesItsObjectAndTheSceneBeingLoaded()
    {
        // The arguments, asset bundle and update managers go under the root, and the app config is
        // loaded with one late update before any scene load.
        ControlNode.EnsureRoot();
        GameArgumentsBase arguments = State.EnsureRoot<GameArgumentsBase>();
        ControlNode.GetRoot().AddChild(arguments);
        Bitwise.AppConfig.LoadAppConfig(true);
        arguments.OnLateUpdate();
        ControlNode.GetRoot().AddChild(State.EnsureRoot<AssetBundleManager>());
        ControlNode.GetRoot().AddChild(State.EnsureRoot<UpdateManager>());
        SceneUser user = State.EnsureRoot<SceneUser>();
        ControlNode.GetRoot().AddChild(user);
        // A script created before any scene load has no identifier.
        PlaymodePersistScript early = new GameObject("early").AddComponent<PlaymodePersistScript>();
        Assert.Null(early.ObjectIdentifier);

        // After LoadScene2 and a frame, the identifier is the hierarchy path from the root object
        // Menu down to bench, and ScenePath names the Menu scene asset.
        user.LoadScene2("Menu");
        FrameLoop.RunFrame();
        GameObject props = new GameObject("Props");
        props.transform.parent = new GameObject("Menu").transform;
        GameObject bench = new GameObject("bench");
        bench.transform.parent = props.transform;
        PlaymodePersistScript persist = bench.AddComponent<PlaymodePersistScript>();
        Assert.Equal("Scenes/Menu.unity", persist.ScenePath);
        Assert.Equal("Menu/Props/bench", persist.ObjectIdentifier);
    }

    [Fact]
    public void AdMaterialSwitcherPutsTheConfiguredAdTextureOnTheBillboardsThatShowIt()
    {
        ControlNode.EnsureRoot();
        Bitwise.AppConfig.LoadAppConfig(true);
        Material sponsor = new Material { name = "sponsor", mainTexture = new Texture2D(1, 1) { name = "banner_sponsor" } };
        Material snow = new Material { name = "snow", mainTexture = new Texture2D(1, 1) { name = "snow" } };
        MeshRenderer left = new GameObject("billboardLeft").AddComponent<MeshRenderer>();
        MeshRenderer right = new GameObject("billboardRight").AddComponent<MeshRenderer>();
        MeshRenderer slope = new GameObject("slope").AddComponent<MeshRenderer>();
        left.sharedMaterial = right.sharedMaterial = sponsor;
        slope.sharedMaterial = snow;

        // Both billboards that shared the sponsor material get one new shared material, carrying a
        // new texture of the same name, while the snow material is left in place.
        AdMaterialSwitcher.SwitchAdMaterials(new GameObject("ads").AddComponent<AdMaterialSwitcher>());
        Assert.NotSame(sponsor, left.sharedMaterial);
        Assert.Same(left.sharedMaterial, right.sharedMaterial);
        Assert.Equal("banner_sponsor", left.sharedMaterial.mainTexture.name);
        Assert.NotSame(sponsor.mainTexture, left.sharedMaterial.mainTexture);
        Assert.Same(snow, slope.sharedMaterial);
    }
}

// The race's cameras and the skis' tracks as a race on the shipped track runs them.
public class RaceCameraTests : GameTest
{
    /// <summary>
    /// Steps the frame loop and the race world together, so whatever world.Update drives runs once
    /// per frame.
    /// </summary>
    private static void Frames(Skiing.GameRaceWorld world, int count)
    {
        for (int i = 0; i < count; i++)
        {
            FrameLoop.RunFrame();
            world.Update();
        }
    }

    [Fact]
    public void TheTrackCameraFollowsTheSkierAndSwitchesToFirstPersonAndTheHelicopterWhichADragTurns()
    {
        Skiing.GameRaceWorld world = RaceScene.Start("Alpine", Magic.Game.Common.User.GameMode.DEFAULT);
        Skiing.SkierPhysics skier = RaceScene.Ski(world, RaceScene.Run("Alpine", Magic.Game.Common.User.GameMode.DEFAULT));
        Transform camera = world.CameraObject.transform;
        // The trigger on the camera object targets the camera rig, and RestartRace removes it at
        // the end.
        Assert.Same(world.CameraRig(), world.CameraObject.GetComponent<RaceCamerasTrigger>().Target);
        FrameLoop.RunFrame();
        // as the racing screen switches the cameras on
        world.SetCameraEnabled(true);
        // After 300 frames the third-person camera is 9 to 11 m behind the target on Z, more than
        // 4 m above it, and looking at it.
        Frames(world, 300);

        Transform target = skier.CamTarget;
        Assert.Equal(Skiing.RaceCameraRig.CameraType.CAM_THIRD_PERSON, world.CameraRig().GetActiveOptions().Type);
        Assert.InRange(target.position.z - camera.position.z, 9f, 11f);
        Assert.True(camera.position.y > target.position.y + 4f);
        Assert.True(Vector3.Dot(camera.forward, (target.position - camera.position).normalized) > 0.99f);

        // First person puts the camera within 2 m of the target and hides the renderers listed for
        // that mode; switching to the helicopter shows them again at once.
        Assert.True(world.SetCameraType(Skiing.RaceCameraRig.CameraType.CAM_FIRST_PERSON));
        Frames(world, 10);
        Assert.True((camera.position - target.position).magnitude < 2f);
        Assert.False(skier.ModelSetup.RenderersToDisableForFirstPersonMode[0].enabled);

        Assert.True(world.SetCameraType(Skiing.RaceCameraRig.CameraType.CAM_HELICOPTER));
        Assert.True(skier.ModelSetup.RenderersToDisableForFirstPersonMode[0].enabled);
        Frames(world, 10);
        FrameLoop.RunFrame();
        // The helicopter sits 12 m behind the target on Z. Dragging right by a tenth of the screen
        // height turns it 36° about Y, a full turn per screen height.
        WorldTests.AssertNear(target.position + new Vector3(0f, 0f, -12f), camera.position);
        Input.mousePosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        Input.SetKey(KeyCode.Mouse0, true);
        FrameLoop.RunFrame();
        Input.mousePosition += new Vector3(Screen.height * 0.1f, 0f, 0f);
        FrameLoop.RunFrame();
        WorldTests.AssertNear(target.position + Quaternion.Euler(0f, 36f, 0f) * new Vector3(0f, 0f, -12f), camera.position);

        // While locked, repeated SetCameraLocked(true) calls step to third person and then first
        // person, and unlocking returns to the helicopter chosen before.
        world.SetCameraLocked(true);
        Assert.Equal(Skiing.RaceCameraRig.CameraType.CAM_THIRD_PERSON, world.CameraRig().GetActiveOptions().Type);
        world.SetCameraLocked(true);
        Assert.Equal(Skiing.RaceCameraRig.CameraType.CAM_FIRST_PERSON, world.CameraRig().GetActiveOptions().Type);
        world.SetCameraLocked(false);
        Assert.Equal(Skiing.RaceCameraRig.CameraType.CAM_HELICOPTER, world.CameraRig().GetActiveOptions().Type);
        world.RestartRace();
        FrameLoop.RunFrame();
        Assert.Null(world.CameraObject.GetComponent<RaceCamerasTrigger>());
    }

    [Fact]
    public void TheSkisLayTheirTrackBehindTheSkierOnceItGoesFast()
    {
        ModeGameRace race = RaceScene.StartFromMenu("Alpine", Magic.Game.Common.User.GameMode.DEFAULT);
        // The start button, then a press and release at the screen centre, start the run.
        Click(State.EnsureRoot<StateGameRaceStartMenu>().ButtonStart);
        Mouse(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), true);
        Mouse(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), false);
        Skiing.SkierPhysics skier = race.RaceWorld.getLiveSkier();
        Transform ski = skier.ModelSetup.LeftFoot;
        Mesh track = GameObject.Find("SkierTracks (DecalMesh)").GetComponent<MeshFilter>().mesh;

        while (skier.Speed() < 9.5) FrameLoop.RunFrame();
        // No track is laid below speed 9.5. After 150 more frames the track begins within 2 m of
        // where the ski was, ends within 1 m behind it, and stays within 0.15 m of the ski's x.
        Assert.Empty(track.vertices);
        float start = ski.position.z;
        FrameLoop.Run(150);
        int laid = track.vertices.Length;
        Assert.InRange(track.vertices.Min(v => v.z), start, start + 2f);
        Assert.InRange(track.vertices.Max(v => v.z), ski.position.z - 1f, ski.position.z);
        Assert.All(track.vertices, v => Assert.InRange(v.x, ski.position.x - 0.15f, ski.position.x + 0.15f));
        // A further 100 frames must add vertices, so the track keeps growing as the skier goes on.
        FrameLoop.Run(100);
        Assert.True(track.vertices.Length > laid);
    }
}
