/*
 * Groups a sprite renderer with its cloud mask info and a native boolean mask.
 */
using Unity.Collections;
using UnityEngine;

public class CachedCloudMask
{
    public SpriteRenderer renderer;
    public CloudMaskInfo info;
    public NativeArray<bool> mask;
}
