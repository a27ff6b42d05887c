/*
 * Restores a saved game slot into the running scene. It finds the slot's file and decodes it into
 * a SaveObject, then copies that data into the manager, the tilemaps, buildings, workers, animals,
 * inventory, shop state and achievement stats, and finally runs the manager's start-up phases.
 * Work is spread across frames with Awaitable.NextFrameAsync and reported through
 * CheckLoadProgress, so the scene keeps updating during a long load. Each section has its own
 * try/catch: some log and carry on, while others log and return, which leaves loaded unset. Tile
 * changes are gathered into lists during one pass over the grid and written to the tilemaps in
 * bulk afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using MessagePack;
using Unity.Burst.Intrinsics;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Steamworks;
using Unity.Collections;


public partial class SaveManager : MonoBehaviour
{
	/// <summary>
	/// Loads slot currentFile. Slot 0 uses the unnumbered file name, and any other slot prefixes
	/// the name with "N_"; for example, slot 3 reads persistentDataPath + "/3_" + currentSaveTxt.
	/// The loaded flag becomes true only when every section reaches the end without an early
	/// return. If neither file exists, or noLoadNSave is set, nothing is restored: the method
	/// records the slot and runs the manager's start-up sequence with false flags instead.
	/// </summary>
	public async Task Load(int currentFile = 0)
	{
		// Captured once, before any frame is yielded, so that every CreateSeedObject call and
		// AllStartStuff receive the same frame time even though the load spans many frames.
		float delta = Time.deltaTime;
		ManagerNullCheck();
		loadPercentage = 0;

		// Progress reporting in this method passes 0 at the start, 25 after decoding, 1 after most
		// frame yields and 999 on success.
		CheckLoadProgress(0);
		var saveNo = currentFile == 0 ? "" : $"{currentFile}_";
		var path = Application.persistentDataPath + "/" + saveNo + currentSaveTxt;
		// The binary path comes from replacing ".txt" with "En.dat", so a name ending in X.txt
		// becomes XEn.dat. When that file exists it takes priority: the text-decoding branch is
		// skipped and SaveSystem.LoadAsync reads the .dat file.
		var commercialPath = path.Replace(".txt", "En.dat");     // SAVE changes for console build going forward
		bool isCommercial = File.Exists(commercialPath);

		if (isCommercial || File.Exists(path))
		{
			if (!manager.noLoadNSave)
			{
				currentSaveSlotSelected = currentFile;
				bool backupNeeded = false;
				string saveData = "";
				bool simpleConvert = false;
				try
				{
					// Only the text file goes through this branch. If the text is not valid hex,
					// simpleConvert stays false and saveData stays empty, and the same text path
					// is handed to SaveSystem.LoadAsync further down.
					if (!isCommercial)
					{

						var t = File.ReadAllText(path);

						// simpleConvert is assigned before the decode chain runs. An exception
						// thrown inside the chain therefore still leaves it true, and that decides
						// how the autosave text is parsed below.
						simpleConvert = IsValidHexForHexToBase64(t);

						if (simpleConvert)
						{
							// Decoding runs from the inside out: hex is converted to Base64, the
							// Base64 is decoded, and the result passes through Rot13, Rot47 and
							// Rot39 in that order. The output is expected to be JSON for
							// JsonUtility. Any exception here switches the load to the autosave
							// file.
							saveData = Rot39(Rot47(Rot13(Base64Decode(HexToBase64(t)))));
						}
					}
				}
				catch (Exception e)
				{
					Debug.LogError("Failed To Load, issue with Encoded Save File, " + e.Message);
					backupNeeded = true;
				}
				try
				{
					if (backupNeeded)
					{
						// Builds the autosave name as "autosave_" plus the same slot prefix. For
						// slot 2 this gives ".../autosave_2_" + currentSaveTxt. The autosave text
						// is stored without decoding. It is parsed as JSON only when simpleConvert
						// was already set, meaning the failure happened during decoding. If the
						// failure happened while reading, simpleConvert is false and the path
						// below goes to SaveSystem.LoadAsync instead.
						var t = saveNo == "" ? "" : $"{currentFile}_";
						saveData = File.ReadAllText(Application.persistentDataPath + "/" + $"autosave_{t}" + currentSaveTxt);
					}
				}
				catch (Exception e)
				{
					Debug.LogError("Failed To Load, issue with Auto Save File, " + e.Message);
					// A failed autosave read ends the whole method here, so the new-game start-up
					// at the bottom does not run either.
					return;
				}
				// Catches the case where the hex path was taken but no text came out, because
				// JsonUtility would have nothing to parse.
				if (saveData == "" && simpleConvert)
				{
					Debug.LogError("Still an Issue with loading, neither file returned save data, but still made it here without exceptions.");
					return;
				}

				// Two ways into a SaveObject: JsonUtility for decoded or autosave text, or
				// SaveSystem.LoadAsync for the binary file or non-hex text. Every later section
				// reads from saveObject.
				SaveObject saveObject = simpleConvert ? JsonUtility.FromJson<SaveObject>(saveData) : null;
				if (!simpleConvert && saveObject == null)
				{
					saveObject = await SaveSystem.LoadAsync(isCommercial ? commercialPath : path);
				}
				// The decoded save counts as the first quarter of the reported progress.
				CheckLoadProgress(25);

				// failedAt gathers a comma-separated list of the sections and tile coordinates
				// whose try blocks threw during this load.
				string failedAt = "failedAt: ";
				// Marks the moment of loading, paired with the restored play time from the save.
				timeAtCurrentLoadORSave = Time.time;

				playTimeSeconds = saveObject.savePlayTime;

				// "manager" stuff
				try
				{
					// These assignments share one try block. If one of them throws, the ones after
					// it (gold, tile amount, buy and sell amounts and so on) keep their current
					// values, but the load continues.
					manager.SetSeedIndex = saveObject.saveSeedIndex;
					manager.alreadyInteractedWithEgg = saveObject.saveAlreadyInteractedWithEgg;
					manager.ap_buySeedsAltered = saveObject.saveAP_buySeedsAltered;
					manager.ap_buySeeds = saveObject.saveAP_BuySeeds;
					manager.inventoryTabSelected = saveObject.inventoryTabSelected;
					manager.shopTabSelected = saveObject.saveShopTabSelected;
					manager.autoLevelDefault = saveObject.saveAutoLevelDefault;
					manager.SetProgressLevel = saveObject.saveCurrentProgressLvl;
					try
					{
						// The finished-goal list must exist before the conversion loop below adds
						// ids to it.
						if (manager.progressDatasFinished == null)
						{
							manager.progressDatasFinished = new List<string>();
						}

						// Older saves store progress only as a level number. They are converted by
						// marking the first saveCurrentProgressLvl goals of allProgressDatas as
						// finished, by id; a level of 3 adds the ids of goals 0, 1 and 2. Newer
						// saves carry the id list directly, and it replaces the manager's list.
						// Both branches set setNewProgressVersion.
						if (!saveObject.convertedProgressGoalToNewSaveType)
						{
							var goals = manager.allProgressDatas;
							var count = goals.Count;
							for (int i = 0; i < count; i++)
							{
								if (i < saveObject.saveCurrentProgressLvl)
								{
									manager.progressDatasFinished.Add(goals[i].progressId);
								}
							}
							setNewProgressVersion = true;
							Debug.LogWarning("Loaded non-converted goals list");
						}
						else
						{
							manager.progressDatasFinished = saveObject.saveProgressIdsCompleted;
							setNewProgressVersion = true;
							Debug.LogWarning("Loaded converted goals list");
						}

					}
					catch (Exception) // must be save saved on old version.
					{
						Debug.Log("Error with setting new progress goal save type.");
					}
					manager.GoldCurrency = saveObject.saveGoldAmount;
					manager.purchasedTileAmount = saveObject.savePurchasedTileAmount;
					manager.amountOfItemsToSell = saveObject.saveSellAmount;
					manager.amountOfItemsToBuy = saveObject.saveBuyAmount;
					manager.areaPlant = saveObject.saveAreaPlantMode;
					manager.normalNotificationsDisabled = saveObject.saveBellNotification;
				}
				catch (Exception ex)
				{
					Debug.LogError("Error setting manager variables in Savemanager.Load(): " + ex.Message);
				}

				try		// Autolevel SpeedLevel Config
				{
					manager.autoLevel_Speed = saveObject.saveAutoLevel_Speed;
					manager.autoLevel_Carry = saveObject.saveAutoLevel_Carry;
					manager.levelupUpgradeAddAmount = saveObject.saveUpgradeLevelupAmount;
					// Called after all three auto-level values are in place, so the check sees the
					// restored speed, carry and upgrade amounts together.
					manager.CheckAutoLevelSettingValues();
				}
				catch (Exception err)
				{
					Debug.LogError("Error with autolevel load: " + err.Message);
				}

				try		// TaskOrder saving and loading
				{
					// Runs only when the save holds a task order. It takes the static
					// TaskDragListHolder instance if one is set, and otherwise searches the scene,
					// inactive objects included.
					if (saveObject.saveDragListIDOrder.Count > 0)
					{
						var taskOrder = TaskDragListHolder.instance ? TaskDragListHolder.instance : UnityEngine.Object.FindAnyObjectByType<TaskDragListHolder>(FindObjectsInactive.Include);

						taskOrder.SetStartTaskList(saveObject.saveDragListIDOrder);
					}
				}
				catch (Exception err)
				{
					Debug.LogError("Error with taskOrder list load: " + err.Message);
				}

				// Offline progress is restored only when the save recorded a time.
				// waitingForConfirm and lastSaveTime are set before StartFromLoad, which therefore
				// starts with both already in place. With no MobileOfflineManager in the scene,
				// this step is skipped.
				if (saveObject.timeWasSaved)
				{
					var offManager = FindAnyObjectByType<MobileOfflineManager>();
					if (offManager != null)
					{
						offManager.waitingForConfirm = true;
						offManager.lastSaveTime = saveObject.timeSavedForOffline;
						offManager.StartFromLoad();
					}
				}

				// Menu Popup Size adjusting
				try
				{
					var tutPopSize = manager.tabHolderObject;
					// The saved popup size becomes the left offset (offsetMin.x) of
					// tabHolderObject, and the y offset is kept. AdjustPopupMenuSizeStart then
					// works from that restored offset.
					tutPopSize.offsetMin = new Vector2(saveObject.saveMenuPopupSize, tutPopSize.offsetMin.y);
					manager.AdjustPopupMenuSizeStart();
				}
				catch (Exception MpPopupErr)
				{
					failedAt += "PopupMenuAdjust, ";
					Debug.LogError("PopupMenuAdjust Error, message: " + MpPopupErr.Message);
				}

				try
				{
					manager.StartCurrentFarmName(saveObject.playerSetFarmName);
					manager.hasShownEarlyDemoPopup = saveObject.earlyPopupHasBeenSeen;
					manager.hasInteractedWithFarmNameUI = saveObject.saveFarmNameTouched;
				}
				catch (Exception farmNameErr)
				{
					failedAt += "FarmName, ";
					Debug.LogError("LoadFarmNameUI Stuff Error, message: " + farmNameErr.Message);
				}

				// TUTORIAL Completes
				bool isThisListNotNull = saveObject.saveTutorialsCompleteList != null && saveObject.saveTutorialsCompleteList.Count > 0;
				// Newer saves keep tutorial flags in saveTutorialsCompleteList and older ones in
				// the saveTutorialsComplete array; the list wins when it is non-empty. The same
				// list-first, array-fallback choice recurs below for carried items, filled tiles,
				// crops, plant data, building info, workers, inventory and shop history. Flags map
				// to tutorials by index, and saved entries past tutorials.Count are ignored.
				if ((isThisListNotNull && saveObject.saveTutorialsCompleteList != null && saveObject.saveTutorialsCompleteList.Count > 0) || (!isThisListNotNull && saveObject.saveTutorialsComplete != null && saveObject.saveTutorialsComplete.Length > 0))
				{
					int tutsCount1 = isThisListNotNull ? saveObject.saveTutorialsCompleteList.Count : saveObject.saveTutorialsComplete.Length;
					for (int i = 0; i < tutsCount1; i++)
					{
						bool finished = isThisListNotNull ? saveObject.saveTutorialsCompleteList[i] : saveObject.saveTutorialsComplete[i];
						if (tutorials.Count > 0 && i < tutorials.Count) // making sure that i isn't tried to be accessed with a higher number, due to save/dat version mismatch stuff
						{
							tutorials[i].finished = finished;
						}
					}
				}
				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);

				// Objects on layer 6 that carry the "Building" tag are deactivated before the tile
				// pass recreates buildings from the save.
				var buildingsToHide = FindGameObjectsWithLayer(6);
				if (buildingsToHide.Length > 0)
				{
					foreach (var building in buildingsToHide)
					{
						if (building.CompareTag("Building"))
						{
							building.SetActive(false);
						}
					}
				}

				var icons = FindObjectsByType<ItemRef>(FindObjectsSortMode.None);
				// Scene ItemRef objects are hidden unless noSave is set. The saved carried items
				// are spawned later by SpawnCarryItemsInChunks.
				if (icons.Length > 0 && !manager.noSave)
				{
					foreach (var i in icons)
					{
						i.gameObject.SetActive(false);
					}
				}
				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);


				// currentIndex is the position in the per-tile save lists, which hold one entry
				// per cell of the saved bounds. A value of -1 means the scan is outside that area.
				// resumeIndex keeps the position at which the scan left the area.
				int currentIndex = -1;
				int resumeIndex = 0;

				// Plants, weeds and cosmetics are loaded from Resources here, with a frame yielded
				// after each. Buildings and items come from lists this class already holds.
				var allPlants = Resources.LoadAll<PlantData>("Plants").ToList();
				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);

				var allWeeds = Resources.LoadAll<PlantData>("Weeds").ToList();
				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);
				var allBuildings = allLoadedBuildingsFromResources;

				var allItems = allLoadedItemsFromResources;

				var allCosmetics = Resources.LoadAll<CosmeticData>("Cosmetics").ToList();
				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);

				// Item lookup by Id for every later section. TryAdd keeps the first item when two
				// share an Id, so a duplicate cannot throw here.
				var allItemDict = new Dictionary<string, Item>();
				try
				{
					foreach (var i in allItems)
					{
						allItemDict.TryAdd(i.Id, i);
					}
				}
				catch (Exception)
				{
					Debug.Log("Error creating Item Dictionary");
				}

				try
				{	// Unlocked Items List
					List<Item> items = new List<Item>();
					// Saved ids with no matching item are dropped. allUnlockedItems is replaced by
					// the resolved list, while the unlock dictionary only gains entries, because
					// TryAdd leaves existing keys untouched.
					var ids = saveObject.saveAllUnlockedItemsList;
					for (int i = 0, count = ids.Count; i < count; i++)
					{
						var id = ids[i];
						allItemDict.TryGetValue(id, out var addItem);
						if (addItem != null)
						{
							items.Add(addItem);
						}
					}
					manager.allUnlockedItems = items;
					foreach (var i in items)
					{
						manager.allUnlockedItemDict.TryAdd(i, true);
					}
				}
				catch (Exception e)
				{
					failedAt += "UnlockedItems, ";
					// StackTrace(e, true) collects the frames with file information, and the last
					// frame is the outermost one in the exception's trace. Its GetFileLineNumber
					// is 0 when no debug symbols are available. The same pattern recurs in the
					// catches below.
					StackTrace s = new StackTrace(e, true);
					int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
					Debug.LogError($"Error in loading @ (UnlockedItems): Error, (source:{currentLineNum}) " + e.Message);
				}

				try
				{		// Pies List
					List<Item> items = new List<Item>();
					// Pie ids resolve through the same item dictionary, and unknown ids are
					// skipped. The result replaces piesProduced.
					var ids = saveObject.saveUnlockedPies;
					for (int i = 0, count = ids.Count; i < count; i++)
					{
						var id = ids[i];
						allItemDict.TryGetValue(id, out var addItem);
						if (addItem != null)
						{
							items.Add(addItem);
						}
					}
					manager.piesProduced = items;
				}
				catch (Exception e)
				{
					Debug.LogError("Error Loading Produced Pies: " + e.Message);
				}

				try
				{
					// Menu trunks are returned before any tiles or buildings are restored. A
					// failure here is logged and the load continues.
					await manager.ReturnAllMenuTrunks();
					await Awaitable.NextFrameAsync();
					CheckLoadProgress(1);
				}
				catch (Exception es)
				{
					failedAt += "Trunks N Shadows, ";
					// get line number for easier fixes in the future
					StackTrace s = new StackTrace(es, true);
					int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
					Debug.LogError($"Load() : Error Removing Trunks N Shadows; (source:{currentLineNum}) " + es.Message);
				}
				try
				{
					var pondManager = PondDetailManager.Instance;
					if (pondManager != null)
					{
						// Saved pond objects are loaded before the tile pass, which then calls
						// CheckPondData on positions as it changes or clears water.
						pondManager.LoadPondData(saveObject.savePondObjects);
					}

				}
				catch (Exception es)
				{
					failedAt += "PondStuff, ";
					// get line number for easier fixes in the future
					StackTrace s = new StackTrace(es, true);
					int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
					Debug.LogError($"Load() : Error Loading PondObjects; (source:{currentLineNum}) " + es.Message);
				}


				try
				{
					var creaturesCaught = CreatureSearchManager.instance ? CreatureSearchManager.instance : FindAnyObjectByType<CreatureSearchManager>();

					var allFound = Resources.LoadAll<FoundCreatureData>("Creatures").ToList();

					foreach (var savedFoundC in saveObject.savedFoundCreatures)
					{
						var curRef = savedFoundC.id;
						// Each saved creature is matched by ID with a linear search over the
						// loaded creature assets. Unmatched ids are logged and skipped. Matches
						// are appended to allFoundCreatures.
						var f = allFound.Find(x => x.ID == curRef);
						if (f != null)
						{
							creaturesCaught.allFoundCreatures.Add(f);
						}
						else
						{
							Debug.Log("Couldnt Find Creature of ID: " + curRef);
						}

					}
				}
				catch (Exception es)
				{
					failedAt += "FoundCreatures, ";
					// get line number for easier fixes in the future
					StackTrace s = new StackTrace(es, true);
					int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
					Debug.LogError($"Load() : Error Loading Found Creatures; (source:{currentLineNum}) " + es.Message);
				}

				try
				{
					var fishingMinigame = FishingMinigame.instance ? FishingMinigame.instance : FindAnyObjectByType<FishingMinigame>();
					if (fishingMinigame != null)
					{
						// The fishing lists are assigned from the save object directly, and the
						// active upgrades are applied through SetActiveUpgrades.
						fishingMinigame.caughtFishList = saveObject.savedCaughtFishFullList;
						fishingMinigame.currentHeldInventory = saveObject.savedCaughtFishInventory;
						fishingMinigame.SetActiveUpgrades(saveObject.saveFishingUpgrades);
					}
				}
				catch (Exception es)
				{
					failedAt += "FishingMinigame, ";
					// get line number for easier fixes in the future
					StackTrace s = new StackTrace(es, true);
					int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
					Debug.LogError($"Load() : Error Loading Fishing Minigame Data; (source:{currentLineNum}) " + es.Message);
				}
				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);
				try
				{
					// Carried items are spawned in chunks through SpawnCarryItemsInChunks using
					// the item dictionary. A failure in this section ends the load.
					isThisListNotNull = saveObject.saveCarryItemsList != null && saveObject.saveCarryItemsList.Count > 0;
					if ((isThisListNotNull && saveObject.saveCarryItemsList != null && saveObject.saveCarryItemsList.Count > 0) || (!isThisListNotNull && saveObject.saveCarryItems != null && saveObject.saveCarryItems.Length > 0))
					{
						int itemsCount = isThisListNotNull ? saveObject.saveCarryItemsList.Count : saveObject.saveCarryItems.Length;
						var items = isThisListNotNull ? saveObject.saveCarryItemsList : saveObject.saveCarryItems.ToList();
						await SpawnCarryItemsInChunks(allItemDict, items, itemsCount);
						CheckLoadProgress(1);
					}
				}
				catch (Exception e)
				{
					failedAt += "Carried, ";
					UnityEngine.Debug.LogError("Error in loading @ (CarryLoad): " + e.Source + e.Message);
					return;
				}
				BoundsInt mapBounds = manager.farmTilemap.cellBounds;
				BoundsInt savedBounds = saveObject.saveCurrentBounds;
				// Saved bounds are used only when the save says they were stored, and otherwise
				// the live farm tilemap bounds. Bounds that are zero-width on either axis fall
				// back to the map. So does any case where the map reaches past the saved area on
				// any side. For example, saved x -5..30 against a map of x -5..32 uses the map
				// bounds. savedBounds, not finalBounds, still decides which cells read save data.
				BoundsInt finalBounds = saveObject.hasSavedBounds ? savedBounds : mapBounds;

				// Default to map bounds when saved bounds are uninitialized (e.g. 0,0,0,0 from new save)
				if (finalBounds.xMin == 0 && finalBounds.xMax == 0 || finalBounds.yMin == 0 && finalBounds.yMax == 0)
				{
					finalBounds = mapBounds;
				}
				// Expand saved bounds outward if Grid has grown beyond them (e.g. sign near edge)
				else if (mapBounds.xMin < finalBounds.xMin || mapBounds.xMax > finalBounds.xMax || mapBounds.yMin < finalBounds.yMin || mapBounds.yMax > finalBounds.yMax)
				{
					finalBounds = mapBounds;
				}

				int minX = finalBounds.xMin;
				int minY = finalBounds.yMin;
				int maxX = finalBounds.xMax;
				int maxY = finalBounds.yMax;

				// The grid is sized from the final bounds. For example, minX -5 and maxX 32 give a
				// gridWidth of 37. tileData is indexed relative to minX and minY.
				manager.minX = minX;
				manager.minY = minY;
				manager.gridWidth = maxX - manager.minX;
				manager.gridHeight = maxY - manager.minY;
				Manager.FarmTileData[,] tileData = new Manager.FarmTileData[manager.gridWidth, manager.gridHeight];

				List<Vector3Int> waterTilesToRemoveCollidersFrom = new();
				bool createdTilePosDictionary = false;
				// Lookups keyed by tile position and recipe id. Each is filled on its first use,
				// and the matching bool flag keeps it from being rebuilt for later cells.
				Dictionary<Vector2Int, SaveTileInfo> tilePosDict = new();

				bool createdWindmillRecipeDict = false;
				Dictionary<string, StoredRecipe> windmillRecipeDict = new();

				bool createdJuiceBarrelRecipeDict = false;

				Dictionary<string, StoredRecipe> juicebarrelRecipeDict = new();
				bool createdCookingPotRecipeDict = false;
				Dictionary<string, StoredRecipe> cookingpotRecipeDict = new();
				bool createdUsefulBarrelRecipeDict = false;
				Dictionary<string, Item> usefulBarrelRecipeDict = new();
				bool createdFermentationRockRecipeDict = false;
				Dictionary<string, StoredRecipe> fermentationRockRecipeDict = new();
				bool createdOvenRecipeDict = false;
				Dictionary<string, StoredRecipe> ovenRecipeDict = new();

				var allBuildingNameDict = new Dictionary<string, BuildingData>();
				try
				{
					foreach (var i in allBuildings)
					{
						// Building lookup by asset name, used for saved building info and shop
						// history. TryAdd keeps the first asset when two share a name.
						allBuildingNameDict.TryAdd(i.name, i);
					}
				}
				catch (Exception)
				{
					Debug.Log("Error creating All Buildings from name Dictionary");
				}

				var allBuildingTileBaseDict = new Dictionary<TileBase, BuildingData>();
				try
				{
					foreach (var i in allBuildings)
					{
						// Buildings without a tile asset cannot be matched by tile and are left
						// out of the tile-keyed lookup.
						if (i.buildingTile == null)
						{
							continue;
						}
						allBuildingTileBaseDict.TryAdd(i.buildingTile, i);
					}
				}
				catch (Exception)
				{
					Debug.Log("Error creating All Buildings from buildingtile Dictionary");
				}

				var allPlantsNameDict = new Dictionary<string, PlantData>();
				try
				{
					foreach (var i in allPlants)
					{
						allPlantsNameDict.TryAdd(i.name, i);
					}
				}
				catch (Exception)
				{
					Debug.Log("Error creating All Plants from name Dictionary");
				}

				var allWeedsNameDict = new Dictionary<string, PlantData>();
				try
				{
					foreach (var i in allWeeds)
					{
						allWeedsNameDict.TryAdd(i.name, i);
					}
				}
				catch (Exception)
				{
					Debug.Log("Error creating All Weeds from name Dictionary");
				}
				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);

				bool createdBuildingInfoFromTilePosDict = false;
				Dictionary<Vector2Int, SaveBuildingInfo> buildingInfoFromTilePosDict = new();

				var allTileCount = allTiles.Count;

				// Tiles at fixed indices of allTiles are cached once for the pond and bridge
				// handling. The farm index checks in the tile pass below compare fa_I against the
				// same indices.
				var allTile10 = allTiles[10];
				var allTile13 = allTiles[13];
				var allTile25 = allTiles[25];
				var allTile26 = allTiles[26];
				var allTile0 = allTiles[0];

				// Changes for each tilemap layer are gathered here during the cell scan and
				// applied afterwards in one bulk step per layer. 4200 is only the starting
				// capacity, and the lists grow if needed.
				List<TileChangeData> farmTileChangeData = new List<TileChangeData>(4200);
				List<TileChangeData> floorTileChangeData = new List<TileChangeData>(4200);
				List<TileChangeData> buildingTileChangeData = new List<TileChangeData>(4200);
				List<TileChangeData> waterTileChangeData = new List<TileChangeData>(4200);
				List<TileChangeData> fertilizerTileChangeData = new List<TileChangeData>(4200);

				// Holds the beehives and auto seeders that are disabled during the tile pass, so
				// they can be enabled again after the graph scan and PreStartStuff.
				List<MonoBehaviour> allBuildingsDisabledForReEnable = new List<MonoBehaviour>(4200);

				try // tiles, crop, wateredstatus, lockedstatus, unlockedtile, building/occupiedtile
				{
					int tilesLoaded = 0;
					// Columns are scanned outermost and y innermost. The per-tile save lists are
					// read in this same column-by-column order.
					for (int x = minX; x < maxX; x++)
					{
						for (int y = minY; y < maxY; y++)
						{
							try
							{
								// Counts cells so that a frame is yielded every 60 cells, further
								// down in this loop.
								tilesLoaded++;		// just to handle lag issues too.
								Vector2Int tilePos = new Vector2Int(x, y);
								// Example: savedBounds covers x 0..2 and y 0..2, and the scan
								// starts at x -1. The cells at x -1 are outside and keep -1. Cell
								// (0,0) takes index 0, (0,1) takes 1, (1,0) takes 2 and (1,1)
								// takes 3. If the scan leaves and re-enters the area on y, the
								// stored resumeIndex continues the count without a gap.
								bool shouldHaveData = savedBounds.Contains((Vector3Int)tilePos);
								// Entering the saved area from outside resumes the index where it
								// stopped. Leaving it sets the index back to -1.
								if (shouldHaveData && currentIndex == -1)
								{
									currentIndex = resumeIndex;
								}
								else if (!shouldHaveData)
								{
									if (currentIndex != -1)
									{
										resumeIndex = currentIndex;
									}
									currentIndex = -1;
								}

								// Every cell starts out locked. A cell with no saved data is
								// unlocked below unless it shows the forest tile, and a cell with
								// saved data takes its lock state from that data.
								Manager.FarmTileData curData = new Manager.FarmTileData();
								curData.valuesSet = true;
								curData.locked = true;
								curData.tilePos = tilePos;

								try
								{
									if (shouldHaveData)
									{
										// These optional per-tile lists (marked, regrowth, produce
										// count) are read only when they exist and hold an entry
										// at currentIndex, so saves without them still load.
										if (saveObject.saveMarkedTiles != null && saveObject.saveMarkedTiles.Count > 0)
										{
											if (currentIndex < saveObject.saveMarkedTiles.Count)
											{
												if (saveObject.saveMarkedTiles[currentIndex] == 1)
												{
													curData.isMarkedForHarvest = true;
												}

											}

										}
									}

								}
								catch (Exception e)
								{
									failedAt += $"tile({x},{y})[Marked], ";
									Debug.LogWarning($"Issue with marked tile loading, ({e.Source})" + e.Message);
								}

								try
								{
									if (shouldHaveData)
									{
										if (saveObject.saveRegrowthDataTiles != null && saveObject.saveRegrowthDataTiles.Count > 0)
										{
											if (currentIndex < saveObject.saveRegrowthDataTiles.Count)
											{
												curData.regrowthsLeft = saveObject.saveRegrowthDataTiles[currentIndex];

											}
										}
									}

								}
								catch (Exception e)
								{
									failedAt += $"tile({x},{y})[Regrowths], ";
									Debug.LogWarning($"Issue with regrowth tile loading, ({e.Source})" + e.Message);
								}

								try
								{
									if (shouldHaveData)
									{
										if (saveObject.saveProducerCountTiles != null && saveObject.saveProducerCountTiles.Count > 0)
										{
											if (currentIndex < saveObject.saveProducerCountTiles.Count)
											{
												curData.producedXTimes = saveObject.saveProducerCountTiles[currentIndex];

											}
										}
									}
								}
								catch (Exception e)
								{
									failedAt += $"tile({x},{y})[Produce], ";
									Debug.LogWarning($"Issue with produceXTime tile loading, ({e.Source})" + e.Message);
								}

								// First Establishes Everything Reliant on Base Tilemap
								isThisListNotNull = saveObject.saveFilledTilesList != null && saveObject.saveFilledTilesList.Count > 0;
								// Only cells whose filled flag is 1 get saved content restored.
								// The flag comes from the list if it is non-empty, and from the
								// array otherwise.
								if (shouldHaveData && ((isThisListNotNull && saveObject.saveFilledTilesList[currentIndex] == 1) || (!isThisListNotNull && saveObject.saveFilledTiles != null && saveObject.saveFilledTiles.Length > 0 && saveObject.saveFilledTiles[currentIndex] == 1)))
								{
									// The saved tile records are turned into a position lookup
									// once, on the first filled cell. Later cells find their
									// record by tilePos rather than by index.
									var allTilesList = saveObject.saveTileDatasList != null && saveObject.saveTileDatasList.Count > 0 ? saveObject.saveTileDatasList : saveObject.saveTileDatas.ToList();

									if (!createdTilePosDictionary)
									{
										createdTilePosDictionary = true;
										foreach (var savedTile in allTilesList)
										{
											tilePosDict.TryAdd(savedTile.tilePos, savedTile);
										}
									}

									tilePosDict.TryGetValue(tilePos, out var tile);

									// When no record matches the position, the cell keeps its
									// locked default and gets no layer tiles. Its crop and
									// building info below are still processed.
									if (tile != null)
									{
										curData.locked = tile.locked;
										try
										{
											if (saveObject.saveFertilizerInfo != null && saveObject.saveFertilizerInfo.Count > 0)
											{
												// Fertilizer info is indexed like the other per-tile
												// lists. Empty entries are skipped, and otherwise
												// the holder with the matching type supplies the
												// building data and the tile queued for the
												// fertilizer layer.
												SaveFertilizerInfo fertInfo = saveObject.saveFertilizerInfo[currentIndex];
												if (fertInfo.type != FarmMaterialType.Empty)
												{
													FertilizerHolder h = fertilizerHolders.Find(k => k.fertilizerType == fertInfo.type);
													if (h != null)
													{
														var data = h.dataRef;
														string nameToConvert = manager.BuildingNameToTranslatorString(data.buildingName);
														// Every BuildingRefInTile built in this pass uses
														// the same recipe: the building name is converted to
														// a translation key, ".title" is appended for the
														// title, and the description key is derived from the
														// data and that converted name.
														Manager.BuildingRefInTile dataBuilt = new()
														{
															data = data,
															titleKey = nameToConvert + ".title",
															destructionKey = manager.BuildingDescriptionKeyFromFirstKey(data, nameToConvert)
														};
														curData.fertilizerData = dataBuilt;
														curData.fertilizerUseCount = fertInfo.fertilizerUseCount;
														curData.isFertilized = true;
														fertilizerTileChangeData.Add(new TileChangeData
														{
															position = (Vector3Int)tilePos,
															tile = h.fertilizerTile,
															color = Color.white,
															transform = Matrix4x4.identity
														});
													}
													else
													{
														Debug.LogError("Searched for a Non-Empty fertilizer tile, and Didn't Find It!");
													}
												}
											}
										}
										catch (Exception e)
										{
											failedAt += $"tile({x},{y})[Fertilizer], ";
											Debug.LogWarning($"Issue with fertilizer tile loading, ({e.Source})" + e.Message);
										}

										// Tile
										try
										{
											// fa_I indexes allTiles for the farm layer, and a
											// negative value means the cell has no farm tile. In
											// that case the else branch below clears any water
											// left at the position.
											if (tile.fa_I >= 0)
											{
												Vector3Int pos = (Vector3Int)tilePos;
												TileBase tileBase = allTiles[tile.fa_I];
												// Indices 0 and 1 both mark dirt, and 1 also marks
												// the cell as watered.
												if (tile.fa_I <= 1)
												{
													if (tile.fa_I == 1)
													{
														curData.isWatered = true;
													}

													curData.isDirt = true;
												}
												// At index 10, when pond building data exists for
												// the cached tile, the full building placement path
												// handles the cell. Otherwise the cell is marked as
												// water and pond, and tile 13 is queued for the
												// water layer. Any other index calls CheckPondData
												// for the position instead.
												if (tile.fa_I == 10)
												{
													if (13 < allTileCount)
													{
														// use Building Placement for Pond, because it is called a building while treated like a not building Tilebase
														// and to simplify water management
														allBuildingTileBaseDict.TryGetValue(allTile10, out var pondData);

														if (pondData != null)
														{
															manager.FullBuildingPlacement(curData, pondData, true, false, false, true);
														}
														else // just run the basic land->water change stuff
														{
															curData.isWaterTile = true;
															curData.isPond = true;
															waterTileChangeData.Add(new TileChangeData
															{
																position = pos,
																tile = allTile13,
																color = Color.white,
																transform = Matrix4x4.identity
															});
														}
													}
												}
												else
												{
													PondDetailManager.Instance.CheckPondData(pos);
												}

												// Index 25 follows the same pattern with tile 26. It
												// uses building placement when data exists, and
												// otherwise marks water and queues tile 26.
												if (tile.fa_I == 25)
												{
													if (26 < allTileCount)
													{// use Building Placement for Bridge
														allBuildingTileBaseDict.TryGetValue(allTile25, out var pondData);
														if (pondData != null)
														{
															manager.FullBuildingPlacement(curData, pondData, true, false, false, true);
														}
														else // just run the basic water->land change stuff
														{
															curData.isWaterTile = true;
															waterTileChangeData.Add(new TileChangeData
															{
																position = pos,
																tile = allTile26,
																color = Color.white,
																transform = Matrix4x4.identity
															});
														}
													}
												}

												// The farm tile itself is queued for every
												// non-negative index, including the special cases
												// handled above.
												farmTileChangeData.Add(new TileChangeData
												{
													position = pos,
													tile = tileBase,
													color = Color.white,
													transform = Matrix4x4.identity
												});

												// if sprinkler, also remove the water at this location so it can become an actual sprinkler, same issue as farm/pond
												if (tile.fa_I == 2)
												{
													if (manager.waterTilemap.GetTile(pos) != null)
													{
														waterTileChangeData.Add(new TileChangeData
														{
															position = pos,
															tile = null,
															color = Color.white,
															transform = Matrix4x4.identity
														});
														PondDetailManager.Instance.CheckPondData(pos);
													}
												}

												// Index 1 swaps to tile 0 for the building-data
												// lookup, so a watered farm cell and a dry one share
												// the same farm data. Any water at the position is
												// queued for removal, and the pond manager is told
												// about the change.
												if (tile.fa_I <= 1)
												{
													if (tile.fa_I == 1)
													{
														tileBase = allTile0;
													}
													allBuildingTileBaseDict.TryGetValue(tileBase, out var data);
													if (data != null)
													{
														string nameToConvert = manager.BuildingNameToTranslatorString(data.buildingName);
														Manager.BuildingRefInTile dataBuilt = new()
														{
															data = data,
															titleKey = nameToConvert + ".title",
															destructionKey = manager.BuildingDescriptionKeyFromFirstKey(data, nameToConvert)
														};
														curData.farmData = dataBuilt;

														if (manager.waterTilemap.GetTile(pos) != null)
														{
															// remove any water or reference to water when initializing a farm object, allows for sized sprinklers to build
															waterTileChangeData.Add(new TileChangeData
															{
																position = pos,
																tile = null,
																color = Color.white,
																transform = Matrix4x4.identity
															});
														}
														PondDetailManager.Instance.CheckPondData(pos);
													}
													else
													{
														Debug.LogError("Missing Building Data for tile of name: " + tileBase.name);
													}
												}
												else if (tile.fa_I >= 28)// wild bush is first part of new farm tile list
												{
													allBuildingTileBaseDict.TryGetValue(tileBase, out var data);
													if (data != null)
													{
														string nameToConvert = manager.BuildingNameToTranslatorString(data.buildingName);
														Manager.BuildingRefInTile dataBuilt = new()
														{
															data = data,
															titleKey = nameToConvert + ".title",
															destructionKey = manager.BuildingDescriptionKeyFromFirstKey(data, nameToConvert)
														};
														curData.farmData = dataBuilt;
													}
													else
													{
														Debug.LogError("Missing Building Data for tile of name: " + tileBase.name);
													}
												}
											}
											else
											{
												// remove water from tile here and manually call pondDetailManager.
												var newPos = (Vector3Int)tilePos;
												// For a cell without a farm tile, leftover water is
												// queued for removal, and CheckPondData is called
												// only when water was actually present.
												if (manager.waterTilemap.GetTile(newPos) != null)
												{
													waterTileChangeData.Add(new TileChangeData
													{
														position = newPos,
														tile = null,
														color = Color.white,
														transform = Matrix4x4.identity
													});

													PondDetailManager.Instance.CheckPondData(newPos);
												}
											}
										}
										catch (Exception e)
										{
											failedAt += $"tile({x},{y})[FarmTile], ";
											Debug.LogWarning($"Issue with farm tile loading, ({e.Source})" + e.Message);
										}

										// Floor
										try
										{
											// A floor tile marks the cell as detailed and is
											// queued for the floor layer. A bridge floor shows
											// plants hidden on the pond layer again and schedules
											// the water collider under it for removal once the
											// tilemaps have been written.
											if (tile.fl_I >= 0)
											{
												curData.isDetailed = true;

												TileBase tileBase = allTiles[tile.fl_I];

												var pos = (Vector3Int)tilePos;

												floorTileChangeData.Add(new TileChangeData
												{
													position = pos,
													tile = tileBase,
													color = Color.white,
													transform = Matrix4x4.identity
												});

												// remove any plants that were hidden on the pond layer
												if (tileBase == manager.bridgeTile)
												{
													PondDetailManager.Instance.HidePlantsOnTile(pos, false);
													waterTilesToRemoveCollidersFrom.Add(pos);
												}

												allBuildingTileBaseDict.TryGetValue(tileBase, out var data);
												if (data != null)
												{
													string nameToConvert = manager.BuildingNameToTranslatorString(data.buildingName);
													Manager.BuildingRefInTile dataBuilt = new()
													{
														data = data,
														titleKey = nameToConvert + ".title",
														destructionKey = manager.BuildingDescriptionKeyFromFirstKey(data, nameToConvert)
													};
													curData.floorData = dataBuilt;
												}
												else
												{
													Debug.LogError("Missing Building Data for tile of name: " + tileBase.name);
												}
											}
										}
										catch (Exception e)
										{
											failedAt += $"tile({x},{y})[FloorTile], ";
											Debug.LogWarning($"Issue with floor tile loading, ({e.Source})" + e.Message);
										}

										// Building
										try
										{
											// A building-layer tile marks the cell as both
											// detailed and occupied, queues the tile and attaches
											// its building data.
											if (tile.bu_I >= 0)
											{
												curData.isDetailed = true;
												curData.isOccupied = true;

												TileBase tileBase = allTiles[tile.bu_I];
												buildingTileChangeData.Add(new TileChangeData
												{
													position = (Vector3Int)tilePos,
													tile = tileBase,
													color = Color.white,
													transform = Matrix4x4.identity
												});

												allBuildingTileBaseDict.TryGetValue(tileBase, out var data);
												if (data != null)
												{
													string nameToConvert = manager.BuildingNameToTranslatorString(data.buildingName);
													Manager.BuildingRefInTile dataBuilt = new()
													{
														data = data,
														titleKey = nameToConvert + ".title",
														destructionKey = manager.BuildingDescriptionKeyFromFirstKey(data, nameToConvert)
													};
													curData.buildingData = dataBuilt;
												}
												else
												{
													Debug.LogError("Missing Building Data for tile of name: " + tileBase.name);
												}
											}
										}
										catch (Exception e)
										{
											failedAt += $"tile({x},{y})[BuildingTile], ";
											Debug.LogWarning($"Issue with building tile loading, ({e.Source})" + e.Message);
										}

										// Water amount and evaporation time are copied whenever a
										// saved tile record was found, whatever its layers
										// contained.
										curData.waterAmount = tile.wa_A;
										curData.waterEvaporationTime = tile.wa_E;
									}

									// Seed
									int cropRef = saveObject.saveCropTilesList != null && saveObject.saveCropTilesList.Count > 0 ? saveObject.saveCropTilesList[currentIndex] : saveObject.saveCropTiles[currentIndex];
									try
									{
										// A crop reference of 0 means no crop. Otherwise it is a
										// 1-based index into the plant data, so a reference of 3
										// reads entry 2 from the list or, if the list is empty,
										// from the array.
										if (cropRef != 0)
										{
											SavePlantInfo plantInfoIn = saveObject.savePlantDatasList != null && saveObject.savePlantDatasList.Count > 0 ?
												saveObject.savePlantDatasList[cropRef - 1] : saveObject.savePlantDatas[cropRef - 1];

											// Tile coordinates become a world position, and 0.5 is
											// added on both axes below to center the seed object.
											// Tile (4,7) gives (4.5, 7.5, 0).
											Vector3 pos = (Vector2)tilePos;

											if (!string.IsNullOrEmpty(plantInfoIn.p_Name))
											{
												allPlantsNameDict.TryGetValue(plantInfoIn.p_Name, out var plantData);

												curData.isPlanted = plantInfoIn.plntd;
												curData.cropData = plantData;

												// The seed object is created first, and the saved
												// produce, regrowth and growth values are written
												// after it, so the saved values are the ones left in
												// curData.
												manager.CreateSeedObject(ref curData, plantData, pos + new Vector3(.5f, .5f, 0), true, delta, false, null, false, true);
												// restore values from save saves
												curData.producedXTimes = plantInfoIn.produces;
												curData.regrowthsLeft = plantInfoIn.regrowths;
												curData.growthAmount = plantInfoIn.p_G;
												curData.produceTime = plantInfoIn.p_T;
												// A crop counts as fully grown once its growth
												// reaches its growth time. For example, 90 of 60
												// seconds gives 1.5, which is true, and 30 of 60
												// gives 0.5, which is false. The TreeTap case below
												// reads this flag.
												curData.wasFullGrown = (curData.growthAmount / curData.cropData.growthTimeInSeconds) >= 1f;

												if (plantInfoIn.plntd)
												{
													manager.PlantSeed(tilePos, curData, true);
												}

												// Producer crops use the producer sprite variant.
												// The growth sprite is chosen only after the saved
												// growth has been restored.
												if (plantData.producer)
												{
													// load correct crop sprite version
													var cropSprite =
														manager.SetGrowthSprite(curData, false, true, out _);
													curData.objectRef.sprite = cropSprite;
												}
												else
												{
													var cropSprite = manager.SetGrowthSprite(
														curData, false, false, out _);
													curData.objectRef.sprite = cropSprite;
												}
											}

											// A weed gets its own seed object and sprite,
											// independent of any crop on the same cell.
											if (!string.IsNullOrEmpty(plantInfoIn.w_Name))
											{
												allWeedsNameDict.TryGetValue(plantInfoIn.w_Name, out var weedData);

												curData.isWeed = true;
												curData.weedData = weedData;

												manager.CreateSeedObject(ref curData, weedData, pos + new Vector3(.5f, .5f, 0), false, delta, false, null, false, true);
												// restore values from save saves
												curData.weedGrowth = plantInfoIn.w_G;
												var weedSprite = manager.SetGrowthSprite(curData, true, false, out _);
												curData.weedObjectRef.sprite = weedSprite;
											}


											curData.timeSinceWeedCheck = plantInfoIn.w_T;
											// A shake amount of zero or less falls back to 1, so
											// saves without these values keep the default amount.
											curData.p_shakeAmount = plantInfoIn.p_S > 0 ? plantInfoIn.p_S : 1f;
											curData.w_shakeAmount = plantInfoIn.w_S > 0 ? plantInfoIn.w_S : 1f;

										}
									}
									catch (Exception e)
									{
										failedAt += $"tile({x},{y})[Crop], ";
										Debug.LogWarning($"Issue with crop loading, ({e.Source})" + e.Message);
									}

									// special buildings placed on farm tile layer here.
									try  // buildings and other
									{
										// Building info comes from the list when it is non-empty
										// and from the array otherwise. The position lookup is
										// built once, on the first filled cell that reaches this
										// point.
										isThisListNotNull = saveObject.saveBuildingInfoDatasList != null && saveObject.saveBuildingInfoDatasList.Count > 0;

										if (saveObject.saveBuildingInfoDatasList != null || saveObject.saveBuildingInfoDatas != null)
										{

											List<SaveBuildingInfo> buildInfoList = isThisListNotNull ? saveObject.saveBuildingInfoDatasList : saveObject.saveBuildingInfoDatas != null ? saveObject.saveBuildingInfoDatas.ToList() : null;

											SaveBuildingInfo building = null;

											if (buildInfoList != null)
											{
												if (!createdBuildingInfoFromTilePosDict)
												{
													foreach (var b in buildInfoList)
													{
														buildingInfoFromTilePosDict.TryAdd(b.tilePos, b);
													}

													createdBuildingInfoFromTilePosDict = true;
												}

												buildingInfoFromTilePosDict.TryGetValue(tilePos, out building);
											}


											if (building != null)
											{
												// keep track on beehives and autoSeeders for re-enabling when init load is done.
												curData.isHung = building.isHung;
												// The building is created from the asset matched by
												// its saved name, and the returned object supplies
												// the component that the switch below restores.
												allBuildingNameDict.TryGetValue(building.b_Name, out BuildingData dataToCreate);
												GameObject newBuilding =
													manager.CreateBuilding(curData, dataToCreate, true);

												var specType = building.specialBuildingType;
												switch (specType)
												{
													case SpecialBuildingType.TreeTap:
														var tap = newBuilding.GetComponent<TreeTapController>();
														tap.timer = building.special_FillTimer;
														tap.Filled = building.special_Filled;

														// The tap stops waiting for a tree when the crop on
														// this cell was fully grown, or when the save says
														// it was not waiting.
														bool setPassableOrNit = curData.wasFullGrown ||
																				!building.special_tapWaitingForTree;
														// Don't wait if it was fully grown.
														tap.SetWaitingForTree(!setPassableOrNit, true);
														tap.CheckHarvestableObject();

														if (building.special_lockedItemHoldingRecipe != "")
														{
															allItemDict.TryGetValue(
																building.special_lockedItemHoldingRecipe, out var recipe);
															if (recipe != null)
															{
																tap.produceItemRef = recipe;
																tap.SetProduceItem(recipe);
															}
														}
														break;
													// Restores the keg's timers, counts and supplied
													// state. CheckAllRecipes runs before the recipe
													// lookups. The recipe lookup is built once per load
													// from JuiceBarrel's static recipe items, keyed by
													// itemHoldingRecipe.Id. Locked and producing recipes
													// are resolved from it, the items still needed are
													// rebuilt, and the recipe positions in
													// availableRecipes are stored before the infinite
													// button is pressed.
													case SpecialBuildingType.Keg:
														var keg = newBuilding.GetComponent<JuiceBarrel>();
														keg.timer = building.special_FillTimer;
														keg.Filled = building.special_Filled;
														keg.producing = building.special_KegLockedForProduction;
														keg.playerSetItemProductionCount = building.special_PlayerSetProduceCount;
														keg.amountOfItemsToProduce =
															building.special_RemainingProduceCount;
														keg.wasProducing = building.special_WasProducing;
														keg.juiceTime = building.special_TargetFillTime;
														keg.myRef.productionStartTime = building.special_BuildRefStartTime;
														allItemDict.TryGetValue(building.internalItemID, out var kegItem);
														keg.internalProduce = kegItem;
														keg.supplied = building.special_wassupplied;
														var kegInfinite = building.special_InfiniteProduce;

														keg.CheckAllRecipes();
														if (!createdJuiceBarrelRecipeDict)
														{
														   createdJuiceBarrelRecipeDict = true;
														   foreach (var i in JuiceBarrel.allItemsWithRecipesOfThisType)
														   {
															   juicebarrelRecipeDict.TryAdd(i.itemHoldingRecipe.Id, i);
														   }
														}

														if (building.special_lockedItemHoldingRecipe != "")
														{
															juicebarrelRecipeDict.TryGetValue(
																building.special_lockedItemHoldingRecipe,
																out keg.lockedRecipe);
														}

														if (building.special_producingItemHoldingRecipe != "")
														{
															juicebarrelRecipeDict.TryGetValue(
																building.special_producingItemHoldingRecipe,
																out keg.recipe);
														}

														var kegSaveNeed = building.special_ItemsStillNeededToBeSupplied;
														if (kegSaveNeed != null && kegSaveNeed.Count > 0)
														{
															var totalCount = kegSaveNeed.Count;
															for (int i = 0; i < totalCount; i++)
															{
																var kegSavId = kegSaveNeed[i];
																allItemDict.TryGetValue(kegSavId, out var kegNeed);
																keg.allPassedInRequiredItemsFromSave.Add(kegNeed);
															}
														}

														if (keg.recipe != null && keg.recipe.itemHoldingRecipe != null) // this means it wasnt producing when loaded
														{
															// IndexOf returns -1 when the recipe is not in
															// availableRecipes.
															keg.currentlySelectedRecipe =
																JuiceBarrel.availableRecipes.IndexOf(keg.recipe);
														}

														if (keg.lockedRecipe != null && keg.lockedRecipe.itemHoldingRecipe != null) // this means it wasnt producing when loaded
														{
															keg.currentlyLockedRecipe =
																JuiceBarrel.availableRecipes.IndexOf(keg.lockedRecipe);
														}

														keg.externStart = true;
														if (kegInfinite)
														{
															// Infinite production is switched on by invoking the
															// button's click handler, the same route the
															// player's click takes.
															keg.infiniteButton.onClick.Invoke();
														}

														keg.ExternalStart();
														// should call externalstart after all set data
														// if we want to check for supplied items every frame, would be reccomend not doing this and just adding the script in savemanager
														// but its not toooo resource intensive to externally start
														break;

													// Follows the same sequence as the Keg case, using
													// CookingPot's static recipe lists and its own
													// once-built lookup.
													case SpecialBuildingType.CookingPot:
														var cookingPot = newBuilding.GetComponent<CookingPot>();
														cookingPot.timer = building.special_FillTimer;
														cookingPot.Filled = building.special_Filled;
														cookingPot.producing = building.special_KegLockedForProduction;
														cookingPot.playerSetItemProductionCount = building.special_PlayerSetProduceCount;
														cookingPot.amountOfItemsToProduce =
															building.special_RemainingProduceCount;
														cookingPot.wasProducing = building.special_WasProducing;
														cookingPot.juiceTime = building.special_TargetFillTime;
														cookingPot.myRef.productionStartTime = building.special_BuildRefStartTime;

														allItemDict.TryGetValue(building.internalItemID, out var cookingItem);
														cookingPot.internalProduce = cookingItem;
														cookingPot.supplied =
															building.special_wassupplied;
														var cookingInfinite = building.special_InfiniteProduce;

														cookingPot.CheckAllRecipes();
														if (!createdCookingPotRecipeDict)
														{
															createdCookingPotRecipeDict = true;
															foreach (var i in CookingPot.allItemsWithRecipesOfThisType)
															{
																cookingpotRecipeDict.TryAdd(i.itemHoldingRecipe.Id, i);
															}
														}
														if (building.special_lockedItemHoldingRecipe != "")
														{
															cookingpotRecipeDict.TryGetValue(
																building.special_lockedItemHoldingRecipe,
																out cookingPot.lockedRecipe);
														}

														if (building.special_producingItemHoldingRecipe != "")
														{
															cookingpotRecipeDict.TryGetValue(
																building.special_producingItemHoldingRecipe,
																out cookingPot.recipe);
														}
														var cookingSaveNeed = building.special_ItemsStillNeededToBeSupplied;
														if (cookingSaveNeed != null && cookingSaveNeed.Count > 0)
														{
															var totalCount = cookingSaveNeed.Count;
															for (int i = 0; i < totalCount; i++)
															{
																var cookingSavId = cookingSaveNeed[i];
																allItemDict.TryGetValue(cookingSavId, out var cookingNeed);
																cookingPot.allPassedInRequiredItemsFromSave.Add(cookingNeed);
															}
														}

														if (cookingPot.recipe != null && cookingPot.recipe.itemHoldingRecipe != null) // this means it wasnt producing when loaded
														{
															cookingPot.currentlySelectedRecipe =
																CookingPot.availableRecipes.IndexOf(cookingPot.recipe);
														}

														if (cookingPot.lockedRecipe != null && cookingPot.lockedRecipe.itemHoldingRecipe != null) // this means it wasnt producing when loaded
														{
															cookingPot.currentlyLockedRecipe =
																CookingPot.availableRecipes.IndexOf(cookingPot.lockedRecipe);
														}

														cookingPot.externStart = true;
														if (cookingInfinite)
														{
															cookingPot.infiniteButton.onClick.Invoke();
														}

														cookingPot.ExternalStart();
														// should call externalstart after all set data
														// if we want to check for supplied items every frame, would be reccomend not doing this and just adding the script in savemanager
														// but its not toooo resource intensive to externally start
														break;

													// Follows the same sequence as the Keg case, using
													// Oven's static recipe lists and its own once-built
													// lookup.
													case SpecialBuildingType.Oven:
														var oven = newBuilding.GetComponent<Oven>();
														oven.timer = building.special_FillTimer;
														oven.Filled = building.special_Filled;
														oven.producing = building.special_KegLockedForProduction;
														oven.playerSetItemProductionCount = building.special_PlayerSetProduceCount;
														oven.amountOfItemsToProduce =
															building.special_RemainingProduceCount;
														oven.wasProducing = building.special_WasProducing;
														oven.juiceTime = building.special_TargetFillTime;
														oven.myRef.productionStartTime = building.special_BuildRefStartTime;

														allItemDict.TryGetValue(building.internalItemID, out var ovenItem);
														oven.internalProduce = ovenItem;
														oven.supplied =
															building.special_wassupplied;
														var ovenInfinite = building.special_InfiniteProduce;

														oven.CheckAllRecipes();
														if (!createdOvenRecipeDict)
														{
															createdOvenRecipeDict = true;
															foreach (var i in Oven.allItemsWithRecipesOfThisType)
															{
																ovenRecipeDict.TryAdd(i.itemHoldingRecipe.Id, i);
															}
														}
														if (building.special_lockedItemHoldingRecipe != "")
														{
															ovenRecipeDict.TryGetValue(
																building.special_lockedItemHoldingRecipe,
																out oven.lockedRecipe);
														}

														if (building.special_producingItemHoldingRecipe != "")
														{
															ovenRecipeDict.TryGetValue(
																building.special_producingItemHoldingRecipe,
																out oven.recipe);
														}
														var ovenSaveNeed = building.special_ItemsStillNeededToBeSupplied;
														if (ovenSaveNeed != null && ovenSaveNeed.Count > 0)
														{
															var totalCount = ovenSaveNeed.Count;
															for (int i = 0; i < totalCount; i++)
															{
																var ovenSavId = ovenSaveNeed[i];
																allItemDict.TryGetValue(ovenSavId, out var ovenNeed);
																oven.allPassedInRequiredItemsFromSave.Add(ovenNeed);
															}
														}

														if (oven.recipe != null && oven.recipe.itemHoldingRecipe != null) // this means it wasnt producing when loaded
														{
															oven.currentlySelectedRecipe =
																Oven.availableRecipes.IndexOf(oven.recipe);
														}

														if (oven.lockedRecipe != null && oven.lockedRecipe.itemHoldingRecipe != null) // this means it wasnt producing when loaded
														{
															oven.currentlyLockedRecipe =
																Oven.availableRecipes.IndexOf(oven.lockedRecipe);
														}

														oven.externStart = true;
														if (ovenInfinite)
														{
															oven.infiniteButton.onClick.Invoke();
														}

														oven.ExternalStart();
														// should call externalstart after all set data
														// if we want to check for supplied items every frame, would be reccomend not doing this and just adding the script in savemanager
														// but its not toooo resource intensive to externally start
														break;

													// Follows the same sequence as the Keg case, using
													// Windmill's static recipe lists and its own
													// once-built lookup.
													case SpecialBuildingType.Windmill:
														var windmill = newBuilding.GetComponent<Windmill>();
														windmill.timer = building.special_FillTimer;
														windmill.Filled = building.special_Filled;
														windmill.producing = building.special_KegLockedForProduction;
														windmill.playerSetItemProductionCount =
															building.special_PlayerSetProduceCount;
														windmill.amountOfItemsToProduce =
															building.special_RemainingProduceCount;

														windmill.wasProducing = building.special_WasProducing;
														windmill.juiceTime = building.special_TargetFillTime;
														windmill.myRef.productionStartTime = building.special_BuildRefStartTime;

														allItemDict.TryGetValue(building.internalItemID, out var windmillItem);
														windmill.internalProduce = windmillItem;
														windmill.supplied = building.special_wassupplied;
														var windmillInfinite = building.special_InfiniteProduce;

														windmill.CheckAllRecipes();
														if (!createdWindmillRecipeDict)
														{
															createdWindmillRecipeDict = true;
															foreach (var i in Windmill.allItemsWithRecipesOfThisType)
															{
																windmillRecipeDict.TryAdd(i.itemHoldingRecipe.Id, i);
															}
														}
														if (building.special_lockedItemHoldingRecipe != "")
														{
															windmillRecipeDict.TryGetValue(
																building.special_lockedItemHoldingRecipe,
																out windmill.lockedRecipe);
														}

														if (building.special_producingItemHoldingRecipe != "")
														{
															windmillRecipeDict.TryGetValue(
																building.special_producingItemHoldingRecipe,
																out windmill.recipe);
														}
														var windmillSaveNeed =
															building.special_ItemsStillNeededToBeSupplied;
														if (windmillSaveNeed != null && windmillSaveNeed.Count > 0)
														{
															var totalCount = windmillSaveNeed.Count;
															for (int i = 0; i < totalCount; i++)
															{
																var windmillSavId = windmillSaveNeed[i];
																allItemDict.TryGetValue(windmillSavId,
																	out var windmillNeed);
																windmill.allPassedInRequiredItemsFromSave.Add(
																	windmillNeed);
															}
														}

														if (windmill.recipe != null && windmill.recipe.itemHoldingRecipe != null) // this means it wasnt producing when loaded
														{
															windmill.currentlySelectedRecipe =
																Windmill.availableRecipes.IndexOf(windmill.recipe);
														}

														if (windmill.lockedRecipe != null && windmill.lockedRecipe.itemHoldingRecipe != null) // this means it wasnt producing when loaded
														{
															windmill.currentlyLockedRecipe =
																Windmill.availableRecipes.IndexOf(windmill.lockedRecipe);
														}

														windmill.externStart = true;
														if (windmillInfinite)
														{
															windmill.infiniteButton.onClick.Invoke();
														}

														windmill.ExternalStart();
														// should call externalstart after all set data
														// if we want to check for supplied items every frame, would be reccomend not doing this and just adding the script in savemanager
														// but its not toooo resource intensive to externally start
														break;

													// Follows the same sequence as the Keg case, using
													// FermentationRock's static recipe lists and its own
													// once-built lookup.
													case SpecialBuildingType.FermentationRock:
														var fr = newBuilding.GetComponent<FermentationRock>();
														fr.timer = building.special_FillTimer;
														fr.Filled = building.special_Filled;
														fr.producing = building.special_KegLockedForProduction;
														fr.playerSetItemProductionCount =
															building.special_PlayerSetProduceCount;
														fr.amountOfItemsToProduce =
															building.special_RemainingProduceCount;

														fr.wasProducing = building.special_WasProducing;
														fr.juiceTime = building.special_TargetFillTime;
														fr.myRef.productionStartTime = building.special_BuildRefStartTime;

														allItemDict.TryGetValue(building.internalItemID, out var frItem);
														fr.internalProduce = frItem;
														fr.supplied = building.special_wassupplied;
														var frInfinite = building.special_InfiniteProduce;

														fr.CheckAllRecipes();
														if (!createdFermentationRockRecipeDict)
														{
															createdFermentationRockRecipeDict = true;
															foreach (var i in FermentationRock.allItemsWithRecipesOfThisType)
															{
																fermentationRockRecipeDict.TryAdd(i.itemHoldingRecipe.Id, i);
															}
														}
														if (building.special_lockedItemHoldingRecipe != "")
														{
															fermentationRockRecipeDict.TryGetValue(
																building.special_lockedItemHoldingRecipe,
																out fr.lockedRecipe);
														}

														if (building.special_producingItemHoldingRecipe != "")
														{
															fermentationRockRecipeDict.TryGetValue(
																building.special_producingItemHoldingRecipe,
																out fr.recipe);
														}
														var frSaveNeed = building.special_ItemsStillNeededToBeSupplied;
														if (frSaveNeed != null && frSaveNeed.Count > 0)
														{
															var totalCount = frSaveNeed.Count;
															for (int i = 0; i < totalCount; i++)
															{
																var frSavId = frSaveNeed[i];
																allItemDict.TryGetValue(frSavId,
																	out var frNeed);
																fr.allPassedInRequiredItemsFromSave.Add(
																	frNeed);
															}
														}

														if (fr.recipe != null && fr.recipe.itemHoldingRecipe != null) // this means it wasnt producing when loaded
														{
															fr.currentlySelectedRecipe =
																FermentationRock.availableRecipes.IndexOf(fr.recipe);
														}

														if (fr.lockedRecipe != null && fr.lockedRecipe.itemHoldingRecipe != null) // this means it wasnt producing when loaded
														{
															fr.currentlyLockedRecipe =
																FermentationRock.availableRecipes.IndexOf(fr.lockedRecipe);
														}

														fr.externStart = true;
														if (frInfinite)
														{
															fr.infiniteButton.onClick.Invoke();
														}

														fr.ExternalStart();
														// should call externalstart after all set data
														// if we want to check for supplied items every frame, would be reccomend not doing this and just adding the script in savemanager
														// but its not toooo resource intensive to externally start
														break;

													// Unlike the other producers, the saved remaining
													// count goes to currentCapacity and the internal
													// item becomes selectedItem. The lookup is keyed by
													// the item's own Id, and no locked or producing
													// recipe is resolved.
													case SpecialBuildingType.UsefulBarrel:
														var ub = newBuilding.GetComponent<UsefulBarrel>();
														ub.timer = building.special_FillTimer;
														ub.Filled = building.special_Filled;
														ub.producing = building.special_KegLockedForProduction;
														ub.playerSetItemProductionCount =
															building.special_PlayerSetProduceCount;
														ub.currentCapacity =
															building.special_RemainingProduceCount;

														ub.juiceTime = building.special_TargetFillTime;
														ub.myRef.productionStartTime = building.special_BuildRefStartTime;

														allItemDict.TryGetValue(building.internalItemID, out var ubItem);
														ub.selectedItem = ubItem;
														var ubInfinite = building.special_InfiniteProduce;

														ub.CheckAllRecipes();
														if (!createdUsefulBarrelRecipeDict)
														{
															createdUsefulBarrelRecipeDict = true;
															foreach (var i in UsefulBarrel.allItemsWithRecipesOfThisType)
															{
																usefulBarrelRecipeDict.TryAdd(i.Id, i);
															}
														}

														if (ub.selectedItem != null) // this means it wasnt producing when loaded
														{
															ub.currentlySelectedRecipe =
																UsefulBarrel.availableRecipes.IndexOf(ub.selectedItem);
														}

														ub.externStart = true;
														if (ubInfinite)
														{
															ub.infiniteButton.onClick.Invoke();
														}

														ub.ExternalStart();
														// should call externalstart after all set data
														// if we want to check for supplied items every frame, would be reccomend not doing this and just adding the script in savemanager
														// but its not toooo resource intensive to externally start
														break;

													default:
														// Beehives restore their level, boosts and stored
														// pollen, respawn each honey item that was waiting,
														// and copy saved frame j onto frame j of honeyFrames
														// at the restored level. When a pollen type has no
														// matching prefab, the frame falls back to
														// honeyPrefabs[0].
														if (newBuilding.TryGetComponent(out Beehive hive))
														{
															hive.Lvl = building.special_Lvl;
															hive.boostNearbyPlants = building.special_BoostPlantTimer;

															hive.honeyFramesActive = building.special_HoneyFramesActive;
															hive.pollenTypes = building.special_StoredPollen;
															// honey waiting on grid
															var waitList = building.special_itemsWaitingForHarvest;
															if (waitList != null)
															{
																int itemListLength = waitList.Count;
																if (itemListLength > 0)
																{
																	for (int j = 0; j < itemListLength; j++)
																	{
																		string itemID = waitList[j];
																		allItemDict.TryGetValue(itemID, out var itemToSpawnFrom);

																		if (itemToSpawnFrom != null)
																		{
																			hive.SpawnAHoney(null, itemToSpawnFrom);
																		}
																		else
																		{
																			Debug.LogError("(DURING BEEHIVE ITEMS WAITING LOAD IN); Cant Find Item with ID of: " + itemID);
																		}
																	}
																}
															}
															// honey frames
															var frames = building.special_SavedHoneyFrameData;
															if (frames != null)
															{
																int framesLength = frames.Count;
																if (framesLength > 0)
																{
																	for (int j = 0; j < framesLength; j++)
																	{
																		var temp = frames[j];
																		if (temp != null)
																		{
																			var frameRef = hive.honeyFrames[hive.Lvl].frames[j];
																			frameRef.currentlyInUse = temp.currentlyInUse;
																			frameRef.honeyProgress = temp.progress;

																			var honeyPrefab =
																				hive.honeyPrefabs.Find(k =>
																					k.type == temp.pollenType);

																			if (honeyPrefab != null)
																			{
																				frameRef.honeyToProduce = honeyPrefab;
																			}
																			else
																			{
																				frameRef.honeyToProduce = hive.honeyPrefabs[0];
																				Debug.LogError($"(DURING BEEHIVE HONEY FRAME DATA LOAD IN); Failed To Find Honey Prefab type of pollen: {temp.pollenType}; Setting To Base Instead");
																			}
																		}
																	}
																}
															}


															hive.myRef.productionStartTime = building.special_BuildRefStartTime;
															hive.ExternalStart();
															// The hive is started and then disabled until the
															// graph scan and PreStartStuff have finished, when
															// the re-enable loop near the end turns it back on.
															allBuildingsDisabledForReEnable.Add(hive);
															hive.enabled = false;
														}
														else if (newBuilding.TryGetComponent(out AutoSeeder seeder))
														{
															allItemDict.TryGetValue(building.internalItemID, out var seedItem);
															seeder.seedToPlant = seedItem;
															seeder.paused = building.autoSeederPaused;

															// Only a saved count above 4 overwrites
															// tilesUnlocked. A count of 6 is applied, while a
															// count of 3 leaves the component's own value.
															if (building.special_autoSeederTilesAvailable > 4)
															{
																seeder.tilesUnlocked = building.special_autoSeederTilesAvailable;
															}

															if (building.special_autoSeederSelectedTiles != null)
															{
																seeder.SetAutoSeederSelectedArea(building.special_autoSeederSelectedTiles);
															}

															allBuildingsDisabledForReEnable.Add(seeder);
															seeder.enabled = false;
														}
														break;
												}
											}
										}
									}
									catch (Exception es)
									{
										failedAt += $"tile({x},{y})[BuildInternals], ";
										// get line number for easier fixes in the future
										StackTrace s = new StackTrace(es, true);
										int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
										Debug.LogError($"Issue with building internals loading; (source:{currentLineNum}) " + es.Message);
									}
								}
								else
								{
									// Without saved data, a cell is unlocked unless the live farm
									// tilemap shows the forest tile there.
									var locCheckPos = (Vector3Int)tilePos;
									// Tiles without saved data are unlocked unless the live farm
									// tile is the forest tile.
									if (manager.farmTilemap.GetTile(locCheckPos) != forestTile)
									{
										curData.locked = false;
									}
								}

								if (shouldHaveData)
								{
									// currentIndex advances only for cells inside savedBounds,
									// which keeps it in step with the saved lists in the same
									// column-by-column order.
									currentIndex++; // only increases index if it shouldHaveData
								}

								// Converts world cells to array indices. With minX -5, cell x -5
								// maps to 0, and cells outside the grid are skipped.
								int xInd = x - manager.minX;
								int yInd = y - manager.minY;

								if (xInd >= 0 && xInd < manager.gridWidth && yInd >= 0 && yInd < manager.gridHeight)
								{
									tileData[xInd, yInd] = curData;
								}

								// Yields a frame every 60 cells, which spreads a large grid over
								// many frames.
								if (tilesLoaded >= 60)// adjust depending on device gen and capabilities
								{
									tilesLoaded = 0;
									await Awaitable.NextFrameAsync();
									CheckLoadProgress(1);
								}
							}
							catch (Exception es)
							{
								failedAt += $"tile({x},{y})[TileOverall], ";
								// a none specific tile error, could be one of a few things from the overall as well as specified tile size.
								// get line number for easier fixes in the future
								StackTrace s = new StackTrace(es, true);
								int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
								Debug.LogError($"Load() : Error Loading Tile data; (source:{currentLineNum}) " + es.Message);
							}
						}
					}

					try
					{
						// Huge Optimization for Loading TileDatas
						var farmChangeArray = farmTileChangeData.ToArray();
						var count = farmChangeArray.Length;
						for (int i = 0; i < count; i++)
						{
							var data = farmChangeArray[i];
							manager.farmTilemap.SetTile(data.position, data.tile);

							if (i % 60 == 0)
							{
								await Awaitable.NextFrameAsync();
							}
						}
						await Awaitable.NextFrameAsync();
						CheckLoadProgress(1);

						var allFloors = floorTileChangeData.ToArray();
						// The other layers are each set in a single SetTiles call with
						// ignoreLockFlags true. Water removals queued as null tiles are applied in
						// the water step.
						manager.flooringTilemap.SetTiles(allFloors, true);
						await Awaitable.NextFrameAsync();
						CheckLoadProgress(1);

						var allBuildingTiles = buildingTileChangeData.ToArray();
						manager.buildingTilemap.SetTiles(allBuildingTiles, true);
						await Awaitable.NextFrameAsync();
						CheckLoadProgress(1);

						var allWaters = waterTileChangeData.ToArray();
						manager.waterTilemap.SetTiles(allWaters, true);

						await Awaitable.NextFrameAsync();

						var allFerts = fertilizerTileChangeData.ToArray();
						manager.fertilizerTilemap.SetTiles(allFerts, true);

						await Awaitable.NextFrameAsync();
						CheckLoadProgress(1);
					}
					catch (Exception es)
					{
						Debug.LogError("Error in mass setting all tiles: " + es.Message);
					}

					try
					{
						// Remove Water Collider now that Pond Changes have all gone through
						Tilemap waterMap = manager.waterTilemap;
						// The water map is refreshed first. The bridge cells then lose their
						// colliders, and ProcessTilemapChanges rebuilds the 2D collider straight
						// away instead of waiting for the collider's own update.
						waterMap.RefreshAllTiles();
						await Awaitable.NextFrameAsync();

						foreach (var vector in waterTilesToRemoveCollidersFrom)
						{
							waterMap.SetColliderType(vector, Tile.ColliderType.None);
						}

						await Awaitable.NextFrameAsync();

						waterMap.GetComponent<TilemapCollider2D>().ProcessTilemapChanges();
						await Awaitable.NextFrameAsync();
					}
					catch (Exception es)
					{
						Debug.LogError("Error in setting non collision water tiles: " + es.Message);
					}

					// setting tile data in grid here so that grid has some of the necessary values before running graph scan
					manager.tileData = tileData;
				}
				catch (Exception es)
				{
					failedAt += "AllTiles, ";
					// handle tile errors overall in condition break point
					StackTrace s = new StackTrace(es, true);
					int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
					Debug.LogError($"Error in loading @ (TilesLoad): Error, (source:{currentLineNum}) " + es.Message);
				}

				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);

				try
				{
					// Runs only when the manager has no markets. Building refs are searched,
					// inactive ones included, for those whose data is the storage asset; the first
					// match is activated and registered.
					var storedMarkets = manager.markets;
					if (storedMarkets == null || storedMarkets.Count <= 0)
					{
						bool foundOne = false;
						var refsObject = FindObjectsByType<BuildingRef>(FindObjectsInactive.Include, FindObjectsSortMode.None);
						if (refsObject.Length > 0)
						{
							for (int i = 0; i < refsObject.Length; i++)
							{
								var refs = refsObject[i];
								GameObject refsGo = refs.gameObject;
								if (refs.dataRef == manager.storage)
								{
									if (!foundOne)
									{
										refs.gameObject.SetActive(true);
										manager.markets.Add(refsGo);
										foundOne = true;
									}
									else if (manager.markets.Contains(refsGo)) // have to do contains check because already checked market index
									{
										manager.markets.Remove(refsGo);
										Destroy(refsGo);
									}
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					failedAt += "Markets, ";
					UnityEngine.Debug.LogError("Error in loading @ (BuildingLoad): " + e.Message);
					return;
				}
				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);
				try		// All LittleGuys
				{
					// Instantiate a new one of each little guy from save

					if (manager.littleGuys.Count > 0)
					{
						// The worker list is rebuilt. With noSave set, every worker in the scene
						// is kept. Otherwise the first Starter is kept and every worker found
						// after it is destroyed.
						manager.littleGuys.Clear();
					}

					LittleGuy[] guysFound = FindObjectsByType<LittleGuy>(FindObjectsSortMode.None);

					if (manager.noSave)
					{
						manager.littleGuys.AddRange(guysFound);
					}
					else
					{
						bool startGuyFound = false;
						foreach (var guy in guysFound)
						{
							if (startGuyFound)
							{
								Destroy(guy.gameObject);
							}
							else if (!startGuyFound)
							{
								if (guy.type == GuyType.Starter)
								{
									manager.littleGuys.Add(guy);
									startGuyFound = true;
								}
							}
						}
					}

					// The first worker is cloned into an inactive template for spawning extra
					// workers. The list must hold at least one worker, or this throws and the
					// outer catch ends the load.
					GameObject littleGuyPrefab = Instantiate(manager.littleGuys[0].gameObject);
					littleGuyPrefab.SetActive(false);

					isThisListNotNull = saveObject.saveLittleGuysList != null && saveObject.saveLittleGuysList.Count > 0;

					var saveLG = isThisListNotNull ? saveObject.saveLittleGuysList : saveObject.saveLittleGuys.ToList();
					int saveGuyCount = saveLG != null ? saveLG.Count : 0;

					if (saveLG != null && saveGuyCount > 0)
					{
						for (int i = 0; i < saveGuyCount; i++)
						{
							try
							{
								var guy = saveLG[i];

								// Saved workers reuse the listed ones by index and spawn new ones
								// past the end. With one starter and three saved workers, index 0
								// updates the starter and indices 1 and 2 are instantiated at
								// their saved positions.
								if (i + 1 > manager.littleGuys.Count)
								{
									GameObject newGuyObject = Instantiate(littleGuyPrefab, guy.pos,
										Quaternion.identity);
									newGuyObject.SetActive(true);
									var guyRef = newGuyObject.GetComponent<LittleGuy>();

									guyRef.SetLittleGuyType(guy.type);
									// An empty saved name is replaced with a random one from the
									// worker itself.
									guyRef.playerSetName = !string.IsNullOrEmpty(guy.guyName) ? guy.guyName : guyRef.GetRandomName();
									guyRef.focus_Carry = guy.f_C;
									guyRef.focus_Plant = guy.f_P;
									guyRef.focus_Harvest = guy.f_H;
									guyRef.focus_Water = guy.f_W;

									guyRef.levelup_ExpValue = guy.expVal;
									guyRef.levelup_CurrentLevel = guy.CurLvl;
									guyRef.levelup_UsedLevels = guy.UsedLvl;
									guyRef.levelup_SpeedUpgradeLevel = guy.lu_SpdUpLvl;
									guyRef.levelup_CarryUpgradeLevel = guy.lu_CryUpLvl;

									guyRef.autoLevelEnabled = guy.autoLevelEnabled;
									guyRef.autoLevelType = guy.autoLevelType;
									guyRef.autoLevelCurrentAmount = guy.autoLevelCurrentAmount;

									guyRef.currentFishingLevel = guy.fishingLevel;
									guyRef.fishing_ExpCurrent = guy.fishingExp;
									try
									{
										if (guy.hasHat)
										{
											var refHat = allCosmetics.Find(x => x.idNum == guy.hatID);

											guyRef.CosmeticHat = refHat != null ? refHat : null;

											if (refHat == null && guy.hatID != -1)
											{
												Debug.LogError($"Missing Hat with HatID: {guy.hatID}");
											}
										}
									}
									catch (Exception e)
									{
										Debug.LogError("Error Loading Equipped Hat 1: " + e.Message);
									}

									// Speed and experience targets are recalculated after the
									// saved levels are copied, so they follow the restored values.
									guyRef.WalkSpeedBaseCheck();
									guyRef.RecalcFishingExpTarget();
									guyRef.RecalcLevelupTargetExp();
									manager.littleGuys.Add(guyRef);
								}
								else
								{
									var guyRef = manager.littleGuys[i];
									guyRef.transform.position = guy.pos;
									guyRef.playerSetName = !string.IsNullOrEmpty(guy.guyName) ? guy.guyName : guyRef.GetRandomName();
									guyRef.SetLittleGuyType(guy.type);
									guyRef.focus_Carry = guy.f_C;
									guyRef.focus_Plant = guy.f_P;
									guyRef.focus_Harvest = guy.f_H;
									guyRef.focus_Water = guy.f_W;
									guyRef.levelup_ExpValue = guy.expVal;
									guyRef.levelup_CurrentLevel = guy.CurLvl;
									guyRef.levelup_UsedLevels = guy.UsedLvl;
									guyRef.levelup_SpeedUpgradeLevel = guy.lu_SpdUpLvl;
									guyRef.levelup_CarryUpgradeLevel = guy.lu_CryUpLvl;

									guyRef.currentFishingLevel = guy.fishingLevel;
									guyRef.fishing_ExpCurrent = guy.fishingExp;

									guyRef.WalkSpeedBaseCheck();
									guyRef.RecalcFishingExpTarget();
									guyRef.RecalcLevelupTargetExp();
									try
									{
										if (guy.hasHat)
										{
											var refHat = allCosmetics.Find(x => x.idNum == guy.hatID);
											if (refHat != null)
											{
												guyRef.CosmeticHat = refHat;
											}
											else
											{
												Debug.LogError($"Missing Hat with HatID: {guy.hatID}");
											}
										}
									}
									catch (Exception e)
									{
										Debug.LogError("Error Loading Equipped Hat 2: " + e.Message);
									}
								}
							}
							catch (Exception e)
							{
								failedAt += "IndividualGuy, ";
								Debug.LogError("Error in loading Specific Guy): " + e.Message);
								// A failure on one worker ends the whole load, not only that
								// worker.
								return;
							}
						}
					}

					// The inactive template is only a spawning source and is destroyed once every
					// worker has been handled.
					Destroy(littleGuyPrefab); 
				}
				catch (Exception e)
				{
					failedAt += "allGuys, ";
					// get line number for easier fixes in the future
					StackTrace s = new StackTrace(e, true);
					int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
					Debug.LogError($"Error in loading @ (Little Guy Load) : Error, (source:{currentLineNum}) " + e.Message);
					return;
				}
				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);

				try	// Animal Objects
				{
					var placedAnimals = saveObject.saveAnimalInfos;
					if (placedAnimals != null && placedAnimals.Count > 0)
					{
						var totalAnimals = placedAnimals.Count;
						for (int i = 0; i < totalAnimals; i++)
						{
							SaveAnimalInfo singleAnimal = placedAnimals[i];

							GameObject newAnimal =
								Instantiate(allAnimals[singleAnimal.id].prefabAnimal, singleAnimal.pos, Quaternion.identity);
							Animal placedAnimal = newAnimal.GetComponent<Animal>();
							placedAnimal.Growth = singleAnimal.growth;
							placedAnimal.HungerBar = singleAnimal.hunger;
							manager.AddAnimalSlot(placedAnimal, singleAnimal.animalName);
						}
					}
				}
				catch (Exception e)
				{
					failedAt += "Animals, ";
					UnityEngine.Debug.LogError("Error in loading @ (Animal Load)" + e.Message);
					return;
				}
				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);

				try	// Inventory
				{
					isThisListNotNull = saveObject.saveInventoryInfoList != null && saveObject.saveInventoryInfoList.Count > 0;

					// The inventory and its slot lookup are emptied before the saved entries are
					// added.
					manager.inventory.Clear(); // hot reload through the editor doesn't reset inventory either.
					manager.inventorySlotFinder?.Clear();

					if ((isThisListNotNull && saveObject.saveInventoryInfoList != null && saveObject.saveInventoryInfoList.Count > 0) || (!isThisListNotNull && saveObject.saveInventoryInfo != null && saveObject.saveInventoryInfo.Length > 0))
					{
						int inventoryTotalCount = isThisListNotNull ? saveObject.saveInventoryInfoList.Count : saveObject.saveInventoryInfo.Length;
						for (int i = 0; i < inventoryTotalCount; i++)
						{
							SaveInventoryInfo inventoryOne = isThisListNotNull ? saveObject.saveInventoryInfoList[i] : saveObject.saveInventoryInfo[i];
							allItemDict.TryGetValue(inventoryOne.id, out var itemRef);

							if (itemRef != null)
							{
								if (manager.inventorySlotFinder == null)
								{
									manager.inventorySlotFinder = new Dictionary<Item, Manager.InventoryInternalTracker>();
								}

								// Entries for the same item merge into one stack through
								// inventorySlotFinder. Saved entries of 5 and 3 for one id give a
								// single slot of 8. The tracker points at the slot that was just
								// added.
								if (manager.inventory.Count >= 1)
								{
									manager.inventorySlotFinder.TryGetValue(itemRef, out var refInvTracker);
									var refInv = refInvTracker != null ? refInvTracker.inventorySlotRef : null;
									if (refInv != null)
									{
										refInv.amountInStack += inventoryOne.amount;
									}
									else
									{
										var item = new Manager.InventoryItem { itemRef = itemRef, amountInStack = inventoryOne.amount };
										manager.inventory.Add(item);
										manager.inventorySlotFinder.Add(itemRef, new Manager.InventoryInternalTracker { inventorySlotRef = manager.inventory[manager.inventory.Count - 1] });
									}
								}
								else
								{
									var item = new Manager.InventoryItem { itemRef = itemRef, amountInStack = inventoryOne.amount };
									manager.inventory.Add(item);
									manager.inventorySlotFinder.Add(itemRef, new Manager.InventoryInternalTracker { inventorySlotRef = manager.inventory[manager.inventory.Count - 1] });
								}


							}
							else // inform of missing item by id#, should never happen tho.
							{
								Debug.LogError("Didn't find Item with Id: " + inventoryOne.id);
							}

						}
					}
				}
				catch (Exception e)
				{
					failedAt += "Inventory, ";
					UnityEngine.Debug.LogError("Error in loading @ (InventoryLoad): " + e.Message);
					return;
				}
				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);
				try	// Interacted With
				{
					isThisListNotNull = saveObject.saveShopInteractedsList != null && saveObject.saveShopInteractedsList.Count > 0;

					if ((isThisListNotNull && saveObject.saveShopInteractedsList != null && saveObject.saveShopInteractedsList.Count > 0) || (!isThisListNotNull && saveObject.saveShopInteracteds != null && saveObject.saveShopInteracteds.Length > 0))
					{
						int shopInteractTotalCount = isThisListNotNull ? saveObject.saveShopInteractedsList.Count : saveObject.saveShopInteracteds.Length;
						for (int i = 0; i < shopInteractTotalCount; i++)
						{
							SaveShopInteractedWith item = isThisListNotNull ? saveObject.saveShopInteractedsList[i] : saveObject.saveShopInteracteds[i];

							var itemId = item.id;

							// The item flag decides the lookup. Items resolve by Id, and buildings
							// resolve by asset name through the building-name lookup.
							if (item.item)
							{
								allItemDict.TryGetValue(itemId, out var itemRef);

								if (itemRef != null)
								{
									manager.shopItemsInteractedWith.Add(itemRef);
								}

							}
							else // building
							{
								allBuildingNameDict.TryGetValue(itemId, out var buildingRef);
								if (buildingRef != null)
								{
									manager.shopBuildingsInteractedWith.Add(buildingRef);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					failedAt += "ShopNotif, ";
					UnityEngine.Debug.LogError("Error in loading @ (InteractedShopLoad): " + e.Message);
					return;
				}

				try  // Level Unlocked Items List
				{
					var items = saveObject.saveAvailableItemsInShop;
					int countFirst = items != null ? items.Count : 0;
					if (countFirst > 0)
					{
						for (int i = 0; i < countFirst; i++)
						{
							var id = items[i];
							if (id != null)
							{
								allItemDict.TryGetValue(id, out var addItem);
								if (addItem != null)
								{
									// Shop items are added only once each, and
									// CheckItemForUnlocked runs for each newly added item.
									if (!manager.availableItemsForShop.Contains(addItem))
									{
										manager.availableItemsForShop.Add(addItem);
										manager.CheckItemForUnlocked(addItem);
									}
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					failedAt += "AvailableShopItems, ";
					UnityEngine.Debug.LogError("Error in loading @ (Available Shop Items): " + e.Message);
					return;
				}

				try  // Cosmetics List
				{
					var cosmetics = saveObject.saveCosmeticsUnlockedList;
					int countThird = cosmetics != null ? cosmetics.Count : 0;
					if (countThird > 0)
					{
						for (int i = 0; i < countThird; i++)
						{
							try
							{
								var curAt = cosmetics[i];
								// When no cosmetic has the saved id, Find returns null and the
								// next line throws. The per-entry catch logs it and the loop moves
								// on to the next id.
								var findOne = allCosmetics.Find(x => x.idNum == curAt);
								manager.UnlockCosmetic(findOne.cosmeticType, findOne.idNum);
							}
							catch (Exception e)
							{
								Debug.LogError("Error Loading Unlocked Cosmetics: " + e.Message);
							}
						}
					}
				}
				catch (Exception e)
				{
					failedAt += "Cosmetics, ";
					UnityEngine.Debug.LogError("Error in loading @ (Unlocked Cosmetics): " + e.Message);
					return;
				}

				try // Achievements
				{
					// The saved achievement infos are stored on this class as they are, for later
					// use.
					achievementInfosLoaded = saveObject.saveAchievementInfosList;
				}
				catch (Exception e)
				{
					failedAt += "Achievements, ";
					UnityEngine.Debug.LogError("Error in loading @ (Unlocked Achievements): " + e.Message);
					return;
				}

				try
				{
					// must be done before updateAchievement becasue of dependence on running totals to calculate
					// Don't overwrite manager's empty save (achievementStatsToTrack) with stats from another save
					if (achievementStatsToTrack != null)
					{
						var statCount = achievementStatsToTrack.Count;
						if (statCount > 0)
						{
							// Each tracked stat takes the saved value with the same statToTrack.
							// Stats that have no saved match keep their current value.
							for (int i = 0; i < statCount; i++)
							{
								var stat = achievementStatsToTrack[i];

								var matchedStat =
									saveObject.saveAchievementStats.Find(x => x.statToTrack == stat.statToTrack);

								if (matchedStat != null)
								{
									stat.currentStat = matchedStat.currentStat;
								}
							}
						}
					}

					var playTimeStat =
						achievementStatsToTrack.Find(x => x.statToTrack == AchievementStat.lifetime);

					// The lifetime stat is raised to the restored play time when it is lower,
					// truncated to an int. A stat of 100 with 250.7 seconds of play becomes 250.
					if (playTimeStat != null && playTimeStat.currentStat < playTimeSeconds)
					{
						playTimeStat.currentStat = (int)playTimeSeconds;
					}
				}
				catch (Exception e)
				{
					failedAt += "Stats, ";
					Debug.LogError("Error in loading @ Acheviement Stats: " + e.Message);
					return;
				}

				await Awaitable.NextFrameAsync();
				CheckLoadProgress(1);

				try
				{
					// The grid is handed to the manager before the graph scan, and
					// PreStartStuff(true) runs only after the scan has finished.
					manager.tileData = tileData;
					await manager.InitialGraphScan(false);
					CheckLoadProgress(1);

					var preStart = manager.PreStartStuff(true);
					await preStart;
					CheckLoadProgress(1);
				}
				catch (Exception es)
				{
					failedAt += "PreStart, ";
					// get line number for easier fixes in the future
					StackTrace s = new StackTrace(es, true);
					int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
					Debug.LogError($"Error in loading @ (PreStart & Graph Scan) : Error, (source:{currentLineNum}) " + es.Message);
					return;
				}

				try
				{
					int countFifth = allBuildingsDisabledForReEnable.Count;
					if (countFifth > 0)
					{
						for (int i = 0; i < countFifth; i++)
						{
							// Hives and seeders disabled during the tile pass are enabled again
							// now that the scan and pre-start have run.
							allBuildingsDisabledForReEnable[i].enabled = true;
						}
					}
				}
				catch (Exception e)
				{
					failedAt += "MonoBehaviors, ";
					UnityEngine.Debug.LogError("Error in loading @ (Re-Enable Buildings): " + e.Message);
					return;
				}

				try  // First Start Stuff
				{
					// Start-up runs with the restored flag and the same delta captured at the
					// start of the load.
					manager.AllStartStuff(true, delta);

				}
				catch (Exception es)
				{
					failedAt += "AllStartStuff, ";
					// get line number for easier fixes in the future
					StackTrace s = new StackTrace(es, true);
					int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
					Debug.LogError($"Error in loading @ (TileData & StartStuff) : Error, (source:{currentLineNum}) " + es.Message);
					return;
				}
				await Awaitable.NextFrameAsync();

				CheckLoadProgress(1);

				try	// PostStart edits to events and such
				{
					var post = manager.PostStartStuff();
					await post;
					CheckLoadProgress(1);
				}
				catch (Exception es)
				{
					failedAt += "PostStart, ";
					// get line number for easier fixes in the future
					StackTrace s = new StackTrace(es, true);
					int currentLineNum = s.GetFrame((s.FrameCount - 1)).GetFileLineNumber();
					Debug.LogError($"Error in loading @ (PostStart) : Error, (source:{currentLineNum}) " + es.Message);

					return;
				}

				try	// Deliveries
				{
					var deliverys = saveObject.saveDeliveryInfos;
					if (deliverys != null)
					{
						var len = deliverys.Count;
						if (len > 0)
						{
							for (int i = 0; i < len; i++)
							{
								var purchase = deliverys[i];
								// A remaining delivery time of -1 means nothing is pending. Other
								// entries restore the animal purchase at the saved index with its
								// remaining time.
								if (purchase.deliveryTimeRemaining != -1 && manager != null)
								{
									manager.LoadAnimal(animalPurchaseDatas[purchase.animalIndex], purchase.deliveryTimeRemaining, true);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					failedAt += "Deliverys, ";
					UnityEngine.Debug.LogError("Error in loading @ (Deliveries Load)" + e.Message);
					return;
				}
				// The final progress report and the loaded flag are reached only when no section
				// above has returned early.
				CheckLoadProgress(999);

				loaded = true;
				Debug.Log("Loading Succeeded!");
				return;
			}
		}

		// Fresh-start path, reached when no save file exists or noLoadNSave is set. Here
		// PreStartStuff(false) runs before the graph scan, whereas the load path scans first and
		// then calls PreStartStuff(true).
		timeAtCurrentLoadORSave = Time.time;
		currentSaveSlotSelected = currentFile;
		await manager.PreStartStuff(false);
		await manager.InitialGraphScan(false);
		manager.AllStartStuff(false, delta);
		await manager.PostStartStuff();
	}
}
