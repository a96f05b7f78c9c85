// A plain stand-in for Unity's engine, written for this project: the value types and maths that
// src/ calls.
namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 down => new Vector3(0, -1, 0);
        /// <summary>
        /// Any index other than 0 or 1 gives z here, whereas Unity throws for an index outside 0 to
        /// 2.
        /// </summary>
        public float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        /// <summary>Vectors closer than 1e-5 count as equal, so no hash finer than one bucket.</summary>
        public static bool operator ==(Vector3 a, Vector3 b) => Length(a - b) < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => 0;

        public static Vector3 Normalize(Vector3 v) => Length(v) > 1e-5f ? v * (1 / Length(v)) : zero;
        static float Length(Vector3 v) => (float)System.Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) => (this.origin, this.direction) = (origin, Vector3.Normalize(direction));
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * System.Math.Clamp(t, 0, 1);
    }

    /// <summary>Setting seed restarts the draw, so that a test can fix it.</summary>
    public static class Random
    {
        /// <summary>
        /// Draws come from System.Random, so a seed gives a different sequence than the same seed
        /// does in Unity.
        /// </summary>
        static int _seed = System.Environment.TickCount;
        static System.Random _draw = new System.Random(_seed);

        public static int seed
        {
            get => _seed;
            set => _draw = new System.Random(_seed = value);
        }

        /// <summary>The upper bound is excluded.</summary>
        public static int Range(int min, int max) => _draw.Next(min, max);
    }
}
