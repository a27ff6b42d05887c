/*
 * Keeps one persistent per-pixel opacity mask per cloud sprite. The whole set is rebuilt only when
 * the renderer list or its sprites differ in count, order or identity. GetFlattenedData then joins
 * those masks, in list order, into job-ready arrays whose offsets were assigned during the
 * rebuild.
 */
using Unity.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

public class CloudMaskCacheManager : MonoBehaviour
{
    private List<CachedCloudMask> cachedClouds = new List<CachedCloudMask>();
    private List<Sprite> cachedSprites = new List<Sprite>();

    public void UpdateCache(List<SpriteRenderer> currentClouds)
    {
        // Only recreate if something changed
        bool needsUpdate = currentClouds.Count != cachedClouds.Count;
        if (!needsUpdate)
        {
            for (int i = 0; i < currentClouds.Count; i++)
            {
                // The comparison is by index, so the same clouds in a new order also trigger a
                // rebuild.
                if (cachedClouds[i].renderer != currentClouds[i] ||
                    cachedSprites[i] != currentClouds[i].sprite)
                {
                    needsUpdate = true;
                    break;
                }
            }
        }

        if (!needsUpdate)
            return; // Skip expensive recreation

        // Recreate cache
        ClearCache();
        // This is a running pixel total: each cloud's offset is the sum of w*h of the clouds
        // before it. For example, 64x32 then 16x16 gives offsets 0 and 2048, matching the order in
        // which GetFlattenedData copies masks.
        int maskOffset = 0;

        foreach (var cloudRenderer in currentClouds)
        {
            var sprite = cloudRenderer.sprite;
            cachedSprites.Add(sprite);
            var texture = sprite.texture;
            var rect = sprite.textureRect;

            int w = (int)rect.width;
            int h = (int)rect.height;

            // Load pixel data
            Color[] pixels = texture.GetPixels(
             (int)rect.x, (int)rect.y,
             w, h
            );


            // A pixel counts as covered when its alpha exceeds 0.1. GetPixels lays out rows left
            // to right, bottom to top, so index i is y*w+x within the sprite rect.
            var mask = new NativeArray<bool>(w * h, Allocator.Persistent);
            for (int i = 0; i < pixels.Length; i++)
                mask[i] = pixels[i].a > 0.1f;

            // Position and z rotation are a snapshot taken at rebuild time. Later movement of the
            // cloud is not reflected until another rebuild happens.
            Vector3 pos = cloudRenderer.transform.position;
            float rotationDeg = cloudRenderer.transform.eulerAngles.z;

            cachedClouds.Add(new CachedCloudMask
            {
                renderer = cloudRenderer,
                mask = mask,
                info = new CloudMaskInfo
                {
                    position = new float2(pos.x, pos.y),
                    pivot = sprite.pivot,
                    rotationDeg = rotationDeg,
                    pixelsPerUnit = sprite.pixelsPerUnit,
                    width = w,
                    height = h,
                    maskOffset = maskOffset
                }
            });

            maskOffset += w * h;
        }
    }

    public void ClearCache()
    {
        // Each mask is a Persistent allocation, so it is disposed here before the lists drop their
        // references.
        foreach (var cloud in cachedClouds)
        {
            if (cloud.mask.IsCreated)
                cloud.mask.Dispose();
        }
        cachedClouds.Clear();
        cachedSprites.Clear();
    }

    public void GetFlattenedData(out NativeArray<CloudMaskInfo> infos, out NativeArray<bool> mask)
    {
        List<CloudMaskInfo> infoList = new List<CloudMaskInfo>();
        List<bool> flatMask = new List<bool>();

        foreach (var cloud in cachedClouds)
        {
            infoList.Add(cloud.info);
            var arr = cloud.mask;
            int length = arr.Length;
            for (int i = 0; i < length; i++)
                flatMask.Add(arr[i]);
        }

        // Both arrays are TempJob allocations owned by the caller, who must dispose them. With no
        // cached clouds, both arrays are empty.
        infos = new NativeArray<CloudMaskInfo>(infoList.ToArray(), Allocator.TempJob);
        mask = new NativeArray<bool>(flatMask.ToArray(), Allocator.TempJob);
    }

    void OnDestroy()
    {
        ClearCache();
    }
}
