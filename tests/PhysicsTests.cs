using System;
using Geometry;
using Xunit;

public class PhysicsTests
{
    static void Near(double expected, double actual) { Assert.Equal(expected, actual, 9); }

    [Fact]
    public void RotationsOfVectorsMatricesAndQuaternionsAgree()
    {
        Vector3D turned = Vector3D.UnitX.RotateAround(Vector3D.UnitY, Math.PI / 2);
        Near(0, turned.X); Near(-1, turned.Z);

        Matrix3 m = Matrix3.RotationAroundAxis(Vector3D.UnitY, Math.PI / 2);
        Vector3D byRow = Vector3D.Transform(Vector3D.UnitX, m);
        Near(-1, byRow.Z);
        Near(1, m.Determinant());

        DoubleQuaternion q = DoubleQuaternion.FromRotationMatrix(m);
        Vector3D byQuaternion = q * Vector3D.UnitX;
        Near(byRow.X, byQuaternion.X); Near(byRow.Z, byQuaternion.Z);
        DoubleQuaternion half = DoubleQuaternion.Slerp(new DoubleQuaternion(0, 0, 0, 1), q, 0.5);
        Near(Math.PI / 4, 2 * DoubleQuaternion.AngleBetween(new DoubleQuaternion(0, 0, 0, 1), half));

        Skiing.Matrix3 s = Skiing.Matrix3.FromAxisAngle(new Vector3D(0, 0.6, 0.8), 0.7);
        Vector3D axis; double angle;
        s.ToAxisAngle(out axis, out angle);
        Near(0.7, angle); Near(0.6, axis.Y); Near(0.8, axis.Z);
        Near(1, s.Determinant());

        Vector2d v = new Vector2d(3, 4);
        Near(5, v.NormalizeInPlace());
        Near(0.8, Vector2d.Dot(v, Vector2d.Up));
    }
}
