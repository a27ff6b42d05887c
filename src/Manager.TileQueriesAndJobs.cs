/*
 * Keeps Manager's inventory slot text and tile-based job data current: it refreshes a slot's
 * amount text with unit-suffixed numbers, gathers water and shoreline tiles, picks random target
 * cells for bees and workers, answers yes/no questions about a farm tile's state, and buckets
 * pending jobs into 3-unit map sections. Water data has to be built in order:
 * CheckForAllWaterTiles fills waterTiles, CheckForShorelineTiles turns that list into
 * allShorelineWaterTiles, and GetClosestShoreWaterTile searches the result. CalculateFarmArea
 * writes farmAreaXBounds and farmAreaYBounds, which GetRandomPointInPlotArea samples, with
 * dirtyFarmBounds, sameFarmBounds and calcedFarmArea deciding when a recompute happens.
 * PutJobsIntoDict files jobs into jobFullDic under the cell GetJobSection returns, and flags each
 * source entry so it is filed once.
 */
using System;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using MessagePack;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.SceneManagement;

using TMPro;
using UnityEngine.Tilemaps;
using static SteamManager;
using static LittleGuy;
using static UnityEngine.GraphicsBuffer;

using UnityEngine.Serialization;
using System.Linq;

using CustomParticleTrail;
using Unity.VisualScripting;
using PolyAndCode.UI;
using static BuildingData;
using static SpriteConverter;
using Pathfinding;

using System.Reflection;
using UnityEngine.Jobs;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;

using Unity.Mathematics;
using System.Runtime.CompilerServices;








public partial class Manager : MonoBehaviour
{

    #region YesInventoryUpdate For Inventory Refresh

    /// <summary>
    /// Refreshes one item's slot. A slot object is created if the item has none; if the item's slot
    /// exists but is hidden while the inventory is open on a matching tab, a sort is scheduled. It
    /// then schedules the missing-item check, writes the short and shadow amount text, appends the
    /// exact count to the translated name, and may queue the seed tutorial popup. Any exception is
    /// logged and swallowed, so a failure partway leaves the earlier steps applied.
    /// </summary>
    public void UpdateItemDisplayInInventory(InventoryItem item)
    {

        try
        {
            // item.hold caches the slot's InventorySlotRefHolder; it is filled further down the
            // first time it is null.
            InventorySlotRefHolder inventorySlotRefHolder = item.hold;

            //make sure the object exists (if a new item, we need to add it to the inventory)
            if (item.slotRef == null)
            {
                // The position passed is the index of the last entry in inventory.
                AddItemDisplayToInventory(item, inventory.Count - 1);
            }
            else
            {
                if (item.slotRef.activeSelf == false)
                {
                    if (openInventory == true)
                    {
                        // Tab 0 matches every item type; any other tab matches only items whose
                        // itemType, cast from the tab number, equals it.
                        if (item.itemRef.itemType == (InventorySlots)inventoryTabSelected || inventoryTabSelected == 0)
                        {


                            if (sortHandler == null)
                            {
                                // The handler is resolved from its static instance, or by a scene
                                // search if that is null, and kept in sortHandler for later calls.
                                sortHandler = SortingHandler.instance != null ? SortingHandler.instance : FindAnyObjectByType<SortingHandler>();
                            }
                            if (sortHandler != null)
                            {
                                string methodName = "SortInventoryItems";
                                // The IsInvoking guard merges many updates in the same 0.1 second
                                // window into a single pending sort instead of queuing one per
                                // item.
                                if (!sortHandler.IsInvoking(methodName))
                                {
                                    sortHandler.Invoke(methodName, 0.1f);
                                }
                            }
                        }
                    }
                }
            }






            //run the missing item check
            if (!IsInvoking(personCheckMissingItems))
            {
                // personCheckMissingItems holds the method name passed to Invoke; the IsInvoking
                // guard again keeps at most one pending call, so a burst of item updates causes
                // one check.
                Invoke(personCheckMissingItems, 0.02f);
            }
            
            //load up the inventory slot obj script etc
            if (item.slotRef != null)
            {
                // GetComponent runs only when no holder is cached yet; the result is stored on
                // item.hold so later refreshes skip the lookup.
                if (inventorySlotRefHolder == null)
                {
                    inventorySlotRefHolder = item.slotRef.GetComponent<InventorySlotRefHolder>();
                    item.hold = inventorySlotRefHolder;
                }
            }

            int amount = item.amountInStack;

            // The returned string carries the cost and highlight color tags while
            // amountShadowString has the same text without color tags. Example: 1234 gives a short
            // text of 1.2 with the unit K.
            string amountString = RoundItemAmount(amount, out string amountShadowString);
            string amountFullString = amount.ToString();

            
            //update item amount text
            inventorySlotRefHolder.amountText.text = amountString;
            inventorySlotRefHolder.amountShadowText.text = amountShadowString;


            Translator shortTranslator = inventorySlotRefHolder.mainTranslator;
            // The short label shows a truncated count, so the exact count is appended in
            // parentheses, for 1234 giving " (1234)". ReloadKey is called after setting it so the
            // new suffix is applied.
            shortTranslator.appendedString = " ("+amountFullString+")";
            shortTranslator.ReloadKey();






            // The popup is queued when part 1 is done and part 2 is not, or when part 2 is not
            // done and saveShowListTut is false. seedPopupTutorial holds the method name for
            // Invoke.
            if ((seedTutorialPart1 == true && seedTutorialPart2 == false) || (seedTutorialPart2 == false && saveShowListTut == false))
            {
                Invoke(seedPopupTutorial, 0.4f);
            }

            CheckSeedsInMiddleMenu();




        }
        catch (Exception errorMessage)
        {
            // Create a new StackTrace object from the exception
            StackTrace stackTrace = new StackTrace(errorMessage, true);

            // Get the last frame
            StackFrame lastFrame = stackTrace.GetFrame(stackTrace.FrameCount - 1);

            // Get the file line number
            int fileLineNumber = lastFrame.GetFileLineNumber();
            // The reported line is taken from the last frame of the exception's stack trace.
            UnityEngine.Debug.LogError($"UpdateItemDisplayInInventory()  : Error, (source:{fileLineNumber}) " + errorMessage.Message);
        }

    }

    #endregion

    /// <summary>
    /// Runs each locked-in PersonCreator's missing-item check. Every creator gets the same gear
    /// slot, looked up from the first creator's gearItemRef, plus the inventory slot for its own
    /// right-side requirement item. Slots are looked up in inventorySlotFinder, and an item not
    /// found there yields a null slot.
    /// </summary>
    private void CheckPersonCreatorsMissingItems()
    {
        List<PersonCreator> all = allPersonCreators;
        if (all == null) return;
        int n = all.Count;
        // The guard is needed because the gear slot lookup reads all[0].
        if (n <= 0) return;

        // Resolve Percremove item slot once (no caching)
        Manager.InventoryItem percCreateSlot =
            (inventorySlotFinder.TryGetValue(all[0].gearItemRef, out var percTracker) == true)
                ? percTracker.inventorySlotRef
                : null;

        // Temporary per-call memo (no static)
        var rightItemSlots = new List<Manager.InventoryItem>();
        // rightItemRefs and rightItemSlots stay index-aligned: the slot at position i belongs to
        // the item at position i. A null slot is cached too, so an absent item is searched only
        // once per call.
        var rightItemRefs = new List<Item>();

        for (int i = 0; i < n; i++)
        {
            var pc = all[i];
            if (pc == null || !pc.lockedIn) continue;

            var rightItemFromPerc = pc.rightSideRequirement.itemRef;
            InventoryItem correctItemSlot = null;

            // Example: three creators needing the same item cause one dictionary lookup; the
            // second and third read the cached slot through IndexOf.
            if (!rightItemRefs.Contains(rightItemFromPerc))
            {
                correctItemSlot =
                    (inventorySlotFinder.TryGetValue(rightItemFromPerc, out var t) == true)
                        ? t.inventorySlotRef
                        : null;

                rightItemRefs.Add(rightItemFromPerc);
                rightItemSlots.Add(correctItemSlot);
            }
            else
            {
                int idx = rightItemRefs.IndexOf(rightItemFromPerc);
                correctItemSlot = rightItemSlots[idx];
            }

            pc.CheckForMissing(percCreateSlot, correctItemSlot);
        }


        // Both lists are locals, so clearing them only empties them before the method returns.
        rightItemRefs.Clear();
        rightItemSlots.Clear();
    }






    /// <summary>
    /// Thin wrapper around TextChecker: the int widens to double, the colored text comes back as
    /// the return value and the untagged text through baseString.
    /// </summary>
    private string RoundItemAmount(int amount, out string baseString)
    {
        string finalString = "";
        TextChecker(amount, ref finalString, out baseString);
        return finalString;
    }




    /// <summary>
    /// Formats a number with a unit suffix by truncating, never rounding up. Examples: 999 -&gt;
    /// "999", 1234 -&gt; "1.2K", 1_999_999 -&gt; "1.99 M". The K unit has no leading space, but M
    /// and above do. coloredText receives the rich-text colored version; baseStr gets the same text
    /// without color tags.
    /// </summary>
    public void TextChecker(double input, ref string coloredText, out string baseStr)
    {
        // The color tags are rebuilt from ui_costColor and ui_highlightedColor on every call, so a
        // color change shows on the next refresh.
        string _costOpenTag = "<color=#" + ui_costColor.ToHexString() + ">";
        string _highlightOpenTag = "<color=#" + ui_highlightedColor.ToHexString() + ">";



        // The unit is chosen by magnitude, but scaling below uses the signed input, so negatives
        // keep their sign. Because Math.Floor moves toward negative infinity, -1234 becomes
        // floor(-12.34) = -13, divided by 10 gives -1.3, shown as -1.3K.
        double absInput = Math.Abs(input);

        // Determine which unit and scale to use without Math.Floor(Math.Log10(...))
        string unit;
        double factor;
        int decimals;

        // Each band is a factor of 1000 wider than the one before it; K keeps one decimal and
        // every larger unit keeps two.
        if (absInput < 1_000)
        {
            unit = "";
            factor = 1.0;
            decimals = 0;
        }
        else if (absInput < 1_000_000)
        {
            unit = "K";
            factor = 1_000.0;
            decimals = 1;
        }
        else if (absInput < 1_000_000_000.0)            // 1e9
        {
            unit = " M";          // note the leading space
            factor = 1_000_000.0;
            decimals = 2;
        }
        else if (absInput < 1_000_000_000_000.0)
        {
            unit = " B";
            factor = 1_000_000_000.0;
            decimals = 2;
        }
        else if (absInput < 1_000_000_000_000_000.0)
        {
            unit = " T";
            factor = 1_000_000_000_000.0;
            decimals = 2;
        }
        else if (absInput < 1_000_000_000_000_000_000.0)
        {
            unit = " Quad";
            factor = 1_000_000_000_000_000.0;
            decimals = 2;
        }
        else if (absInput < 1_000_000_000_000_000_000_000.0)
        {
            unit = " Quin";
            factor = 1_000_000_000_000_000_000.0;
            decimals = 2;
        }
        else if (absInput < 1_000_000_000_000_000_000_000_000.0)
        {
            unit = " Sext";
            factor = 1_000_000_000_000_000_000_000.0;
            decimals = 2;
        }
        else if (absInput < 1_000_000_000_000_000_000_000_000_000.0)
        {
            unit = " Sept";
            factor = 1_000_000_000_000_000_000_000_000.0;
            decimals = 2;
        }
        else if (absInput < 1_000_000_000_000_000_000_000_000_000_000.0)
        {
            unit = " Oct";
            factor = 1_000_000_000_000_000_000_000_000_000.0;
            decimals = 2;
        }
        else
        {
            // Values of 1e30 or more all land here with no larger unit after it, so 5e33 scales to
            // 5000 and shows as 5000 Non.
            unit = " Non";
            factor = 1_000_000_000_000_000_000_000_000_000_000.0;
            decimals = 2;
        }

        // Scale and truncate
        double scaled;
        if (factor == 1.0)
        {
            // Plain numbers just lose their fraction, so 12.7 shows as 12.
            scaled = Math.Floor(input);
        }
        else
        {
            // Truncation to the band's decimals: 1_999_999 / 1e6 = 1.999999, times 100 = 199.9999,
            // floored to 199, divided by 100 gives 1.99. The "0.##" format then drops trailing
            // zeros, so 2_000_000 shows as "2" and 1_500 as "1.5", and InvariantCulture keeps the
            // dot as decimal separator whatever the system locale. The base string still keeps the
            // size tag around the unit.
            scaled = Math.Floor(input / factor * Math.Pow(10.0, decimals)) / Math.Pow(10.0, decimals);
        }

        // Format: 0 decimals for plain numbers (decimals==0), otherwise "0.##"
        string number = scaled.ToString(
            decimals == 0 ? "0" : "0.##",
            System.Globalization.CultureInfo.InvariantCulture
        );


        // Build the final (unstyled) string
        baseStr = unit.Length == 0 ? number : number + "<size=35>" + unit + "</size>";

        // With no unit only the cost color opens before the number; with a unit the number uses
        // the cost color and the unit uses the highlight color at size 35.
        if (unit.Length == 0)
        {
            coloredText = _costOpenTag + number;
        }
        else
        {
            coloredText = _costOpenTag + number + _highlightOpenTag + "<size=35>" + unit + "</size></color>";
        }

    }




    /// <summary>
    /// Rebuilds waterTiles from two sources: farm tiles marked as water that are ponds or rivers,
    /// then every shoreline cell the RiverDetailManager reports. CheckForShorelineTiles reads the
    /// list built here.
    /// </summary>
    public void CheckForAllWaterTiles()
    {
        if (waterTiles != null && waterTiles.Count > 0)
        {
            waterTiles.Clear();
        }

        //for farmTilemap iteration


        BoundsInt bounds = farmTilemap.cellBounds;
        // BoundsInt max values are exclusive, which is why both loops use < rather than <=.
        int xMin = bounds.xMin;
        int yMin = bounds.yMin;
        int xMax = bounds.xMax;
        int yMax = bounds.yMax;
        //loop through tilemap

        for (int x = xMin; x < xMax; x++)
        {
            for (int y = yMin; y < yMax; y++)
            {
                FarmTileData fd = GetFarmTileAt(x, y);
                if (fd != null)
                {
                    if (fd.isWaterTile == true)
                    {
                        if ((fd.isPond == true || fd.riverTile == true))
                        {
                            waterTiles.Add(fd);
                        }
                    }
                }
            }
        }


        // The manager comes from its static instance, or a scene search if that is null.
        // RiverShoreChecked runs before shoreTilePositions is read so the positions are current.
        RiverDetailManager riverDetailMang = RiverDetailManager.instance != null ? RiverDetailManager.instance : FindAnyObjectByType<RiverDetailManager>();
        riverDetailMang.RiverShoreChecked();
        List<Vector3Int> shorelinePositions = riverDetailMang.shoreTilePositions;
        if (shorelinePositions != null)
        {
            int shoreTilesAmount = shorelinePositions.Count;
            if (shoreTilesAmount > 0)
            {
                for (int i = 0; i < shoreTilesAmount; i++)
                {
                    Vector3Int posInt = shorelinePositions[i];
                    // A shore cell without stored river data gets a new FarmTileData marked
                    // occupied and detailed. riverTile is true unless the river tilemap holds
                    // forestTile there. The new entry goes into riverData, so the next rebuild
                    // finds it instead of creating another.
                    FarmTileData fd = GetRiverTileAt(posInt.x, posInt.y);
                    if (fd == null)
                    {
                        Vector2Int pos = new Vector2Int(posInt.x, posInt.y);
                        fd = new FarmTileData()
                        {
                            tilePos = pos,
                            riverTile = (riverTilemap.GetTile((Vector3Int)pos) != forestTile),
                            isOccupied = true,
                            isDetailed = true
                        };
                        riverData.Add(fd);
                    }
                    // Each shore position is appended whether its data was found or just created.
                    waterTiles.Add(fd);
                }
            }
        }



    }


    /// <summary>
    /// Builds allShorelineWaterTiles from waterTiles. River tiles are added with no side. A pond
    /// tile records Right or Left when the neighbour on that side is land, checking right first. It
    /// is then added if the tile above is land, or if the tile below is land with bottomShore set.
    /// Failing both, it is added only when a side was found. Land here means tile data exists and
    /// is neither pond nor river; a cell with no data never counts as land.
    /// </summary>
    public void CheckForShorelineTiles()
    {
        //clear out whatever we may have Set
        if (allShorelineWaterTiles != null)
        {
            if (allShorelineWaterTiles.Count > 0)
            {
                allShorelineWaterTiles.Clear();
            }
        }

        // The count is read once; the loop only reads waterTiles and never changes it.
        int fullCount = waterTiles.Count;


        for (int i = 0; i < fullCount; i++)
        {


            FarmTileData waterFD = waterTiles[i];
            Vector2Int waterPos = waterFD.tilePos;

            bool onShore = false;

            ShorlineWaterTile shore = new ShorlineWaterTile()
            {
                dataRef = waterFD,
            };

            if (waterFD.riverTile == true)
            {
                allShorelineWaterTiles.Add(shore);
            }
            else
            {
                // Example: a pond at (5,5) with dirt at (6,5) gets side Right and skips the left
                // check. With water at (6,5) it checks (4,5) instead.
                FarmTileData rightSideData = GetFarmTileAt(waterPos.x + 1, waterPos.y);


                if (rightSideData != null)
                {
                    if (rightSideData.isPond == false && rightSideData.riverTile == false)
                    {
                        shore.shoreSide = SideOfShore.Right;
                        onShore = true;
                    }
                    else
                    {
                        // The left side is checked only when the right neighbour exists but is
                        // water.
                        FarmTileData LeftSideData = GetFarmTileAt(waterPos.x - 1, waterPos.y);

                        if (LeftSideData != null)
                        {
                            if (LeftSideData.isPond == false && LeftSideData.riverTile == false)
                            {
                                shore.shoreSide = SideOfShore.Left;
                                onShore = true;
                            }
                        }


                    }

                }
                else
                {


                    FarmTileData LeftSideData = GetFarmTileAt(waterPos.x - 1, waterPos.y);

                    if (LeftSideData != null)
                    {
                        if (LeftSideData.isPond == false && LeftSideData.riverTile == false)
                        {
                            shore.shoreSide = SideOfShore.Left;
                            onShore = true;
                        }
                    }

                }


                FarmTileData topSideData = GetFarmTileAt(waterPos.x, waterPos.y + 1);

                if (topSideData != null)
                {
                    if (topSideData.isPond == false && topSideData.riverTile == false)
                    {
                        allShorelineWaterTiles.Add(shore);
                        onShore = true;
                        // continue skips the add at the end of the loop so a tile is never added
                        // twice in one pass.
                        continue;

                    }
                    else
                    {
                        FarmTileData topDown1Down = GetFarmTileAt(waterPos.x, waterPos.y - 1);

                        if (topDown1Down != null)
                        {
                            if (topDown1Down.isPond == false && topDown1Down.riverTile == false)
                            {
                                // bottomShore is set only when the tile above is water or missing
                                // and the tile below is land.
                                shore.bottomShore = true;
                                allShorelineWaterTiles.Add(shore);
                                onShore = true;
                                continue;
                            }

                        }

                    }

                }
                else
                {
                    FarmTileData topDown1Down = GetFarmTileAt(waterPos.x, waterPos.y - 1);

                    if (topDown1Down != null)
                    {
                        if (topDown1Down.isPond == false && topDown1Down.riverTile == false)
                        {
                            shore.bottomShore = true;
                            allShorelineWaterTiles.Add(shore);
                            onShore = true;
                            continue;
                        }

                    }


                }


                //if not already added
                if (onShore == true)
                {
                    // Reached only when neither the top nor the bottom neighbour is land, so the
                    // side found earlier decides whether the tile counts as shoreline.
                    allShorelineWaterTiles.Add(shore);
                }

            }

        }


    }


    /// <summary>
    /// Linear search for the nearest entry of allShorelineWaterTiles by straight-line distance;
    /// returns Vector3Int.zero when the list is empty. Ties keep the earlier entry because the
    /// comparison is strict.
    /// </summary>
    public Vector3Int GetClosestShoreWaterTile(Vector3Int personTilePos, LittleGuy guy = null) //LittleGuy data so that we can enter which shoreline side person is approaching from
    {
        Vector3Int choice = Vector3Int.zero;

        float shortestDistance = float.PositiveInfinity;



        int shorelineCount = allShorelineWaterTiles.Count;
        if (shorelineCount > 0)
        {
            for (int i = 0; i < shorelineCount; i++)
            {
                ShorlineWaterTile waterTile = allShorelineWaterTiles[i];

                if (waterTile != null)
                {
                    Vector2Int waterTilePos = waterTile.dataRef.tilePos;

                    // Both positions become Vector2, so z is dropped. Example: water at (3,4) and
                    // a person at (0,0) are 5 apart.
                    float dist = Vector2.Distance(waterTilePos, (Vector3)personTilePos);

                    if (dist < shortestDistance)
                    {
                        shortestDistance = dist;
                        choice = (Vector3Int)waterTilePos;

                        // The guy's flags are written each time a nearer tile is found. This
                        // method never clears them, and a later nearer tile changes
                        // wateringCanForceFlipDirection only if it has a side.
                        if (guy != null)
                        {
                            SideOfShore sideOfShore = waterTile.shoreSide;
                            //check for shore side is potentially right or left...
                            switch (sideOfShore)
                            {
                                case SideOfShore.Right:
                                    guy.shoreSideSet = true;
                                    guy.wateringCanForceFlipDirection = true;
                                    break;

                                case SideOfShore.Left:
                                    guy.shoreSideSet = true;
                                    guy.wateringCanForceFlipDirection = false;
                                    break;
                            }

                            if (waterTile.bottomShore == true)
                            {
                                guy.bottomSideShore = true;
                            }
                        }

                    }

                }

            }


        }



        return choice;
    }

    






    /// <summary>
    /// Picks a cell for a bee to visit. With no visited list it returns any cell in the hive
    /// square. Otherwise it tries unvisited cells where the bee's square overlaps the hive square,
    /// then any unvisited cell in the hive square, and finally a random hive cell even if visited.
    /// Both squares are clamped to debugTilemap's bounds.
    /// </summary>
    public Vector2Int GetRandomPointInBeehiveRadius(Vector3Int homePos, Vector3Int beePos, System.Collections.Generic.List<Vector2Int> alreadyVisitedPositions, int hiveRange = 1, int beeRange = 1)
    {
        Vector2Int h = (Vector2Int)homePos;
        Vector2Int b = (Vector2Int)beePos;

        // Visited set: null or empty => no visited filtering
        HashSet<Vector2Int> visited = null;
        if (alreadyVisitedPositions != null && alreadyVisitedPositions.Count > 0)
        {
            // _visitedSet is reused when it is not null; otherwise a set is built for this call
            // only.
            visited = _visitedSet ?? new HashSet<Vector2Int>(alreadyVisitedPositions.Count + 16);
            visited.Clear();
            for (int i = 0; i < alreadyVisitedPositions.Count; i++)
                visited.Add(alreadyVisitedPositions[i]);
        }

        // Tilemap bounds
        BoundsInt bounds = debugTilemap.cellBounds;
        // Subtracting 1 turns BoundsInt's exclusive max into an inclusive one, matching the <=
        // loops below.
        int minX = bounds.xMin, maxX = bounds.xMax - 1;
        int minY = bounds.yMin, maxY = bounds.yMax - 1;

        // Hive range clamped to map
        int hiveMinX = Mathf.Max(h.x - hiveRange, minX);
        int hiveMaxX = Mathf.Min(h.x + hiveRange, maxX);
        int hiveMinY = Mathf.Max(h.y - hiveRange, minY);
        int hiveMaxY = Mathf.Min(h.y + hiveRange, maxY);

        // If nothing visited: return 1 random point inside hive range
        if (visited == null || visited.Count == 0)
        {
            // The int form of Random.Range excludes its upper value, hence the + 1 to include
            // hiveMaxX and hiveMaxY.
            int rx = UnityEngine.Random.Range(hiveMinX, hiveMaxX + 1);
            int ry = UnityEngine.Random.Range(hiveMinY, hiveMaxY + 1);
            return new Vector2Int(rx, ry);
        }

        // Intersect hive range with bee range
        int beeMinX = b.x - beeRange;
        int beeMaxX = b.x + beeRange;
        int beeMinY = b.y - beeRange;
        int beeMaxY = b.y + beeRange;

        // Example: a hive at (10,10) with range 1 covers 9..11 on each axis; a bee at (11,11) with
        // range 1 covers 10..12, so the overlap is 10..11 by 10..11, four cells. When the squares
        // don't overlap, min exceeds max and the loops add nothing.
        int minX2 = Mathf.Max(beeMinX, hiveMinX);
        int maxX2 = Mathf.Min(beeMaxX, hiveMaxX);
        int minY2 = Mathf.Max(beeMinY, hiveMinY);
        int maxY2 = Mathf.Min(beeMaxY, hiveMaxY);

        // Collect available (unvisited + in-range) into buffer
        _availableBuffer.Clear();

        // _availableBuffer is a shared field, cleared at the start of each pass, so its contents
        // last only until the next call.
        for (int x = minX2; x <= maxX2; x++)
        {
            for (int y = minY2; y <= maxY2; y++)
            {
                var p = new Vector2Int(x, y);
                if (!visited.Contains(p))
                    _availableBuffer.Add(p);
            }
        }

        if (_availableBuffer.Count > 0)
            return _availableBuffer[UnityEngine.Random.Range(0, _availableBuffer.Count)];

        // Fallback: hive-range-only unvisited (reuse the same buffer)
        _availableBuffer.Clear();

        for (int x = hiveMinX; x <= hiveMaxX; x++)
        {
            for (int y = hiveMinY; y <= hiveMaxY; y++)
            {
                var p = new Vector2Int(x, y);
                if (!visited.Contains(p))
                    _availableBuffer.Add(p);
            }
        }

        if (_availableBuffer.Count > 0)
            return _availableBuffer[UnityEngine.Random.Range(0, _availableBuffer.Count)];

        // Final fallback: random point in hive range
        {
            int rx = UnityEngine.Random.Range(hiveMinX, hiveMaxX + 1);
            int ry = UnityEngine.Random.Range(hiveMinY, hiveMaxY + 1);
            return new Vector2Int(rx, ry);
        }
    }





    /// <summary>
    /// Offsets currentPos by 1 to 2 cells per axis when close, else 2 to 4, each with a random
    /// sign, then clamps into debugTilemap's bounds. Before clamping neither axis offset is zero,
    /// so the target is always diagonal. Example: (5,5) with x offset -2 and y offset +1 gives
    /// (3,6). z is kept from currentPos.
    /// </summary>
    public Vector3Int GetRandomPointInFarmArea(bool close, Vector3Int currentPos)
    {
        Vector3Int randomTile;

        if (close == true)
        {
            int rangeX = UnityEngine.Random.Range(1, 3); // 1 to 2;
            int rangeY = UnityEngine.Random.Range(1, 3); // 1 to 2;

            float coin1 = UnityEngine.Random.value;
            float coin2 = UnityEngine.Random.value;

            int sign1 = (coin1 < 0.5f) ? -1 : 1;
            int sign2 = (coin2 < 0.5f) ? -1 : 1;

            randomTile = new Vector3Int(rangeX * sign1, rangeY * sign2, 0) + currentPos;



            BoundsInt bounds = debugTilemap.cellBounds;

            // The max is made inclusive so a clamped tile still lies inside the map.
            int xMax = bounds.xMax - 1;
            int yMax = bounds.yMax - 1;

            int xMin = bounds.xMin;
            int yMin = bounds.yMin;

            if (randomTile.x < xMin)
            {
                randomTile.x = xMin;
            }
            if (randomTile.x > xMax)
            {
                randomTile.x = xMax;
            }
            if (randomTile.y < yMin)
            {
                randomTile.y = yMin;
            }
            if (randomTile.y > yMax)
            {
                randomTile.y = yMax;
            }


            return randomTile;
        }
        else
        {
            // The int Range excludes 5, so offsets are 2, 3 or 4.
            int rangeX = UnityEngine.Random.Range(2, 5);
            int rangeY = UnityEngine.Random.Range(2, 5);

            float coin1 = UnityEngine.Random.value;
            float coin2 = UnityEngine.Random.value;

            int sign1 = (coin1 < 0.5f) ? -1 : 1;
            int sign2 = (coin2 < 0.5f) ? -1 : 1;

            randomTile = new Vector3Int(rangeX * sign1, rangeY * sign2, 0) + currentPos;


            BoundsInt bounds = debugTilemap.cellBounds;

            int xMax = bounds.xMax - 1;
            int yMax = bounds.yMax - 1;

            int xMin = bounds.xMin;
            int yMin = bounds.yMin;

            if (randomTile.x < xMin)
            {
                randomTile.x = xMin;
            }
            if (randomTile.x > xMax)
            {
                randomTile.x = xMax;
            }
            if (randomTile.y < yMin)
            {
                randomTile.y = yMin;
            }
            if (randomTile.y > yMax)
            {
                randomTile.y = yMax;
            }

            return randomTile;
        }

    }

    /// <summary>
    /// About one time in five samples a cell from debugTilemap's bounds, otherwise from
    /// farmTilemap's, uniform inside the chosen bounds.
    /// </summary>
    public Vector3Int GetRandomPointInTerraceArea()
    {
        BoundsInt bounds;

        float coin1 = UnityEngine.Random.value;

        if (coin1 <= 0.2f)
        {
            bounds = debugTilemap.cellBounds;
        }
        else
        {
            bounds = farmTilemap.cellBounds;
        }


        int width = bounds.size.x;
        int height = bounds.size.y;



        // Offsets run 0 to size - 1 because the int Range excludes its upper value, so the result
        // stays inside the bounds.
        int xRange = UnityEngine.Random.Range(0, width);
        int yRange = UnityEngine.Random.Range(0, height);

        return new Vector3Int(bounds.xMin + xRange, bounds.yMin + yRange, 0);

    }




    public Vector3Int GetRandomPointInPastureArea(Pasture pasture)
    {
        Vector2Int bLeft = pasture.bottomLeft;
        Vector2Int topR = pasture.topRight;

        // The int Range excludes topRight, so that column and row are never picked. Example:
        // bottomLeft (0,0) and topRight (4,3) give x 0..3 and y 0..2.
        Vector3Int rPointPasture = new Vector3Int(UnityEngine.Random.Range(bLeft.x, topR.x), UnityEngine.Random.Range(bLeft.y, topR.y), 0);


        return rPointPasture;
    }



    /// <summary>
    /// Samples a cell within the dirt bounding box. Once calcedFarmArea is true the box is reused
    /// without recomputing until that flag is reset elsewhere.
    /// </summary>
    public Vector3Int GetRandomPointInPlotArea(bool butterfly, Vector3Int currentPos)
    {
        if (calcedFarmArea == false)
        {
            // A recompute happens when bounds are flagged dirty or the last recompute found them
            // changed. A dirty flag also forces sameFarmBounds to false, so the box is recomputed
            // again on the next check until a pass finds it unchanged.
            if (dirtyFarmBounds == true || sameFarmBounds == false)
            {
                if (dirtyFarmBounds == true)
                {
                    sameFarmBounds = false;
                }

                CalculateFarmArea();
            }

            calcedFarmArea = true;

        }


        float rx = UnityEngine.Random.Range(farmAreaXBounds.x, farmAreaXBounds.y);
        float ry = UnityEngine.Random.Range(farmAreaYBounds.x, farmAreaYBounds.y);



        // Flooring maps the float range to whole cells: for dirt spanning x 2..7, farmAreaXBounds
        // is (2,8) and the sample floors to 2..7.
        int xR = (int)Math.Floor(rx);
        int yR = (int)Math.Floor(ry);

        return new Vector3Int(xR, yR, 0);

    }


    /// <summary>
    /// Scans farmTilemap's bounds for dirt tiles and stores their bounding box, with each max
    /// raised by 1 so the box can be sampled as a float range. If no dirt tile is found, min and
    /// max stay 999999999 and the bounds become (999999999, 1000000000).
    /// </summary>
    public void CalculateFarmArea()
    {
        Vector2 oldXBounds = farmAreaXBounds;
        Vector2 oldYBounds = farmAreaYBounds;

        int minX = 999999999;
        int maxX = minX;

        int minY = minX;
        int maxY = minX;

        bool first = true;

        if (firstTime == true)
        {
            // CompressBounds shrinks cellBounds to the tiles in use; it runs on the first call
            // only, as firstTime is cleared here.
            firstTime = false;
            farmTilemap.CompressBounds(); //make sure bounds are updated
        }

        BoundsInt bounds = farmTilemap.cellBounds;

        int xMin = bounds.xMin;
        int yMin = bounds.yMin;
        int xMax = bounds.xMax;
        int yMax = bounds.yMax;

        for (int x = xMin; x < xMax; x++)
        {
            for (int y = yMin; y < yMax; y++)
            {
                FarmTileData fd = GetFarmTileAt(x, y);
                if (fd != null)
                {
                    if (fd.isDirt == true)
                    {
                        Vector2Int tilePos = fd.tilePos;

                        // The first dirt tile seeds all four extremes so the starting sentinel
                        // never ends up in the box.
                        if (first == true)
                        {
                            first = false;
                            minX = tilePos.x;
                            minY = tilePos.y;
                            maxX = tilePos.x;
                            maxY = tilePos.y;
                        }


                        if (tilePos.x < minX)
                        {
                            minX = tilePos.x;
                        }
                        if (tilePos.x > maxX)
                        {
                            maxX = tilePos.x;
                        }
                        if (tilePos.y < minY)
                        {
                            minY = tilePos.y;
                        }
                        if (tilePos.y > maxY)
                        {
                            maxY = tilePos.y;
                        }

                    }
                }
            }
        }

        farmAreaXBounds = new Vector2(minX, maxX + 1);
        farmAreaYBounds = new Vector2(minY, maxY + 1);


        // A dirty flag is consumed here; otherwise sameFarmBounds records whether the box is
        // unchanged, which GetRandomPointInPlotArea uses to decide on a recompute.
        if (dirtyFarmBounds == true)
        {
            dirtyFarmBounds = false;
        }
        else
        {
            sameFarmBounds = oldXBounds == farmAreaXBounds && oldYBounds == farmAreaYBounds;
        }

    }



    #region Tile Condition Checks

    /// <summary>
    /// True when the guy has any of the water, plant, harvest or carry focus flags set.
    /// </summary>
    private bool isFocused(LittleGuy littleGuy)
    {
        return (littleGuy.focus_Water == true || littleGuy.focus_Plant == true || littleGuy.focus_Harvest == true || littleGuy.focus_Carry == true);
    }

    /// <summary>
    /// A tile qualifies when it is marked for harvest and no one currently targets it.
    /// </summary>
    private bool IsMarkedCheck(FarmTileData tile)
    {
        if (tile.isMarkedForHarvest == false)
        {
            return false;
        }

        if (tile.currentlyTargeted == true)
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Rejects, in order: unplanted or crop-less tiles, sprinkled tiles, rain (unless
    /// ignoreRainCheck), water tiles, ready harvests, detailed tiles, tiles holding a building
    /// other than a TreeTap, already watered tiles and targeted tiles. An occupied tile with no
    /// building reference or no BuildingData passes the building check.
    /// </summary>
    public bool IsWaterableCheck(FarmTileData tile, bool ignoreRainCheck = false)
    {
        if (tile.isPlanted == false || tile.cropData == null)
        {
            return false;
        }


        if (tile.isSprinkled == true)
        {
            return false;
        }

        if (ignoreRainCheck == false)
        {
            if (rainy)
            {
                return false;
            }
        }


        if (tile.isWaterTile == true)
        {
            return false;
        }


        // A harvestable tile can still be watered only when its crop is a producer whose produce
        // isn't ready, that is isProducable is false.
        if (tile.isHarvestable == true)
        {
            //if its not a producer or (but is a producer) there are no producables
            if (tile.cropData.producer == false || tile.isProducable == true)
            {
                return false;
            }
        }






        if (tile.isDetailed == true)
        {
            return false;
        }

        if (tile.isOccupied == true)
        {
            //we dont want to make a string for it being a building
            BuildingRefInTile buildingMenuHolder = tile.buildingData;
            if (buildingMenuHolder != null)
            {
                BuildingData buildingData = buildingMenuHolder.data;
                if (buildingData != null)
                {
                    if (buildingData.specialBuildingType != SpecialBuildingType.TreeTap)
                    {
                        //we want to make sure this is False!
                        return false;
                    }
                }
            }

        }

        if (tile.isWatered == true) //already been watered
        {
            return false;
        }

        if (tile.currentlyTargeted == true)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// When isHarvestable is true the tile's cropData is read without a null check, so harvestable
    /// tiles are expected to carry crop data.
    /// </summary>
    private bool IsHarvestableCheck(FarmTileData tile)
    {
        if (tile.isHarvestable == false)
        {
            return false;
        }

        PlantData plantData = tile.cropData;


        // Regrowing wildflowers count only when marked for harvest.
        if (plantData.pollenType == PollenType.Wildflower)
        {
            if (plantData.infiniteRegrow == true)
            {
                if (tile.isMarkedForHarvest == false)
                {
                    return false;
                }
            }
        }

        // A non-producer tree with a TreeTap also needs a harvest mark to count, per the existing
        // note below.
        if (plantData.pollenType == PollenType.Tree)
        {
            BuildingRefInTile building = tile.buildingData;
            if (building != null)
            {
                BuildingData bData = building.data;
                if (bData != null)
                {
                    if (bData.specialBuildingType == SpecialBuildingType.TreeTap)
                    {
                        if (tile.isMarkedForHarvest == false)
                        {
                            //trees with wood tap registered return false, so that people will collect taps from them instead, unless specifically marked
                            if (plantData.producer == false)
                            {
                                return false;
                            }
                        }
                    }
                }

            }
        }



        if (tile.isMarkedDecoration == true)
        {
            return false;
        }




        if (tile.currentlyTargeted == true)
        {
            return false;
        }


        // Producers count only once produce is ready.
        if (plantData.producer == true)
        {
            if (tile.isProducable == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Producers need ready produce and other crops need isHarvestable. cropData is read first
    /// without a null check, and unlike IsHarvestableCheck there is no targeting, mark or
    /// decoration test.
    /// </summary>
    private bool SickleHarvestable(FarmTileData tile)
    {
        PlantData plantData = tile.cropData;

        if (plantData.producer == false)
        {
            if (tile.isHarvestable == false)
            {
                return false;
            }

        }
        else
        {
            if (tile.isProducable == false)
            {
                return false;
            }

        }

        return true;
    }

    /// <summary>
    /// Only the planted flag decides; other tile state isn't checked.
    /// </summary>
    private bool IsSowwableCheck(FarmTileData tile)
    {
        if (tile.isPlanted == true)
        {
            return false;
        }


        return true;
    }

    /// <summary>
    /// True for a dirt or water tile with a scene object that has crop data assigned but isn't
    /// planted yet. Null input returns false.
    /// </summary>
    public bool HasUnplantedSeedCheck(FarmTileData tile)
    {



        if (tile == null)
        {
            return false;
        }

        if (tile.objectRef == null)
        {
            return false;
        }

        if (tile.isDirt == false && tile.isWaterTile == false)
        {
            return false;
        }

        if (tile.isPlanted == true)
        {
            return false;
        }

        if (tile.cropData == null)
        {
            return false;
        }



        return true;
    }

    private bool IsWeedableCheck(FarmTileData tile)
    {
        return tile.isWeed;
    }


    /// <summary>
    /// True only for producer crops that are harvestable and have produce ready.
    /// </summary>
    private bool IsPluckableCheck(FarmTileData tile)
    {
        if (tile.isHarvestable == false)
        {
            return false;
        }


        if (tile.cropData.producer == false)
        {
            return false;
        }

        if (tile.isProducable == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Any river or pond tile counts, with no check for targeting or occupancy.
    /// </summary>
    private bool IsFishableCheck(FarmTileData tile)
    {
        if (tile.riverTile == false && tile.isPond == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Static entry point that routes through the singleton instance, so instance has to be set
    /// before it is used.
    /// </summary>
    public static bool IsSeedable(FarmTileData tile, InventoryItem seed)
    {
        return instance.IsPlantable(tile, seed);
    }



    #endregion



    #region Overworked Person Drain Checks

    /// <summary>
    /// Picks one task from guy_OverworkedDrains at random, looks up its method in
    /// LittleGuyTasksDict and invokes it by reflection on this Manager, returning its bool result.
    /// The invoked method receives the parametersForTask field, so that field has to hold the right
    /// arguments before this is called. Any failure is logged and yields false.
    /// </summary>
    private bool DrainOverworkChecks(LittleGuy littleGuy)
    {
        try
        {
            // With an empty list Range(0,0) returns 0 and the indexer throws; the catch below logs
            // it and the method returns false.
            int rand = UnityEngine.Random.Range(0, guy_OverworkedDrains.Count);

            Manager.PossibleTasks selectedTask = guy_OverworkedDrains[rand];

            LittleGuyTasksDict.TryGetValue(selectedTask, out MethodInfo wantTask);

            if(wantTask == null)
            {
                UnityEngine.Debug.LogError($"Method Null for task: {selectedTask}" );
            }
            if (parametersForTask == null)
            {
                UnityEngine.Debug.LogError($"Parameters are Null for task: {selectedTask}");
            }

            // A null method only gets logged above, so Invoke then throws and the catch turns it
            // into false. The cast requires the task method to return bool.
            bool result = (bool)wantTask.Invoke(this, parametersForTask);


            if (result == true)
            {
                return true;
            }
        }
        catch (Exception errorMessage)
        {
            // Create a new StackTrace object from the exception
            StackTrace stackTrace = new StackTrace(errorMessage, true);

            // Get the last frame
            StackFrame lastFrame = stackTrace.GetFrame(stackTrace.FrameCount - 1);

            // Get the file line number
            int fileLineNumber = lastFrame.GetFileLineNumber();
            // Handle missing elements
            UnityEngine.Debug.LogError($"Checks() : Error, (source:{fileLineNumber}) " + errorMessage.Message);
        }


        //if we made it here, dont drain!
        return false;
    }


    #endregion



    /// <summary>
    /// Snaps a position to the nearest multiple of 3 on each axis, so each section covers about 1.5
    /// units either side of its key. Math.Round rounds halves to even: (4.4, 7.6) gives (3, 9),
    /// while 4.5 and 7.5 both give 6.
    /// </summary>
    public Vector2Int GetJobSection(Vector2 position)
    {
        float posX = position.x;
        float posY = position.y;

        float divx = (posX) / 3f;
        float divy = (posY) / 3f;

        // Round to nearest integer
        int roundedDivX = (int)Math.Round(divx);
        int roundedDivY = (int)Math.Round(divy);

        // Multiply back to get the original scale
        int finalX = roundedDivX * 3;
        int finalY = roundedDivY * 3;

        return new Vector2Int(finalX, finalY);
    }




    /// <summary>
    /// Files tracked jobs, carry items, supply requests and harvestable objects into jobFullDic
    /// under their section, tagged with the task type: tracked jobs keep their own task, carries
    /// use Carry, requests Supply and harvestables Interact. Entries already flagged as added are
    /// skipped, so repeated calls add only new ones, and nothing is removed here. If an exception
    /// stops a loop, entries already flagged stay filed and unflagged ones are picked up on a later
    /// call.
    /// </summary>
    private void PutJobsIntoDict() //going to move jobs into a dictionary by sections, and check by section, expected to increase performance gains
    {
        try
        {
            // The collections are created lazily with starting capacities, so this method can run
            // before anything else fills them.
            if (trackedJobs == null)
            {
                trackedJobs = new List<TrackingJob>(5000);
            }
            if (jobFullDic == null)
            {
                jobFullDic = new Dictionary<Vector2Int, List<JobDicEntry>>(100);
            }
            if (itemsToCarry == null)
            {
                itemsToCarry = new List<CarryItem>(100);
            }
            if (itemsRequested == null)
            {
                itemsRequested = new List<RequestedItem>(50);
            }
            if (brain_HarvestableObjects == null)
            {
                brain_HarvestableObjects = new List<HarvestableObject>(250);
            }


            if (trackedJobs.Count > 0)
            {
                foreach (TrackingJob job in trackedJobs)
                {
                    if (job.jobAddedToDic == false)
                    {
                        // A tracked job's stored position is used; the other sources use their
                        // object's current transform position.
                        Vector2Int jobPos = job.positionOfJob;

                        Vector2Int jobSec = GetJobSection(jobPos);


                        if (jobFullDic.TryGetValue(jobSec, out List<JobDicEntry> jobDicEs))
                        {
                            JobDicEntry jobDicEntry = new JobDicEntry()
                            {
                                trackedJob = job,
                                task = job.task,
                                sectionPos = jobSec,
                                simplePos = jobPos
                            };


                            jobDicEs.Add(jobDicEntry);


                            job.jobAddedToDic = true;
                        }
                        else
                        {
                            JobDicEntry jobDicEntry = new JobDicEntry()
                            {
                                trackedJob = job,
                                task = job.task,
                                sectionPos = jobSec,
                                simplePos = jobPos
                            };
                            // After a failed TryGetValue the out list is null, so a fresh list is
                            // created and added for this section.
                            if (jobDicEs == null)
                            {
                                jobDicEs = new List<JobDicEntry>(10);
                            }
                            jobDicEs.Add(jobDicEntry);
                            jobFullDic.TryAdd(jobSec, jobDicEs);

                            job.jobAddedToDic = true;



                        }


                    }
                }
            }


            if (itemsToCarry.Count > 0)
            {
                foreach (CarryItem carryItem in itemsToCarry)
                {
                    if (carryItem.addedToDict == false)
                    {
                        GameObject carryObj = carryItem.obToCarry;
                        Vector3 objPos = carryObj.transform.position;
                        Vector2Int jobSec = GetJobSection(objPos);

                        if (jobFullDic.TryGetValue(jobSec, out List<JobDicEntry> jobDicEs))
                        {
                            JobDicEntry carryDicEntry = new JobDicEntry()
                            {
                                carryJob = carryObj,
                                task = Manager.PossibleTasks.Carry,
                                sectionPos = jobSec,
                                simplePos = objPos
                            };


                            jobDicEs.Add(carryDicEntry);


                            carryItem.addedToDict = true;
                        }
                        else
                        {
                            JobDicEntry carryDicEntry = new JobDicEntry()
                            {
                                carryJob = carryObj,
                                task = Manager.PossibleTasks.Carry,
                                sectionPos = jobSec,
                                simplePos = objPos
                            };
                            if (jobDicEs == null)
                            {
                                jobDicEs = new List<JobDicEntry>(10);
                            }
                            jobDicEs.Add(carryDicEntry);

                            jobFullDic.TryAdd(jobSec, jobDicEs);

                            carryItem.addedToDict = true;

                        }

                    }

                }



            }


            if (itemsRequested.Count > 0)
            {
                foreach (RequestedItem reqItem in itemsRequested)
                {
                    if (reqItem.addedToDict == false)
                    {
                        // Supply entries are placed at the position of the building that made the
                        // request.
                        Vector3 worldPos = reqItem.buildingWhoRequested.transform.position;

                        Vector2Int jobSec = GetJobSection(worldPos);


                        if (jobFullDic.TryGetValue(jobSec, out List<JobDicEntry> jobDicEs))
                        {

                            JobDicEntry requestDicEntry = new JobDicEntry()
                            {
                                requestJob = reqItem,
                                task = Manager.PossibleTasks.Supply,
                                sectionPos = jobSec,
                                simplePos = worldPos
                            };


                            jobDicEs.Add(requestDicEntry);


                            reqItem.addedToDict = true;
                        }
                        else
                        {
                            JobDicEntry requestDicEntry = new JobDicEntry()
                            {
                                requestJob = reqItem,
                                task = Manager.PossibleTasks.Supply,
                                sectionPos = jobSec,
                                simplePos = worldPos
                            };
                            if (jobDicEs == null)
                            {
                                jobDicEs = new List<JobDicEntry>(10);
                            }
                            jobDicEs.Add(requestDicEntry);

                            jobFullDic.TryAdd(jobSec, jobDicEs);

                            reqItem.addedToDict = true;

                        }

                    }

                }



            }



            if (brain_HarvestableObjects.Count > 0)
            {
                foreach (HarvestableObject harvestObj in brain_HarvestableObjects)
                {
                    if (harvestObj.addedToDict == false)
                    {
                        // Harvestable objects are placed by their transformRef position at the
                        // time they are filed.
                        Vector3 objPos = harvestObj.transformRef.position;
                        Vector2Int jobSec = GetJobSection(objPos);

                        if (jobFullDic.TryGetValue(jobSec, out List<JobDicEntry> jobDicEs))
                        {
                            JobDicEntry harvestDicEntry = new JobDicEntry()
                            {
                                harvestJob = harvestObj,
                                task = Manager.PossibleTasks.Interact,
                                sectionPos = jobSec,
                                simplePos = objPos
                            };


                            jobDicEs.Add(harvestDicEntry);


                            harvestObj.addedToDict = true;

                        }
                        else
                        {
                            JobDicEntry harvestDicEntry = new JobDicEntry()
                            {
                                harvestJob = harvestObj,
                                task = Manager.PossibleTasks.Interact,
                                sectionPos = jobSec,
                                simplePos = objPos
                            };
                            if (jobDicEs == null)
                            {
                                jobDicEs = new List<JobDicEntry>(10);
                            }
                            jobDicEs.Add(harvestDicEntry);

                            jobFullDic.TryAdd(jobSec, jobDicEs);

                            harvestObj.addedToDict = true;

                        }


                    }


                }

            }


        }
        catch (Exception errorMessage)
        {
            // Create a new StackTrace object from the exception
            StackTrace stackTrace = new StackTrace(errorMessage, true);

            // Get the last frame
            StackFrame lastFrame = stackTrace.GetFrame(stackTrace.FrameCount - 1);

            // Get the file line number
            int fileLineNumber = lastFrame.GetFileLineNumber();
            UnityEngine.Debug.LogError($"Error in PutJobsIntoDict() : Error, (source:{fileLineNumber}) " + errorMessage.Message);
        }


    }


    /// <summary>
    /// Maps an index n to a cell in square rings around origin: n = 0 is the origin, and ring k
    /// covers indices up to (2k+1)^2. Example: n = 5 gives sqrt(5) = 2.24, so layer = ceil(0.62) =
    /// 1, sideLength = 2 and maxN = 1.
    /// </summary>
    private (int x, int y) GetSpiralCoordinates(Vector2Int origin, int n)
    {
        // n = 0 is handled apart because the ring formula below would give layer 0 and divide
        // nothing useful.
        if (n == 0)
        {
            return (origin.x, origin.y); // The origin is the first coordinate
        }

        // For n = 1 layer is 0, sideLength 0 and maxN 1, so the left-side branch returns the
        // origin again. From n = 2 on, ring k covers n from (2k-1)^2 + 1 to (2k+1)^2, 8k cells.
        int layer = (int)Math.Ceiling((Math.Sqrt(n) - 1) / 2); // Determine the current ring
        int sideLength = 2 * layer; // Length of each side of the current ring
        int maxN = (sideLength - 1) * (sideLength - 1);

        // Ring 1, relative to origin: n = 3 gives (1,1) and n = 4 gives (1,0), walking down the
        // right edge.
        if (n >= maxN + sideLength && n < maxN + 2 * sideLength)
        {
            // If the number is on the right side of the ring
            int x = origin.x + layer;
            int y = origin.y + (layer - (n - (maxN + sideLength)));
            return (x, y);
        }

        // Ring 1: n = 5 gives (1,-1) and n = 6 gives (0,-1), walking left along the bottom edge.
        if (n >= maxN + 2 * sideLength && n < maxN + 3 * sideLength)
        {
            // If the number is on the bottom side of the ring
            int x = origin.x + (layer - (n - (maxN + 2 * sideLength)));
            int y = origin.y - layer;
            return (x, y);
        }

        // The left side has no upper bound and runs through the ring's last index: ring 1 maps n =
        // 7, 8, 9 to (-1,-1), (-1,0), (-1,1).
        if (n >= maxN + 3 * sideLength)
        {
            // If the number is on the left side of the ring
            int x = origin.x - layer;
            int y = origin.y + (-layer + (n - (maxN + 3 * sideLength)));
            return (x, y);
        }

        {
            // If the number is on the top side of the ring
            int x = origin.x + (-layer + (n - maxN));
            // Top side, starting one cell in from the left corner: ring 1 maps n = 2 to (0,1);
            // ring 2 maps n = 10, 11, 12 to x = -1, 0, 1 at y = 2.
            int y = origin.y + layer;
            return (x, y);
        }
    }
}
