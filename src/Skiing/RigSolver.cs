/*
 * Drives a skeleton from rigid bodies, one per constrained bone, joined by joint constraints.
 * AddConstraint creates a SimulationNode and a RigidBody for a named bone of the root tree.
 * LinkConstraints, run after the last AddConstraint, links each node to the node of its nearest
 * constrained ancestor, records the parentless node in m_end and adds one edge per link. ResetPose
 * turns body orientations into bone poses and pushes the collider tree into its tracks,
 * ResetToSource snaps those tracks to copied root-tree poses, and Evaluate writes the tracks back
 * to transforms.
 */
using System.Collections.Generic;
using Geometry;
using Physics;
using UnityEngine;

namespace Skiing
{
    public class RigSolver
    {
        public class PoseSnapshotter
        {
            #region Fields

            private PoseNode m_state;

            #endregion

            #region Methods

            public void Restore(RigSolver rag)
            {
                // Capture must run first; Restore indexes node.Children by the saved positions, so
                // the bone tree must keep the shape it had at capture.
                RestoreNode(rag.m_rootNode, m_state);
            }

            private void RestoreNode(BoneNode node, PoseNode state)
            {
                node.Transform.localPosition = state.LocalPosition;
                node.Transform.localRotation = state.LocalRotation;
                for (var i = 0; i < state.ChildNodes.Count; ++i)
                    RestoreNode(node.Children[i], state.ChildNodes[i]);
            }

            public void Capture(RigSolver rag)
            {
                m_state = new PoseNode();
                CaptureNode(rag.m_rootNode, m_state);
            }

            private void CaptureNode(BoneNode node, PoseNode state)
            {
                state.LocalPosition = node.Transform.localPosition;
                state.LocalRotation = node.Transform.localRotation;
                for (var i = 0; i < node.Children.Count; ++i)
                {
                    var child = new PoseNode();
                    CaptureNode(node.Children[i], child);
                    state.ChildNodes.Add(child);
                }
            }

            #endregion
        }

        public class PoseNode
        {
            #region Fields

            public List<PoseNode> ChildNodes = new List<PoseNode>();

            public Quaternion LocalRotation;

            public Vector3 LocalPosition;

            #endregion
        }

        #region Fields

        /// <summary>
        /// Set by AddConstraint; ResetPose applies body poses only when it is true.
        /// </summary>
        public bool HasConstraints;

        private BoneNode m_rootNode;

        private bool m_isDisabled;

        /// <summary>
        /// Tree whose tracks Evaluate writes to transforms; AddConstraint looks up each bone here
        /// by the same name as in the root tree.
        /// </summary>
        private BoneNode m_colliderRoot;

        /// <summary>
        /// Node without a parent joint, set by LinkConstraints; ResetPose and DisableRoot start
        /// their recursion from it.
        /// </summary>
        private SimulationNode m_end;

        private PhysicsManager m_physic;

        private bool m_active;

        private List<SimulationNode> m_joints = new List<SimulationNode>();

        private List<ConstraintEdge> m_constraints = new List<ConstraintEdge>();

        #endregion

        #region Constructors

        public RigSolver(PhysicsManager physic, BoneNode root, BoneNode colliderRoot, bool isPaperdoll)
        {
            m_colliderRoot = colliderRoot;
            m_rootNode = root;
            m_physic = physic;
            m_isDisabled = false;
            // Goes through the property, so a paperdoll solver reparents the collider transforms
            // at once.
            Active = isPaperdoll;
        }

        #endregion

        #region Properties

        public bool Active
        {
            get { return m_active; }
            set
            {
                m_active = value;
                // Active moves every transform below the collider root directly under the collider
                // root's parent, so their local poses become poses in that parent's frame, the
                // frame in which PropagateDeltas builds WorldTrack. Inactive restores the saved
                // parents, and Evaluate then uses LocalTrack.
                if (m_active) BoneNode.Reparent(m_colliderRoot, m_colliderRoot.Transform.parent);
                else BoneNode.RestoreParent(m_colliderRoot);
            }
        }

        #endregion

        #region Methods

        public SimulationNode AddConstraint(string xformName, string optionalAnchorXformName, Vector3D offset,
            double twistLowerLimit, Matrix3 twistCoordFrame, Matrix3 pitch, bool allowBounce,
            double collisionInclination, double collisionStrength, bool collideAsEllipsoid,
            Vector3D twistSpringConsts, Vector3D pitchSpringConsts, bool prePhysicsComputed,
            bool useTwistAndPitchOfChild = true)
        {
            // A bone named xformName must exist in the root tree.
            var xform = FindNode(m_rootNode, xformName);
            BoneNode optionalAnchor = null;

            if (!string.IsNullOrEmpty(optionalAnchorXformName))
                optionalAnchor = FindNode(m_rootNode, optionalAnchorXformName);

            var position = new Vector3D(xform.WorldPosition);
            var anchorPosition = position;

            if (optionalAnchor != null) anchorPosition = new Vector3D(optionalAnchor.WorldPosition);

            // The body sits midway between the bone and its anchor: a bone at (0, 0, 0) and an
            // anchor at (0, 2, 0) give pivot (0, 1, 0); without an anchor the pivot is the bone
            // position.
            var pivot = (position + anchorPosition)/2.0;
            var frame = Matrix3.Identity();

            if (optionalAnchor != null)
            {
                var axis = anchorPosition - position;
                axis.Normalize();
                var side = Vector3D.UnitX;
                var up = Vector3D.NegativeUnitZ;
                // The reference axis less parallel to the bone axis seeds the cross products,
                // keeping them from zero length; for axis (0, 1, 0) the else branch runs and gives
                // side (-1, 0, 0), up (0, 0, -1).
                if (System.Math.Abs(side.Dot(axis)) < System.Math.Abs(up.Dot(axis)))
                {
                    up = side.Cross(axis);
                    side = axis.Cross(up);
                }
                else
                {
                    side = axis.Cross(up);
                    up = side.Cross(axis);
                }
                up.Normalize();
                side.Normalize();
                frame = new Matrix3(side, axis, up, true);
            }

            // offset is given in the body frame; with no anchor that frame is the identity, so
            // offset is in world axes.
            pivot += frame*offset;
            var body = new RigidBody(twistCoordFrame, twistLowerLimit, pivot, frame);
            var node = new SimulationNode();

            node.Body = body;
            // Offset is the bone position relative to the pivot in the body frame, so Orientation
            // * Offset + Position recovers the bone point, as ApplyBodies does for the root joint.
            node.Offset = frame.Transposed()*(position - pivot);
            node.Drag = twistCoordFrame;
            node.Inertia = pitch;
            node.Force = position;
            node.IsKinematic = true;
            node.Position = pivot;
            node.Mass = frame;
            node.IsSleeping = useTwistAndPitchOfChild;
            node.Gravity = new Matrix3(xform.WorldRotation);
            // Damping is the bone rotation expressed in the body frame; ApplyBodies multiplies the
            // body orientation by it to get the bone rotation back.
            node.Damping = node.Mass.Transposed()*node.Gravity;
            node.FirstLimit = xform;
            node.Bound = optionalAnchor;
            // SecondLimit is the bone of the same name in the collider tree, so body results reach
            // both trees.
            node.SecondLimit = FindNode(m_colliderRoot, xformName);
            // LinkConstraints later passes Torque to AddLink as both direction and anchor,
            // Velocity as limits and IsAwake as the seek flag.
            node.Velocity = twistSpringConsts;
            node.Torque = pitchSpringConsts;
            node.IsAwake = prePhysicsComputed;
            node.IsStatic = true;
            node.IsKinematic = true;

            HasConstraints = true;

            m_joints.Add(node);

            return node;
        }

        public ConstraintEdge AddLink(SimulationNode source, Vector3D direction, Vector3D anchor, Vector3D limits,
            bool isSeekTarget)
        {
            var constraint = new ConstraintEdge();

            m_constraints.Add(constraint);

            constraint.EdgeAnchor = anchor;
            constraint.EdgeForce = direction;
            // source.Parent must already be set, which LinkConstraints does before calling this.
            constraint.NodeA = source.Parent;
            constraint.NodeB = source;
            constraint.FirstJoint = new JointConstraint(constraint.NodeA.Body, constraint.NodeB.Body, limits, direction,
                isSeekTarget);
            // EdgeMatrix and EdgeTorque are the child bone's rotation and position in the parent
            // bone's frame, taken from the current world poses.
            constraint.EdgeMatrix = new Matrix3(constraint.NodeA.FirstLimit.WorldRotation).Transposed()*
                                    new Matrix3(constraint.NodeB.FirstLimit.WorldRotation);
            constraint.EdgeTorque = new Matrix3(constraint.NodeA.FirstLimit.WorldRotation).Transposed()*
                                    new Vector3D(constraint.NodeB.FirstLimit.WorldPosition -
                                                 constraint.NodeA.FirstLimit.WorldPosition);
            var skewA = constraint.NodeA.Damping*constraint.EdgeMatrix;
            // The child bone point is mapped into the parent body frame, then to world through
            // that body's frame and pivot, then into the child body frame, so LocalAnchorA and
            // LocalAnchorB name one world point from each side; the skews do the same for
            // rotation.
            var anchorA = constraint.NodeA.Damping*constraint.EdgeTorque + constraint.NodeA.Offset;
            var worldSkew = constraint.NodeA.Mass*skewA;
            var worldAnchor = constraint.NodeA.Mass*anchorA + constraint.NodeA.Position;
            var skewB = constraint.NodeB.Mass.Transposed()*worldSkew;
            var anchorB = constraint.NodeB.Mass.Transposed()*(worldAnchor - constraint.NodeB.Position);
            constraint.FirstJoint.LocalAnchorA = anchorA;
            constraint.FirstJoint.LocalAnchorB = anchorB;
            constraint.FirstJoint.AnchorSkewA = skewA;
            constraint.FirstJoint.AnchorSkewB = skewB;
            constraint.FirstJoint.ApplyDamping = constraint.NodeB.IsSleeping;
            constraint.IsActive = source.IsStatic;
            constraint.FirstJoint.IsDisabled = source.IsMarked;
            constraint.SecondJoint = null;

            return constraint;
        }

        public void Translate(Vector3D delta)
        {
            for (var i = 0; i < m_joints.Count; ++i)
                m_joints[i].Body.ApplyForce(delta*m_joints[i].Body.Mass);
        }

        public virtual bool IsSimulated()
        {
            return false;
        }

        public void ApplyState(RigidBody body)
        {
        }

        /// <summary>
        /// Depth-first search in child order; with duplicate names the first match found wins, and
        /// null means no match.
        /// </summary>
        public static BoneNode FindNode(BoneNode root, string name)
        {
            if (root.Transform.name == name) return root;

            foreach (var node in root.Children)
            {
                if (node.Transform.name == name) return node;
                var child = FindNode(node, name);
                if (child != null) return child;
            }

            return null;
        }

        public void DisableRoot()
        {
            // Integrates each linked joint, parent before child, starting at m_end.
            IntegrateJoints(m_end);
        }

        public SimulationNode GetConstraint(int index)
        {
            if (ConstraintCount() <= index) return null;
            return m_joints[index];
        }

        public int ConstraintCount()
        {
            return m_joints.Count;
        }

        public void LinkConstraints()
        {
            for (var i = 0; i < m_joints.Count; ++i)
            {
                // The nearest ancestor transform that carries a joint becomes the parent, skipping
                // unconstrained bones in between. A joint with no such ancestor sets m_end, so
                // when there are several, the last one wins.
                var origin = FindParentNode(m_joints[i]);
                m_joints[i].Parent = origin;

                if (origin == null) m_end = m_joints[i];
                else origin.Children.Add(m_joints[i]);
            }
            for (var i = 0; i < m_joints.Count; ++i)
            {
                var joint = m_joints[i];
                if (joint.Parent != null)
                    joint.Edge = AddLink(joint, joint.Torque, joint.Torque, joint.Velocity, joint.IsAwake);
            }
        }

        public virtual void StepLinks()
        {
            foreach (var node in m_joints)
                if (node.Edge != null && node.Edge.FirstJoint != null)
                    node.Edge.FirstJoint.IteratePositions(m_physic, 1, 1);
        }

        public virtual void ResetPose()
        {
            // Body orientations are written into bone rotations first, so the poses pushed below
            // reflect the simulation.
            if (HasConstraints) ApplyBodies(m_end, Matrix3.Identity());
            m_colliderRoot.DeltaPosition = m_colliderRoot.LocalPosition;
            m_colliderRoot.DeltaRotation = m_colliderRoot.LocalRotation;
            // Pushing rather than setting keeps the previous pose as the start, so Evaluate blends
            // from the last step to this one.
            m_colliderRoot.WorldTrack.PushPose(m_colliderRoot.DeltaPosition,
                m_colliderRoot.DeltaRotation.ToQuaternion());
            BoneNode.ApplyLocalPose(m_colliderRoot);
            BoneNode.PropagateDeltas(m_colliderRoot, false);
        }

        public virtual void OnPhysicsStep(PhysicsManager physic)
        {
        }

        public virtual void Initialize()
        {
            if (m_isDisabled) return;

            // Transforms are read into the root tree, the root's world pose is taken as its local
            // pose, and descendants are composed from it. Edge frames are then refreshed from
            // those world poses before the local poses are copied to the collider tree.
            ReadTransforms(m_rootNode);

            m_rootNode.WorldRotation = m_rootNode.LocalRotation;
            Matrix3.Transpose(ref m_rootNode.WorldRotation, ref m_rootNode.InverseWorldRotation);
            m_rootNode.WorldPosition = m_rootNode.LocalPosition;

            ComputeWorldPoses(m_rootNode);
            UpdateLinkFrames();
            CopyPose(m_rootNode, m_colliderRoot);
        }

        public void Evaluate(double blend)
        {
            // The tracks clamp blend to [0, 1]; Active chooses WorldTrack for the flattened
            // hierarchy or LocalTrack for the original one.
            ApplyTracks(m_colliderRoot, blend, m_active);
        }

        public void SetLinkBlend(bool enableStrongSprings)
        {
            for (var i = 0; i < m_constraints.Count; ++i)
            {
                if (!m_constraints[i].NodeB.IsKinematic) continue;

                m_constraints[i].FirstJoint.IsDisabled = enableStrongSprings;
            }
        }

        public virtual void UpdateLinks(PhysicsManager physic)
        {
            for (var i = 0; i < m_constraints.Count; ++i) m_constraints[i].FirstJoint.IterateVelocities(physic);
        }

        public void OnSetActive(bool jointsViaGameLogic)
        {
        }

        public void SetDisabled(bool disabled)
        {
            m_isDisabled = disabled;
            OnSetActive(false);
            // Each body's local inertia is reset to Drag, the twist frame given to AddConstraint.
            for (var i = 0; i < m_joints.Count; ++i) m_joints[i].Body.SetLocalInertia(m_joints[i].Drag);
        }

        public void OnRelease()
        {
        }

        public void ResetToSource()
        {
            // Unlike ResetPose, body orientations are not applied and every track is snapped with
            // SetPose, so Evaluate shows the copied pose for any blend and all tracks are marked
            // dirty.
            CopyPose(m_rootNode, m_colliderRoot);
            BoneNode.SetLocalPose(m_colliderRoot);
            m_colliderRoot.DeltaPosition = m_colliderRoot.LocalPosition;
            m_colliderRoot.DeltaRotation = m_colliderRoot.LocalRotation;
            m_colliderRoot.WorldTrack.SetPose(m_colliderRoot.DeltaPosition,
                m_colliderRoot.DeltaRotation.ToQuaternion());
            BoneNode.PropagateDeltas(m_colliderRoot, true);
        }

        public void ApplyRootPose(Vector3D deltaOffset, Matrix3 rot)
        {
            for (var i = 0; i < m_joints.Count; ++i)
            {
                var node = m_joints[i];
                // Each body is placed by rotating and offsetting the rest pivot and frame stored
                // by AddConstraint, not its current state, and its momentum is cleared.
                node.Body.Position = rot*node.Position + deltaOffset;
                node.Body.Orientation = rot*node.Mass;
                node.Body.Momentum = Vector3D.Zero;
                node.Body.AngularMomentum = Vector3D.Zero;
            }
        }

        public void UpdateLinkFrames()
        {
            Vector3D delta;
            for (var i = 0; i < m_constraints.Count; ++i)
            {
                var constraint = m_constraints[i];

                // Refreshes EdgeMatrix, EdgeTorque and the A-side anchor and skew as AddLink
                // computes them, using InverseWorldRotation, so world poses must be current first;
                // the B side is left unchanged.
                if (!constraint.NodeB.IsKinematic) continue;

                Matrix3.Multiply(ref constraint.NodeA.FirstLimit.InverseWorldRotation,
                    ref constraint.NodeB.FirstLimit.WorldRotation, ref constraint.EdgeMatrix);
                Vector3D.Subtract(ref constraint.NodeB.FirstLimit.WorldPosition,
                    ref constraint.NodeA.FirstLimit.WorldPosition, out delta);
                Matrix3.TransformVector(ref constraint.NodeA.FirstLimit.InverseWorldRotation, ref delta,
                    out constraint.EdgeTorque);
                Matrix3.Multiply(ref constraint.NodeA.Damping, ref constraint.EdgeMatrix,
                    ref constraint.FirstJoint.AnchorSkewA);
                Matrix3.TransformVector(ref constraint.NodeA.Damping, ref constraint.EdgeTorque, out delta);
                Vector3D.Add(ref delta, ref constraint.NodeA.Offset, out constraint.FirstJoint.LocalAnchorA);
            }
        }

        public void SetLinkAngular(bool enabled)
        {
            for (var i = 0; i < m_constraints.Count; ++i) m_constraints[i].FirstJoint.ApplyDamping = enabled;
        }

        public virtual bool IsSolvable()
        {
            return true;
        }

        private void ReadTransforms(BoneNode node)
        {
            node.LocalPosition = new Vector3D(node.Transform.localPosition);
            node.LocalRotation.SetFromQuaternion(node.Transform.localRotation);

            for (var i = 0; i < node.Children.Count; ++i)
                if (node.Children[i] != null)
                    ReadTransforms(node.Children[i]);
        }

        private void CopyPose(BoneNode source, BoneNode dest)
        {
            // The collider root keeps its own local pose; the trees are walked in parallel by
            // child index, so they must match in shape.
            if (dest != m_colliderRoot)
            {
                dest.LocalPosition.Set(ref source.LocalPosition);
                dest.LocalRotation.CopyFrom(source.LocalRotation);
            }
            for (var i = 0; i < source.Children.Count; ++i)
                if (source.Children[i] != null)
                {
                    var result = dest.Children[i];
                    if (result != null) CopyPose(source.Children[i], result);
                }
        }

        private void ApplyTracks(BoneNode node, double t, bool useWorldTrack)
        {
            if (useWorldTrack)
            {
                // Both branches write localPosition and localRotation; WorldTrack values match
                // world placement only while Active keeps the hierarchy flattened.
                node.Transform.localPosition = node.WorldTrack.SamplePosition(t).ToVector3();
                node.Transform.localRotation = node.WorldTrack.SampleRotation(t).ToQuaternion();
            }
            else
            {
                node.Transform.localPosition = node.LocalTrack.SamplePosition(t).ToVector3();
                node.Transform.localRotation = node.LocalTrack.SampleRotation(t).ToQuaternion();
            }
            for (var i = 0; i < node.Children.Count; ++i)
                if (node.Children[i] != null)
                    ApplyTracks(node.Children[i], t, useWorldTrack);
        }

        private SimulationNode FindNode(Transform xform)
        {
            for (var i = 0; i < m_joints.Count; ++i)
                if (m_joints[i].FirstLimit.Transform == xform)
                    return m_joints[i];

            return null;
        }

        private SimulationNode FindParentNode(SimulationNode node)
        {
            var xform = node.FirstLimit.Transform.parent;
            SimulationNode parentNode = null;
            // Walks up the transform parents until one belongs to a joint, or the hierarchy ends
            // and null is returned.
            while (xform != null && parentNode == null)
            {
                parentNode = FindNode(xform);
                xform = xform.parent;
            }
            return parentNode;
        }

        private void IntegrateJoints(SimulationNode node)
        {
            if (node.Parent != null) node.Edge.FirstJoint.IntegrateBodies();
            for (var i = 0; i < node.Children.Count; ++i) IntegrateJoints(node.Children[i]);
        }

        private Matrix3 GetRelativeRotation(BoneNode ancestor, BoneNode node)
        {
            var iterator = node;
            var result = Matrix3.Identity();
            // ancestor must lie on node's parent chain; for the chain A → B → C with ancestor A
            // and node C, the result is B's local rotation times C's.
            while (iterator != ancestor)
            {
                result = iterator.LocalRotation*result;
                iterator = iterator.Parent;
            }
            return result;
        }

        private void ApplyBodies(SimulationNode node, Matrix3 rotDelta)
        {
            Matrix3 localRot;
            if (node.Parent != null)
            {
                // rotDelta enters as the world rotation of the parent joint's bone; multiplying by
                // the rotations of the unconstrained bones in between gives the world rotation of
                // this bone's parent.
                var sourceToChildRot = GetRelativeRotation(node.Parent.FirstLimit, node.FirstLimit.Parent);
                rotDelta *= sourceToChildRot;
                // Removing the parent's rotation from the body-driven bone rotation leaves the
                // bone's local rotation, which kinematic nodes write to both trees; unconstrained
                // bones in between keep their own.
                localRot = rotDelta.Transposed()*node.Body.Orientation*node.Damping;
                if (node.IsKinematic)
                {
                    node.SecondLimit.LocalRotation = localRot;
                    node.FirstLimit.LocalRotation = node.SecondLimit.LocalRotation;
                }
                rotDelta *= localRot;
            }
            else
            {
                // Only the parentless joint takes a position: the bone point recovered from the
                // body pose through Offset.
                var position =
                    node.Body.Position +
                    node.Body.Orientation*node.Offset;

                node.SecondLimit.LocalPosition = position;
                node.FirstLimit.LocalPosition = node.SecondLimit.LocalPosition;

                localRot = rotDelta.Transposed()*node.Body.Orientation*node.Damping;

                if (node.IsKinematic)
                {
                    node.SecondLimit.LocalRotation = localRot;
                    node.FirstLimit.LocalRotation = node.SecondLimit.LocalRotation;
                }
                rotDelta *= localRot;
            }

            for (var i = 0; i < node.Children.Count; ++i)
                ApplyBodies(node.Children[i], rotDelta);
        }

        private void ComputeWorldPoses(BoneNode node)
        {
            for (var i = 0; i < node.Children.Count; ++i)
            {
                var child = node.Children[i];
                if (child != null)
                {
                    Matrix3.Multiply(ref node.WorldRotation, ref child.LocalRotation, ref child.WorldRotation);
                    Matrix3.Transpose(ref child.WorldRotation, ref child.InverseWorldRotation);
                    Matrix3.TransformVector(ref node.WorldRotation, ref child.LocalPosition, out child.WorldPosition);
                    Vector3D.Add(ref node.WorldPosition, ref child.WorldPosition, out child.WorldPosition);
                    ComputeWorldPoses(child);
                }
            }
        }

        #endregion
    }
}
