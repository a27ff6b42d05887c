/*
 * Burst-compiled parallel job that decides, for each integer world position, whether an opaque
 * pixel of any cloud covers it. Each Execute looks up the position's grid cell in a shared spatial
 * multimap of cloud indices. It maps the point into each candidate cloud's texture space and tests
 * one bit of a packed mask buffer that all clouds share. The first set bit writes true.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[BurstCompile]
public struct CloudCheckJob : IJobParallelFor
{
    // --- INPUTS ---
    [ReadOnly] public NativeArray<Vector2Int> positionsToCheck;
    [WriteOnly] public NativeArray<bool> isUnderCloud;
    [ReadOnly] public NativeArray<CloudDataJob> clouds;
    [ReadOnly] public NativeArray<byte> bitmaskBuffer;
    [ReadOnly] public NativeParallelMultiHashMap<Vector2Int, int>.ReadOnly spatialMap;
    public float gridSize;

    // --- MAIN EXECUTION ---
    public void Execute(int index)
    {
        Vector2Int checkPos = positionsToCheck[index];
        float2 worldPos = new float2((float)checkPos.x, (float)checkPos.y);

        Vector2Int gridCell = WorldToGridCell(worldPos, gridSize);
        if (!spatialMap.TryGetFirstValue(gridCell, out int cloudIndex, out NativeParallelMultiHashMapIterator<Vector2Int> iterator))
        {
            isUnderCloud[index] = false;
            return;
        }

        do
        {
            // The unsigned casts turn negative values into huge ones, so one comparison rejects
            // both ends. Inside a do-while, continue jumps to TryGetNextValue, which moves on to
            // the next candidate cloud.
            if ((uint)cloudIndex >= (uint)clouds.Length) continue;
            CloudDataJob cloud = clouds[cloudIndex];

            float3 local = math.mul(cloud.worldToLocal, new float4(worldPos.x, worldPos.y, 0, 1)).xyz;
            float2 pivotAdjusted = local.xy * cloud.pixelsPerUnit + cloud.pivot;

            int px = (int)math.floor(pivotAdjusted.x);
            int py = (int)math.floor(pivotAdjusted.y);
            if ((uint)px >= (uint)cloud.textureWidth || (uint)py >= (uint)cloud.textureHeight) continue;

            int rectIndex = py * cloud.textureWidth + px;
            // Masks are packed eight pixels per byte, row-major, starting at each cloud's
            // maskStart. For example, rectIndex 19 reads byte maskStart + 2, bit 3.
            int byteIndex = cloud.maskStart + (rectIndex >> 3);
            if ((uint)byteIndex >= (uint)bitmaskBuffer.Length) continue;

            int bit = rectIndex & 7;
            if ((bitmaskBuffer[byteIndex] & (1 << bit)) != 0)
            {
                isUnderCloud[index] = true;
                return;
            }
        }
        while (spatialMap.TryGetNextValue(out cloudIndex, ref iterator));

        isUnderCloud[index] = false;
    }

    private static Vector2Int WorldToGridCell(float2 pos, float grid)
    {
        // The nudge puts points just below a cell boundary into the upper cell: 9.995 with grid 10
        // floors 1.0005 to cell 1, not 0.
        const float epsilon = 0.01f;
        return new Vector2Int(
            (int)math.floor((pos.x + epsilon) / grid),
            (int)math.floor((pos.y + epsilon) / grid)
        );
    }
}
