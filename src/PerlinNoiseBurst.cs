using Unity.Mathematics;
using System.Runtime.CompilerServices;

/// <summary>
/// Burst-safe 2D gradient (Perlin) noise: static, no managed state, so the jobs in
/// WindSystemJobSafe can call it. Returns about 0..1 like Mathf.PerlinNoise, which the
/// main-thread WindSystem uses for the same maths.
/// </summary>
public static class PerlinNoiseBurst
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float Perlin(float2 p)
    {
        float fx = math.floor(p.x);
        float fy = math.floor(p.y);
        int x0 = (int)fx;
        int y0 = (int)fy;
        float dx = p.x - fx;
        float dy = p.y - fy;

        float n00 = Grad(Hash(x0, y0), dx, dy);
        float n10 = Grad(Hash(x0 + 1, y0), dx - 1f, dy);
        float n01 = Grad(Hash(x0, y0 + 1), dx, dy - 1f);
        float n11 = Grad(Hash(x0 + 1, y0 + 1), dx - 1f, dy - 1f);

        float u = Fade(dx);
        float v = Fade(dy);
        float nx0 = n00 + (n10 - n00) * u;
        float nx1 = n01 + (n11 - n01) * u;
        float n = nx0 + (nx1 - nx0) * v;

        // n lies in -1..1; move it to 0..1.
        return n * 0.5f + 0.5f;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

    // Integer hash of the lattice corner, picks its gradient.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static uint Hash(int x, int y)
    {
        uint h = (uint)x * 0x8da6b343u ^ (uint)y * 0xd8163841u;
        h ^= h >> 13;
        h *= 0x85ebca6bu;
        h ^= h >> 16;
        return h;
    }

    // One of eight gradients: the four axes and the four diagonals; with these |n| stays <= 1.
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float Grad(uint h, float x, float y)
    {
        switch (h & 7u)
        {
            case 0: return x;
            case 1: return -x;
            case 2: return y;
            case 3: return -y;
            case 4: return x + y;
            case 5: return x - y;
            case 6: return -x + y;
            default: return -x - y;
        }
    }
}
