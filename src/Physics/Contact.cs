/*
 * Mutable value type holding one contact's interval, point, normal, body and connector.
 */
using Geometry;

namespace Physics
{
    public struct Contact
    {
        public double Interval;

        public KeyedSample Connector;

        public Vector3D Normal;

        public Collider2 Body;

        public Vector3D Point;
        public Contact(double interval, Vector3D point, Vector3D normal, Collider2 body, KeyedSample connector)
        {
            this.Interval = interval;
            this.Point = point;
            this.Normal = normal;
            this.Body = body;
            this.Connector = connector;
        }

        /// <summary>
        /// Only Interval, Point and Normal are printed; Body and Connector are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Concat(new object[]
            {
                "Interval: ",
                this.Interval,
                " Point: ",
                this.Point,
                " Normal: ",
                this.Normal
            });
        }
    }
}
