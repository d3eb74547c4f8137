/*
 * Plain data holder for a joint: stiffness, two anchor points, a collider and a body reference,
 * all set together by the constructor.
 */
using Geometry;

namespace Physics {
	public struct JointState {
		public double Stiffness;
		public KeyedSample BodyRef;
		public Vector3D AnchorB;
		public Collider2 Collider;
		public Vector3D AnchorA;

		public JointState(double stiffness, Vector3D anchorA, Vector3D anchorB, Collider2 collider, KeyedSample bodyRef) {
			this.Stiffness = stiffness;
			this.AnchorA = anchorA;
			this.AnchorB = anchorB;
			this.Collider = collider;
			this.BodyRef = bodyRef;
		}
	}}
