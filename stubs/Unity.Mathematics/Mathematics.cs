// Stand-in for Unity.Mathematics (Unity package): the float vector/matrix types and math functions the jobs use.
#pragma warning disable CS8981 // the package's type names are lower case
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2
    {
        public float x;
        public float y;

        public float2(float x, float y) { this.x = x; this.y = y; }

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a) => new float2(-a.x, -a.y);
        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);

        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
    }

    [Serializable]
    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static readonly float3 zero;

        public float2 xy => new float2(x, y);

        /// <summary>
        /// Only these operators exist: float3 has no subtraction or division here, though
        /// Unity.Mathematics defines them.
        /// </summary>
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);

        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
    }

    [Serializable]
    public struct float4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public float3 xyz => new float3(x, y, z);

    }

    // Column-major: c0..c3 are the columns.
    [Serializable]
    public struct float4x4
    {
        public float4 c0;
        public float4 c1;
        public float4 c2;
        public float4 c3;

        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }

        public static implicit operator float4x4(Matrix4x4 m) => new float4x4(
            new float4(m.m00, m.m10, m.m20, m.m30), new float4(m.m01, m.m11, m.m21, m.m31),
            new float4(m.m02, m.m12, m.m22, m.m32), new float4(m.m03, m.m13, m.m23, m.m33));
    }

    public static class math
    {
        /// <summary>
        /// Apart from mul, only scalar overloads exist here; the package's math also takes vector
        /// arguments, as in abs(float3).
        /// </summary>
        public static void sincos(float x, out float s, out float c) { s = (float)Math.Sin(x); c = (float)Math.Cos(x); }
        public static float abs(float x) => Math.Abs(x);
        public static float floor(float x) => (float)Math.Floor(x);
        public static float radians(float x) => x * 0.0174532925f;
        public static int max(int x, int y) => x > y ? x : y;
        public static float max(float x, float y) => x > y ? x : y;
        public static float clamp(float x, float a, float b) => Math.Max(a, Math.Min(b, x));
        public static float saturate(float x) => clamp(x, 0f, 1f);
        public static float lerp(float x, float y, float s) => x + s * (y - x);

        // Smallest power of two >= x.
        public static int ceilpow2(int x)
        {
            x -= 1;
            x |= x >> 1; x |= x >> 2; x |= x >> 4; x |= x >> 8; x |= x >> 16;
            return x + 1;
        }

        public static float4 mul(float4x4 a, float4 b) => new float4(
            a.c0.x * b.x + a.c1.x * b.y + a.c2.x * b.z + a.c3.x * b.w,
            a.c0.y * b.x + a.c1.y * b.y + a.c2.y * b.z + a.c3.y * b.w,
            a.c0.z * b.x + a.c1.z * b.y + a.c2.z * b.z + a.c3.z * b.w,
            a.c0.w * b.x + a.c1.w * b.y + a.c2.w * b.z + a.c3.w * b.w);
    }
}

namespace Unity.Mathematics.Geometry { internal static class NamespaceAnchor { } }
