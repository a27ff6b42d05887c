/*
 * Handles the per-frame pointer input for the Manager: it highlights what the cursor is over, and
 * runs the sickle's hold-to-harvest. It also routes clicks by collider tag, and carries animals,
 * little guys and eggs until they are dropped. SelectNGrab runs its steps in a fixed order and
 * returns true when the frame's input was consumed. The order is: hover update, drag-to-move
 * detection, harvesting, then press, release or hold handling. After that it moves the carried
 * object, handles the egg, and finishes any building move. State that must outlive one frame lives
 * in Manager fields, such as storedHoverOb, holdingMouse, heldAnimal, currentGuy, guyIsHeld,
 * currentlyHeldHatchable, hoveredHome and mouseSpring. DropAnimal and DropGuy undo the pickup
 * state that SelectNGrab sets up.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;
using Unity.Mathematics;
using MessagePack;
using System.IO.Compression;

public partial class Manager : MonoBehaviour
{
    /// <summary>
    /// Processes one frame of pointer input at world position mousePos, with timeDelta added to the
    /// hold timers. Returns true when something took the input this frame: a grabbed object, an
    /// interacted building, a completed harvest, a carried animal or guy, or a finished building
    /// move. It also returns true if CheckBuildingMoveFinish does. On an exception it logs and
    /// returns false.
    /// </summary>
    private bool SelectNGrab(Vector3 mousePos, Vector3Int cellPos, float timeDelta)
    {
        // Cleared on every call, so startedMinigame is true only for the frame in which the
        // fishing game was started below.
        startedMinigame = false;

        try
        {
            bool tablet = false;

            // While a building is waiting to be placed, the method returns before any hover,
            // harvest or grab logic, so placement input is not also treated as a click on the
            // world.
            if (placable && buildingToPlace != null)
            {
                return false;
            }

            // Casts along +z for 10 units against mask, and only accepts colliders whose z lies
            // between -0.1 and 0.1. Objects pushed off that depth band cannot be hovered or
            // clicked.
            RaycastHit2D hit = Physics2D.Raycast(mousePos, Vector3.forward, 10f, mask, -0.1f, 0.1f);

            // A failed hit gives a null collider, and every later branch reads hitColli or
            // hCIsNull instead of the hit struct.
            Collider2D hitColli = hit ? hit.collider : null;

            bool hCIsNull = hitColli == null;

            bool lmbDown = Input.GetMouseButtonDown(0);



            if (tablet && lmbDown && Input.touchCount > 0)
            {
                Touch firstFinger = Input.GetTouch(0);
                if (EventSystem.current.IsPointerOverGameObject(firstFinger.fingerId))
                {
                    return false;
                }
            }

            // Hover highlighting needs a collider under the cursor and the pointer not over UI.
            // Otherwise the else branch clears the previous highlight.
            if (!tablet && !hCIsNull && !mouseOverUI)
            {
                if (cursor != null)
                {
                    // By && precedence this reads (not build and not destruction mode) or (not a
                    // Guy). So the cursor shows as interactible everywhere except over a Guy while
                    // build or destruction mode is on.
                    if (!buildMode && !destructionMode || !hitColli.CompareTag("Guy"))
                    {
                        cursor.hoveringInteractible = true;
                    }
                }
                // Hover UI is only switched when the collider under the cursor changes, so the
                // component lookups below run once per new target and not every frame.
                if (hitColli != storedHoverOb)
                {
                    CheckStoredHoverToUnHover();

                    if (hitColli != null)
                    {
                        // Only the first matching component in this chain gets its hover UI turned
                        // on. An object carrying both a Beehive and a Sprinkler would only show
                        // the Beehive UI.
                        Transform hoverTrans = hitColli.transform;
                        if (hoverTrans.TryGetComponent(out Beehive behive))
                        {
                            behive.CheckBeehiveUIStuff(true);
                        }
                        else if (hoverTrans.TryGetComponent(out Sprinkler sprinkler))
                        {
                            sprinkler.CheckSprinklerUIStuff(true);
                        }
                        else if (hoverTrans.TryGetComponent(out JuiceBarrel juiceBarrel))
                        {
                            juiceBarrel.EnableHoverUI(true);
                        }
                        else if (hoverTrans.TryGetComponent(out CookingPot cookingPot))
                        {
                            cookingPot.EnableHoverUI(true);
                        }
                        else if (hoverTrans.TryGetComponent(out Oven oven))
                        {
                            oven.EnableHoverUI(true);
                        }
                        else if (hoverTrans.TryGetComponent(out Windmill windMill))
                        {
                            windMill.EnableHoverUI(true);
                        }
                        else if (hoverTrans.TryGetComponent(out FermentationRock fermentationRock))
                        {
                            fermentationRock.EnableHoverUI(true);
                        }
                        else if (hoverTrans.TryGetComponent(out UsefulBarrel usefulBarrel))
                        {
                            usefulBarrel.EnableHoverUI(true);
                        }
                        else if (hoverTrans.TryGetComponent(out AutoSeeder autoSeeder))
                        {
                            autoSeeder.HoverShowRange(true);
                        }
                    }

                    // Remembers the new target so the next change can turn its hover UI back off.
                    storedHoverOb = hitColli;
                }
            }
            else
            {
                if (cursor != null)
                {
                    cursor.hoveringInteractible = false;
                }

                // Also runs while the pointer is over UI, so a world object's hover panel is
                // hidden as soon as the cursor moves onto the interface, even if the same collider
                // is still hit.
                if (hitColli != storedHoverOb || mouseOverUI)
                {
                    if (!tablet || tablet && lmbDown)
                    {
                        if (storedHoverOb != null)
                        {
                            // The same component order as the enable chain, so the one component
                            // that was shown is the one switched off.
                            Transform unhoverTrans = storedHoverOb.transform;
                            if (unhoverTrans.TryGetComponent(out Beehive behive))
                            {
                                behive.CheckBeehiveUIStuff(false);
                            }
                            else if (unhoverTrans.TryGetComponent(out Sprinkler sprinkler))
                            {
                                sprinkler.CheckSprinklerUIStuff(false);
                            }
                            else if (unhoverTrans.TryGetComponent(out JuiceBarrel juiceBarrel))
                            {
                                juiceBarrel.EnableHoverUI(false);
                            }
                            else if (unhoverTrans.TryGetComponent(out CookingPot cookingPot))
                            {
                                cookingPot.EnableHoverUI(false);
                            }
                            else if (unhoverTrans.TryGetComponent(out Oven oven))
                            {
                                oven.EnableHoverUI(false);
                            }
                            else if (unhoverTrans.TryGetComponent(out Windmill windMill))
                            {
                                windMill.EnableHoverUI(false);
                            }
                            else if (unhoverTrans.TryGetComponent(out FermentationRock fermentationRock))
                            {
                                fermentationRock.EnableHoverUI(false);
                            }
                            else if (unhoverTrans.TryGetComponent(out UsefulBarrel usefulBarrel))
                            {
                                usefulBarrel.EnableHoverUI(false);
                            }
                            else if (unhoverTrans.TryGetComponent(out AutoSeeder autoSeeder))
                            {
                                autoSeeder.HoverShowRange(false);
                            }
                        }
                    }
                    // Stored even when hitColli is null, so after the cursor leaves every object,
                    // the next object entered is treated as a change.
                    storedHoverOb = hitColli;
                }
            }

            // Captured once before the press handling so the rest of the frame sees a consistent
            // view. holdingBird is updated by hand when an egg is picked up.
            bool moveMode = buildMove_IsMoving;
            bool holdingBird = currentlyHeldHatchable != null;

            bool lmb = Input.GetMouseButton(0);

            bool lmbUp = Input.GetMouseButtonUp(0);



            // Drag-to-move for buildings. The drag begins when the button is held while a building
            // move target is set. The press position is recorded on the first such frame and kept
            // until release.
            if (lmb)
            {
                if (fingerWasDownOnABuilding || buildMoveUI_Target != null)
                {
                    if (!fingerWasDownOnABuilding)
                    {
                        fingerWasDownOnABuilding = true;
                        fingerInitialDownPos = mousePos;
                    }

                    // Starts a move once the pointer has travelled more than 0.5 world units from
                    // the press point. For example, pressing at (2, 3) and dragging to (2.4, 3.4)
                    // gives about 0.57 and triggers MoveBuilding. Dragging to (2.3, 3.3) gives
                    // about 0.42 and does not.
                    if (!moveMode && Vector2.Distance(fingerInitialDownPos, mousePos) > 0.5f && buildMoveUI_Target != null)
                    {
                        MoveBuilding();
                    }
                }
            }
            else
            {
                // Releasing the button ends drag tracking, so the next press records a fresh
                // starting position.
                fingerWasDownOnABuilding = false;
            }



            // On release the harvest hold progress is dropped, together with its progress bar, and
            // the idle-frame counter is reset.
            if (lmbUp)
            {
                tick = 0;

                if (clickHarvestHoldOb.activeSelf)
                {
                    clickHarvestHoldOb.SetActive(false);
                    clickHoldHarvest = 0f;
                }
            }
            else if (!lmbDown && !lmb && harvestedAPlantViaHolding)
            {
                tick++;

                if (tick > 1)
                {
                    tick = 0;
                    harvestedAPlantViaHolding = false;
                }
            }
            // Hold-to-harvest applies only while the button is held with the sickle selected. A
            // plain click goes through the single HitPlant call only.
            bool sickleHeld = lmb && sickleTool;

            // While a mobile mark is being dragged, any harvest progress is cancelled so dragging
            // cannot also harvest the plant under the finger.
            if (holdDraggingMobileMark)
            {
                clickHoldHarvest = 0f;

                if (clickHarvestHoldOb.activeSelf)
                {
                    clickHarvestHoldOb.SetActive(false);
                }
            }
            else if ((lmbDown || sickleHeld) && overOwnedLand && !subAreaDragMode && hoveredData != null)
            {
                SpriteRenderer sprRend = hoveredData.objectRef;

                if (hoveredData.isPlanted && sprRend != null)
                {
                    // Called on the press frame and on every frame the sickle stays held over a
                    // planted tile, not only once per click.
                    HitPlant(sprRend.transform, null, SettingsHolder.Particles, false, true, false);

                    if (sickleHeld)
                    {
                        bool notSickleHarvestable = !SickleHarvestable(hoveredData);

                        // Progress is the sum of timeDelta over held frames, and it completes at
                        // 1. With timeDelta of about 0.0167 that takes about 60 frames. Progress
                        // is not reset when the cursor moves to another planted tile, only on
                        // completion, release or mark dragging.
                        clickHoldHarvest += timeDelta;

                        if (!clickHarvestHoldOb.activeSelf)
                        {
                            clickHarvestHoldOb.SetActive(true);
                        }

                        // The fill is clamped because the accumulated value can pass 1 on the
                        // completing frame.
                        clickHarvestHoldImage.fillAmount = Mathf.Clamp01(clickHoldHarvest);

                        if (clickHoldHarvest >= 1f)
                        {
                            harvestedAPlantViaHolding = true;
                            clickHoldHarvest = 0f;

                            // Plants that SickleHarvestable rejects are flagged isMarkedForHarvest
                            // before HarvestPlant runs on this tile.
                            if (notSickleHarvestable)
                            {
                                hoveredData.isMarkedForHarvest = true;
                            }

                            HarvestPlant(hoveredData.tilePos, null, hoveredData);
                            CheckTile();

                            if (clickHarvestHoldOb.activeSelf)
                            {
                                clickHarvestHoldOb.SetActive(false);
                            }

                            // A completed harvest consumes the frame, so no click dispatch or
                            // carrying logic runs after it.
                            return true;
                        }
                    }
                    else
                    {
                        if (clickHarvestHoldOb.activeSelf)
                        {
                            clickHarvestHoldOb.SetActive(false);
                        }
                    }
                }
            }

            // Press dispatch. It is allowed over the person-creation UI and transparent UI, but
            // not while moving a building or holding an egg. Exactly one tag branch below can
            // match the clicked collider.
            if ((!mouseOverUI || mouseOverPersonCreateUI || mouseOverTransparentUI) && !moveMode && !holdingBird && lmbDown)
            {
                // With no collider, or with the sickle selected, the press is not dispatched here
                // and the method goes on to the carrying and move checks.
                if (!hCIsNull && !sickleTool)
                {
                    var fishMini = FishingMinigame.instance;
                    bool isBuildingGrabbed = false;

                    // Picking up an egg or hatchable leaves isBuildingGrabbed false, so this frame
                    // returns false. Because of that early return, the same press never reaches
                    // the egg-placement block below, and the egg only follows the cursor from the
                    // next frame.
                    if (hitColli.CompareTag("AnimalSpawner"))
                    {
                        if (hitColli.TryGetComponent(out HatchingScript hs))
                        {
                            alreadyInteractedWithEgg = true;

                            var eggPop = eggPopup;
                            if (eggPop.activeSelf)
                            {
                                eggPop.SetActive(false);
                            }

                            Transform heldHatchable = hs.transform;
                            currentlyHeldHatchable = heldHatchable;
                            // If the hatchable was under a DeliveryMan, that delivery man is sent
                            // away once it has been taken, and the reference is not kept.
                            currentDeliveryMan = heldHatchable.GetComponentInParent<DeliveryMan>();
                            if (currentDeliveryMan != null)
                            {
                                currentDeliveryMan.SendAwayDeliveryMan();
                                currentDeliveryMan = null;
                            }
                            // Detached from its parent so that later position updates move the
                            // hatchable alone, in world space.
                            heldHatchable.parent = null;
                            holdingBird = true;
                            holdingAnimalOrGuy = true;
                            ReCheckHoverDetails();
                        }
                        else
                        {
                            UnityEngine.Debug.Log("Not a hatchable animal");
                        }
                    }
                    else if (!destructionMode && hitColli.CompareTag("Guy"))
                    {
                        if (hitColli.TryGetComponent(out LittleGuy lg))
                        {
                            // A guy becomes selected only when none is selected yet. Clicking a
                            // second guy while one is selected does not switch the selection here;
                            // the hold branch below handles switching.
                            if (!guySelected && currentGuy == null)
                            {
                                lg.Squish();
                                startedMouseDownOnAGuy = true;
                                guySelected = true;
                                currentGuy = lg;
                            }

                            isBuildingGrabbed = true;

                            // holdingMouse turns on the carry logic further down. The guy is not
                            // carried until the hold branch promotes the selection to guyIsHeld.
                            holdingMouse = isBuildingGrabbed;

                            // Restarts the press-and-hold timer that decides whether a click
                            // becomes a grab.
                            guyHoldTime = 0f;
                            holdingAnimalOrGuy = true;
                        }
                    }
                    else if (!destructionMode && hitColli.CompareTag("Animal"))
                    {
                        if (hitColli.TryGetComponent(out Animal animal))
                        {
                            animal.Pickup();
                            // The animal is moved to the hovering sorting layer while carried.
                            // DropAnimal puts it back on sortingLayerIdDefault.
                            animal.spriteRenderer.sortingLayerID = sortingLayerIdHovering;
                            heldAnimal = animal;
                            isBuildingGrabbed = true;
                            holdingMouse = isBuildingGrabbed;
                            holdingAnimalOrGuy = true;
                            ReCheckHoverDetails();
                        }
                    }
                    else if (hitColli.CompareTag("Creature"))
                    {
                        CreatureSearchManager csm = CreatureSearchManager.instance;
                        // Falls back to a scene search when the static instance is not set. If
                        // neither finds a manager, the click does nothing.
                        CreatureSearchManager csm2 = csm != null ? csm : UnityEngine.Object.FindAnyObjectByType<CreatureSearchManager>();
                        if (csm2 != null)
                        {
                            csm2.CatchCreature(hitColli.gameObject);
                        }
                    }
                    else if (hitColli.CompareTag("Building"))
                    {
                        if (!destructionMode)
                        {
                            // Clicking an animal home only marks it as the hovered drop target,
                            // and does not count as a grab unless BuildingRef handling below sets
                            // the flag.
                            if (hitColli.TryGetComponent(out AnimalHome ah))
                            {
                                if (!ah.Hovered)
                                {
                                    hoveredHome = ah;
                                    ah.Hovered = true;
                                }
                            }
                            else if (hitColli.TryGetComponent(out PersonCreator pc))
                            {
                                if (!interactedWithFellaCreator)
                                {
                                    interactedWithFellaCreator = true;
                                }
                                pc.HoverCheck();
                                isBuildingGrabbed = true;
                            }
                            else if (hitColli.TryGetComponent(out InteractHolder holder))
                            {
                                if (buildMode)
                                {
                                    var hov = holder.hoverEvent;

                                    if (tablet && hov != null)
                                    {
                                        hov.Invoke();
                                    }
                                }
                                else
                                {
                                    holder.interactEvent.Invoke();
                                }
                                isBuildingGrabbed = true;
                            }
                        }
                        // Runs in destruction mode too, so BuildingRef.Interact still gets the
                        // click there. Only the market inventory shortcut is skipped in that mode.
                        if (hitColli.TryGetComponent(out BuildingRef brUI))
                        {
                            try
                            {
                                if (buildMode)
                                {
                                    // In build mode every building's isSelectedForMove is cleared
                                    // before this one is set, so at most one building is marked
                                    // for moving. The count is read once before the loop, and null
                                    // entries are skipped.
                                    for (int i = allBuildings.Count, j = 0; j < i; j++)
                                    {
                                        GameObject item = allBuildings[j];
                                        if (item != null && item.TryGetComponent(out BuildingRef br))
                                        {
                                            br.isSelectedForMove = false;
                                        }
                                    }
                                    brUI.isSelectedForMove = true;
                                    isBuildingGrabbed = true;
                                }
                                else
                                {
                                    brUI.Interact();
                                    // Comparing dataRef with marketRef picks out the market.
                                    // Clicking it outside destruction mode opens the inventory and
                                    // consumes the click.
                                    if (!destructionMode && brUI.dataRef == marketRef)
                                    {
                                        OpenInventoryThroughBuilding();
                                        isBuildingGrabbed = true;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure while selecting or interacting is logged here and
                                // swallowed, so the outer handler does not end the whole frame.
                                UnityEngine.Debug.LogError("SelectNGrab(): Error putting down building. " + e.Message);
                            }
                        }
                    }
                    else if (hitColli.CompareTag("Keg"))
                    {
                        // Keg, cooking pot, oven, windmill, useful barrel and fermentation rock
                        // all share this layout. The station's own UI opens outside destruction
                        // mode, and then its BuildingRef goes through the same build-mode
                        // selection or Interact path as a plain Building.
                        if (!destructionMode && hitColli.TryGetComponent(out JuiceBarrel juiceBarrel))
                        {
                            juiceBarrel.EnableUI();
                            isBuildingGrabbed = true;
                        }
                        if (hitColli.TryGetComponent(out BuildingRef br))
                        {
                            if (buildMode)
                            {
                                // Exclusive move selection, cleared across allBuildings first, the
                                // same as in the Building branch.
                                for (int i = allBuildings.Count, j = 0; j < i; j++)
                                {
                                    GameObject item = allBuildings[j];
                                    if (item != null && item.TryGetComponent(out BuildingRef brR))
                                    {
                                        brR.isSelectedForMove = false;
                                    }
                                }
                                br.isSelectedForMove = true;
                                isBuildingGrabbed = true;
                            }
                            else
                            {
                                br.Interact();
                                if (!destructionMode && br.dataRef == marketRef)
                                {
                                    OpenInventoryThroughBuilding();
                                }
                            }
                        }
                    }
                    else if (hitColli.CompareTag("CookingPot"))
                    {
                        if (!destructionMode && hitColli.TryGetComponent(out CookingPot cp))
                        {
                            cp.EnableUI();
                            isBuildingGrabbed = true;
                        }
                        // Same build-mode selection and Interact handling as the keg branch, here
                        // for the cooking pot's BuildingRef.
                        if (hitColli.TryGetComponent(out BuildingRef br))
                        {
                            if (buildMode)
                            {
                                for (int i = allBuildings.Count, j = 0; j < i; j++)
                                {
                                    GameObject item = allBuildings[j];
                                    if (item != null && item.TryGetComponent(out BuildingRef brR))
                                    {
                                        brR.isSelectedForMove = false;
                                    }
                                }
                                br.isSelectedForMove = true;
                                isBuildingGrabbed = true;
                            }
                            else
                            {
                                br.Interact();
                                if (!destructionMode && br.dataRef == marketRef)
                                {
                                    OpenInventoryThroughBuilding();
                                }
                            }
                        }
                    }
                    else if (hitColli.CompareTag("Oven"))
                    {
                        if (!destructionMode && hitColli.TryGetComponent(out Oven ovy))
                        {
                            ovy.EnableUI();
                            isBuildingGrabbed = true;
                        }
                        // Same BuildingRef handling as the keg branch, for the oven.
                        if (hitColli.TryGetComponent(out BuildingRef br))
                        {
                            if (buildMode)
                            {
                                for (int i = allBuildings.Count, j = 0; j < i; j++)
                                {
                                    GameObject item = allBuildings[j];
                                    if (item != null && item.TryGetComponent(out BuildingRef brR))
                                    {
                                        brR.isSelectedForMove = false;
                                    }
                                }
                                br.isSelectedForMove = true;
                                isBuildingGrabbed = true;
                            }
                            else
                            {
                                br.Interact();
                                if (!destructionMode && br.dataRef == marketRef)
                                {
                                    OpenInventoryThroughBuilding();
                                }
                            }
                        }
                    }
                    else if (hitColli.CompareTag("Windmill"))
                    {
                        if (!destructionMode && hitColli.TryGetComponent(out Windmill windy))
                        {
                            windy.EnableUI();
                            isBuildingGrabbed = true;
                        }
                        // Same BuildingRef handling as the keg branch, for the windmill.
                        if (hitColli.TryGetComponent(out BuildingRef br))
                        {
                            if (buildMode)
                            {
                                for (int i = allBuildings.Count, j = 0; j < i; j++)
                                {
                                    GameObject item = allBuildings[j];
                                    if (item != null && item.TryGetComponent(out BuildingRef brR))
                                    {
                                        brR.isSelectedForMove = false;
                                    }
                                }
                                br.isSelectedForMove = true;
                                isBuildingGrabbed = true;
                            }
                            else
                            {
                                br.Interact();
                                if (!destructionMode && br.dataRef == marketRef)
                                {
                                    OpenInventoryThroughBuilding();
                                }
                            }
                        }
                    }
                    else if (hitColli.CompareTag("UsefulBarrel"))
                    {
                        if (!destructionMode && hitColli.TryGetComponent(out UsefulBarrel usefulBarrel))
                        {
                            usefulBarrel.EnableUI();
                            isBuildingGrabbed = true;
                        }
                        // Same BuildingRef handling as the keg branch, for the useful barrel.
                        if (hitColli.TryGetComponent(out BuildingRef br))
                        {
                            if (buildMode)
                            {
                                for (int i = allBuildings.Count, j = 0; j < i; j++)
                                {
                                    GameObject item = allBuildings[j];
                                    if (item != null && item.TryGetComponent(out BuildingRef brR))
                                    {
                                        brR.isSelectedForMove = false;
                                    }
                                }
                                br.isSelectedForMove = true;
                                isBuildingGrabbed = true;
                            }
                            else
                            {
                                br.Interact();
                                if (!destructionMode && br.dataRef == marketRef)
                                {
                                    OpenInventoryThroughBuilding();
                                }
                            }
                        }
                    }
                    else if (hitColli.CompareTag("FermentationRock"))
                    {
                        if (!destructionMode && hitColli.TryGetComponent(out FermentationRock usefulBarrel))
                        {
                            usefulBarrel.EnableUI();
                            isBuildingGrabbed = true;
                        }
                        // Same BuildingRef handling as the keg branch, for the fermentation rock.
                        if (hitColli.TryGetComponent(out BuildingRef br))
                        {
                            if (buildMode)
                            {
                                for (int i = allBuildings.Count, j = 0; j < i; j++)
                                {
                                    GameObject item = allBuildings[j];
                                    if (item != null && item.TryGetComponent(out BuildingRef brR))
                                    {
                                        brR.isSelectedForMove = false;
                                    }
                                }
                                br.isSelectedForMove = true;
                                isBuildingGrabbed = true;
                            }
                            else
                            {
                                br.Interact();
                                if (!destructionMode && br.dataRef == marketRef)
                                {
                                    OpenInventoryThroughBuilding();
                                }
                            }
                        }
                    }
                    else if (fishMini != null && !sickleTool && !axeTool && !destructionMode && !buildMode && !placable
                        && hitColli.CompareTag("PondWater"))
                    {
                        fishMini.StartFishingGame(FishingAreaType.Pond);
                        startedMinigame = true;
                        isBuildingGrabbed = true;
                    }
                    // Every dispatched press ends the frame here, so the carrying and move checks
                    // below only run on frames without a handled press.
                    return isBuildingGrabbed;
                }
            }
            else if (!moveMode && !holdingBird && lmbUp)
            {
                if (hoveredHome != null)
                {
                    hoveredHome.Hovered = false;
                    if (heldAnimal != null)
                    {
                        hoveredHome.InteractWithHome(heldAnimal);
                    }
                    hoveredHome = null;
                }
                // Runs on every release outside move and egg modes, whether or not something is
                // carried.
                CheckNDropAnimalORGuy();
            }
            else if (!mouseOverUI && !moveMode && !holdingBird && lmb)
            {
                if (hitColli != null)
                {
                    if (hitColli.CompareTag("Building"))
                    {
                        // Keeps exactly one home marked as hovered while dragging. Moving onto a
                        // new home un-hovers the previous one before the new one is marked.
                        if (hitColli.TryGetComponent(out AnimalHome home))
                        {
                            if (!home.Hovered)
                            {
                                if (hoveredHome != null)
                                {
                                    hoveredHome.Hovered = false;
                                }
                                hoveredHome = home;
                                home.Hovered = true;
                            }
                        }
                        else
                        {
                            if (hoveredHome != null)
                            {
                                hoveredHome.Hovered = false;
                                hoveredHome = null;
                            }
                        }
                    }
                    else if (guySelected && (tablet && startedMouseDownOnAGuy || !tablet))
                    {
                        if (!guyIsHeld && hitColli.CompareTag("Guy"))
                        {
                            if (hitColli.TryGetComponent(out LittleGuy guy))
                            {
                                // The hold timer only runs while the pointer stays on the selected
                                // guy. Moving onto another guy makes that guy current and restarts
                                // the timer from 0.
                                if (currentGuy == guy)
                                {
                                    // A grab needs at least 0.15 of accumulated timeDelta. At 0.05
                                    // per frame the totals after the hold frames are 0, 0.05 and
                                    // 0.10, then about 0.15, so the check passes on about the
                                    // fourth hold frame. Float rounding can shift this by one
                                    // frame.
                                    if (guyHoldTime >= 0.15f)
                                    {
                                        guyIsHeld = true;
                                        TasksToAccomplish guyTask = currentGuy.GetTask;
                                        // A guy that is meeting up, sitting or wandering has that
                                        // task force-completed when picked up. The meeting partner
                                        // gets passedBackInteractionFinish too, so both sides of
                                        // the meeting end.
                                        if (guyTask == TasksToAccomplish.Meetup || guyTask == TasksToAccomplish.Sit || guyTask == TasksToAccomplish.Wander)
                                        {
                                            if (currentGuy.fellaToMeet != null)
                                            {
                                                currentGuy.fellaToMeet.passedBackInteractionFinish = true;
                                            }
                                            currentGuy.passedBackInteractionFinish = true;
                                            currentGuy.ForceCompleteTask();
                                        }

                                        CheckGuyHolderNull();

                                        if (shadowHolder == null)
                                        {
                                            shadowHolder = new GameObject();
                                        }

                                        if (guy.path != null)
                                        {
                                            List<Vector3> points = guy.path.vectorPath;

                                            int l = points.Count;
                                            int i = guy.CurrentWaypoint;

                                            // The line shows the rest of the guy's path, from the
                                            // current waypoint to the end. With 10 points and
                                            // waypoint 4 it holds 6 positions, copied from
                                            // points[4] to points[9] into slots 0 to 5.
                                            guyRend.positionCount = l - i;
                                            for (int j = i; j < l; j++)
                                            {
                                                guyRend.SetPosition(j - i, points[j]);
                                            }

                                            // The end-of-path marker is created once, at half
                                            // scale on the hovering layer, and reused after that.
                                            // DropGuy only hides it.
                                            if (circleTip == null)
                                            {
                                                circleTip = new GameObject();
                                                SpriteRenderer cirRend = circleTip.AddComponent<SpriteRenderer>();
                                                cirRend.sprite = ui_circleBase;
                                                cirRend.sortingLayerID = sortingLayerIdHovering;
                                                cirRend.color = ui_baseColor;
                                                circleTip.transform.localScale = Vector3.one * 0.5f;
                                            }

                                            if (circleTip != null)
                                            {
                                                // The marker sits on the last path point, where the
                                                // guy was heading.
                                                circleTip.transform.position = points[points.Count - 1];

                                                if (!circleTip.activeSelf)
                                                {
                                                    circleTip.SetActive(true);
                                                }
                                            }
                                        }

                                        if (audioManagerSet)
                                        {
                                            audioManager.StartWobbleSound();
                                        }
                                        holdingAnimalOrGuy = true;
                                        ReCheckHoverDetails();
                                    }
                                    // Added after the grab check, so on the grab frame guyHoldTime
                                    // is above 0 and the block below runs once to finish the
                                    // pickup.
                                    guyHoldTime += timeDelta;
                                }
                                else
                                {
                                    guyHoldTime = 0f;
                                    currentGuy = guy;
                                }
                            }
                        }

                        // Runs once per grab: it sets currentlyHeld, moves the guy to the Hovering
                        // layer and zeroes the timer. Since guyIsHeld then skips the timing code,
                        // guyHoldTime stays 0 and this block does not run again.
                        if (guyIsHeld && guyHoldTime > 0f)
                        {
                            currentGuy.currentlyHeld = true;
                            guyHoldTime = 0f;
                            currentGuy.sortingGroup.sortingLayerName = "Hovering";
                        }
                    }
                }
                else
                {
                    if (hoveredHome != null)
                    {
                        hoveredHome.Hovered = false;
                        hoveredHome = null;
                    }
                }
            }

            // Moves whatever is being carried, each frame while holdingMouse is set. Between the
            // click on a guy and the 0.15 grab, neither branch applies and the frame falls
            // through.
            if (!moveMode && !holdingBird && holdingMouse)
            {
                if (heldAnimal != null)
                {
                    cursor.holdingInteractible = true;
                    // The animal is kept 1.25 units above the pointer.
                    heldAnimal.transform.position = (Vector2)mousePos + new Vector2(0f, 1.25f);

                    // Horizontal pointer movement since previousMousePos, scaled by 200, drives
                    // the swing. A move from x 3.00 to 2.98 gives 0.02 × 200 = 4 as the spring
                    // input.
                    float mousePosDif = previousMousePos.x - mousePos.x;
                    float svMult = 200f;
                    float springValue = mousePosDif * svMult;

                    // The spring is created lazily, with stiffness 90 and damping 5.25. On the
                    // creation frame no rotation is applied yet.
                    if (mouseSpring == null)
                    {
                        SpringValue spv = new()
                        {
                            stiffness = 90f,
                            damping = 5.25f
                        };
                        mouseSpring = spv;
                    }
                    else
                    {
                        SpringCalculation(mouseSpring, springValue);

                        // The spring's current value is used as a rotation angle in degrees about
                        // the view axis, so the carried animal tilts against the drag direction.
                        Quaternion rotation = Quaternion.AngleAxis(mouseSpring.currentValue, Vector3.forward);
                        heldAnimal.transform.rotation = rotation;
                    }

                    return true;
                }
                else if (guyIsHeld)
                {
                    cursor.holdingInteractible = true;
                    Vector2 mousePos2 = mousePos;
                    CheckGuyHolderNull();
                    // The guy hangs from guyHolder, which is placed at the pointer and is the
                    // object that swings.
                    guyHolder.transform.position = mousePos2;

                    if (shadowHolder == null)
                    {
                        shadowHolder = new GameObject();
                    }

                    shadowHolder.transform.position = mousePos2;

                    // Re-parented every frame, with a local offset of (0, -1), so the guy sits one
                    // unit below the pivot.
                    currentGuy.transform.parent = guyHolder.transform;
                    Vector2 guyHoldPos = new(0f, -1.0f);
                    currentGuy.transform.localPosition = guyHoldPos;
                    currentGuy.transform.localEulerAngles = Vector3.zero;

                    // The same drag-to-swing calculation as for animals, sharing the mouseSpring
                    // field.
                    float mousePosDif = previousMousePos.x - mousePos.x;
                    float dragMult = 200f;
                    float springValue = mousePosDif * dragMult;

                    if (mouseSpring == null)
                    {
                        SpringValue spv = new()
                        {
                            stiffness = 90f,
                            damping = 5.25f
                        };
                        mouseSpring = spv;
                    }
                    else
                    {
                        SpringCalculation(mouseSpring, springValue);

                        CheckGuyHolderNull();
                        Transform guyHoldTra = guyHolder.transform;
                        Transform shadowTra = shadowHolder.transform;
                        Quaternion rotation = Quaternion.AngleAxis(mouseSpring.currentValue, Vector3.forward);
                        guyHoldTra.rotation = rotation;
                        // The shadow is moved under shadowHolder so the swinging holder does not
                        // rotate it. Its y is the pointer y plus shadowHeight minus 1, which
                        // matches the guy's hanging offset.
                        Transform shadowTransform = currentGuy.shadowObject.transform;
                        if (shadowTransform.parent != shadowTra)
                        {
                            shadowTransform.parent = shadowTra;
                        }
                        shadowTransform.position = new Vector2(mousePos.x, mousePos.y + currentGuy.shadowHeight + guyHoldPos.y);
                        Quaternion identity = Quaternion.identity;
                        shadowTransform.rotation = identity;
                        // The holder swings the guy's position around the pivot, while the shadow
                        // and the guy's own rotation are reset to upright.
                        currentGuy.transform.rotation = identity;
                    }

                    return true;
                }
            }

            //Bird
            if (holdingBird)
            {
                currentlyHeldHatchable.transform.position = mousePos - new Vector3(0, 0.5f, 0);
                if (lmbDown)
                {
                    currentlyHeldHatchable.transform.position = mousePos;
                    currentlyHeldHatchable.GetComponent<HatchingScript>().PlaceEgg();
                    // Put back on the Default layer once placed.
                    currentlyHeldHatchable.gameObject.layer = LayerMask.NameToLayer("Default");
                    currentlyHeldHatchable = null;
                    holdingAnimalOrGuy = false;
                    ReCheckHoverDetails();
                }
            }

            // While a building move is in progress, a left press and a right press are passed to
            // CheckBuildingMoveFinish, which decides the result.
            if (moveMode)
            {
                return CheckBuildingMoveFinish(lmbDown, Input.GetMouseButtonDown(1));
            }

            return false;
        }
        catch (Exception ex)
        {
            // The exception's stack trace is built with file info. Its last frame is this method's
            // own frame, so the logged location is the statement in SelectNGrab that led to the
            // failure. It is 0 when no symbol information is available.
            StackTrace trace = new(ex, true);

            int lineIndex = trace.FrameCount - 1;
            int lineNumber = trace.GetFrame(lineIndex).GetFileLineNumber();
            UnityEngine.Debug.LogError($"SelectNGrab() : Error, (source:{lineNumber}) " + ex.Message);
        }

        // Only reached after an exception, since every path inside the try returns. It clears the
        // cursor's holding state before returning false.
        cursor.holdingInteractible = false;
        return false;
    }

    /// <summary>
    /// Puts the carried animal down at the stored mouse position after CheckIfInPasture has checked
    /// it. It restores its default sorting layer and upright rotation, and clears every flag that
    /// kept the carry logic in SelectNGrab running.
    /// </summary>
    private void DropAnimal()
    {
        // The pasture check runs first, while heldAnimal is still assigned.
        CheckIfInPasture(heldAnimal, mousePos);
        // Pickup is called again on drop, the same call that began the carry.
        heldAnimal.Pickup();
        heldAnimal.spriteRenderer.sortingLayerID = sortingLayerIdDefault;
        heldAnimal.transform.eulerAngles = Vector3.zero;
        heldAnimal = null;
        holdingMouse = false;
        cursor.holdingInteractible = false;
        holdingAnimalOrGuy = false;
        ReCheckHoverDetails();
    }

    /// <summary>
    /// Ends a guy carry. It stops the wobble sound and returns the guy to world space, upright on
    /// the default layer, with its shadow re-attached. It clears the path preview and restarts
    /// pathing, then resets all selection and hold state so the next click starts fresh.
    /// </summary>
    private void DropGuy()
    {
        if (audioManagerSet)
        {
            audioManager.StopWobbleSound();
        }

        currentGuy.currentlyHeld = false;
        Transform guyTransform = currentGuy.transform;
        // Unparented from guyHolder, so the guy stays where it was released and no longer follows
        // the pointer.
        guyTransform.parent = null;
        guyTransform.eulerAngles = Vector3.zero;
        currentGuy.sortingGroup.sortingLayerID = sortingLayerIdDefault;
        // The shadow goes back under the guy, undoing the move to shadowHolder made while
        // carrying.
        currentGuy.shadowObject.parent = guyTransform;

        if (guyRend != null)
        {
            // Zero positions clears the path line drawn when the guy was grabbed.
            guyRend.positionCount = 0;
        }

        if (circleTip != null && circleTip.activeSelf)
        {
            circleTip.SetActive(false);
        }
        // The old path is dropped before StartPathExternal, so the guy plans a new route from
        // where it was put down and not from its earlier waypoints.
        currentGuy.path = null;
        currentGuy.StartPathExternal();
        guyIsHeld = false;
        currentGuy = null;
        guyHoldTime = 0f;
        // guySelected is cleared along with currentGuy, so the next press on any guy can select it
        // again.
        guySelected = false;
        holdingMouse = false;
        cursor.holdingInteractible = false;
        holdingAnimalOrGuy = false;
        // Refreshes the hover details now that nothing is carried.
        ReCheckHoverDetails();
    }
}
