/*
 * Static conversions between the Geometry vector and quaternion types, Unity's Vector3, and the
 * internal PhysVector, dS and PhysTransform types.
 */
using Geometry;
using SpatialGrid;
using UnityEngine;

namespace Physics
{
    public class PhysicsConverter
    {
        public PhysicsConverter()
        {
        }

        /// <summary>
        /// Copies PhysTransform.aCH and overwrites aCC, aCE and aCG with the vector's components in
        /// X, Y, Z order.
        /// </summary>
        public static PhysTransform ToPose(PhysVector vector)
        {
            PhysTransform result = PhysTransform.aCH;
            result.aCC = vector.aCZ;
            result.aCE = vector.aCz;
            result.aCG = vector.acA;
            return result;
        }

        public static PhysVector ToInternalVector(Vector3D vector)
        {
            return new PhysVector(vector.X, vector.Y, vector.Z);
        }

        public static Vector3D FromInternalVector(PhysVector vector)
        {
            // The internal fields aCZ, aCz and acA map to X, Y and Z, the same order ToPose uses.
            return new Vector3D(vector.aCZ, vector.aCz, vector.acA);
        }

        public static dS ToInternalRotation(DoubleQuaternion rotation)
        {
            return new dS(rotation.X, rotation.Y, rotation.Z, rotation.W);
        }

        public static DoubleQuaternion FromInternalRotation(dS rotation)
        {
            // Reads aCv, aCW, aCw and aCX as X, Y, Z and W, the order ToInternalRotation passes to
            // the dS constructor.
            return new DoubleQuaternion(rotation.aCv, rotation.aCW, rotation.aCw, rotation.aCX);
        }

        public static PhysVector FromUnityVector(Vector3 vector)
        {
            return new PhysVector(vector.x, vector.y, vector.z);
        }

        public static DoubleQuaternion PoseToRotation(PhysTransform pose)
        {
            dS rotation = dS.A(pose);
            return new DoubleQuaternion(rotation.aCv, rotation.aCW, rotation.aCw, rotation.aCX);
        }

        /// <summary>
        /// Builds the dS exactly as ToInternalRotation does, then converts it with PhysTransform.A.
        /// </summary>
        public static PhysTransform RotationToPose(DoubleQuaternion rotation)
        {
            dS internalRotation = new dS(rotation.X, rotation.Y, rotation.Z, rotation.W);
            return PhysTransform.A(internalRotation);
        }
    }
}
