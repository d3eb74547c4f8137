using System.Collections.Generic;
using System.Linq;
using Runtime.MeshProcessing;
using Runtime.Splines;
using Runtime.Splines.CustomData;
using UnityEngine;
using Xunit;

// Cameras, replay and world objects: MonoBehaviours that a scene would hold, set up here as their code expects.
public class WorldTests
{
    private static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
    }

    private static GameObject Child(GameObject parent, string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.position = position;
        return go;
    }

    private static Mesh Triangle()
    {
        Mesh mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, triangles = new[] { 0, 1, 2 } };
        mesh.RecalculateBounds();
        return mesh;
    }

    private static MeshRenderer MeshObject(GameObject parent, string name, Vector3 position, Material material)
    {
        GameObject go = Child(parent, name, position);
        go.AddComponent<MeshFilter>().sharedMesh = Triangle();
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterials = new[] { material };
        renderer.sharedMaterial = material;
        return renderer;
    }

    // A Bezier spline through the points: control points and segments below one SplineSetup, as a scene holds them.
    private static SplineSetup BezierSpline(params Vector3[] points)
    {
        GameObject root = new GameObject("spline");
        SplineSetup spline = root.AddComponent<SplineSetup>();
        spline.ControlPointsGroup = Child(root, "ControlPoints", Vector3.zero);
        ControlPointSetup previous = null;
        for (int i = 0; i < points.Length; i++)
        {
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
        Child(path, "node0", new Vector3(0, 0, 0));
        Child(path, "node2", new Vector3(10, 0, 10));
        Child(path, "node1", new Vector3(10, 0, 0));
        SplineController controller = path.AddComponent<SplineController>();
        controller.AutoClose = false;
        controller.OrientationMode = SplineControllerBase.EOrientationMode.TANGENT;
        controller.ControlledObject = new GameObject("skier");

        FrameLoop.Run(30);
        AssertNear(new Vector3(10, 0, 0), controller.ControlledObject.transform.position);
        AssertNear(Vector3.forward, controller.ControlledObject.transform.forward);
        Assert.False(path.transform.GetChild(0).gameObject.activeSelf);

        FrameLoop.Run(60);
        AssertNear(new Vector3(10, 0, 10), controller.ControlledObject.transform.position);
        Assert.Equal(1.0, ((SplineControllerBase)controller).GetProgress(), 3);
    }

    [Fact]
    public void BezierSplineMapsConstantSpeedFindsTheClosestPointAndBlendsCustomData()
    {
        FrameLoop.Reset();
        SplineSetup spline = BezierSpline(new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10));
        ControlPointSetup[] points = spline.ControlPointsGroup.GetComponentsInChildren<ControlPointSetup>();
        points[2].transform.rotation = Quaternion.Euler(0, -90, 0);
        for (int i = 0; i < points.Length; i++) points[i].gameObject.AddComponent<BaseCustomData>().Value = 2 * (i + 1);
        FrameLoop.RunFrame();

        Assert.InRange(spline.ArcLength, 20.5f, 22f);
        float t;
        AssertNear(new Vector3(5, 0, 0), spline.FindClosestPointOnSpline(out t, new Vector3(5, 0, 3)));
        Assert.Equal(5f / spline.ArcLength, t, 3);
        AssertNear(new Vector3(5, 0, 0), spline.GetPositionConstantSpeed(t));
        Assert.Equal(3f, spline.GetInterpolatedCustomDataConstantSpeed<BaseCustomData>(t).Value, 2);
        AssertNear(new Vector3(10, 0, 10), spline.GetPositionConstantSpeed(1f));
        Assert.Equal(Vector3.forward, spline.GetVelocityConstantSpeed(1f).normalized);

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
        for (int i = 0; i < 3; i++) Child(Child(lift, "tower" + i, new Vector3(0, 10 * i, 50 * i)), "top", new Vector3(0, 10 * i + 8, 50 * i)).AddComponent<SkiLiftTowerConfig>();
        SkiLift skiLift = lift.AddComponent<SkiLift>();
        skiLift.GondolaRef = new GameObject("gondola");
        skiLift.GondolaRef.AddComponent<SkiLiftGondolaConfig>();

        skiLift.RebuildRopes();
        Mesh rope = lift.transform.Find("RopeMeshes/tower1Mesh").GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(2 * (3 * (skiLift.StepsPerCurve + 1) + 3), rope.vertices.Length);
        Assert.Equal(2 * 18 * (skiLift.StepsPerCurve + 1), rope.triangles.Length);

        skiLift.PlaceGondolas();
        Transform left = lift.transform.Find("LeftGondolas");
        Assert.Equal(11, left.childCount);
        SkiLiftTowerConfig first = lift.GetComponentInChildren<SkiLiftTowerConfig>();
        AssertNear(first.LeftStartRopeHandleWorld, left.GetChild(0).position);
        Vector3 between = left.GetChild(5).position;
        Assert.InRange(between.z, 45f, 55f);
        Assert.True(between.y < 18f, "the rope sags between the towers");
        Assert.Equal(11, lift.transform.Find("RightGondolas").childCount);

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
        MeshObject(combiner.gameObject, "a", new Vector3(1, 0, 0), snow);
        MeshObject(combiner.gameObject, "b", new Vector3(5, 0, 0), snow);
        MeshObject(combiner.gameObject, "c", new Vector3(15, 0, 0), rock);

        GameObject combined = combiner.CombineScene();
        Mesh mesh = combined.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(new[] { snow, rock }, combined.GetComponent<MeshRenderer>().sharedMaterials);
        Assert.Equal(9, mesh.vertices.Length);
        Assert.Contains(new Vector3(16, 0, 0), mesh.vertices);
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, mesh.triangles);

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
        FrameLoop.RunFrame();
        cam.Enabled = true;
        cam.Damping = 0f;
        Input.acceleration = new Vector3(-0.5f, 0f, -1f);
        FrameLoop.RunFrame();
        Assert.Equal(45f, cam.transform.localEulerAngles.z, 2);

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
        Input.SetKey(KeyCode.Q, true);
        FrameLoop.RunFrame();
        Assert.Null(GameObject.Find("Sphere"));

        FrameLoop.RunFrame();
        GameObject sphere = GameObject.Find("Sphere");
        AssertNear(new Vector3(1, 2, 3), sphere.transform.position);
        Assert.True(sphere.GetComponent<Rigidbody>().useGravity);
    }
}
