/*
 * Handles pointer input on the farm grid for buying land, placing seeds and buildings, and
 * dragging rectangular areas, then carries out the area actions. Each frame the update handler
 * reads the mouse and either buys land, hands off to single-tile placement, or grows a rectangle
 * from ap_startPos to ap_endPos that AP_SetMarkedArea outlines. After release,
 * ap_waitingForConfirm holds the area until AP_ConfirmPlant, AP_DenyPlant or
 * AP_MarkPlantsForHarvest runs. Confirmed planting starts DelayedSeedCreate coroutines at rising
 * delays and reserves seeds in plantToPlant_CurrentInUseAmount until each one finishes. The file
 * also routes scroll input, spawns pooled bug food for animals, slides the animal-name popup, and
 * offers static helpers for random points around or outside the world bounds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Edgar.Unity;

using SebastianLague.Hydraulics;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;
using HideFlags = UnityEngine.HideFlags;
using Random = UnityEngine.Random;
using Stopwatch = System.Diagnostics.Stopwatch;

public partial class Manager : MonoBehaviour
{
	/// <summary>
	/// Per-frame pointer handler for the hovered cell. It only acts when the cell has a farm tile,
	/// the pointer is not held by UI, and sub-area drag mode is off. Within that, buying land with
	/// the axe takes priority, then seed or building placement plus area planting and marking, and
	/// otherwise area marking for the pergola or the right mouse button.
	/// </summary>
	private void Update_BuildingSeedPlaceHandler(Vector3Int cellPos, Vector3 target, float delta)
	{
		if (farmTilemap == null)
			return;

		if (EventSystem.current == null)
			return;

		try
		{
			var mobile = false;
			// Called before any button checks, so its selection and grab handling runs every
			// frame, and its result decides whether the pointer counts as over UI.
			var overUI = SelectNGrab(mousePos, cellPos, delta);

			var mouseDown = Input.GetMouseButtonDown(0);
			var mouseHolding = Input.GetMouseButton(0);

			if (mobile)
			{
				if (mouseDown || mouseHolding)
				{
					if (!holdDraggingMobileMark)
					{
						if (mouseDown)
							startMarkDragPos = mousePos;

						//Start Mobile Dragging System
						var distDrag = Vector2.Distance(startMarkDragPos, mousePos);
						// A press has to travel at least 0.5 world units from where it started
						// before it counts as a drag on mobile; shorter presses stay taps.
						if (distDrag >= 0.5f)
							holdDraggingMobileMark = true;
					}
				}
				else
				{
					holdDraggingMobileMark = false;
				}
			}

			if (mobile && !overUI && Input.touchCount > 0)
			{
				// if pointer is over anything in the UI, bail out
				var touch = Input.GetTouch(0);
				if (EventSystem.current.IsPointerOverGameObject(touch.fingerId))
					return;
			}

			// On desktop the pointer must be off UI. On mobile an active drag also counts, so a
			// drag that started on the grid keeps working when it slides over UI.
			var overUI_OR_DraggingMobile = (!mobile && !overUI) || (mobile && (!overUI || holdDraggingMobileMark));
			if ((farmTilemap.GetTile(cellPos) != null) && overUI_OR_DraggingMobile && !subAreaDragMode)
			{
				//Init Actions
				var mouseUp = Input.GetMouseButtonUp(0);

				var rightMouseClick = Input.GetMouseButtonDown(1);
				var rightMouseHold = Input.GetMouseButton(1);
				var rightMouseUp = Input.GetMouseButtonUp(1);

				// The null-check flag is cleared only at a fresh press, so the check runs once per
				// press instead of once per held frame.
				if (mouseDown)
					plantNullChecked = false;

				//Handle Buying Actions
				if (!destructionMode && !placingPergola && !sickleTool && !ap_startedDrag && overPurchasable && (mouseDown || mouseHolding) &&
					((!mouseOverUI || mouseOverTransparentUI) && (axeTool || !axeTool)))
				{
					if (axeTool)
						PurchaseLand(mouseDown);
				}
				//Placing Plants, Marking Plants
				else if ((!mouseOverUI || mouseOverTransparentUI) && ((!seedRanOut || sickleTool) && (!placingPergola && !axeTool && !subAreaDragMode)))
				{
					//Placing Plants / Buildings
					if (placable && !(mobile && sickleTool))
					{
						if (plantToPlant != null)
						{
							// Placement code reads noExcess; a stack at zero or below means any
							// further seed has to come from somewhere other than the stack.
							if (plantToPlant.amountInStack <= 0)
								noExcess = true;
							else
								noExcess = false;
						}

						if (!destructionMode && !editingAnAutoSeeder)
							PlacePlantOrBuilding(cellPos, target, mouseDown, mouseHolding, delta);
					}
					else
					{
						// Nothing placable is selected, so the placement cache is moved to an
						// off-map position and any drag still open is closed into a pending area
						// once both buttons are up.
						noExcess = false;
						lastCheckedPos = outsideTheMapBase;

						if (ap_startedDrag && !mouseHolding && !rightMouseHold)
						{
							ap_endPos = cellPos;
							ap_waitingForConfirm = true;
							ap_startedDrag = false;
						}
					}

					//Marking Harvest, Placing Decorations
					if (!buildMode && !editingAnAutoSeeder)
						AreaPlantingNMarkingHandler(cellPos, target, mouseDown, mouseHolding, mouseUp, rightMouseClick, rightMouseHold, rightMouseUp);
				}
				//Marking Places
				else if (!mouseOverUI || mouseOverTransparentUI)
				{
					//Init Start of Harvest / Pasture / Decoration Marking
					if ((placingPergola && (mouseDown || mouseHolding || mouseUp)) ||
						(!placingPergola && !sickleTool && (!buildMode && (!mobile && (rightMouseHold || rightMouseClick || rightMouseUp)))))
					{
						// A left press, or a right click on desktop, starts a new area only over
						// owned land, and only when no drag is open or a previous area is still
						// waiting. The start and end cells match, so the first outline covers one
						// cell.
						if (mouseDown || (rightMouseClick && !mobile))
						{
							if (overOwnedLand && (ap_waitingForConfirm || !ap_startedDrag))
							{
								ap_startPos = cellPos;
								ap_endPos = cellPos;
								ap_startedDrag = true;
								ap_waitingForConfirm = false;

								AP_SetMarkedArea();
							}
						}
						//Drag bounds
						else if (overOwnedLand && (!mobile && rightMouseHold || mouseHolding))
						{
							// The outline is redrawn and the drag sound plays only when the
							// hovered cell changes, not on every held frame.
							if (ap_startedDrag && ap_endPos != cellPos)
							{
								if (audioManagerSet)
								{
									var sounds = audioManager.areaDragSounds;
									audioManager.PlayAudio_SoundEffect(sounds[Random.Range(0, sounds.Length)], 0.9f, "areaDrag_move");
								}

								ap_endPos = cellPos;
								AP_SetMarkedArea();
							}
						}
						//Stop Marking Harvest and Wait for Confirm
						else if ((mouseUp || (!mobile && rightMouseUp)) && ap_startedDrag)
						{
							ap_endPos = cellPos;
							ap_waitingForConfirm = true;
							ap_startedDrag = false;
						}
					}
					//If area marked, but player is moving away and is no longer holding anything related to Marking then, Stop and Wait for Confirm
					else if (ap_startedDrag && !rightMouseHold)
					{
						ap_endPos = cellPos;
						ap_waitingForConfirm = true;
						ap_startedDrag = false;
					}
				}
				//Stop Dragging Seed for Buying to Place and Stop Scrolling Seeds to Place
				if (mouseUp)
				{
					// Both flags only last until the left button comes up, so running out of seeds
					// or hold-placing ends with that press.
					if (seedRanOut)
						seedRanOut = false;

					if (holdingDownSeedPlace)
						holdingDownSeedPlace = false;
				}
			}
		}
		catch (System.Exception arg)
		{
			// Reads the line number from the last frame of the exception's own stack trace; it
			// comes back as 0 when no debug symbols are present.
			var lineNumber = new StackTrace(arg, true).GetFrame(new StackTrace(arg, true).FrameCount - 1).GetFileLineNumber();
			Debug.LogError(string.Format("{0}() : {1}, (source:{2}) ", System.Reflection.MethodInfo.GetCurrentMethod().Name, "Error", lineNumber) + arg.Message);
		}
	}

	#region PasturePlacement

	/// <summary>
	/// Toggles sub-area drag mode. The axe and sickle are turned off either way, and the child menu
	/// follows the new state, so the update handler skips all grid actions while the mode is on.
	/// </summary>
	public void EnableSubAreaDrag()
	{
		//Disable Sickle and Axe
		subAreaDragMode = !subAreaDragMode;

		DisableAxeNSickle();
		subDragModeChildMenu.SetActive(subAreaDragMode);
	}

	private void DisableSubAreaDrag()
	{
		subAreaDragMode = false;
		subDragModeChildMenu.SetActive(false);
	}

	/// <summary>
	/// The pasture and decoration drawers shut each other off, and clearing subDragInitialSet makes
	/// the next drag pick a new start.
	/// </summary>
	public void EnablePastureDrawer()
	{
		pastureDrawer = !pastureDrawer;
		decorationDrawer = false;
		subDragInitialSet = false;
	}

	public void EnableDecorationDrawer()
	{
		decorationDrawer = !decorationDrawer;
		pastureDrawer = false;
		subDragInitialSet = false;
	}

	/// <summary>
	/// Turns the two drag cells into a four-point outline. The min and max are sorted per axis and
	/// padded by 0.1. Example: start (2,5) and end (4,3) give x from 1.9 to 5.1 and y from 2.9 to
	/// 6.1, framing cells 2..4 by 3..5, since each cell spans x to x+1.
	/// </summary>
	private void MarkDraggedArea()
	{
		var p0 = new Vector3(-0.1f, -0.1f);
		var p1 = new Vector3(-0.1f, 1.1f);
		var p2 = new Vector3(1.1f, 1.1f);
		var p3 = new Vector3(1.1f, -0.1f);

		var x1 = subDragStart.x;
		var x2 = subDragEnd.x;

		var y1 = subDragStart.y;
		var y2 = subDragEnd.y;

		if (x1 <= x2)
		{
			p0.x += x1;
			p1.x += x1;
			p3.x += x2;
			p2.x += x2;
		}
		else
		{
			p0.x += x2;
			p1.x += x2;
			p3.x += x1;
			p2.x += x1;
		}

		if (y1 <= y2)
		{
			p0.y += y1;
			p3.y += y1;
			p1.y += y2;
			p2.y += y2;
		}
		else
		{
			p0.y += y2;
			p3.y += y2;
			p1.y += y1;
			p2.y += y1;
		}

		Vector3[] points = { p0, p1, p2, p3 };
		// SetPositions writes only as many points as positionCount allows, so the count is raised
		// to four first.
		if (subAreaDragMarkingRenderer.positionCount < 4)
			subAreaDragMarkingRenderer.positionCount = 4;

		subAreaDragMarkingRenderer.SetPositions(points);

		// lateMarkCall keeps the enable timer from being queued twice. Each queued run enables
		// the outline renderer.
		if (!subAreaDragMarkingRenderer.enabled && !lateMarkCall)
		{
			lateMarkCall = true;
			Invoke(nameof(SubAreaDragMarkEnableLate), 0.02f);
		}

		subAreaDragMarkingRenderer.startColor = Color.white;
		subAreaDragMarkingRenderer.endColor = Color.white;
	}

	private void SubAreaDragMarkEnableLate()
	{
		// Clears the guard before enabling, so a later redraw can queue another delayed enable if
		// the renderer gets switched off again.
		lateMarkCall = false;
		subAreaDragMarkingRenderer.enabled = true;
	}
	#endregion
	#region Area Placement

	/// <summary>
	/// Draws the outline for the ap_startPos..ap_endPos area, using the same corner padding as
	/// MarkDraggedArea. It returns early with ap_exitedArea set when nothing could use the area: no
	/// pergola, no destruction mode, no right button, and no seed item selected. A right-button
	/// area is drawn red and flagged for harvest; any other area is white and meant for planting.
	/// </summary>
	private void AP_SetMarkedArea()
	{
		var markSwitchType = 0;

		// markSwitchType is 0, so this is false and the right mouse button alone decides harvest
		// marking.
		var sickleToolActive = (markSwitchType != 0 && sickleTool);
		ap_exitedArea = true;

		var markWithRightMouse = (sickleToolActive || Input.GetMouseButtonDown(1) || Input.GetMouseButton(1) || Input.GetMouseButtonUp(1));
		if ((!placingPergola && !destructionMode && !markWithRightMouse) && (plantToPlant == null || (plantToPlant != null && plantToPlant.itemRef == null)))
			return;

		ap_exitedArea = false;

		var p0 = new Vector3(-0.1f, -0.1f, 0f);
		var p1 = new Vector3(-0.1f, 1.1f, 0f);
		var p2 = new Vector3(1.1f, 1.1f, 0f);
		var p3 = new Vector3(1.1f, -0.1f, 0f);

		var x1 = ap_startPos.x;
		var x2 = ap_endPos.x;

		var y1 = ap_startPos.y;
		var y2 = ap_endPos.y;

		if (x1 <= x2)
		{
			p0.x += x1;
			p1.x += x1;
			p3.x += x2;
			p2.x += x2;
		}
		else
		{
			p0.x += x2;
			p1.x += x2;
			p3.x += x1;
			p2.x += x1;
		}

		if (y1 <= y2)
		{
			p0.y += y1;
			p3.y += y1;
			p1.y += y2;
			p2.y += y2;
		}
		else
		{
			p0.y += y2;
			p3.y += y2;
			p1.y += y1;
			p2.y += y1;
		}

		Vector3[] points = { p0, p1, p2, p3 };
		if (ap_markedArea.positionCount < 4)
			ap_markedArea.positionCount = 4;

		ap_markedArea.SetPositions(points);

		if (!ap_markedArea.enabled && !lateMarkCall)
		{
			lateMarkCall = true;
			Invoke(ap_MarkedAreaEnableLate, 0.02f);
		}

		if (markWithRightMouse)
		{
			ap_markedArea.startColor = Color.red;
			ap_markedArea.endColor = Color.red;

			ap_markForHarvest = true;
		}
		else
		{
			ap_markForHarvest = false;
			ap_markedArea.startColor = Color.white;
			ap_markedArea.endColor = Color.white;
		}
	}

	private void AP_MarkedAreaEnableLate()
	{
		lateMarkCall = false;
		ap_markedArea.enabled = true;
	}
	#endregion

	#region Area Planting

	/// <summary>
	/// Shows the checkbox sprite for the buy-seeds toggle: index 1 when buying is on, 0 when off.
	/// The popup's reference holder is looked up once and cached.
	/// </summary>
	private void AP_CheckSeeds()
	{
		var checkboxValue = focusButtonCheckBoxes[ap_buySeeds ? 1 : 0];

		if (ap_PopupRef == null)
			ap_PopupRef = ap_confirmationPopup.GetComponent<AreaPlantRefHolder>();

		if (ap_PopupRef != null && ap_PopupRef.purchaseSeedsButtonSprite != null)
			ap_PopupRef.purchaseSeedsButtonSprite.sprite = checkboxValue;
	}
	/// <summary>
	/// ap_buySeedsAltered records that the player changed the toggle by hand.
	/// </summary>
	public void AP_SetSeeds()
	{
		ap_buySeedsAltered = true;
		ap_buySeeds = !ap_buySeeds;
		AP_CheckSeeds();
	}

	/// <summary>
	/// Closes the pending area and handles every cell in the inclusive rectangle. A planted crop
	/// has its harvest mark flipped, and a tracking job is queued only when a mark is added, not
	/// when one is removed. A crop present but not planted is taken off the field and the matching
	/// item is added to the inventory.
	/// </summary>
	private void AP_MarkPlantsForHarvest()
	{
		ap_waitingForConfirm = false;
		ap_startedDrag = false;

		var start = new Vector3Int(ap_startPos.x < ap_endPos.x ? ap_startPos.x : ap_endPos.x,
		   ap_startPos.y < ap_endPos.y ? ap_startPos.y : ap_endPos.y, 0);
		var end = new Vector3Int(ap_startPos.x > ap_endPos.x ? ap_startPos.x : ap_endPos.x,
			ap_startPos.y > ap_endPos.y ? ap_startPos.y : ap_endPos.y, 0);

		for (var i = start.x; i < end.x + 1; i++)
		{
			for (var j = start.y; j < end.y + 1; j++)
			{
				var tile = GetFarmTileAt(i, j);
				if (IsAPlant(tile))
				{
					if (tile.isMarkedForHarvest)
					{
						tile.isMarkedForHarvest = false;
					}
					else
					{
						tile.isMarkedForHarvest = true;

						trackedJobs.Add(new TrackingJob() { positionOfJob = tile.tilePos, task = PossibleTasks.HarvestMark, tileRef = tile });
					}
				}
				//Remove unplanted crops
				else if (tile.cropData != null && !tile.isPlanted)
				{
					var cropData = tile.cropData;
					// Infinite-regrow wildflowers return their main output, and every other crop
					// returns its secondary output.
					var removeFromField = cropData.pollenType == PollenType.Wildflower && cropData.infiniteRegrow;
					var objToGive = removeFromField ? cropData.output_Main : cropData.output_Secondary;
					if (objToGive != null)
					{
						var itemRef = objToGive.GetComponent<ItemRef>();
						if (itemRef != null)
						{
							var thisItem = itemRef.itemRef;

							var objHeld = new LittleGuy.ItemHeld()
							{
								item = thisItem
							};

							var itemHeldList = new List<LittleGuy.ItemHeld>() { objHeld };
							AddItems(itemHeldList);

							//Remove plant object
							Destroy(tile.objectRef.gameObject);
							tile.objectTrans = null;
							tile.gameObRef = null;
							tile.objectRef = null;
							tile.cropData = null;
							tile.producedXTimes = 0;
							tile.regrowthsLeft = 0;
						}
					}
					else
					{
						Debug.LogError("Missing Seed Object for Plant: " + cropData.name);
					}
				}
			}
		}

		ap_wasMarked = true;
	}

	private bool AP_CheckIfAnyPlantable()
	{
		return AP_CheckForEmpty() != 0;
	}

	/// <summary>
	/// Counts the cells in the inclusive rectangle that IsPlantable accepts for the selected seed.
	/// Example: start (3,2) and end (1,1) sort to (1,1)..(3,2), which is 3 by 2 = 6 cells checked.
	/// </summary>
	private int AP_CheckForEmpty()
	{
		var start = new Vector3Int(ap_startPos.x < ap_endPos.x ? ap_startPos.x : ap_endPos.x,
		   ap_startPos.y < ap_endPos.y ? ap_startPos.y : ap_endPos.y, 0);
		var end = new Vector3Int(ap_startPos.x > ap_endPos.x ? ap_startPos.x : ap_endPos.x,
			ap_startPos.y > ap_endPos.y ? ap_startPos.y : ap_endPos.y, 0);

		var amountOfOpenTiles = 0;

		for (var i = start.x; i < end.x + 1; i++)
		{
			for (var j = start.y; j < end.y + 1; j++)
			{
				var tile = GetFarmTileAt(i, j);

				if (IsPlantable(tile, plantToPlant))
				{
					amountOfOpenTiles++;
				}
			}
		}
		return amountOfOpenTiles;
	}

	/// <summary>
	/// Plants the pending area one column at a time, x outer and y inner. Seeds come first from the
	/// stack, minus the ones already reserved by pending coroutines. When the stack runs out it
	/// buys seeds if ap_buySeeds is on and gold allows; otherwise it stops. Gold is spent from a
	/// local copy and written back once at the end, and every seed planted is added to the reserved
	/// count.
	/// </summary>
	public void AP_ConfirmPlant()
	{
		var delta = Time.deltaTime;
		if (audioManagerSet)
		{
			var sounds = audioManager.toy_dingSounds;
			audioManager.PlayAudio_SoundEffect(sounds[Random.Range(0, sounds.Length)], 1.1f, "ap_confirm");
		}

		ap_waitingForConfirm = false;

		var start = new Vector3Int(ap_startPos.x < ap_endPos.x ? ap_startPos.x : ap_endPos.x,
		ap_startPos.y < ap_endPos.y ? ap_startPos.y : ap_endPos.y, 0);

		var end = new Vector3Int(ap_startPos.x > ap_endPos.x ? ap_startPos.x : ap_endPos.x,
		ap_startPos.y > ap_endPos.y ? ap_startPos.y : ap_endPos.y, 0);

		if (plantToPlant == null || plantToPlant.itemRef == null)
			return;
		var item = plantToPlant.itemRef;
		var holdSpeedAtAmount = 80;

		#region DelayedPlantStuff
		var plantJustInAmount = 0;
		var minTimeBetweenPlant = 0.15f;
		var maxTimeBetweenPlant = 0.04f;

		var timeSinceLastPlant = 0f;
		#endregion

		var currentPlantAmount = plantToPlant.amountInStack;
		// Bails out early only when the stack is empty and even one seed cannot be bought; other
		// shortfalls are found inside the loop.
		if (currentPlantAmount == 0 && GoldCurrency < plantToPlant.itemRef.cost)
		{
			Popup_NotEnoughMoney();
			return;
		}

		var currentGold = GoldCurrency;
		var amountPlanted = 0;

		for (var i = start.x; i < end.x + 1; i++)
		{
			var breakEarly = false;
			for (var j = start.y; j < end.y + 1; j++)
			{
				var pos = new Vector2Int(i, j);
				var tile = GetFarmTileAt(i, j);
				if (IsPlantable(tile, plantToPlant))
				{
					// Free seeds are the stack minus the reserved count. Example: 5 in stack with
					// 2 reserved lets the first 3 plantable cells use the stack, and the 4th goes
					// to buying.
					if (currentPlantAmount - plantToPlant_CurrentInUseAmount > plantJustInAmount)
					{
						plantJustInAmount++;
						// Each seed's delay builds on the last. The gap is 0.15 s for the first 10
						// seeds and then shrinks toward 0.04 s. Example: seed 50 gives t = 40/80 =
						// 0.5, a gap of 0.095 s. From seed 90 on, t reaches 1, and Mathf.Lerp
						// clamps it there, so the gap stays at 0.04 s.
						var lerpTime = Mathf.Lerp(minTimeBetweenPlant, maxTimeBetweenPlant, plantJustInAmount <= 10 ? 0 : (plantJustInAmount - 10f) / holdSpeedAtAmount);
						timeSinceLastPlant += lerpTime;
						amountPlanted++;

						var seedList = item.linkedPlant;
						var plantType = seedList[UnityEngine.Random.Range(0, seedList.Length)];
						StartCoroutine(DelayedSeedCreate(tile, plantType, pos + new Vector2(0.5f, 0.5f), true, timeSinceLastPlant, plantToPlant, delta));
					}
					else
					{
						if (!ap_buySeeds)
						{
							breakEarly = true;
							break;
						}
						//---------------------BUY SEEDS
						if (currentGold >= item.cost)
						{
							currentGold -= item.cost;
							// A bought seed goes into the stack right away, so the coroutine's
							// later decrement takes it back out once it is planted.
							plantToPlant.amountInStack++;
							amountPlanted++;

							plantJustInAmount++;
							var lerpTime = Mathf.Lerp(minTimeBetweenPlant, maxTimeBetweenPlant, plantJustInAmount <= 10 ? 0 : (plantJustInAmount - 10f) / holdSpeedAtAmount);
							timeSinceLastPlant += lerpTime;

							var seedList = item.linkedPlant;
							var plantType = seedList[UnityEngine.Random.Range(0, seedList.Length)];
							StartCoroutine(DelayedSeedCreate(tile, plantType, pos + new Vector2(0.5f, 0.5f), true, timeSinceLastPlant, plantToPlant, delta));
						}
						else
						{
							Popup_OutOfMoney();
							breakEarly = true;
							break;
						}

					}
				}
			}
			if (breakEarly)
				break;
		}
		GoldCurrency = currentGold;
		plantToPlant_CurrentInUseAmount += amountPlanted;
		UpdateItemDisplayInInventory(plantToPlant);
	}

	/// <summary>
	/// Waits the given delay, creates the plant, then releases one seed from both the stack and the
	/// reserved count. The tile stays flagged occupied from the call until the seed object exists.
	/// </summary>
	private IEnumerator DelayedSeedCreate(FarmTileData tile, PlantData data, Vector3 placementPos,
		bool isPlant, float delay, InventoryItem plantUsedForPlanting, float delta, bool isForest = false)
	{
		tile.isOccupied = true;

		var delayTimer = new WaitForSeconds(delay);
		yield return delayTimer;

		CreateSeedObject(ref tile, data, placementPos, true, delta, false, null);
		tile.isOccupied = false;

		plantUsedForPlanting.amountInStack--;
		plantToPlant_CurrentInUseAmount--;
		UpdateItemDisplayInInventory(plantUsedForPlanting);
	}

	public void AP_DenyPlant()
	{
		if (audioManagerSet)
		{
			var sounds = audioManager.toy_bwompSounds;
			audioManager.PlayAudio_SoundEffect(sounds[Random.Range(0, sounds.Length)], 0.57f, "ap_deny");
		}
		ap_waitingForConfirm = false;
	}
	#endregion

	#region Scrolling & Animals

	/// <summary>
	/// Sends scroll-wheel input to one target, checked in order: the recipe or journal scroll, the
	/// recipe grid when the pointer is inside it, the hovered destruction list, and the controls
	/// list. An open pause menu takes the scroll with no action. Otherwise it goes to the menu tabs
	/// or camera zoom, or with no menu open to the fishing game or zoom.
	/// </summary>
	private void Update_ScrollHandler()
	{
		if (adjustingSellNBuyValues)
			return;

		var scrollAmount = Input.mouseScrollDelta.y;

		if (scrollAmount != 0.0)
		{
			var pressedRecipeMenu = activeScroll != null;

			//Scroll Recipe View
			if ((journalMenuActive || recipeMenuActive) && pressedRecipeMenu)
			{
				ScrollViaMouse(scrollAmount);
				return;
			}

			//Scroll Recipe Grid Select
			if (recipeGridActive)
			{
				var gridHolder = RecipeGridSelector.instance != null ? RecipeGridSelector.instance : FindAnyObjectByType<RecipeGridSelector>();

				if (pressedRecipeMenu && RectTransformUtility.RectangleContainsScreenPoint(gridHolder.parentRecipeHolderGrid, mouse_SCRPos))
				{
					ScrollViaMouse(scrollAmount);
					return;
				}
			}

			if (destructionListUI.gameObject.activeSelf && hov_hoveringList && pressedRecipeMenu)
			{
				ScrollViaMouse(scrollAmount);
			}
			//Scroll Control Mapping List
			else if (pauseMenuActive && controlsMenuActive)
			{
				ScrollControlWithMouse(scrollAmount);
			}
			else if (pauseMenuActive) { }
			//Scroll Tabs or Zoom
			else if (menuOpen)
			{
				if (RectTransformUtility.RectangleContainsScreenPoint(tabHolderObject, mouse_SCRPos))
				{
					if (pressedRecipeMenu)
					{
						ScrollViaMouse(scrollAmount);
					}
				}
				else
				{
					CameraZoom(scrollAmount);
				}
			}
			//Scroll Fishing Mini-Game or Zoom
			else if (!menuOpen)
			{
				if (fishingMenuOpen)
					ScrollViaMouse(scrollAmount);
				else
					CameraZoom(scrollAmount);
			}
		}
	}

	#region Animals
	/// <summary>
	/// Every 15 s while any animal slot exists, and only if an animal has asked for food, each dirt
	/// tile in the farm tilemap bounds rolls against bugRate to place a bug. Pooled bugs get their
	/// food value and assignments reset and are centred on the tile. A null bug from GetBug ends
	/// the whole pass.
	/// </summary>
	private void Update_AnimalBugFoodSpawning(float delta)
	{
		if (animalSlots != null && animalSlots.Count > 0)
		{
			bugTimer += delta;

			if (bugTimer >= 15f)
			{
				bugTimer = 0;

				if (animalRequestingFood)
				{
					animalRequestingFood = false;
					bugTimer = 0;

					var fmBounds = farmTilemap.cellBounds;
					var offsetX = fmBounds.xMin;
					var offsetY = fmBounds.yMin;
					var maxX = fmBounds.xMax;
					var maxY = fmBounds.yMax;

					for (var i = offsetX; i < maxX; i++)
					{
						for (var j = offsetY; j < maxY; j++)
						{
							var tile = GetFarmTileAt(i, j);

							if (tile.isDirt && Random.value < bugRate)
							{
								var bug = GetBug();

								if (bug == null)
									return;

								AnimalBug bugObj = null;

								// spawnedBugs holds one record per pooled object, so a reused
								// object gets its existing record reset instead of a second
								// record.
								var findSpawnBug = spawnedBugs.Find(x => x.obj == bug);
								if (findSpawnBug == null)
								{
									bugObj = new AnimalBug() { obj = bug };

									var foodBug = bug.GetComponent<Food>();
									bugObj.foodRef = foodBug;
									foodBug.foodValue = foodBug.baseFoodValue;
									foodBug.assignedAmount = 0;
									bugObj.assignedAmount = 0;

									spawnedBugs.Add(bugObj);
								}
								else
								{
									bugObj = findSpawnBug;
									if (bugObj.foodRef == null)
									{
										var foodBug = bug.GetComponent<Food>();
										bugObj.foodRef = foodBug;
										bugObj.assignedAmount = 0;
										foodBug.foodValue = foodBug.baseFoodValue;
										foodBug.assignedAmount = 0;
									}
									else
									{
										var foodBug = bugObj.foodRef;
										foodBug.foodValue = foodBug.baseFoodValue;
										foodBug.assignedAmount = 0;
										bugObj.assignedAmount = 0;
									}
								}

								bug.SetActive(true);
								bugObj.obj.transform.SetPositionAndRotation((Vector2)tile.tilePos + new Vector2(0.5f, 0.5f), Quaternion.identity);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the first inactive bug in the pool. When none is inactive, or the pool is empty or
	/// missing, it creates an inactive instance from prefabBugFood and adds it, so the pool only
	/// grows on demand.
	/// </summary>
	private GameObject GetBug()
	{
		GameObject bugObj = null;
		if (allBugs != null && allBugs.Count > 0)
		{
			foreach (var bug in allBugs)
			{
				if (!bug.activeSelf)
				{
					bugObj = bug;
					break;
				}
			}

			if (bugObj == null)
			{
				var newCoin = Instantiate(prefabBugFood);
				newCoin.SetActive(false);
				allBugs.Add(newCoin);

				bugObj = newCoin;
			}
		}
		else
		{
			if (allBugs == null)
				allBugs = new List<GameObject>();

			var newBug = Instantiate(prefabBugFood);
			newBug.SetActive(false);
			allBugs.Add(newBug);

			bugObj = newBug;
		}

		return bugObj;
	}

	public void Animal_CloseNamePopup()
	{
		// Keeps the flag in line with the menu object. If they disagree, the flag becomes the
		// opposite of the object's active state; if they agree, it flips. Example: object active
		// and flag false gives false, so the menu closes; both false gives true.
		animalNameMenuActive = animalNameMenuMain.gameObject.activeSelf != animalNameMenuActive
			? !animalNameMenuMain.gameObject.activeSelf
			: !animalNameMenuActive;

		var delta = Time.deltaTime;
		if (animalNameMenuActive)
			dp_descriptionPopupActive = false;

		//continue closing
		var groupsToChange = new List<CanvasGroup>() { canvas_MainScreenMenu };

		var animalNameMenuMainOB = animalNameMenuMain;
		var corners = new Vector3[4];
		animalNameMenuMainOB.GetLocalCorners(corners);

		var menuMover = new MenuMover()
		{
			moveOntoScreen = animalNameMenuActive,
			transform = animalNameMenuMainOB,
			groupsToFade = groupsToChange,
			background = true,
			sizeDelta = (animalNameMenuMainOB.sizeDelta.x == 0 && animalNameMenuMainOB.sizeDelta.y == 0) ?
			new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : animalNameMenuMainOB.sizeDelta
		};

		MenuMover holder;
		// A transform that is already in currentlyMoving is not started again, so a repeated click
		// does not stack two slides on the same panel.
		if (currentlyMoving.Count <= 0 || !currentlyMoving.TryGetValue(animalNameMenuMainOB, out holder))
			MoveMenuPolish(menuMover, delta);

		var holderOB = animalNameMenuMain.GetChild(0).GetComponent<RectTransform>();
		holderOB.GetLocalCorners(corners);

		var metaMover = new MenuMover()
		{
			moveOntoScreen = animalNameMenuActive,
			transform = holderOB,
			stretchy = true,
			groupsToFade = groupsToChange,
			sizeDelta = holderOB.sizeDelta.x == 0 && holderOB.sizeDelta.y == 0 ?
			new Vector2(Vector3.Distance(corners[1], corners[2]), Vector3.Distance(corners[0], corners[1])) : holderOB.sizeDelta
		};

		if (currentlyMoving.Count <= 0 || !currentlyMoving.TryGetValue(holderOB, out holder))
			MoveMenuPolish(metaMover, delta);
	}

	public void SelectAnimalSidebar()
	{
		animalSideInputDisable = true;
	}

	public void DeselectAnimalSidebar()
	{
		animalSideInputDisable = false;
	}

	/// <summary>
	/// Picks a random point outside the left, top or right edge of the world, never below it, and
	/// reports the side. Each side is chosen in proportion to its length. Example: width 20 and
	/// height 10 give a total of 40, so left is picked for rolls under 10, top under 30, and right
	/// otherwise, which is half the time. The distance out from the edge falls between minDist and
	/// maxDist, and cornerSafety pulls the point in from the corners.
	/// </summary>
	public static Vector2 GetRandomPointOutsideStaple(
		float worldTop, float worldBottom, float worldLeft, float worldRight,
		out OutsideSide chosenSide,
		float minDist = 1f,
		float maxDist = 3f,
		float cornerSafety = 0f)
	{
		// Normalize distance range
		if (minDist > maxDist)
		{
			var t = minDist;
			minDist = maxDist;
			maxDist = t;
		}
		minDist = Mathf.Max(0f, minDist);

		// Width/Height of the map
		var width = Mathf.Max(0f, worldRight - worldLeft);
		var height = Mathf.Max(0f, worldTop - worldBottom);

		// Side capacities
		var leftLen = height;
		var bottomLen = width;
		var rightLen = height;

		var totalLen = leftLen + bottomLen + rightLen;

		// Degenerate map safeguard
		if (totalLen <= Mathf.Epsilon)
		{
			// With zero width and height there is no edge to pick from, so the point is placed
			// straight above the top-left corner.
			chosenSide = OutsideSide.Top;
			var r = Random.Range(minDist, maxDist);
			return new Vector2(worldLeft, worldTop + r);
		}

		// Choose a side proportional to its length -> perimeter-uniform
		var roll = Random.value * totalLen;
		if (roll < leftLen) chosenSide = OutsideSide.Left;
		else if (roll < leftLen + bottomLen) chosenSide = OutsideSide.Top;
		else chosenSide = OutsideSide.Right;

		var distance = Random.Range(minDist, maxDist);

		switch (chosenSide)
		{
			case OutsideSide.Left:
				var yL = Random.Range(worldBottom + cornerSafety, worldTop - cornerSafety);
				return new Vector2(worldLeft - distance, yL);
			case OutsideSide.Top:
				var xT = Random.Range(worldLeft + cornerSafety, worldRight - cornerSafety);
				return new Vector2(xT, worldTop + distance);
			default: // Right
				var yR = Random.Range(worldBottom + cornerSafety, worldTop - cornerSafety);
				return new Vector2(worldRight + distance, yR);
		}
	}

	/// <summary>
	/// Tries 50 random angles at a distance within tolerance of the target from basePos. It keeps
	/// the first point inside the world bounds shrunk by edgeBuffer on every side. If none fits, it
	/// clamps basePos itself into those bounds, so a point is always returned but may lie nearer
	/// than the requested distance.
	/// </summary>
	public static Vector2 GetRandomPosition(Vector2 basePos, float distance, float worldTop, float worldBottom, float worldLeft, float worldRight, float edgeBuffer = 2f, float tolerance = 0.5f)
	{
		var minX = worldLeft + edgeBuffer;
		var maxX = worldRight - edgeBuffer;
		var minY = worldBottom + edgeBuffer;
		var maxY = worldTop - edgeBuffer;

		// Step 1: Try random angle & distance
		for (var attempts = 0; attempts < 50; attempts++)
		{
			var angle = Random.Range(0f, 2f * Mathf.PI); // Full 360 degrees
			var distanceFromBase = Random.Range(Mathf.Max(0, distance - tolerance), distance + tolerance);

			var offsetX = Mathf.Cos(angle) * distanceFromBase;
			var offsetY = Mathf.Sin(angle) * distanceFromBase;

			var candidate = basePos + new Vector2(offsetX, offsetY);
			if (candidate.x >= minX && candidate.x <= maxX && candidate.y >= minY && candidate.y <= maxY)
			{
				return candidate; // clean circle result
			}
		}

		// Step 2: Fallback — clamp the base position into the bounds
		return new Vector2(Mathf.Clamp(basePos.x, minX, maxX), Mathf.Clamp(basePos.y, minY, maxY));
	}

	/// <summary>
	/// Finds a point on the ring between distance minus tolerance and distance plus tolerance
	/// around basePos, inside the buffered bounds, and returns false when none is found. Random
	/// angles come first. A fixed sweep follows: 96 steps of 3.75 degrees each. The radius for each
	/// angle comes from TryRadiusOnRay, given the bounds and both ring limits.
	/// </summary>
	public static bool TryGetRandomPositionInRing(Vector2 basePos, float distance, float tolerance, float worldTop, float worldBottom, float worldLeft, float worldRight, out Vector2 result,
		float edgeBuffer = 2f, int randomTrials = 64, int sweepSteps = 96)
	{
		var minX = worldLeft + edgeBuffer;
		var maxX = worldRight - edgeBuffer;
		var minY = worldBottom + edgeBuffer;
		var maxY = worldTop - edgeBuffer;

		var rMin = Mathf.Max(0, distance - Mathf.Abs(tolerance));
		// Tolerance is taken as an absolute value, and rMax never falls below rMin, so a negative
		// tolerance still gives a valid ring.
		var rMax = Mathf.Max(rMin, distance + Mathf.Abs(tolerance));

		const float twoPi = Mathf.PI * 2f;

		if (minX > maxX || minY > maxY)
		{
			// The buffered bounds are empty.
			result = default;
			return false;
		}

		// 1) Random directions
		for (var k = 0; k < randomTrials; k++)
		{
			var angle = Random.value * twoPi;
			if (TryRadiusOnRay(basePos, angle, minX, maxX, minY, maxY, rMin, rMax, distance, out var radiusHit))
			{
				var dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
				result = basePos + dir * radiusHit;
				return true;
			}
		}

		// 2) Deterministic sweep in case random sampling was unlucky
		for (var i = 0; i < sweepSteps; i++)
		{
			var angle = i / (float)sweepSteps * twoPi;
			if (TryRadiusOnRay(basePos, angle, minX, maxX, minY, maxY, rMin, rMax, distance, out var radiusHit))
			{
				var dir = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
				result = basePos + dir * radiusHit;
				return true;
			}
		}

		// No candidate fits
		result = default;
		return false;
	}
	#endregion

	#endregion

}
