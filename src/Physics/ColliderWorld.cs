/*
 * Bridges the game's Collider2 objects to a PhysicsScene built over a PhysicsWorldImpl, which
 * IsReady creates and Close tears down, so Reset runs Close then IsReady to rebuild both. Each
 * ShapeBody added while a scene exists is mapped from its ColliderShape either into the scene and
 * sceneColliders or, when body.e() returns true, into excludedColliders only, and RemoveObject
 * undoes the same split. OnObjectAdded fills the collider's Bcm contact list by sweep-testing its
 * shape against the scene's shapes. Raycast and FilterShape turn hit shapes back into colliders
 * through sceneColliders, so every shape they can hit must have been added through AddObject.
 */
using System;
using System.Collections.Generic;
using CollisionDetection;
using Geometry;
using Markup;
using SpatialGrid;

namespace Physics
{
    public class ColliderWorld : PhysicsManager
    {
        private PhysicsWorld physicsWorld;

        private PhysicsScene scene;

        private Dictionary<ColliderShape, Collider2> sceneColliders = new Dictionary<ColliderShape, Collider2>();

        private Dictionary<ColliderShape, Collider2> excludedColliders = new Dictionary<ColliderShape, Collider2>();

        public ColliderWorld(double stepRate) : base()
        {
            Config = new ShapeFactory();
            SetStepRate(stepRate);
        }

        public PhysicsScene GetScene()
        {
            return scene;
        }

        protected void SetScene(PhysicsScene newScene)
        {
            scene = newScene;
        }

        public override void AddObject(Collider2 collider)
        {
            // The base class registers the collider first. Scene and map registration happens only
            // while a scene exists, that is, after IsReady and before Close; a ShapeBody whose
            // Body is null is kept only by the base class.
            base.AddObject(collider);

            if (null != GetScene() && collider is ShapeBody)
            {
                ShapeBody body = collider as ShapeBody;

                if (null != body.Body)
                {
                    if (body.e())
                    {
                        // Dictionary.Add throws on a duplicate key, so the same body must not be
                        // added twice without a RemoveObject in between.
                        excludedColliders.Add(body.Body, body);
                    }
                    else
                    {
                        // Scene registration and the sceneColliders entry are made together;
                        // Raycast, FilterShape and the contact code index sceneColliders by shape
                        // and throw KeyNotFoundException for any shape missing from it.
                        GetScene().a(body.Body);
                        sceneColliders.Add(body.Body, body);
                    }
                }
            }
        }

        public override void OnObjectAdded(Collider2 collider)
        {
            base.OnObjectAdded(collider);

            if (collider is ShapeBody)
            {
                ColliderShape shape = (collider as ShapeBody).Body;
                // For a ShapeBody, BcN and Bcm are reset before the scan, so they describe only
                // this call: BcN ends true once any sweep test hits, and Bcm holds one Contact per
                // hit.
                collider.BcN = false;
                collider.Bcm.Clear();

                PhysVector first;
                PhysVector second;
                double distance;

                foreach (ColliderShape other in GetScene().b())
                {
                    // Shapes for which i() returns true are skipped without any test.
                    if (other.i())
                    {
                        continue;
                    }

                    // Three pairs of comparisons between the abK and abk fields of each shape's
                    // aBW reject the other shape as soon as either comparison in a pair holds;
                    // only shapes passing all three pairs reach the sweep tests.
                    if (other.aBW.abK.aCZ > shape.aBW.abk.aCZ ||
                        other.aBW.abk.aCZ < shape.aBW.abK.aCZ)
                    {
                        continue;
                    }

                    if (other.aBW.abK.acA > shape.aBW.abk.acA ||
                        other.aBW.abk.acA < shape.aBW.abK.acA)
                    {
                        continue;
                    }

                    if (other.aBW.abK.aCz > shape.aBW.abk.aCz ||
                        other.aBW.abk.aCz < shape.aBW.abK.aCz)
                    {
                        continue;
                    }

                    bool shapeIsMesh = shape.d() is MultiShape;
                    bool otherIsMesh = other.d() is MultiShape;

                    // When neither shape is a MultiShape, both are cast to SweepShape and tested
                    // directly with their H() positions and h() transforms.
                    if (!shapeIsMesh && !otherIsMesh)
                    {
                        PhysVector shapePosition = shape.H();
                        PhysTransform shapeTransform = shape.h();
                        PhysVector otherPosition = other.H();
                        PhysTransform otherTransform = other.h();

                        if (SweepTest.A((SweepShape)shape.d(), (SweepShape)other.d(),
                            ref shapeTransform, ref otherTransform,
                            ref shapePosition, ref otherPosition,
                            out first, out second, out distance))
                        {
                            collider.BcN = true;
                            Contact contact = new Contact(distance,
                                PhysicsConverter.FromInternalVector(first),
                                PhysicsConverter.FromInternalVector(second),
                                sceneColliders[other],
                                sceneColliders[other].f());
                            collider.Bcm.Add(contact);
                        }
                    }
                    else
                    {
                        // If either shape is a MultiShape, that one becomes meshOwner and the
                        // other is tested against it piece by piece; when both are, other is taken
                        // as meshOwner because it is checked first.
                        bool swapped = false;
                        ColliderShape meshOwner;
                        ColliderShape otherShape;

                        if (other.d() is MultiShape)
                        {
                            swapped = true;
                            meshOwner = other;
                            otherShape = shape;
                        }
                        else
                        {
                            otherShape = other;
                            meshOwner = shape;
                        }

                        MultiShape mesh = meshOwner.d() as MultiShape;

                        mesh = mesh.D();

                        PhysVector meshPosition = meshOwner.H();
                        PhysTransform meshTransform = meshOwner.h();
                        PhysTransform inverseMeshTransform = PhysTransform.a(meshTransform);

                        PhysVector otherPosition = otherShape.H();
                        PhysTransform otherTransform = otherShape.h();
                        // corners is taken from the TriangleBuffer.abj pool and handed back with
                        // abj.A on both exits, the early continue and the end of this block, so
                        // neither return may be dropped. The loop below reads eight entries.
                        PhysVector[] corners = TriangleBuffer.abj.B();

                        otherShape.a().A(corners);

                        for (int j = 0; j < 8; j++)
                        {
                            // Each corner is combined with meshPosition by PhysVector.b and then
                            // with inverseMeshTransform by PhysVector.A, before the set is passed
                            // to TriangleBuffer.a.
                            PhysVector.b(ref corners[j], ref meshPosition, out corners[j]);
                            PhysVector.A(ref corners[j], ref inverseMeshTransform, out corners[j]);
                        }

                        TriangleBuffer bounds = TriangleBuffer.a(corners);
                        // A count of zero means there is nothing to test, so the pool return and
                        // mesh.d() run before continuing to the next shape, just as at the end of
                        // the block.
                        int count = mesh.A(ref bounds);

                        if (count == 0)
                        {
                            TriangleBuffer.abj.A(corners);
                            mesh.d();
                            continue;
                        }

                        for (int index = 0; index < count; index++)
                        {
                            // mesh.A(index) is called before each sweep test, which then passes
                            // the same mesh object as its first shape.
                            mesh.A(index);

                            if (SweepTest.A((SweepShape)mesh, (SweepShape)otherShape.d(),
                                ref meshTransform, ref otherTransform,
                                ref meshPosition, ref otherPosition,
                                out first, out second, out distance))
                            {
                                collider.BcN = true;

                                // When the mesh belonged to other, the second point is passed
                                // through PhysVector.A before the Contact is built.
                                if (swapped)
                                {
                                    second = PhysVector.A(second);
                                }

                                Contact contact = new Contact(distance,
                                    PhysicsConverter.FromInternalVector(first),
                                    PhysicsConverter.FromInternalVector(second),
                                    sceneColliders[other],
                                    sceneColliders[other].f());
                                collider.Bcm.Add(contact);
                            }
                        }

                        TriangleBuffer.abj.A(corners);
                        mesh.d();
                    }
                }
            }
        }

        public override bool Close()
        {
            // After Close, the scene is gone and physicsWorld is null, so IsReady must run again
            // before Raycast or OnObjectAdded; Step skips the scene step while it is null.
            base.Close();

            if (null != GetScene())
            {
                GetScene().d();
            }

            SetScene(null);
            physicsWorld = null;

            return true;
        }

        public override Collider2 Cast(AirModel airModel, bool flag, bool flag2 = false)
        {
            return new ShapeBody(airModel, flag, GetScene(), flag2);
        }

        public override bool IsReady()
        {
            base.IsReady();
            // Builds a fresh world with yN false and a new scene over it, replacing any previous
            // ones without calling Close; the result is true whatever base.IsReady returns.
            physicsWorld = new PhysicsWorldImpl();
            physicsWorld.yN = false;
            SetScene(new PhysicsScene(physicsWorld));
            GetScene().B().b(0.1);

            return true;
        }

        public override void RemoveObject(Collider2 collider)
        {
            // Scene and map cleanup runs before base.RemoveObject, the reverse of AddObject's
            // order.
            if (null != GetScene() && collider is ShapeBody)
            {
                ShapeBody body = collider as ShapeBody;

                if (null != body.Body)
                {
                    if (body.e())
                    {
                        excludedColliders.Remove(body.Body);
                    }
                    else
                    {
                        GetScene().A(body.Body);
                        sceneColliders.Remove(body.Body);
                    }
                }
            }

            base.RemoveObject(collider);
        }

        public override bool Reset()
        {
            base.Reset();
            Close();
            IsReady();

            return true;
        }

        public override void Step()
        {
            // LateUpdateObjects runs before the scene advances by StepDuration, and UpdateObjects
            // runs after base.Step.
            LateUpdateObjects();
            if (null != GetScene()) GetScene().A(StepDuration, false);
            base.Step();

            UpdateObjects();
        }

        public override bool Raycast(out JointState result, Vector3D from, Vector3D to, uint mask, FilterDelegate filter, bool flag = true)
        {
            // The mask and filter are stored in fields before the cast, so FilterShape, which the
            // world calls during the cast, reaches this call's values through FilterObject.
            collisionMask = mask;

            PhysVector start = PhysicsConverter.ToInternalVector(from);
            // dir spans the whole segment, so fraction 0 is from and 1 is to; e.g. from (0,0,0) to
            // (10,0,0) with fraction 0.4 gives a hit point of (4,0,0).
            PhysVector dir = PhysicsConverter.ToInternalVector(to - from);

            filterCallback = filter;

            double fraction;
            ColliderShape hitResult;
            PhysVector hitNormal;

            var hit = physicsWorld.A(start, dir,
                FilterShape,
                out hitResult, out hitNormal, out fraction,
                flag);

            result = new JointState();

            // A hit with a fraction above 1.0 lies beyond to and is reported as a miss, leaving
            // result a default JointState.
            if (hit && null != hitResult && fraction <= 1.0)
            {
                // Stiffness carries the fraction, AnchorB the normalized hit normal and AnchorA
                // the hit point.
                result.Stiffness = fraction;
                result.AnchorB = PhysicsConverter.FromInternalVector(hitNormal);
                result.AnchorB.Normalize();
                result.AnchorA = PhysicsConverter.FromInternalVector(start + dir * fraction);
                result.Collider = sceneColliders[hitResult];
                result.BodyRef = result.Collider.f();

                return true;
            }

            return false;
        }

        private bool FilterShape(ColliderShape shape, PhysVector normal, double fraction)
        {
            Collider2 collider = sceneColliders[shape];
            return FilterObject(collider, PhysicsConverter.FromInternalVector(normal), fraction);
        }
    }
}
