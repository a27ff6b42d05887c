using Unity.Mathematics;
using UnityEngine;


/// <summary>
/// rotationDeg is in degrees; Unity.Mathematics trig functions take radians, so it must be
/// converted first.
/// </summary>
public struct CloudMaskInfo
{
    public float2 position;       // Position of the cloud (world space)
    public float2 pivot;          // Pivot of the cloud sprite
    public float rotationDeg;     // Rotation in degrees
    public float pixelsPerUnit;   // Scale factor
    public int width;             // Texture width
    public int height;            // Texture height
    public int maskOffset;   // Start index in the temp mask data for this cloud
}
