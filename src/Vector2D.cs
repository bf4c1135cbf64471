/*
 * Mutable two-component double vector with componentwise addition and subtraction, and scaling by
 * a scalar; because it is a struct, each operator returns a new value and leaves its operands
 * unchanged.
 */
namespace InterpolationTest
{
    public struct Vector2D
    {
        public double X;
        public double Y;

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static Vector2D operator +(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2D operator -(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Only vector times scalar is defined, so scalar times vector does not compile.
        /// </summary>
        public static Vector2D operator *(Vector2D v, double s)
        {
            return new Vector2D(v.X * s, v.Y * s);
        }
    }
}
