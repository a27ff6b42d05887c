/*
 * Burst-compiled parallel job that adds each index's wind vector to the position at the same
 * index; both arrays must cover the job's index range.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using Unity.Burst;
using Unity.Mathematics;

[BurstCompile]
public struct MoveCloudsJob : IJobParallelFor
{
    public NativeArray<float3> positions; 
    [Unity.Collections.ReadOnly] public NativeArray<float3> windDirections;

    public void Execute(int index)
    {
        positions[index] += windDirections[index];
    }
}
