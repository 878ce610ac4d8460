// Stand-in for Unity's engine, which can't run here: vectors, rotations, colours and random numbers.
namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward => new Vector3(0, 0, 1);

        public float magnitude => Mathf.Sqrt(x * x + y * y + z * z);

        /// <summary>
        /// Any index other than 0 or 1 gives z here, whereas Unity's Vector3 throws for an index
        /// outside 0 to 2.
        /// </summary>
        public float this[int index] => index == 0 ? x : index == 1 ? y : z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Turns about z first, then x, then y, as Unity does
        public static Quaternion Euler(float x, float y, float z) => turn(0, 1, 0, y) * turn(1, 0, 0, x) * turn(0, 0, 1, z);

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        private static Quaternion turn(float x, float y, float z, float degrees)
        {
            float sin = Mathf.Sin(degrees * Mathf.Deg2Rad / 2);
            return new Quaternion(x * sin, y * sin, z * sin, Mathf.Cos(degrees * Mathf.Deg2Rad / 2));
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        // Angles in 0 to 360, in the order Euler takes them
        public Vector3 eulerAngles => new Vector3(
            degrees(System.Math.Asin(System.Math.Clamp(2 * (w * x - y * z), -1, 1))),
            degrees(System.Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y))),
            degrees(System.Math.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z))));

        private static float degrees(double radians) => (float)(radians / Mathf.Deg2Rad + 360) % 360;

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        // v + 2w (u x v) + 2u x (u x v), u being the vector part
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = cross(u, v) * 2;
            return v + t * q.w + cross(u, t);
        }

        private static Vector3 cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)System.Math.PI / 180;

        public static float Cos(float f) => (float)System.Math.Cos(f);

        public static float Sin(float f) => (float)System.Math.Sin(f);

        public static float Sqrt(float f) => (float)System.Math.Sqrt(f);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        // max is left out
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color white => new Color { r = 1, g = 1, b = 1, a = 1 };

        public static Color black => new Color { a = 1 };
    }
}
