using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;


/// <summary>
/// Holds only unmanaged fields, so it can be copied into native containers; maskStart must index
/// inside the shared mask array.
/// </summary>
public struct CloudDataJob
{
    public float4x4 worldToLocal;        // World to local transformation matrix
    public int textureWidth;             // Width of the cloud texture
    public int textureHeight;            // Height of the cloud texture
    public float pixelsPerUnit;          // Scale factor between world units and pixels
    public float2 pivot;                 // Sprite pivot position
    public int maskStart;                // Start of the mask data in the NativeArray
}
