/*
 * Shared enums for the Manager component, plus staged loading routines. The routines set tiles,
 * gather buildings and LittleGuy units, build their roster UI, scan pathfinding graphs and create
 * grown plants on locked farm tiles. Long loops yield every so often: through
 * SaveManager.WatchCheckWait when a stopwatch is given, otherwise by waiting one frame. Many
 * yields are followed by SaveManager.CheckLoadProgress, so the work spreads across frames.
 * LoadAllBuildingsAndLGAsync finishes by awaiting SetupForest, and InitialGraphScan either scans
 * in one blocking call or hands off to ScanAsync.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.Rendering;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using DradaRix;

using Random = UnityEngine.Random;
using Task = System.Threading.Tasks.Task;
using Unity.VisualScripting;
using System.Collections.Concurrent;
using VInspector;
using Pathfinding;


public partial class Manager : MonoBehaviour {

    public enum CosmeticType {
        Hat = 0,
    }

    public enum DPForceSide {
        NoForce = 0,
        /// <summary>
        /// None shares the value of NoForce, so the two names compare equal.
        /// </summary>
        None = NoForce,
        Left = 1,
        Right = 2,
        Top = 3,
        Bottom = 4,
    }

    [System.Serializable]
    public enum FertilizerType {
        none = 0,
        lowQuality = 1,
        mediumQuality = 2,
        highQuality = 3,
    }

    /// <summary>
    /// Pairs a distance with the GameObject, Transform and CarryItem it was measured for.
    /// </summary>
    private struct ItemCarryDistHolder {
        public float dist;
        public GameObject objRef;
        public Transform transRef;
        public CarryItem itemCarryRef;
    }

    public enum LayerToDestroy {
        empty = 0,
        farm = 1,
        floor = 2,
        building = 3,
    }

    public enum OutsideSide {
        Left = 0,
        Top = 1,
        Right = 2,
    }

    public enum PollenType {
        /// <summary>
        /// Null is -1, below the zero-based values of the other members.
        /// </summary>
        Null = -1,
        Base = 0,
        Wildflower = 1,
        Tree = 2,
    }

    public enum PossibleTasks {
        Supply = 0,
        HarvestMark = 1,
        Carry = 2,
        Water = 3,
        Plant = 4,
        Harvest = 5,
        Weed = 6,
        Pluck = 7,
        Wander = 8,
        Fishing = 9,
        Interact = 10,
        None = 11,
    }

    public enum SideOfShore {
        NotSet = 0,
        Right = 1,
        Left = 2,
    }

    public enum WeatherType {
        Sunny = 0,
        Cloudy = 1,
        LightFog = 2,
        DenseFog = 3,
        Rain = 4,
        WetThunder = 5,
        DryThunder = 6,
        None = 7,
    }

    /// <summary>
    /// When loaded is false, tiles are set and buildings and LittleGuy instances are gathered from
    /// the scene, each found guy getting a random name. When true, the existing littleGuys list is
    /// used as is. Either way every guy then gets a roster slot.
    /// </summary>
    private async Awaitable LoadAllBuildingsAndLGAsync(System.Diagnostics.Stopwatch watch = null, bool loaded = false) {
        if (!loaded) {
            SetTiles();

            if (watch != null) {
                await SaveManager.WatchCheckWait(watch);
            } else {
                await Awaitable.NextFrameAsync();
            }

            // Replaces allBuildings with every object tagged Building.
            allBuildings = GameObject.FindGameObjectsWithTag("Building").ToList();

            if (watch != null) {
                await SaveManager.WatchCheckWait(watch);
            } else {
                await Awaitable.NextFrameAsync();
            }

            LittleGuy[] tempLittleGuys = FindObjectsByType<LittleGuy>(FindObjectsSortMode.None);
            foreach (var tempLG in tempLittleGuys) {
                tempLG.playerSetName = tempLG.GetRandomName();
            }
            // AddRange appends, so guys already in littleGuys keep their earlier slot indices.
            littleGuys.AddRange(tempLittleGuys);

            if (watch != null) {
                await SaveManager.WatchCheckWait(watch);
            } else {
                await Awaitable.NextFrameAsync();
            }
        }

        int lgCount = littleGuys.Count;
        lgh_guyTabs[0].tabRef.GetComponent<Button>().onClick.AddListener(delegate {
            sortHandler.LGH_SortLittleGuys(0);
        });

        for (int i = 0; i < lgCount; i++) {
            LittleGuy tempLG = littleGuys[i];
            AddLittleGuySlot(tempLG, i);
            // Guys of type None or Starter get a roster slot but no type tab.
            if (tempLG.type != GuyType.None && tempLG.type != GuyType.Starter) {
                LGH_SetupTab(tempLG.type, tempLG);
            }

            // Yields when i is a multiple of 20, including 0, so 45 guys yield at 0, 20 and 40,
            // then once more after the loop.
            if (i % 20 == 0) {
                if (watch != null) {
                    await SaveManager.WatchCheckWait(watch);
                } else {
                    await Awaitable.NextFrameAsync();
                }
                SaveManager.CheckLoadProgress();
            }
        }

        if (watch != null) {
            await SaveManager.WatchCheckWait(watch);
        } else {
            await Awaitable.NextFrameAsync();
        }
        SaveManager.CheckLoadProgress();

        // Awaited last, so callers resume only after forest setup completes.
        await SetupForest(0.02f, true, watch);
    }


    /// <summary>
    /// Returns each active entry of findTrunkOb through ReturnTrunkOrShadow, skipping null and
    /// inactive ones. Unlike the other loops, it does not report load progress.
    /// </summary>
    public async Awaitable ClearTrunkShadows(System.Diagnostics.Stopwatch watch = null) {

        int stuffDone = findTrunkOb.Count;
        int stuffDoneCount = 0;
        if (stuffDone > 0) {
            foreach (var t in findTrunkOb) {



                TrunkShadowOb tOb = t.Value;
                if (tOb == null)
                    continue;

                if (tOb.ob.activeSelf) {
                    ReturnTrunkOrShadow(tOb);

                    stuffDoneCount++;

                    // Only returned objects count toward the 60-item threshold, so skipped entries
                    // never cause a wait.
                    if (stuffDoneCount % 60 == 0) {
                        if (watch != null) {
                            await SaveManager.WatchCheckWait(watch);
                        } else {
                            await Awaitable.NextFrameAsync();
                        }
                    }
                }


            }
        }

    }

    /// <summary>
    /// Scans the given graphs, or all of astar's graphs when graphs is null or empty. Each graph's
    /// ScanGraph enumerator is stepped once per loop pass, with a frame between steps.
    /// </summary>
    public async Awaitable ScanAsync(AstarPath astar, Pathfinding.NavGraph[] graphs, int stepsPerFrame = 8) {
        var target2 = graphs != null && graphs.Length > 0 ? graphs : astar.graphs;
        if (target2 == null || target2.Length == 0) {
            Debug.LogWarning($"[{nameof(Manager)}.ScanAsync] No graphs found to scan.");
            return;
        }

        foreach (var g in target2) {
            if (g == null)
                continue;

            bool finished = false;

            // Start the standard scan IEnumerator
            var enumerator = astar.ScanGraph(g).GetEnumerator();
            
            // We manually drive the enumerator and await a frame between steps.
            while (!finished) {
                bool hasMore = false;
                
                // hasMore is read right after FlushWorkItems, relying on the flush having run this
                // item so the MoveNext result is already set.
                astar.AddWorkItem(new AstarWorkItem((ctx) => {
                    hasMore = enumerator.MoveNext();
                }));
                
                // Ensure the work item is flushed so it runs
                astar.FlushWorkItems();

                // hasMore determines if we are done.
                finished = !hasMore;
                
                if (!finished) {
                    // A graph whose enumerator ends on its first step costs no frame.
                    await Awaitable.NextFrameAsync();
                    SaveManager.CheckLoadProgress();
                }
            }
            
            enumerator.Dispose();
            Debug.Log($"[{nameof(Manager)}.ScanAsync] Finished scanning: {g.name}");
        }
        
        Debug.Log($"[{nameof(Manager)}.ScanAsync] All graphs scanned.");
    }

    /// <summary>
    /// Prefers AstarPath.active and falls back to a scene search for the controller.
    /// </summary>
    public async Awaitable InitialGraphScan(bool fast) {
        if (aStarController == null) {
            aStarController = AstarPath.active == null ? FindAnyObjectByType<AstarPath>() : AstarPath.active;
        }
        // Set before scanning starts, so it is already true while an asynchronous scan is still
        // running.
        initialGraphScanStarted = true;

        if (fast) {
            aStarController.Scan();
        } else {
            await ScanAsync(aStarController, null);
        }

        SaveManager.CheckLoadProgress();
    }

    /// <summary>
    /// Walks every cell in farmTilemap's cell bounds, column by column. Unlocked tiles only get
    /// CheckRiverObjectsInTile. Locked tiles get a grown plant under mainGameTreeHolder when
    /// HandleForestTreeType returns plant data.
    /// </summary>
    async Awaitable GeneratePossibleHarvestableTileList(float delta, bool @async = false, System.Diagnostics.Stopwatch watch = null) {
        BoundsInt bounds = farmTilemap.cellBounds;
        int l = bounds.xMin;

        int w = 0;
        for (int x = l; x < bounds.xMax; x++) {
            for (int y = bounds.yMin; y < bounds.yMax; y++) {
                FarmTileData currentTile = GetFarmTileAt(x, y);
                if (currentTile == null)
                    continue;

                if (!currentTile.locked) {
                    CheckRiverObjectsInTile(currentTile.tilePos);
                    continue;
                }

                Vector2 tileInt = currentTile.tilePos;
                // Moves to the cell centre: tile (3, 4) gives (3.5, 4.5, 0).
                Vector3 pos = (Vector3)tileInt + new Vector3(0.5f, 0.5f, 0.0f);

                // Passes the absolute column, so x = -5 and x = 5 give the same second argument.
                PlantData pdNew = HandleForestTreeType(tileInt, Mathf.Abs(x));

                if (pdNew != null) {

                    // currentTile.locked is always true here, because unlocked tiles continued
                    // above.
                    CreateGrownPlant(currentTile, pdNew, pos, currentTile.locked, delta, true, mainGameTreeHolder);

                    // Only in async mode are created plants counted and yields made every 60.
                    // Otherwise the whole walk runs in one frame, even if a stopwatch is passed.
                    if (@async) {
                        w++;
                        if (w % 60 == 0) {
                            if (watch != null) {
                                await SaveManager.WatchCheckWait(watch);
                            } else {
                                await Awaitable.NextFrameAsync();
                            }
                            SaveManager.CheckLoadProgress();
                        }
                    }
                }

            }
        }
    }
}
