/*
 * Finishes or cancels a building move, decides where each kind of building may be placed, and
 * drives several UI and state helpers: a damped spring step, scroll-menu mapping, the little-guy
 * tab bar with its bulk focus toggles, and the weather flags. During a move,
 * CheckBuildingMoveFinish reads mousePos, mouseDelta and hoveredData each call and asks
 * CanPlaceBuilding whether the drop is allowed. On a valid drop it moves the building data from
 * buildMove_OriginalData to hoveredData and rescans pathfinding around both cells.
 * ResetBuildingMove returns the building to its last placed position without touching tile data.
 * The focus toggles flip shared lgh_ flags that LGH_CheckButtonStuff recomputes, write them to
 * guys, then refresh slot checkboxes through CheckLittleGuySlotButtons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Linq;
using System.Diagnostics;
using Pathfinding;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using MessagePack;

using System.IO.Compression;

public partial class Manager : MonoBehaviour
{
    /// <summary>
    /// The held animal is dropped on its own check, so an animal and a guy can both be handled in
    /// one call; the guy branches are mutually exclusive.
    /// </summary>
    private void CheckNDropAnimalORGuy()
    {
        if (heldAnimal != null)
        {
            DropAnimal();
        }
        if (guyIsHeld && currentGuy != null)
        {
            DropGuy();
        }
        else if (!guyIsHeld && guySelected && currentGuy != null)
        {
            // The guy was only selected, not carried, so selection and reference are both dropped
            // and no guy stays targeted.
            guySelected = false;
            currentGuy = null;
            holdingAnimalOrGuy = false;
        }
        else if (currentGuy != null)
        {
            // The guy reference is kept here; only the holding flag is cleared.
            holdingAnimalOrGuy = false;
        }
    }

    /// <summary>
    /// Called while a move is active: returns false when the move is cancelled (no target or right
    /// click) and true otherwise, including frames where nothing was placed.
    /// </summary>
    private bool CheckBuildingMoveFinish(bool mouseLDown, bool mouseRDown, bool external = false)
    {
        // Cell under the mouse; it gives the placement centre and the cell passed to the beehive
        // UI check.
        Vector3Int pos = farmTilemap.WorldToCell(mousePos);

        // Without a target there is nothing to move, so state is cleared and the move reported as
        // cancelled.
        if (buildMoveUI_Target == null)
        {
            ResetBuildingMove();
            return false;
        }

        //set pos of ui holder when near snapback
        float distanceFromTarget = Mathf.Sqrt(Mathf.Pow(mouseDelta.x, 2) + Mathf.Pow(mouseDelta.y, 2));
        // distanceFromTarget is the length of mouseDelta; within 0.15 units the holder snaps one
        // unit above the highlighter, otherwise it follows the mouse one unit up. For example a
        // delta of (0.09, 0.12) gives exactly 0.15 and snaps.
        Vector3 uiHolderAbove = new Vector3(0, 1.0f, 0);
        if (distanceFromTarget <= 0.15f)
        {
            Vector3 snapbackPos = highlighterObject.transform.position + uiHolderAbove;
            // The position comparison means the snap sound plays only on the frame the holder
            // first reaches the snap point, not on every frame it stays there.
            if (buildMoveUI_Target.transform.position != snapbackPos)
            {
                buildMoveUI_Target.transform.position = snapbackPos;
                //audio
                if (audioManagerSet)
                {
                    AudioClip[] clips = audioManager.buildingMove;
                    // The int overload of Random.Range excludes its upper bound, so the index
                    // stays within the clip array.
                    int audioval = UnityEngine.Random.Range(0, clips.Length);
                    audioManager.PlayAudio_SoundEffect(clips[audioval], 1.2f, "build_move");
                }
            }
        }
        else
        {
            buildMoveUI_Target.transform.position = mousePos + uiHolderAbove;
        }

        // Right click cancels before the placement check, so it wins even when the left button is
        // also down.
        if (mouseRDown)
        {
            ResetBuildingMove();
            return false;
        }

        //place down
        if (mouseLDown && CanPlaceBuilding(hoveredData, buildMoveUI_Target.dataRef))
        {
            // Cell coordinates mark the cell corner; adding half a unit centres the building, so
            // cell (3, -2) becomes (3.5, -1.5).
            Vector3 pos2 = pos + new Vector3(0.5f, 0.5f, 0);
            buildMoveUI_Target.transform.position = pos2;
            //set new data pos
            hoveredData.isOccupied = true;
            hoveredData.buildRef = buildMoveUI_Target.transform;
            // The building data is copied to the new tile before the original tile's field is
            // nulled below; reversing the order would lose it.
            hoveredData.buildingData = buildMove_OriginalData.buildingData;
            //particles
            EmitParticles(particle_HarvestDust, 9, hoveredData.tilePos + new Vector2(0.5f, 0.5f));
            //check stuff
            InteractWithBuilding(buildMoveUI_Target, null, 0);
            //rescan paths 
            ReScan(pos2);
            // Both the new centre and the old snapback position are rescanned so the pathfinding
            // graph reflects the freed cell as well as the newly blocked one.
            ReScan(buildMove_SnapbackPos);

            //set old data as not occupied
            buildMove_OriginalData.isOccupied = false;
            // The old tile is cleared only after the new tile is filled, so the building data is
            // never held by neither.
            buildMove_OriginalData.buildRef = null;
            buildMove_OriginalData.buildingData = null;
            //share data to plot
            GameObject mob = buildMoveUI_Target.gameObject;
            buildMoveUI_Target.isPlaced = true;
            buildMoveUI_Target.isSelectedForMove = false;
            // currentPos is updated so a later ResetBuildingMove returns the building here rather
            // than to its old cell.
            buildMoveUI_Target.currentPos = pos2;
            //set scanned bools
            if (mob.TryGetComponent(out Sprinkler spr))
                spr.scanned = false;
            // Clearing scanned on a sprinkler, beehive or auto seeder marks it as not yet scanned
            // at its new cell.
            if (mob.TryGetComponent(out Beehive bee))
                bee.scanned = false;
            if (mob.TryGetComponent(out AutoSeeder seeder))
                seeder.scanned = false;
            //reset values
            buildMoveUI_Target = null;
            // Same state reset as ResetBuildingMove, except the building is not sent back to
            // currentPos.
            buildMove_IsMoving = false;
            buildMove_OriginalData = null;
            fingerWasDownOnABuilding = false;
            //only run stuff on mouse usage and if UI oab is still active
            if (buildMoveUI_Ob.activeSelf)
                buildMoveUI_Ob.SetActive(false);

            // The Image component is fetched once and cached in the field.
            if (buildMoveUI_Image == null)
                buildMoveUI_Image = buildMoveUI_Ob.GetComponent<Image>();
            buildMoveUI_Image.enabled = true;


            CheckBeehiveUIStuff(null, pos);
        }




        // Reached when the left button is up or CanPlaceBuilding refused the tile; the move stays
        // active.
        return true;
    }
    /// <summary>
    /// Passes the left button as pressed so the placement branch runs; whether anything is placed
    /// still depends on CanPlaceBuilding for the current hoveredData.
    /// </summary>
    public void CheckBuildingMoveFinishExternal()
    {
        //ensure the LMB is down so we can actually confirm the change
        CheckBuildingMoveFinish(true, false, true);
    }
    /// <summary>
    /// Builds guyHolder with its LineRenderer only when it is missing, so repeated calls reuse the
    /// same object and renderer settings.
    /// </summary>
    private void CheckGuyHolderNull()
    {
        if (guyHolder == null)
        {
            guyHolder = new GameObject();
            guyHolder.transform.SetAsFirstSibling();
            guyRend = guyHolder.AddComponent<LineRenderer>();
            guyRend.startWidth = 0.2f;
            guyRend.endWidth = 0.2f;
            guyRend.numCornerVertices = 4;

            guyRend.material = unlitSprite;
            guyRend.sortingLayerID = sortingLayerIdHovering;
            guyRend.startColor = ui_baseColor;
            guyRend.endColor = ui_baseColor;
        }
    }
    /// <summary>
    /// Cancels a move: the building returns to currentPos, its last placed position, and no tile
    /// data changes because tile data is only rewritten on a successful drop. Dust is emitted only
    /// if the move had started and the original tile is known.
    /// </summary>
    private void ResetBuildingMove()
    {
        //reset building back to previous position
        if (buildMoveUI_Target != null)
        {
            buildMoveUI_Target.transform.position = buildMoveUI_Target.currentPos;
            if (buildMove_IsMoving && buildMove_OriginalData != null)
            {
                EmitParticles(particle_HarvestDust, 9,
                    buildMove_OriginalData.tilePos + new Vector2(0.5f, 0.5f));
            }

            InteractWithBuilding(buildMoveUI_Target, null, 0);

            //for holders
            buildMoveUI_Target.isPlaced = true;
            buildMoveUI_Target.isSelectedForMove = false;
            InteractHolder holder;
            if (buildMoveUI_Target.TryGetComponent(out holder))
            {
                // unHoverEvent may have no listeners, hence the null-conditional invoke.
                holder.unHoverEvent?.Invoke();
			}

			//reset all stuff
			buildMoveUI_Target = null;
        }
        // These resets run even when there was no target, so a half-finished move state is always
        // cleared.
        buildMove_IsMoving = false;
        buildMove_OriginalData = null;
        fingerWasDownOnABuilding = false;

        //only run stuff on mouse usage and if UI oab is still active
        if (buildMoveUI_Ob.activeSelf)
            buildMoveUI_Ob.SetActive(false);

		if (buildMoveUI_Image == null)
			buildMoveUI_Image = buildMoveUI_Ob.GetComponent<Image>();
        buildMoveUI_Image.enabled = true;

        CheckBeehiveUIStuff(null, Vector3Int.zero);
    }
    /// <summary>
    /// Checks the four neighbours in the fixed order left, up, right, down and returns the offset
    /// to the first one holding a building tile that is not previousPoint, or outsideTheMapBase if
    /// none does. For example, with midPos (5,5), previousPoint (4,5) and tiles at (5,6) and (6,5),
    /// up wins and (0,1) is returned. Excluding previousPoint keeps a caller stepping tile by tile
    /// along a chain from turning back.
    /// </summary>
    private Vector2Int CheckDirection(Vector2Int midPos, Vector2Int previousPoint)
    {
        Vector2Int t = outsideTheMapBase;

        Vector2Int leftPos = midPos + new Vector2Int(-1, 0);
        Vector2Int rightPos = midPos + new Vector2Int(1, 0);
        Vector2Int upPos = midPos + new Vector2Int(0, 1);
        Vector2Int downPos = midPos + new Vector2Int(0, -1);

        if (leftPos != previousPoint && buildingTilemap.GetTile((Vector3Int)leftPos) != null)
        {
            t = leftPos - midPos;
        }
        else if (upPos != previousPoint && buildingTilemap.GetTile((Vector3Int)upPos) != null)
        {
            t = upPos - midPos;
        }
        else if (rightPos != previousPoint && buildingTilemap.GetTile((Vector3Int)rightPos) != null)
        {
            t = rightPos - midPos;
        }
        else if (downPos != previousPoint && buildingTilemap.GetTile((Vector3Int)downPos) != null)
        {
            t = downPos - midPos;
        }
        return t;
    }

    /// <summary>
    /// One step of a damped spring with semi-implicit Euler integration: velocity is updated first
    /// and then used to move the value. For example, stiffness 100, damping 10, value 0, target 1,
    /// velocity 0 and delta 0.02 give friction 0.8, force 2, velocity 2 and a new value of 0.04.
    /// </summary>
    public static void SpringCalculation(SpringValue spring, float targetValue, float delta = 0.02f)
    {
        spring.targetValue = targetValue;
		// Capping delta at 0.02 keeps a long frame from taking one oversized step that overshoots.
		if (delta > 0.02f) delta = 0.02f;

		// Max clamps friction at zero, so when damping times delta exceeds 1 the old velocity is
		// dropped rather than reversed.
		float friction = Mathf.Max(0, 1 - spring.damping * delta);

        float leftForce = (targetValue - spring.currentValue) * spring.stiffness * delta;
        spring.currentVelocity = leftForce + spring.currentVelocity * friction;

        spring.currentValue += spring.currentVelocity * delta;

        float distance = Mathf.Abs(spring.currentValue - targetValue);
        float speed = Mathf.Abs(spring.currentVelocity);
		
		// Snaps to the target once both distance and speed fall below their thresholds, ending
		// endless tiny oscillations.
		if (distance < spring.valueThreshold && speed < spring.velocityThreshold)
		{
			spring.currentValue = targetValue;
			spring.currentVelocity = 0;
		}
	}

    /// <summary>
    /// Moves the active scrollbar by scrollDelta scaled by scrollSpeed / amountOfSteps, subtracted
    /// so positive deltas lower the value. For example, value 0.5, delta 1, scrollSpeed 1 and 4
    /// steps give 0.25. If amountOfSteps is zero, an infinite target clamps to 0 and a NaN target
    /// fails IsFinite and becomes 0. Errors are logged, not rethrown.
    /// </summary>
    private void ScrollViaMouse(float scrollDelta)
    {
        try
        {
            float target = activeScroll != null && activeScroll.scrollbar != null ? activeScroll.scrollbar.value - scrollDelta * (scrollSpeed / activeScroll.amountOfSteps) : 0f;

            if (target < 0)
                target = 0;
            else if (target > 1)
                target = 1;
            if (activeScroll != null)
                activeScroll.scrollbar.value = float.IsFinite(target) ? Mathf.Clamp01(target) : 0;
        }
        catch (Exception ex)
        {
            Debug.LogError("ScrollViaMouse(): Error " + ex.Message);
        }
    }
    /// <summary>
    /// Puts the scrollbar back to 0; scrollHappened is set only when a scrollbar exists.
    /// </summary>
    public void ResetActiveScrollbar()
    {
        if (activeScroll == null)
            return;
        if (activeScroll.scrollbar == null)
            return;
        if (activeScroll != null)
            activeScroll.scrollbar.value = 0;
        scrollHappened = true;
    }

    /// <summary>
    /// Maps scrollbar value 0 to 1 linearly onto the menu's local y between minHeight and
    /// maxHeight; with 0 and 800, a value of 0.25 gives y 200. x and z are always reset to 0.
    /// </summary>
    public void ScrollMenu()
    {
        if (activeMenu == null)
        {
            Debug.Log("ScrollMenu() : missing activeMenu ref, exit early");
            return;
        }
        if (activeScroll == null || activeScroll.scrollbar == null)
        {
            Debug.Log("ScrollMenu() : missing activeScroll ref, exit early");
            return;
        }
        scrollHappened = true;


        activeMenu.transform.localPosition = new Vector3(0, Mathf.Lerp(activeScroll.minHeight, activeScroll.maxHeight, activeScroll.scrollbar.value), 0);
    }

    private void LGH_SetGuyAmountText()
    {
        lgh_guyAmountText.text = littleGuys.Count.ToString();
    }
    /// <summary>
    /// Adds one tab per guy type, skipping None and Starter, and does nothing if a tab for the type
    /// already exists. The label and hover translation keys are built from the lowercased type
    /// name, and the icon takes the guy's sprite colour, or white when no guy is given.
    /// </summary>
    private void LGH_SetupTab(GuyType type, LittleGuy guy = null)
    {
        if (type == GuyType.None || type == GuyType.Starter)
            return;

        if (lgh_guyTabs.Find(x => x.type == type) == null)
        {
            GameObject ha = UnityEngine.Object.Instantiate(lgh_tabWithin, lgh_tabWithin.transform.position, Quaternion.identity, lgh_tabBar);

            Transform textRef = ha.transform.Find("LabelText");
            Translator t = textRef.GetComponent<Translator>();
            t.storeBaseKey = "ui.guylabel." + type.ToString().ToLower();
            t.GetReference();
            t.ReloadKey();

            ha.transform.Find("GuyIcon").GetComponent<Image>().color = guy == null ? Color.white : guy.spriteRenderer.color;

            Button sort = ha.GetComponent<Button>();
            // Listeners are cleared first so a click runs only the sort added below.
            sort.onClick.RemoveAllListeners();
            // The SortingHandler is resolved once here and captured by the click lambda, falling
            // back to a scene search when no instance is set.
            SortingHandler test = SortingHandler.instance != null ? SortingHandler.instance : UnityEngine.Object.FindAnyObjectByType<SortingHandler>();
            sort.onClick.AddListener(() => { test.LGH_SortLittleGuys((int)type); });

            var butHov = ha.GetComponent<ButtonHover>();
            Translator bh = butHov.GetComponent<Translator>();
            // The hover key uses the guy's own type when a guy is passed, otherwise the tab type.
            bh.storeBaseKey = "ui.guylabel.sort." + (guy == null ? type : guy.type).ToString().ToLower();
            bh.GetReference();
            bh.ReloadKey();

            LittleGuyTab newTab = new LittleGuyTab
            {
                tabRef = ha,
                tabBackground = ha.GetComponent<Image>(),
                textRef = textRef.GetComponent<TMP_Text>(),
                type = type
            };

            lgh_guyTabs.Add(newTab);
            // The tab bar is laid out again after each new tab so widths stay even.
            LGH_SortTab();
        }

    }

    /// <summary>
    /// Splits the bar width evenly between tabs: each tab is its share minus 20, clamped to
    /// 60..300, and centred in its share measured from the bar's left edge. For example, a width of
    /// 900 with 3 tabs gives shares of 300, tab width 280 and x positions -300, 0 and 300. Tabs
    /// without a RectTransform are skipped.
    /// </summary>
    private void LGH_SortTab()
    {
        float barWidth = lgh_tabBar.rect.width;
        int divider = lgh_guyTabs.Count;

        if (divider == 0)
            return;

        float num = barWidth / divider;

        float offset = 10;
        float maxWidth = 300;
        float finalWidth = Mathf.Clamp((num) - (offset * 2), 60, maxWidth);

        for (int i = 0; i < divider; i++)
        {
            RectTransform temp;
            if (lgh_guyTabs[i].tabRef.TryGetComponent(out temp))
            {
                temp.sizeDelta = new Vector2(finalWidth, temp.sizeDelta.y);
                float offs = -(barWidth / 2) + (num * i) + (num / 2);

                temp.anchoredPosition = new Vector2(offs, 0);
            }
        }
    }

    /// <summary>
    /// For each focus, the result is true only if every guy of the given type has it (every guy
    /// when the type is None); with no matching guys all five stay true. The label says "All" for
    /// None or Starter. Results are stored in the lgh_ flags the toggles flip and returned in the
    /// order carry, harvest, plant, water, fishing.
    /// </summary>
    public bool[] LGH_CheckButtonStuff(GuyType type)
    {
        // This is the same list object, not a copy.
        List<LittleGuy> viableLittleGuys = littleGuys;
        int totalCount = viableLittleGuys.Count;

        bool allFocusCarry = true;
        bool allFocusHarvest = true;
        bool allFocusPlant = true;
        bool allFocusWater = true;
        bool allEnableFishing = true;

        for (int i = 0; i < totalCount; i++)
        {
            LittleGuy guy = viableLittleGuys[i];

            if (type == GuyType.None || guy.type == type)
            {
                if (!guy.focus_Carry)
                    allFocusCarry = false;
                if (!guy.focus_Harvest)
                    allFocusHarvest = false;
                if (!guy.focus_Plant)
                    allFocusPlant = false;
                if (!guy.focus_Water)
                    allFocusWater = false;
                if (!guy.enable_Fishing)
                    allEnableFishing = false;
            }
        }

        string text = type == GuyType.None || type == GuyType.Starter ? "All" : type.ToString();

        // Convert.ToInt32 turns false into 0 and true into 1, selecting the unchecked or checked
        // sprite.
        lgh_guyfocusCarry.sprite = focusButtonCheckBoxes[Convert.ToInt32(allFocusCarry)];
        lgh_guyfocusCarry.transform.parent.gameObject.GetComponent<ButtonHover>().hoverText = "Set " + text + " Focus Carry";
        lgh_guyfocusHarvest.sprite = focusButtonCheckBoxes[Convert.ToInt32(allFocusHarvest)];
        lgh_guyfocusHarvest.transform.parent.gameObject.GetComponent<ButtonHover>().hoverText = "Set " + text + " Focus Harvest";
        lgh_guyfocusPlant.sprite = focusButtonCheckBoxes[Convert.ToInt32(allFocusPlant)];
        lgh_guyfocusPlant.transform.parent.gameObject.GetComponent<ButtonHover>().hoverText = "Set " + text + " Focus Plant";
        lgh_guyfocusWater.sprite = focusButtonCheckBoxes[Convert.ToInt32(allFocusWater)];
        lgh_guyfocusWater.transform.parent.gameObject.GetComponent<ButtonHover>().hoverText = "Set " + text + " Focus Water";
        lgh_guyEnableFishing.sprite = focusButtonCheckBoxes[Convert.ToInt32(allEnableFishing)];
        lgh_guyEnableFishing.transform.parent.gameObject.GetComponent<ButtonHover>().hoverText = "Set " + text + " Fishing Enabled";

        lgh_focusCarry = allFocusCarry;
        lgh_focusHarvest = allFocusHarvest;
        lgh_focusPlant = allFocusPlant;
        lgh_focusWater = allFocusWater;
        lgh_enableFishing = allEnableFishing;
        dp_set = false;
        return new bool[] { allFocusCarry, allFocusHarvest, allFocusPlant, allFocusWater, allEnableFishing };
    }

    /// <summary>
    /// Flips the shared carry flag and writes it to every guy matching lgh_currentSortGuyType
    /// (every guy when None). If LGH_CheckButtonStuff found even one guy without carry, the flag is
    /// false, so the first click turns carry on for all of them.
    /// </summary>
    public void LGH_FocusCarry()
    {
        lgh_focusCarry = !lgh_focusCarry;

        for (int i = 0; i < littleGuys.Count; i++)
        {
            LittleGuy temp = littleGuys[i];
            if (lgh_currentSortGuyType == GuyType.None || temp.type == lgh_currentSortGuyType)
                temp.focus_Carry = lgh_focusCarry;
        }

        lgh_guyfocusCarry.sprite = focusButtonCheckBoxes[Convert.ToInt32(lgh_focusCarry)];
        CheckLittleGuySlotButtons();
    }
    /// <summary>
    /// Same pattern as LGH_FocusCarry, applied to harvest.
    /// </summary>
    public void LGH_FocusHarvest()
    {
        lgh_focusHarvest = !lgh_focusHarvest;

        for (int i = 0; i < littleGuys.Count; i++)
        {
            LittleGuy temp = littleGuys[i];
            if (lgh_currentSortGuyType == GuyType.None || temp.type == lgh_currentSortGuyType)
                temp.focus_Harvest = lgh_focusHarvest;
        }

        lgh_guyfocusHarvest.sprite = focusButtonCheckBoxes[Convert.ToInt32(lgh_focusHarvest)];
        CheckLittleGuySlotButtons();
    }
    /// <summary>
    /// Same pattern, applied to plant.
    /// </summary>
    public void LGH_FocusPlant()
    {
        lgh_focusPlant = !lgh_focusPlant;

        for (int i = 0; i < littleGuys.Count; i++)
        {
            LittleGuy temp = littleGuys[i];
            if (lgh_currentSortGuyType == GuyType.None || temp.type == lgh_currentSortGuyType)
                temp.focus_Plant = lgh_focusPlant;
        }

        lgh_guyfocusPlant.sprite = focusButtonCheckBoxes[Convert.ToInt32(lgh_focusPlant)];
        CheckLittleGuySlotButtons();
    }
    /// <summary>
    /// Same pattern, applied to water.
    /// </summary>
    public void LGH_FocusWater()
    {
        lgh_focusWater = !lgh_focusWater;

        for (int i = 0; i < littleGuys.Count; i++)
        {
            LittleGuy temp = littleGuys[i];
            if (lgh_currentSortGuyType == GuyType.None || temp.type == lgh_currentSortGuyType)
                temp.focus_Water = lgh_focusWater;
        }

        lgh_guyfocusWater.sprite = focusButtonCheckBoxes[Convert.ToInt32(lgh_focusWater)];
        CheckLittleGuySlotButtons();
    }
    /// <summary>
    /// Same pattern, applied to fishing, which is set on matching guys like the other focus flags.
    /// </summary>
    public void LGH_EnableFishing()
    {
        lgh_enableFishing = !lgh_enableFishing;

        for (int i = 0; i < littleGuys.Count; i++)
        {
            LittleGuy temp = littleGuys[i];
            if (lgh_currentSortGuyType == GuyType.None || temp.type == lgh_currentSortGuyType)
                temp.enable_Fishing = lgh_enableFishing;
        }

        lgh_guyEnableFishing.sprite = focusButtonCheckBoxes[Convert.ToInt32(lgh_enableFishing)];
        CheckLittleGuySlotButtons();
    }

    /// <summary>
    /// For each slot, shows one button per ability the guy has plus one for fishing and hides the
    /// rest. Each shown button takes the next ability in the order carry, harvest, plant, water,
    /// fishing. For example, a guy able only to harvest and water gets three buttons: harvest,
    /// water, fishing.
    /// </summary>
    private void CheckLittleGuySlotButtons()
    {
        for (int i = 0; i < littleGuySlots.Count; i++)
        {
            LittleGuySlots temp = littleGuySlots[i];
            LittleGuySlotHandler slot = temp.slotRef.GetComponent<LittleGuySlotHandler>();
            LittleGuy guy = temp.guyRef;
            // Starts at 1 for the fishing button, which is shown regardless of abilities.
            int enabledStuff = 1;

            if (guy.able_Carry)
                enabledStuff++;
            if (guy.able_Harvest)
                enabledStuff++;
            if (guy.able_Plant)
                enabledStuff++;
            if (guy.able_Water)
                enabledStuff++;

            // currentClampedVal holds the rank of the last ability given a button; -1 means none
            // yet, so each branch is taken at most once per slot.
            int currentClampedVal = -1;
            Button[] buttons = slot.focusButtons;
            for (int j = 0; j < buttons.Length; j++)
            {
                if (j < enabledStuff)
                {
                    Button but = buttons[j];
                    Transform img = but.transform.Find("CheckBox");
                    GameObject btn = but.gameObject;
                    if (!btn.activeSelf)
                        btn.SetActive(true);

                    if (guy.able_Carry && currentClampedVal < 1)
                    {
                        currentClampedVal = 1;
                        img.GetComponent<Image>().sprite =
                            focusButtonCheckBoxes[guy.focus_Carry ? 1 : 0];
                    }
                    else if (guy.able_Harvest && currentClampedVal < 2)
                    {
                        currentClampedVal = 2;
                        img.GetComponent<Image>().sprite =
                            focusButtonCheckBoxes[guy.focus_Harvest ? 1 : 0];
                    }
                    else if (guy.able_Plant && currentClampedVal < 3)
                    {
                        currentClampedVal = 3;
                        img.GetComponent<Image>().sprite =
                            focusButtonCheckBoxes[guy.focus_Plant ? 1 : 0];
                    }
                    else if (guy.able_Water && currentClampedVal < 4)
                    {
                        currentClampedVal = 4;
                        img.GetComponent<Image>().sprite =
                            focusButtonCheckBoxes[guy.focus_Water ? 1 : 0];
                    }
                    else if (currentClampedVal < 5)
                    {
                        currentClampedVal = 5;
                        img.GetComponent<Image>().sprite =
                            focusButtonCheckBoxes[guy.enable_Fishing ? 1 : 0];
                    }
                }
                else
                {
                    GameObject val = slot.focusButtons[j].gameObject;
                    if (val.activeSelf)
                        val.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Runs when inspector values change: pushes a changed overrideUnlockShop through the
    /// OverrideUnlockShop property and reloads the two counters, which read as 0 if the PlayerPrefs
    /// keys are absent.
    /// </summary>
    private void OnValidate()
    {
        if (overrideUnlockShop != currentShopOverride)
        {
            OverrideUnlockShop = overrideUnlockShop;
        }
        buildCount = PlayerPrefs.GetInt("buildCount");
        playCount = PlayerPrefs.GetInt("playCount");
    }

    /// <summary>
    /// Does nothing when value is false. Otherwise it records the weather type and sets the
    /// condition flags so only those of that type are on; rain particles are active only for Rain
    /// and WetThunder.
    /// </summary>
    public void SetWeather(Manager.WeatherType type, bool value = true)
    {
        if (!value) return;
        if (audioManagerSet)
            audioManager.StartWeather_Sounds(type);
        currentWeatherType = type;

        switch (type)
        {
            case WeatherType.Sunny:
                // Only the sunny case resets rainIntensityTimer.
                rainIntensityTimer = 0;
                rainy = false;
                thunder = false;
                sunny = true;
                cloudy = false;
                foggy = false;
                lightFog = false;
                denseFog = false;
                if (RainParticles.activeSelf)
                    RainParticles.SetActive(false);
                break;
            case WeatherType.Rain:
                sunny = false;
                thunder = false;
                rainy = true;
                cloudy = true;
                foggy = false;
                lightFog = false;
                denseFog = false;
                if (!RainParticles.activeSelf)
                    RainParticles.SetActive(true);
                break;
            case WeatherType.WetThunder:
                rainy = true;
                sunny = false;
                thunder = true;
                cloudy = true;
                foggy = false;
                lightFog = false;
                denseFog = false;
                if (!RainParticles.activeSelf)
                    RainParticles.SetActive(true);
                break;
            case WeatherType.DryThunder:
                rainy = false;
                thunder = true;
                sunny = false;
                cloudy = true;
                foggy = false;
                lightFog = false;
                denseFog = false;
                if (RainParticles.activeSelf)
                    RainParticles.SetActive(false);
                break;
            case WeatherType.Cloudy:
                cloudy = true;
                rainy = false;
                thunder = false;
                sunny = false;
                foggy = false;
                lightFog = false;
                denseFog = false;
                if (RainParticles.activeSelf)
                    RainParticles.SetActive(false);
                break;
            case WeatherType.LightFog:
            // Both fog levels share this case; the inner check decides which of lightFog or
            // denseFog is set.
            case WeatherType.DenseFog:
                foggy = true;
                cloudy = false;
                rainy = false;
                thunder = false;
                sunny = false;
                if (type == WeatherType.LightFog)
                {
                    lightFog = true;
                    denseFog = false;
                }
                else
                {
                    lightFog = false;
                    denseFog = true;
                }
                if (RainParticles.activeSelf)
                    RainParticles.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Requests a graph update over a 2 by 2 box centred on the given point, with zero depth on z.
    /// While a scan is running the request is dropped rather than queued.
    /// </summary>
    public void ReScan(Vector3 mousePos)
    {
        if (!aStarController.isScanning)
        {
            Bounds bounds = new Bounds
            {
                min = mousePos - new Vector3(1, 1, 0),
                max = mousePos + new Vector3(1, 1, 0),
            };
            aStarController.UpdateGraphs(bounds, 0.02f);
        }
    }
    /// <summary>
    /// Null or locked tiles are always refused. Object buildings need an unoccupied tile: a tree
    /// tap needs a planted crop with tree pollen, a fish trap a water or river tile, and any other
    /// object an empty, unplanted tile. Tile buildings are checked by the first set flag in the
    /// order ground, flooring, building, fertilizer, overhead.
    /// </summary>
    private bool CanPlaceBuilding(FarmTileData tile, BuildingData building)
    {
        if (tile == null || tile.locked)
            return false;
        if (building.isObject)
        {
            if (!tile.isOccupied)
            {
                if ((building.specialBuildingType == SpecialBuildingType.TreeTap && tile.isPlanted && tile.cropData.pollenType == PollenType.Tree) ||
                    (building.specialBuildingType == SpecialBuildingType.FishTrap && (tile.isWaterTile || tile.riverTile)) ||
                    (building.specialBuildingType != SpecialBuildingType.FishTrap && building.specialBuildingType != SpecialBuildingType.TreeTap && !tile.isPlanted && tile.cropData == null))
                    return true;
            }
        }
        else
        {

            if (building.tile_Ground)
            {
                // An unwatered farm tile is refused on a non-dirt tile whose farm map cell already
                // holds that same tile.
                if (building.buildingTile == farm_Unwatered && !tile.isDirt && isSameBuilding(tile, farmTilemap, building.buildingTile))
                    return false;
                // Ground is allowed on a non-dirt tile that is not water, or is water without a
                // building, as long as the farm map doesn't already show this tile. The water tile
                // reference is allowed whenever it differs from the current farm tile.
                if ((!tile.isDirt && ((!tile.isWaterTile) || (tile.isWaterTile && tile.buildingData == null)) &&
                    !isSameBuilding(tile, farmTilemap, building.buildingTile)) ||
                    (building == watertileRef && !isSameBuilding(tile, farmTilemap, building.buildingTile)))
                {
                    return true;
                }
            }
            else if (building.tile_Flooring)
            {
                // Ordinary flooring needs land and a bridge needs unoccupied water; either way the
                // tile must be undetailed, have no crop, and not already show this flooring.
                if (!tile.isDetailed &&
                    (((!tile.isWaterTile && building.buildingTile != bridgeTile) || (tile.isWaterTile && building.buildingTile == bridgeTile && !tile.isOccupied))) &&
                    (!tile.isPlanted && tile.cropData == null)
                    && !isSameBuilding(tile, flooringTilemap, building.buildingTile))
                    return true;
            }
            else if (building.tile_Building)
            {
                if (!tile.isOccupied && !tile.isDetailed && !tile.isPlanted && tile.cropData == null &&
                    !isSameBuilding(tile, buildingTilemap, building.buildingTile))
                {
                    return true;
                }
            }
            else if (building.tile_Fertilizer)
            {
                // Fertilizer goes only on dirt that has no fertilizer data yet.
                if (tile.isDirt)
                {
                    if (tile.fertilizerData == null || tile.fertilizerData.data == null)
                    {
                        return true;
                    }
                }
            }
            else if (building.tile_OverheadBuilding)
            {
                // && binds tighter than ||, so this reads (not locked and no crop) or (crop that
                // is not a tree). Locked tiles were refused at the top, so the first half reduces
                // to having no crop.
                if (!tile.locked && tile.cropData == null || tile.cropData != null && tile.cropData.pollenType != PollenType.Tree)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Compares the tile at the data's position on the given tilemap with the tile asset by
    /// reference.
    /// </summary>
    private bool isSameBuilding(FarmTileData data, Tilemap map, TileBase tile)
    {
        return map.GetTile((Vector3Int)data.tilePos) == tile;
    }
    
}
