/*
 * Mirrors a Unity Transform hierarchy as a tree of nodes that hold local, world and delta poses in
 * double precision, each node with two Interpolator tracks. Build creates the nodes depth-first
 * and then runs UpdateWorldPose once from the root. The static recursive helpers feed LocalTrack
 * from local poses and compose delta poses downward into WorldTrack. Other helpers move the
 * subtree's transforms under another parent and back to the parents saved at construction.
 */
using System.Collections.Generic;
using Geometry;
using UnityEngine;

namespace Skiing
{
    public class BoneNode
    {
        #region Constructors

        /// <summary>
        /// World values start as copies of the local pose; for every non-root node, UpdateWorldPose
        /// (run by Build at the root) overwrites them. SetPosition and SetRotation fill both track
        /// slots, so sampling before any push returns this pose.
        /// </summary>
        public BoneNode(Transform xform)
        {
            Transform = xform;
            m_parentXform = xform.parent;
            WorldPosition = new Vector3D(Transform.localPosition);
            WorldRotation = new Matrix3(Transform.localRotation);
            InverseWorldRotation = WorldRotation.Transposed();

            LocalPosition = new Vector3D(xform.localPosition);
            LocalRotation = new Matrix3(xform.localRotation);

            LocalTrack.SetPosition(LocalPosition);
            LocalTrack.SetRotation(LocalRotation.ToQuaternion());

            WorldTrack.SetPosition(WorldPosition);
            WorldTrack.SetRotation(WorldRotation.ToQuaternion());
        }

        #endregion

        #region Fields

        /// <summary>
        ///     pivot in parent's coordinate frame
        /// </summary>
        public Vector3D LocalPosition;

        public Matrix3 LocalRotation;

        public BoneNode Parent;

        public Vector3D WorldPosition;

        public Vector3D DeltaPosition;

        public Matrix3 WorldRotation;

        public Transform Transform;

        /// <summary>
        /// Parent at construction time, kept so RestoreParent can undo Reparent.
        /// </summary>
        private Transform m_parentXform;

        public List<BoneNode> Children = new List<BoneNode>();

        public Interpolator LocalTrack = new Interpolator(true);

        public Matrix3 DeltaRotation = new Matrix3();

        public Interpolator WorldTrack = new Interpolator(true);

        public Matrix3 InverseWorldRotation = new Matrix3();

        #endregion

        #region Methods

        public static BoneNode Build(Transform xform, BoneNode parent)
        {
            var node = new BoneNode(xform);
            node.Parent = parent;
            for (var i = 0; i < xform.childCount; ++i)
            {
                var childNode = Build(xform.GetChild(i), node);
                node.Children.Add(childNode);
            }
            // Only the outermost call has a null parent, so world poses are computed once, after
            // all children are attached.
            if (parent == null) UpdateWorldPose(node);

            return node;
        }

        public static void Release(BoneNode node)
        {
            for (var i = 0; i < node.Children.Count; ++i) Release(node.Children[i]);
            node.Children.Clear();
            node.Parent = null;
            node.Transform = null;
        }

        /// <summary>
        /// Searches direct children only and returns the first name match, or null.
        /// </summary>
        public BoneNode FindChild(string name)
        {
            foreach (var node in Children)
                if (node.Transform.name == name) return node;
            return null;
        }

        public static void Reparent(BoneNode node, Transform iParent)
        {
            // Every transform in the subtree is placed directly under iParent, which flattens the
            // hierarchy.
            if (node.Transform != iParent) node.Transform.parent = iParent;
            for (var i = 0; i < node.Children.Count; ++i)
            {
                var result = node.Children[i];
                if (result != null) Reparent(result, iParent);
            }
        }

        public static void RestoreParent(BoneNode node)
        {
            node.Transform.parent = node.m_parentXform;
            for (var i = 0; i < node.Children.Count; ++i)
            {
                var result = node.Children[i];
                if (result != null) RestoreParent(result);
            }
        }

        public static void ApplyLocalPose(BoneNode node)
        {
            var rotation = node.LocalRotation.ToQuaternion();
            // Pushes the current local pose as the new end sample, so LocalTrack blends from the
            // previous pose to this one.
            node.LocalTrack.SwapAndWrite(ref node.LocalPosition, ref rotation);
            for (var i = 0; i < node.Children.Count; ++i)
            {
                var result = node.Children[i];
                if (result != null) ApplyLocalPose(result);
            }
        }

        public static void SetLocalPose(BoneNode node)
        {
            // Overwrites both slots, so the track jumps to this pose with no blend and is marked
            // dirty.
            node.LocalTrack.SetPose(node.LocalPosition, node.LocalRotation.ToQuaternion());
            for (var i = 0; i < node.Children.Count; ++i)
            {
                var result = node.Children[i];
                if (result != null) SetLocalPose(result);
            }
        }

        public static void UpdateWorldPose(BoneNode node)
        {
            var rotSrc = node.WorldRotation;
            var posSrc = node.WorldPosition;
            for (var i = 0; i < node.Children.Count; ++i)
            {
                var child = node.Children[i];
                if (child != null)
                {
                    // An identity-rotation parent at (0, 1, 0) places a child with local position
                    // (0, 0.5, 0) at (0, 1.5, 0).
                    child.WorldRotation = rotSrc*child.LocalRotation;
                    Matrix3.Transpose(ref child.WorldRotation, ref child.InverseWorldRotation);
                    child.WorldPosition = rotSrc*child.LocalPosition + posSrc;
                    UpdateWorldPose(child);
                }
            }
        }

        public static void PropagateDeltas(BoneNode node, bool useTwistingJointsOfChild)
        {
            for (var i = 0; i < node.Children.Count; ++i)
            {
                var child = node.Children[i];
                if (child != null)
                {
                    // Same composition as UpdateWorldPose on the delta fields; the caller seeds
                    // the starting node's delta pose and WorldTrack, which this never writes.
                    Matrix3.Multiply(ref node.DeltaRotation, ref child.LocalRotation, ref child.DeltaRotation);
                    Matrix3.TransformVector(ref node.DeltaRotation, ref child.LocalPosition, out child.DeltaPosition);
                    Vector3D.Add(ref child.DeltaPosition, ref node.DeltaPosition, out child.DeltaPosition);
                    var rotation = child.DeltaRotation.ToQuaternion();
                    // true snaps both track slots to the delta pose; false pushes it as a new end
                    // sample to blend from the previous one.
                    if (useTwistingJointsOfChild)
                        child.WorldTrack.SetPose(child.DeltaPosition, rotation);
                    else
                        child.WorldTrack.PushPose(child.DeltaPosition, rotation);
                    PropagateDeltas(child, useTwistingJointsOfChild);
                }
            }
        }

        #endregion
    }
}
