/*
 * Plain data holders for a simulation graph. ConstraintEdge pairs two nodes with two joints and
 * edge quantities, while SimulationNode holds a body, per-node vectors and matrices, flags and
 * parent and child links; neither class has logic beyond initialising fields.
 */
using System.Collections.Generic;
using Geometry;

namespace Skiing
{
	public class ConstraintEdge
	{
		public JointConstraint FirstJoint;

		public Geometry.Vector3D EdgeAnchor;
		public Matrix3 EdgeSkew;
		public SimulationNode NodeA;
		public Matrix3 EdgeMatrix;
		public Geometry.Vector3D EdgeForce;
		public SimulationNode NodeB;
		public Geometry.Vector3D EdgeTorque;
		public JointConstraint SecondJoint;
		public bool IsActive;
	}

	public class SimulationNode {
		public bool IsSleeping;
		public RigidBody Body;
		/// <summary>
		/// Each node gets its own list, so Children is never null on a new node.
		/// </summary>
		public List<SimulationNode> Children = new List<SimulationNode>();

		public Matrix3 Inertia;

		public BoneNode SecondLimit;

		public BoneNode FirstLimit;

		public Geometry.Vector3D Velocity;

		public bool IsMarked;

		public Geometry.Vector3D Position;

		public bool IsAwake;

		public Matrix3 Mass;

		public Geometry.Vector3D Force;

		public Matrix3 Gravity;

		public bool IsKinematic;

		public bool IsStatic;

		public BoneNode MinLimit;

		public BoneNode MaxLimit;

		public Geometry.Vector3D Torque;

		public Matrix3 Drag;

		public SimulationNode Parent;

		public ConstraintEdge Edge;

		public Matrix3 Damping;

		public Geometry.Vector3D Offset;

		public BoneNode Bound;

		/// <summary>
		/// Setting IsMarked to false matches its default value.
		/// </summary>
		public SimulationNode() {
			this.IsMarked = false;
		}
	}
}
