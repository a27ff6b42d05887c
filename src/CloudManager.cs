/*
 * Moves a pool of cloud sprites across the map and fades farm-tile renderers that fall under
 * opaque cloud pixels. Clouds are spawned on an L-shaped edge, or inactive ones are reused.
 * Movement alternates across LateUpdate ticks: one tick schedules a job from sampled wind, and the
 * next completes it and writes the positions back. Clouds are deactivated when they pass the death
 * bounds. For occlusion, each cloud gets a packed alpha bitmask and is hashed into 8-unit grid
 * cells. A parallel job then flags every tile position under a cloud, and tiles whose flag changes
 * start a colour-fade coroutine. The cloud lists are parallel by index, and every native container
 * is released through DisposeNativeArrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Mathematics.Geometry;
using UnityEngine;
using UnityEngine.Animations;

public class CloudManager : MonoBehaviour
{
    /// <summary>
    /// cloudTransforms, cloudObjects and cloudRends are read by shared index, so entry i of each
    /// must belong to the same cloud; new clouds are appended to all three together.
    /// </summary>
    public List<Transform> cloudTransforms = new List<Transform>();
    public List<GameObject> cloudObjects = new List<GameObject>();
    
    public float windScale = 1.0f;
    public List<Sprite> cloudSprites = new List<Sprite>();
    public List<SpriteRenderer> cloudRends = new List<SpriteRenderer>();
    /// <summary>
    /// Filled by ComputeCloudMask, one entry per cloud renderer that had a sprite; its order is not
    /// tied to the index of the parallel lists.
    /// </summary>
    private readonly List<CloudData> cloudDataList = new List<CloudData>();
    /// <summary>
    /// Maps each grid cell to the clouds whose renderer bounds overlap it; kept up to date by
    /// RegisterCloudInGrid and UpdateCloudSpatialGrid. The occlusion check builds its own native
    /// hash map instead of reading this dictionary.
    /// </summary>
    private readonly Dictionary<Vector2Int, List<CloudData>> spatialGrid = new Dictionary<Vector2Int, List<CloudData>>();
    public bool disableFading;
    public bool enableDebugVisuals;
    
    [Space(20)]
    private NativeParallelMultiHashMap<Vector2Int, int> hashMap;
    /// <summary>
    /// All the packed masks of the included clouds laid end to end; each job cloud finds its own
    /// slice through maskStart.
    /// </summary>
    private NativeArray<byte> bitmask;
    /// <summary>
    /// Tile cells to test, parallel by index to results; both are rebuilt only when the rebuild
    /// condition in the occlusion check fires.
    /// </summary>
    private NativeArray<Vector2Int> positions;
    private NativeArray<bool> results;
    public float currentTime;
    [ReadOnly, SerializeField] private int cloudCurrentCount = 0;

    private static readonly Color fullColor = Color.white;
    /// <summary>
    /// Fade targets are compared against this exact value to choose the opposite start colour, so
    /// tiles only ever fade between these two colours.
    /// </summary>
    private static readonly Color darkenedColor = new Color(0.588f, 0.588f, 0.588f);

    private float spriteTimer = 0;
    private const float spriteCheckInterval = 0.5f;
    /// <summary>
    /// Makes the full-colour reset run once per stretch of disabled fading; a check that runs with
    /// fading enabled sets it back to false.
    /// </summary>
    private bool _fadesClearedOnce = false;
    /// <summary>
    /// Every fader with a coroutine is in both collections, the list and the per-tile map; a
    /// finishing coroutine removes itself from both.
    /// </summary>
    private readonly List<Fader> allFaders = new List<Fader>();
    private readonly Dictionary<Manager.FarmTileData, Fader> faderMap = new Dictionary<Manager.FarmTileData, Fader>();

    /// <summary>
    /// State of the fade for one farm tile; one instance is reused when its tile is retargeted,
    /// rather than a new one being made.
    /// </summary>
    public class Fader
    {
        public Vector2Int tilePos;
        public Manager.FarmTileData data;
        public bool faderRunning;
        public Color fadingTowards;
        public Color startColor;
        public float timer;
        public List<SpriteRenderer> renderers;
        public Coroutine routine;
    }

    private Manager manager;

    /// <summary>
    /// Returns true only when the field was null and a lookup was tried, even if that lookup also
    /// found nothing; false means a manager was already cached.
    /// </summary>
    private bool ManagerNullCheck()
    {
        if (manager == null)
        {
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Masks are built for the renderers that already exist before spawning. Each spawn call then
    /// either reactivates one inactive cloud or appends a new one. The count is captured first, so
    /// with 3 objects of which 2 are inactive, the calls reactivate two and then create one.
    /// </summary>
    void Start()
    {
        ManagerNullCheck();
        PrecomputeCloudMasks();
        
        for (int i = 0, n = cloudObjects.Count; i < n; i++)
        {
            TrySpawnOrRecycleCloud();
        }
    }

    private const float gridSize = 8f;
    private float spawnTimer;
    
    private bool moveJobScheduled;
    private JobHandle moveCloudsHandle;
    private NativeArray<float3> cloudPositions;
    private NativeArray<float3> windDirections;
    private int frameCount;
    /// <summary>
    /// In FixedUpdate Unity reports the fixed timestep as deltaTime, so adding deltaTime*frameCheck
    /// on every sixth step tracks elapsed fixed time. At 0.02 s each counted step adds 0.12, and
    /// 250 of them reach the 30-second spawn.
    /// </summary>
    private int frameCheck = 6;
    private float fixedStepAccumulator;
    
    private void FixedUpdate()
    {
        frameCount++;
        if (frameCount < frameCheck) return;
        frameCount = 0;
        spawnTimer += Time.deltaTime*frameCheck;
        
        if (spawnTimer >= 30)
        {
            spawnTimer = 0;
            TrySpawnOrRecycleCloud();
        }
    }

    private void LateUpdate()
    {
        float deltaTime = Time.deltaTime;
        fixedStepAccumulator += deltaTime;
        // Leftover time is dropped on reset rather than carried over. Because MoveClouds
        // alternates between scheduling and applying, positions reach the transforms every other
        // tick.
        if (fixedStepAccumulator < 0.05f) return;  // only move every 0.05 real seconds
        fixedStepAccumulator = 0;
        MoveClouds();
    }

    /// <summary>
    /// Prefers reusing the first inactive cloud object; a new GameObject is created only when none
    /// is inactive and at least one sprite exists.
    /// </summary>
    private void TrySpawnOrRecycleCloud()
    {
        int count = cloudObjects.Count;
        for (int i = 0; i < count; i++)
        {
            var go = cloudObjects[i];
            if (go && !go.activeSelf)
            {
                var t = cloudTransforms[i];
                var sr = (i < cloudRends.Count) ? cloudRends[i] : null;

                if (!sr)
                {
                    // The added renderer is stored at the same index as its object, so the
                    // parallel lists stay aligned.
                    sr = go.AddComponent<SpriteRenderer>();
                    if (cloudRends.Count <= i) cloudRends.Add(sr); else cloudRends[i] = sr;
                }

                if (!sr.sprite && cloudSprites.Count > 0)
                    sr.sprite = cloudSprites[UnityEngine.Random.Range(0, cloudSprites.Count)];

                float r = GetCloudRadiusWorld(sr.sprite, t ? t.lossyScale : Vector3.one);
                // The spawn outline is the bottom edge y = -34 for x from -53 to 85, and the right
                // edge x = 85 for y from -34 to 2.
                Vector2 recycled = GetLSpawnPosition_LargestGap(-53f, 85f, -34f, 2f, r);
                t.position = recycled;
                // A scheduled move job read this cloud's old position. Completing it and
                // overwriting the slot keeps ApplyResults from dragging the transform back to
                // where the cloud died; the job must finish before the native array is written on
                // the main thread.
                if (moveJobScheduled && i < cloudPositions.Length)
                {
                    moveCloudsHandle.Complete();
                    cloudPositions[i] = (float3)t.position;
                }
                go.SetActive(true);
                return;
            }
        }

        if (cloudSprites.Count == 0) { return; }

        var sprite = cloudSprites[UnityEngine.Random.Range(0, cloudSprites.Count)];

        float rad = GetCloudRadiusWorld(sprite, Vector3.one);
        Vector2 pos = GetLSpawnPosition_LargestGap(-53f, 85f, -34f, 2f, rad);

        var goNew = new GameObject("Cloud");
        var srNew = goNew.AddComponent<SpriteRenderer>();
        srNew.sprite = sprite;
        srNew.sortingLayerID = Manager.sortingLayerIdGround;
        srNew.sortingOrder = -2;

        var tr = goNew.transform;
        tr.position = pos;

        cloudTransforms.Add(tr);
        cloudRends.Add(srNew);
        cloudObjects.Add(goNew);
        // Only newly created clouds get a mask here; the index passed is the slot of the new
        // renderer in cloudRends.
        ComputeCloudMask(srNew, cloudRends.Count - 1);
    }
    
    /// <summary>
    /// Half the larger world-space side of the sprite bounds. For example, bounds of 4x2 at scale
    /// (2,1) give 8x2 world units and a radius of 4. Negative scales count by magnitude.
    /// </summary>
    private static float GetCloudRadiusWorld(Sprite sprite, Vector3 worldScale)
    {
        if (!sprite) return 1.5f; // fallback
        Vector2 s = sprite.bounds.size; // accounts for PPU
        Vector2 worldSize = new Vector2(s.x * Mathf.Abs(worldScale.x), s.y * Mathf.Abs(worldScale.y));
        // use the larger world dimension as our spawn 'radius'
        return 0.5f * Mathf.Max(worldSize.x, worldSize.y);
    }
    
    private void CollectActiveCloudCircles(List<Vector2> centers, List<float> radii)
    {
        centers.Clear(); radii.Clear();

        // Uses the shortest of the three parallel lists, so a mismatch in length skips the extra
        // entries instead of indexing past the end.
        int n = Mathf.Min(cloudObjects.Count, Mathf.Min(cloudTransforms.Count, cloudRends.Count));
        for (int i = 0; i < n; i++)
        {
            var go = cloudObjects[i];
            var sr = cloudRends[i];
            var tr = cloudTransforms[i];

            if (!go || !go.activeInHierarchy) continue;
            if (!sr || !sr.enabled || !sr.sprite) continue;
            if (!tr) continue;

            // Only place NEW clouds so their boundaries aren't intersecting
            // ACTIVE clouds. Clouds may intersect each other
            Vector2 c = sr.bounds.center;

            // use the same scale-aware radius you’re using elsewhere
            float r = GetCloudRadiusWorld(sr.sprite, tr.lossyScale);

            centers.Add(c);
            radii.Add(r);
        }
    }
    
    /// <summary>
    /// Picks a spawn point on the L-shaped outline formed by the bottom edge
    /// (y = yMin, x in [xMin, xMax]) and the right edge (x = xMax, y in [yMin, yMax]).
    /// Random candidates are tried up to 40 times; the first one whose edge-to-edge
    /// distance to every active cloud is clear enough is returned, otherwise the
    /// candidate farthest from any active cloud.
    /// </summary>
    private Vector2 GetLSpawnPosition_LargestGap(float xMin, float xMax, float yMin, float yMax, float myRadius)
    {
        // With the spawn arguments used here, width is 138 and height is 36, so bottomFrac =
        // 138/174 ≈ 0.79. Candidates are therefore spread evenly by length along the whole
        // outline.
        float width  = Mathf.Max(0f, xMax - xMin);
        float height = Mathf.Max(0f, yMax - yMin);
        float total  = Mathf.Max(0.001f, width + height);

        // what fraction of the "L rectangle" outline is the bottom edge?
        float bottomFrac = width / total;

        var centers = new List<Vector2>(32);
        var radii   = new List<float>(32);
        CollectActiveCloudCircles(centers, radii);

        // minimum clear distance we want between cloud edges
        float minClear = Mathf.Max(0.5f, myRadius * 0.25f);

        Vector2 fallback = new Vector2(xMin, yMin);
        float fallbackScore = float.NegativeInfinity;

        for (int tries = 0; tries < 40; tries++)
        {
            bool onBottom = UnityEngine.Random.value < bottomFrac;

            float px = onBottom
                ? UnityEngine.Random.Range(xMin, xMax)  // bottom edge: vary x
                : xMax;                                 // right edge: x fixed

            float py = onBottom
                ? yMin                                  // bottom edge: y fixed
                : UnityEngine.Random.Range(yMin, yMax); // right edge: vary y

            Vector2 candidate = new Vector2(px, py);

            // how close is this point to any existing cloud (edge to edge)?
            float nearestEdgeDist = float.PositiveInfinity;
            // With no active clouds, nearestEdgeDist stays at positive infinity, so the first
            // candidate passes minClear and is returned. A negative value means the circles
            // overlap.
            for (int k = 0; k < centers.Count; k++)
            {
                float centerDist = Vector2.Distance(candidate, centers[k]);
                float edgeDist = centerDist - (myRadius + radii[k]);
                if (edgeDist < nearestEdgeDist) nearestEdgeDist = edgeDist;
            }

            // remember the best fallback we’ve seen so far
            if (nearestEdgeDist > fallbackScore)
            {
                // The first try always beats negative infinity, so after 40 failures the returned
                // fallback is the best candidate tried, never the initial corner.
                fallbackScore = nearestEdgeDist;
                fallback = candidate;
            }

            // if this spawn is “clear enough”, go with it
            if (nearestEdgeDist >= minClear)
            {
                return candidate;
            }
        }

        // nothing clear was found within reasonable retries
        return fallback;
    }

    /// <summary>
    /// Called alternately with two outcomes: finish the running job and apply its positions, or
    /// sample wind and schedule a new job. A cloud therefore moves once per two calls.
    /// </summary>
    private void MoveClouds()
    {
        if (moveJobScheduled)
        {
            // Job is running. Complete it and apply the freshly computed positions before starting another job.
            moveCloudsHandle.Complete();
            ApplyResults();
            moveJobScheduled = false;
            return;
        }
        
        int cloudTransformsCount = cloudTransforms.Count;

        if (cloudTransformsCount == 0) return;

        // Pool allocations so we don't reallocate every fixed step when count is stable.
        if (!cloudPositions.IsCreated || cloudPositions.Length != cloudTransformsCount)
        {
            if (cloudPositions.IsCreated) cloudPositions.Dispose();
            if (windDirections.IsCreated) windDirections.Dispose();
            cloudPositions = new NativeArray<float3>(cloudTransformsCount, Allocator.Persistent);
            windDirections = new NativeArray<float3>(cloudTransformsCount, Allocator.Persistent);
        }

        // sincos writes the sine into windZ and the cosine into windX, so windAngle is the unit
        // vector (cos, sin) of CloudWindAngle minus 210 degrees.
        math.sincos(math.radians(WindSystem.CloudWindAngle - 45 - 165), out float windZ, out float windX);
        float2 windAngle = new float2(windX, windZ);
        float t = currentTime * WindSystem.NoiseMovementSpeed;
        for (int i = 0; i < cloudTransformsCount; i++)
        {
            var tr = cloudTransforms[i];
            // A destroyed transform is sampled at the origin so its slot stays filled;
            // ApplyResults later skips it.
            cloudPositions[i] = tr ? (float3)tr.position : float3.zero;
            windDirections[i] = WindSystemJobSafe.ThreadSafeGrabWindForMovement(
                                    cloudPositions[i], windAngle, t, windScale) * 1.5f;
        }
        
        MoveCloudsJob moveCloudsJob = new MoveCloudsJob
        {
            positions = cloudPositions,
            windDirections = windDirections
        };

        // Runs in batches of 16 clouds; the handle is kept so the next MoveClouds call, a recycle,
        // or disposal can complete it.
        moveCloudsHandle = moveCloudsJob.Schedule(cloudTransformsCount, 16);

        moveJobScheduled = true;
    }

    private void ApplyResults()
    {
        // cloudPositions.Length is the cloud count at scheduling time. Clouds appended after the
        // job was scheduled are skipped until the next scheduling call resizes the arrays.
        int n = cloudTransforms.Count;
        int movedCount = cloudPositions.Length;

        for (int i = 0; i < n; i++)
        {
            if (i > movedCount - 1) break; // don't step out-of-bounds if lists changed

            var tr = cloudTransforms[i];
            var go = cloudObjects[i];
            if (!tr || !go) continue;
            if (!go.activeSelf) continue;

            var p = cloudPositions[i];
            tr.position = p;

            // A cloud is deactivated once y reaches 20 or x drops to -79, which makes it available
            // for reuse by TrySpawnOrRecycleCloud.
            bool inDeathBounds = p.y >= 20f || p.x <= -79f;
            if (inDeathBounds && go.activeSelf) go.SetActive(false);
        }
    }
    
    private void PrecomputeCloudMasks()
    {
        if (disableFading) return;

        // Both caches are rebuilt from scratch, so calling this again does not register any cloud
        // twice.
        cloudDataList.Clear();
        spatialGrid.Clear();

        for (int i = 0; i < cloudRends.Count; i++)
        {
            var cloud = cloudRends[i];
            if (!cloud) continue;
            ComputeCloudMask(cloud, i);
        }
    }
    
    private void ComputeCloudMask(SpriteRenderer spriteRenderer, int index = 0)
    {
        if (disableFading) return;
        var sprite = spriteRenderer.sprite;
        if (!sprite) return;

        // Texture2D.GetPixels needs a readable texture. The rect selects only this sprite's
        // region, which also covers sprites packed in an atlas.
        var texture = sprite.texture;
        Rect textureRect = sprite.textureRect;
        Color[] rawPixels = texture.GetPixels(
            Mathf.RoundToInt(textureRect.x),
            Mathf.RoundToInt(textureRect.y),
            Mathf.RoundToInt(textureRect.width),
            Mathf.RoundToInt(textureRect.height)
        );

        var data = new CloudData
        {
            cloudSpriteRenderer = spriteRenderer,
            cloudTransform = spriteRenderer.transform,
            textureWidth = (int)textureRect.width,
            textureHeight = (int)textureRect.height,
            pixelsPerUnit = sprite.pixelsPerUnit,
            cachedPivot = sprite.pivot,
            cachedRect = textureRect,
            worldToLocal = spriteRenderer.worldToLocalMatrix,
            bitMask = PackAlphaMask(rawPixels, (int)textureRect.width, (int)textureRect.height)
        };

        cloudDataList.Add(data);

        RegisterCloudInGrid(data);
    }
    
    /// <summary>
    /// Adds the cloud to every cell in the inclusive range between the cells of its bounds corners.
    /// Bounds from (-3,-1) to (10,5) map to cells (-1,-1) and (1,0), which is 3 by 2 cells. The
    /// range is recorded on the cloud for later updates.
    /// </summary>
    private void RegisterCloudInGrid(CloudData cloud)
    {
        if (disableFading) return;
        Bounds bounds = cloud.cloudSpriteRenderer.bounds;
        Vector2Int minCell = WorldToGridCell(bounds.min);
        Vector2Int maxCell = WorldToGridCell(bounds.max);

        cloud.prevMinCell = minCell;
        cloud.prevMaxCell = maxCell;

        for (int y = minCell.y; y <= maxCell.y; y++)
        {
            for (int x = minCell.x; x <= maxCell.x; x++)
            {
                var key = new Vector2Int(x, y);
                if (!spatialGrid.TryGetValue(key, out var list))
                    spatialGrid[key] = list = new List<CloudData>(2);
                list.Add(cloud);
            }
        }
    }

    /// <summary>
    /// Clouds that are off are skipped entirely, so they stay listed in their last cells. An active
    /// cloud is moved only when its cell range changes: it is removed from the old range and added
    /// to the new one.
    /// </summary>
    private void UpdateCloudSpatialGrid()
    {
        if (disableFading) return;
        for (int i = 0; i < cloudDataList.Count; i++)
        {
            var cloud = cloudDataList[i];
            var sr = cloud.cloudSpriteRenderer;
            if (!sr || !sr.enabled || !sr.gameObject.activeInHierarchy)
                continue;
            cloud.worldToLocal = sr.worldToLocalMatrix;

            Bounds bounds = sr.bounds;
            Vector2Int newMin = WorldToGridCell(bounds.min);
            Vector2Int newMax = WorldToGridCell(bounds.max);
            
            if (newMin == cloud.prevMinCell && newMax == cloud.prevMaxCell)
                continue; // region unchanged → no reinsert needed

            for (int y = cloud.prevMinCell.y; y <= cloud.prevMaxCell.y; y++)
            {
                for (int x = cloud.prevMinCell.x; x <= cloud.prevMaxCell.x; x++)
                {
                    var key = new Vector2Int(x, y);
                    if (spatialGrid.TryGetValue(key, out var list))
                        list.Remove(cloud);
                }
            }
            cloud.prevMinCell = newMin;
            cloud.prevMaxCell = newMax;

            for (int y = newMin.y; y <= newMax.y; y++)
            {
                for (int x = newMin.x; x <= newMax.x; x++)
                {
                    var key = new Vector2Int(x, y);
                    if (!spatialGrid.TryGetValue(key, out var list))
                        spatialGrid[key] = list = new List<CloudData>(2);
                    list.Add(cloud);
                }
            }
        }
    }
    
    private void RunCloudOcclusionCheckAndFade()
    {
    // While fading is disabled, every call returns here; the first one also resets all tiles to
    // full colour.
    if (disableFading)
    {
        if (!_fadesClearedOnce)
        {
            ManagerNullCheck();
            CancelAllFadersAndSetFull();
            _fadesClearedOnce = true;
        }
        return;
    }
        ManagerNullCheck();
        if (!manager || manager.tileData == null) return;

        int numberOfTiles = manager.tileData.Length;
        // The tile list is rebuilt by scanning the tilemap cell bounds whenever the native array
        // is missing or its length differs from the tileData length.
        bool positionsNeedsRebuild = !positions.IsCreated || positions.Length != numberOfTiles;

        // 1) Build the list of positions to check
        List<Vector2Int> positionsToCheck = null;
        if (positionsNeedsRebuild)
        {
            var bounds = manager.farmTilemap.cellBounds;
            positionsToCheck = new List<Vector2Int>(numberOfTiles);

            for (int x = bounds.xMin; x < bounds.xMax; x++)
            {
                for (int y = bounds.yMin; y < bounds.yMax; y++)
                {
                    var tileData = manager.GetFarmTileAt(x, y);
                    if (tileData != null)
                        positionsToCheck.Add(new Vector2Int(x, y));
                }
            }

            if (positions.IsCreated) positions.Dispose();
            positions = CreateNativeArrayFromList(positionsToCheck, Allocator.Persistent);

            // results must match positions one-to-one, because the job writes the flag for
            // position i into slot i.
            if (!results.IsCreated || results.Length != positions.Length)
            {
                if (results.IsCreated) results.Dispose();
                results = new NativeArray<bool>(positions.Length, Allocator.Persistent);
            }
        }

        // 2) Spatial hash with conservative capacity (up to 16 cells per cloud)
        int estimatedCapacity = math.max(1, cloudDataList.Count * 16);
        
        if (!hashMap.IsCreated || hashMap.Capacity < estimatedCapacity)
        {
            if (hashMap.IsCreated) hashMap.Dispose();
            hashMap = new NativeParallelMultiHashMap<Vector2Int, int>(estimatedCapacity, Allocator.Persistent);
        }
        else
        {
            hashMap.Clear();
        }

        // 3) Build Burst jobs and masks
        var cloudDataJobs = new List<CloudDataJob>(cloudDataList.Count);
        var bitMaskList = new List<byte>(cloudDataList.Count * 64);
        int validCloudIndex = 0;

        for (int i = 0; i < cloudDataList.Count; i++)
        {
            var cloud = cloudDataList[i];
            var sprite = cloud.cloudSpriteRenderer;

            // Skip clouds that are off or have no sprite
            if (!sprite || !sprite.enabled || !sprite.gameObject.activeInHierarchy || !sprite.sprite)
                continue;

            // maskStart is the offset of this cloud's mask in the combined buffer. With masks of
            // 500 and 300 bytes, the second cloud starts at 500.
            int maskStart = bitMaskList.Count;
            bitMaskList.AddRange(cloud.bitMask);

            cloudDataJobs.Add(new CloudDataJob
            {
                worldToLocal = cloud.worldToLocal,
                textureWidth = cloud.textureWidth,
                textureHeight = cloud.textureHeight,
                pixelsPerUnit = cloud.pixelsPerUnit,
                pivot = cloud.cachedPivot,
                maskStart = maskStart
            });

            // Insert into spatial map with the CURRENT bounds
            Bounds bounds = sprite.bounds;
            Vector2Int minCell = WorldToGridCell(bounds.min);
            Vector2Int maxCell = WorldToGridCell(bounds.max);

            for (int y = minCell.y; y <= maxCell.y; y++)
            {
                for (int x = minCell.x; x <= maxCell.x; x++)
                {
                    // validCloudIndex counts only the clouds added to cloudDataJobs, so the stored
                    // value indexes the job's clouds array directly.
                    hashMap.Add(new Vector2Int(x, y), validCloudIndex);
                }
            }

            validCloudIndex++;
        }

        // 4) Convert cloud bitmask list -> NativeArray
        if (bitmask.IsCreated) bitmask.Dispose();
        // Built fresh each call with TempJob lifetime, because the set of included clouds and
        // their masks can change between calls.
        bitmask = CreateNativeArrayFromList(bitMaskList, Allocator.TempJob);

        // 5) Convert cloud data list -> NativeArray
        var cloudData = CreateNativeArrayFromList(cloudDataJobs, Allocator.TempJob);

        // 6) Schedule jobs (using hashmap vs. brute force loop through all cloud indexes)
        var job = new CloudCheckJob
        {
            positionsToCheck = positions,
            isUnderCloud = results,
            clouds = cloudData,
            bitmaskBuffer = bitmask,
            spatialMap = hashMap.AsReadOnly(),
            gridSize = gridSize
        };

        int batchCount = 64;
        int arrayLength = positions.Length;
        JobHandle handle = default;

        handle = job.Schedule(arrayLength, batchCount, handle);
        // The job is completed at once, so results can be read on the main thread in the same
        // call.
        handle.Complete();

        // 7) Apply results to farm tiles (stop fades if disabled)
        if (disableFading)
        {
            // Only cancel once while fading stays disabled
            if (!_fadesClearedOnce)
            {
                CancelAllFadersAndSetFull();
                _fadesClearedOnce = true; // allow again after we re-enable
            }
            return;
        }
        // Any check that runs with fading enabled re-arms the one-time reset for the next time
        // fading is disabled.
        _fadesClearedOnce = false;

        
        for (int i = 0; i < positions.Length; i++)
        {
            var tileId = positions[i];
            bool shouldFade = results[i];
            var tileData = manager.GetFarmTileAt(tileId.x, tileId.y);

            if (tileData == null) continue;

            // Only update when state actually changes
            if (shouldFade && !tileData.currentlyClouded)
            {
                tileData.currentlyClouded = true;
                SetColorOfData(tileData, darkenedColor);
            }
            else if (!shouldFade && tileData.currentlyClouded)
            {
                tileData.currentlyClouded = false;
                SetColorOfData(tileData, fullColor);
            }
        }

        // 8) Dispose temp native arrays
        cloudData.Dispose();
        bitmask.Dispose();
    }
    
        
    // Helper: set colour for a farm tile
    private void SetColorOfData(Manager.FarmTileData tileDater, Color color)
    {
        if (disableFading) return;
        if (!faderMap.TryGetValue(tileDater, out Fader fader) || !fader.faderRunning)
        {
            if (fader == null)
            {
                // don’t render for nonexistent objects, cull cost and memory improvement
                if (tileDater.objectRef == null && tileDater.buildRef == null)
                {
                    return;
                }

                // A fader is made only for locked tiles, dirt that is occupied or weedy, or tiles
                // with a building. Locked tiles leave out the building renderer.
                if (tileDater.locked ||
                    (tileDater.isDirt && (tileDater.isOccupied || tileDater.isWeed)) ||
                    tileDater.buildRef != null)
                {
                    
                    List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();
                    
                    var obj = tileDater.objectRef;
                    if (obj != null) spriteRenderers.Add(obj);
                    
                    var tree = tileDater.treeTrunk;
                    if (tree != null) spriteRenderers.Add(tree);

                    if (!tileDater.locked)
                    {
                        var build = tileDater.buildRef;
                        if (build != null)
                        {
                            var sprite = build.GetComponent<SpriteRenderer>();
                            if (sprite != null)
                                spriteRenderers.Add(sprite);
                        }
                    }

                    if (spriteRenderers.Count == 0)
                        return; // Nothing to fade

                    // Start fade coroutine for all renderers
                    var newFader = new Fader
                    {
                        tilePos = tileDater.tilePos,
                        renderers = spriteRenderers,
                        data = tileDater,
                        fadingTowards = color,
                        startColor = color == darkenedColor ? fullColor : darkenedColor,
                        timer = 0
                    };

                    newFader.routine = StartCoroutine(FadeObjectsTowards(newFader, 2f));
                    newFader.faderRunning = true;
                    allFaders.Add(newFader);
                    faderMap[tileDater] = newFader;
                }

                return;
            }
            else
            {
                if (fader.fadingTowards == color)
                    return;

                if (fader.renderers == null || fader.renderers.Count == 0 || fader.renderers[0] == null)
                    return;

                if (fader.routine != null)
                    StopCoroutine(fader.routine);

                fader.startColor = color == darkenedColor ? fullColor : darkenedColor;
                fader.fadingTowards = color;
                float fromR = fader.startColor.r;
                float toR = color.r;
                float curR = fader.renderers[0].color.r;
                float denom = (toR - fromR);
                // timer is how far the first renderer's red channel already is along the new fade,
                // scaled to 2 seconds. Fading to full (r 1) from 0.588 with current r 0.8 gives
                // (0.8-0.588)/0.412*2 ≈ 1.03. Equal red values give 0.
                fader.timer = Mathf.Abs(denom) < 0.001f ? 0f : ((curR - fromR) / denom) * 2f; // keep fadeTime=2f
                fader.routine = StartCoroutine(FadeObjectsTowards(fader, 2f));
                fader.faderRunning = true;

                return;
            }
        }
        else
        {
            if (fader.fadingTowards == color)
                return;
            if (fader.renderers == null || fader.renderers.Count == 0 || fader.renderers[0] == null)
                return;

            // The fader is still running, so its coroutine is restarted with the new start and
            // target, since a running coroutine keeps the values it copied when it began.
            if (fader.routine != null)
                StopCoroutine(fader.routine);
            fader.fadingTowards = color;
            fader.startColor = color == darkenedColor ? fullColor : darkenedColor;
            float fromR = fader.startColor.r;
            float toR = color.r;
            float curR = fader.renderers[0].color.r;
            float denom = (toR - fromR);
            fader.timer = Mathf.Abs(denom) < 0.001f ? 0f : ((curR - fromR) / denom) * 2f; // keep fadeTime=2f
            fader.routine = StartCoroutine(FadeObjectsTowards(fader, 2f));
            fader.faderRunning = true;
        }
    }

    /// <summary>
    /// Stops every fade, snaps its renderers to white, and empties both fader collections. It then
    /// walks the whole two-dimensional tile array, so tiles without a fader are also cleared and
    /// recoloured.
    /// </summary>
    private void CancelAllFadersAndSetFull()
    {
        // Stop all running fades and snap to full
        for (int i = 0; i < allFaders.Count; i++)
        {
            var f = allFaders[i];
            if (f?.routine != null) StopCoroutine(f.routine);
            if (f?.renderers != null)
            {
                for (int r = 0; r < f.renderers.Count; r++)
                {
                    if (f.renderers[r]) f.renderers[r].color = fullColor;
                }
            }
        }
        allFaders.Clear();
        faderMap.Clear();

        // Clear cloud booleans on tiles and force visible
        if (manager && manager.tileData != null)
        {
            var arr = manager.tileData;
            int maxX = arr.GetUpperBound(0);
            int maxY = arr.GetUpperBound(1);
            for (int x = arr.GetLowerBound(0); x <= maxX; x++)
            {
                for (int y = arr.GetLowerBound(1); y <= maxY; y++)
                {
                    var td = arr[x, y];
                    if (td != null)
                    {
                        td.currentlyClouded = false;
                        ForceColorImmediate(td, fullColor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recolours the same renderer set a fader would use: the object, the tree trunk, and the
    /// building's renderer unless the tile is locked.
    /// </summary>
    private void ForceColorImmediate(Manager.FarmTileData tile, Color c)
    {
        if (tile == null) return;

        var obj = tile.objectRef;
        if (obj) obj.color = c;

        var tree = tile.treeTrunk;
        if (tree) tree.color = c;

        if (!tile.locked && tile.buildRef)
        {
            var sr = tile.buildRef.GetComponent<SpriteRenderer>();
            if (sr) sr.color = c;
        }
    }


    /// <summary>
    /// Start and target are copied once, so changing the fader fields has no effect on a running
    /// coroutine. elapsed grows by a fixed 0.02 per yield, so a 2-second fade takes 100 steps.
    /// Destroyed renderers are skipped and count as finished.
    /// </summary>
    private IEnumerator FadeObjectsTowards(Fader fadeRef, float fadeTime)
    {
        fadeRef.faderRunning = true;
        float elapsed = 0f;
        Color target = fadeRef.fadingTowards;
        Color start = fadeRef.startColor;

        while (elapsed < fadeTime)
        {
            yield return YieldCache._waitForSeconds0_02;
            elapsed += 0.02f;
            float frac = Mathf.Clamp01(elapsed / fadeTime);

            bool allFinished = true;
            for (int i = 0; i < fadeRef.renderers.Count; i++)
            {
                var sr = fadeRef.renderers[i];
                if (!sr) continue;
                Color newColor = Color.Lerp(start, target, frac);
                sr.color = newColor;
                // check each channel precisely
                if (Mathf.Abs(newColor.r - target.r) > 0.001f ||
                    Mathf.Abs(newColor.g - target.g) > 0.001f ||
                    Mathf.Abs(newColor.b - target.b) > 0.001f ||
                    Mathf.Abs(newColor.a - target.a) > 0.001f)
                {
                    allFinished = false;
                }
            }
            // When frac reaches 1 every live renderer equals the target, so the loop ends by this
            // check or by the elapsed limit, whichever comes first.
            if (allFinished)
                break;
        }
        // Only a coroutine that runs to the end reaches this cleanup. A stopped coroutine never
        // removes its fader, and the restarted one removes it later.
        fadeRef.faderRunning = false;
        fadeRef.routine = null;
        faderMap.Remove(fadeRef.data);
        allFaders.Remove(fadeRef);

    }

    private void OnDisable()
    {
        DisposeNativeArrays();
    }

    private void OnDestroy()
    {
        DisposeNativeArrays();
    }

    /// <summary>
    /// The move job is completed first because its arrays cannot be disposed while it runs. The
    /// IsCreated guards make the second call from OnDestroy do nothing. Arrays are recreated on
    /// demand after re-enabling.
    /// </summary>
    private void DisposeNativeArrays()
    {
        moveCloudsHandle.Complete();
        moveJobScheduled = false;
        if (positions.IsCreated) positions.Dispose();
        if (results.IsCreated) results.Dispose();
        if (bitmask.IsCreated) bitmask.Dispose();
        if (hashMap.IsCreated) hashMap.Dispose();
        if (cloudPositions.IsCreated) cloudPositions.Dispose();
        if (windDirections.IsCreated) windDirections.Dispose();
    }

    /// <summary>
    /// The 0.01 nudge pushes points lying just below a cell boundary into the next cell. With a
    /// cell size of 8, x = 15.995 gives 16.005 / 8, which is cell 2, and x = -0.005 gives cell 0.
    /// </summary>
    private Vector2Int WorldToGridCell(Vector2 pos)
    {
        return new Vector2Int(
            Mathf.FloorToInt((pos.x + 0.01f) / gridSize),
            Mathf.FloorToInt((pos.y + 0.01f) / gridSize)
        );
    }

    /// <summary>
    /// Reads the same row-major, low-bit-first layout PackAlphaMask writes. Width 100 with x 13 and
    /// y 2 gives flat index 213, so byte 26 and bit 5.
    /// </summary>
    private bool IsOpaque(CloudData cloud, int x, int y)
    {
        int flatIndex = y * cloud.textureWidth + x;
        int byteIdx = flatIndex / 8;
        int bitIdx = flatIndex % 8;
        return (cloud.bitMask[byteIdx] & (1 << bitIdx)) != 0;
    }

    /// <summary>
    /// Pixels follow the row order of GetPixels, which starts at the bottom row. A size mismatch
    /// returns an empty mask. Pixel i sets bit i%8 of byte i/8 when its alpha is strictly above the
    /// threshold. 5000 pixels need 625 bytes and 5001 need 626.
    /// </summary>
    private byte[] PackAlphaMask(Color[] pixels, int width, int height, float alphaThreshold = 0.1f)
    {
        if (pixels.Length != width * height)
            return Array.Empty<byte>();

        byte[] mask = new byte[(pixels.Length + 7) / 8];

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int i = y * width + x;
                if (pixels[i].a > alphaThreshold)
                {
                    mask[i / 8] |= (byte)(1 << (i % 8));
                }
            }
        }

        return mask;
    }

    /// <summary>
    /// An empty list yields a zero-length array; otherwise the contents are copied in, since
    /// CopyFrom requires equal lengths. The caller owns and must dispose the result.
    /// </summary>
    private static NativeArray<T> CreateNativeArrayFromList<T>(List<T> list, Allocator allocator) where T : struct
    {
        var nativeArray = new NativeArray<T>(list.Count, allocator);
        if (list.Count > 0)
            nativeArray.CopyFrom(list.ToArray());
        return nativeArray;
    }
}
