// Stand-in for the Unity engine, not the engine: the value types, Mathf and Random that the game's
// scripts use, written from what they call.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : default;

        public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            var delta = target - current;
            float distance = delta.magnitude;
            return distance <= maxDistanceDelta || distance == 0f ? target : current + delta * (maxDistanceDelta / distance);
        }

        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            // In this stub each axis is damped and stopped at its target on its own, while Unity's
            // Vector3.SmoothDamp tests overshoot on the whole vector with a dot product, so their
            // paths can differ.
            return new Vector3(
                Damp(current.x, target.x, ref currentVelocity.x, smoothTime),
                Damp(current.y, target.y, ref currentVelocity.y, smoothTime),
                Damp(current.z, target.z, ref currentVelocity.z, smoothTime));
        }

        /// <summary>A critically damped spring, stepped by an approximation of its exponential decay.</summary>
        private static float Damp(float current, float target, ref float velocity, float smoothTime)
        {
            float omega = 2f / Mathf.Max(0.0001f, smoothTime), x = omega * Time.deltaTime;
            float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = current - target, temp = (velocity + omega * change) * Time.deltaTime;
            velocity = (velocity - omega * temp) * decay;
            float result = target + (change + temp) * decay;
            // Passing the target stops on it.
            if (target - current > 0f == result > target)
            {
                velocity = 0f;
                return target;
            }
            return result;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
    }

    public record struct Vector2Int(int x, int y);

    public record struct Vector3Int(int x, int y, int z);

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1f };
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 extents => size * 0.5f;
    }

    public struct BoundsInt
    {
        public Vector3Int position, size;

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
        {
            position = new Vector3Int(xMin, yMin, zMin);
            size = new Vector3Int(sizeX, sizeY, sizeZ);
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);

        /// <summary>Value noise: hashed lattice values in 0..1, blended with a smooth fade.</summary>
        public static float PerlinNoise(float x, float y)
        {
            // This stub blends hashed lattice values, so its output differs from Unity's gradient
            // Perlin noise at the same coordinates.
            int x0 = FloorToInt(x), y0 = FloorToInt(y);
            float fx = Fade(x - x0), fy = Fade(y - y0);
            return Lerp(Lerp(Lattice(x0, y0), Lattice(x0 + 1, y0), fx), Lerp(Lattice(x0, y0 + 1), Lattice(x0 + 1, y0 + 1), fx), fy);
        }

        private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        private static float Lattice(int x, int y)
        {
            unchecked
            {
                uint h = (uint)(x * 374761393 + y * 668265263);
                h = (h ^ (h >> 13)) * 1274126177u;
                return (h ^ (h >> 16)) / (float)uint.MaxValue;
            }
        }
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed) => _random = new System.Random(seed);

        /// <summary>Both ends can come out.</summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)(_random.Next() / (double)(int.MaxValue - 1)) * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive < maxExclusive ? _random.Next(minInclusive, maxExclusive) : minInclusive;

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = _random.NextDouble() * 2.0 * Math.PI, radius = Math.Sqrt(_random.NextDouble());
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }
    }
}
