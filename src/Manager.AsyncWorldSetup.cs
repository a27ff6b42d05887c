/*
 * Partial Manager code that moves the main window between displays and rebuilds shop and world
 * state in time-sliced async steps. MoveWindowRoutine raises a move-in-progress flag, waits for
 * the window move, then notifies TransparentWindow and replays any move that was queued in
 * m_PendingDisplayMove and m_PendingDisplayTarget meanwhile. UpdateAndRefreshShopOptionsAsync can
 * first clear the shop slots, then fills the shop from either the full lists or the available
 * lists plus unlocks from finished progress levels. Its loops share one step counter and pause
 * after every 20 steps, through SaveManager.WatchCheckWait when a stopwatch is given or else until
 * the next frame, and then report load progress. InitializeGameWorldAsync runs shop generation,
 * journal start and recipe refresh in order, pausing and reporting progress after each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MessagePack;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using UnityEngine.Android;
using UnityEngine.Rendering;
using UnityEngine.Windows;
using File = UnityEngine.Windows.File;

public partial class Manager : MonoBehaviour
{
    #region --- MOVE WINDOW FUNCTIONS ---

    /// <summary>
    /// Coroutine that keeps m_MoveWindowInProgress true and moveDisplayRoutine set until the window
    /// move finishes.
    /// </summary>
    private IEnumerator MoveWindowRoutine(int index, Vector2Int placement)
    {
        m_MoveWindowInProgress = true;
        DisplayInfo display = m_Displays[index];

        Debug.Log($"Moving window to {display.name}");

        // Set new position (adjust for window mode)
        Vector2Int pos = placement;
        // Outside windowed mode the placement is shifted by half the display size, so (0,0) on a
        // 1920x1080 display becomes (960,540).
        if (Screen.fullScreenMode != FullScreenMode.Windowed)
        {
            pos.x += display.width / 2;
            pos.y += display.height / 2;
        }

        // The routine waits here on the operation returned by Screen.MoveMainWindowTo. The
        // in-progress flag and routine handle are cleared only after it completes.
        yield return Screen.MoveMainWindowTo(ref display, pos);
        m_MoveWindowInProgress = false;
        moveDisplayRoutine = null;

        CheckMainDisplayName();

        // Uses the singleton if it is set and otherwise searches the scene. If neither finds one,
        // the window position is not reapplied and only a warning is logged.
        TransparentWindow instance = TransparentWindow.instance != null ? TransparentWindow.instance : FindAnyObjectByType<TransparentWindow>();
        if (instance != null)
        {
            instance.WindowPosSet();
        }
        else
        {
            Debug.LogWarning("TransparentWindow not found after move.");
        }


        // A move requested while this one was running is replayed now. The pending fields are
        // reset before the call, so the same request is not found again and repeated.
        if (m_PendingDisplayMove.HasValue)
        {
            int targetIndex = m_PendingDisplayTarget;
            Vector2Int placementPreference = m_PendingDisplayMove.Value;
            m_PendingDisplayMove = null;
            m_PendingDisplayTarget = -1;
            MoveToDifferentDisplay(targetIndex, placementPreference);
        }
    }

    #endregion

    /// <summary>
    /// Rebuilds shop entries with AddBuildingToShop. When a stopwatch is passed, WatchCheckWait
    /// decides the pause at each yield point. Without one, each pause waits a full frame.
    /// </summary>
    public async Awaitable UpdateAndRefreshShopOptionsAsync(Stopwatch watch = null)
    {
        // One counter spans every loop, so the pause rhythm carries over between them. For
        // example, after 15 slot destroys, the 5th building added triggers the next pause.
        int framegen = 0;
        if (swapOverrideShop)
        {
            // Destroy runs per element and the list is cleared only after the loop, so the
            // indexing stays valid while it runs.
            if (shopSlots.Count > 0)
            {
                for (int i = 0; i < shopSlots.Count; i++)
                {
                    // Destroy old shop slots to refresh them
                    if (shopSlots[i] != null)
                    {
                        Destroy(shopSlots[i]);
                    }

                    framegen++;
                    if (framegen % 20 == 0)
                    {
                        if (watch != null)
                        {
                            await SaveManager.WatchCheckWait(watch);
                        }
                        else
                        {
                            await Awaitable.NextFrameAsync();
                        }

                        SaveManager.CheckLoadProgress(1);
                    }
                }

                shopSlots.Clear();
            }

            // The swap flag is one-shot and is reset after slots are cleared, even if the list was
            // already empty.
            swapOverrideShop = false;
        }

        // In override mode every building and item is offered, whatever the progress state, and no
        // progress-based unlocks run.
        if (overrideUnlockShop)
        {
            for (int i = 0; i < allBuildingsForShop.Count; i++)
            {
                // The slot index passed is the current slot count. The loop index is used only
                // when shopSlots is null.
                AddBuildingToShop(allBuildingsForShop[i], null, shopSlots != null ? shopSlots.Count : i);
                framegen++;
                if (framegen % 20 == 0)
                {
                    if (watch != null)
                    {
                        await SaveManager.WatchCheckWait(watch);
                    }
                    else
                    {
                        await Awaitable.NextFrameAsync();
                    }

                    SaveManager.CheckLoadProgress(1);
                }
            }

            for (int i = 0; i < allItemsForShop.Count; i++)
            {
                AddBuildingToShop(null, allItemsForShop[i], shopSlots != null ? shopSlots.Count : i);
                framegen++;
                if (framegen % 20 == 0)
                {
                    if (watch != null)
                    {
                        await SaveManager.WatchCheckWait(watch);
                    }
                    else
                    {
                        await Awaitable.NextFrameAsync();
                    }

                    SaveManager.CheckLoadProgress(1);
                }
            }
        }
        else
        {
            // Normal mode offers only the available lists, then adds what finished progress levels
            // unlock.
            for (int i = 0; i < availableBuildingsForShop.Count; i++)
            {
                AddBuildingToShop(availableBuildingsForShop[i], null, shopSlots != null ? shopSlots.Count : i);
                framegen++;
                if (framegen % 20 == 0)
                {
                    if (watch != null)
                    {
                        await SaveManager.WatchCheckWait(watch);
                    }
                    else
                    {
                        await Awaitable.NextFrameAsync();
                    }

                    SaveManager.CheckLoadProgress(1);
                }
            }

            for (int i = 0; i < availableItemsForShop.Count; i++)
            {
                AddBuildingToShop(null, availableItemsForShop[i], shopSlots != null ? shopSlots.Count : i);
                framegen++;
                if (framegen % 20 == 0)
                {
                    if (watch != null)
                    {
                        await SaveManager.WatchCheckWait(watch);
                    }
                    else
                    {
                        await Awaitable.NextFrameAsync();
                    }

                    SaveManager.CheckLoadProgress(1);
                }
            }

            // Only progress entries whose id is in progressDatasFinished contribute unlocks. Every
            // other entry just advances the pause counter.
            var n = allProgressDatasNew.Count;
            for (int i = 0; i < n; i++)
            {
                ProgressLevelData data = allProgressDatasNew[i];
                if (progressDatasFinished.Contains(data.progressId))
                {
                    // Unlock new items for building and cosmetics if the progress is finished
                    List<Item> items = data.itemsToUnlock;
                    if (items != null)
                    {
                        int itemSize = items.Count;
                        if (itemSize != 0)
                        {
                            for (int j = 0; j < itemSize; j++)
                            {
                                // The fallback index here is the inner j, not the outer progress
                                // index.
                                AddBuildingToShop(null, items[j], shopSlots != null ? shopSlots.Count : j);
                            }
                        }
                    }

                    List<BuildingData> buildings = data.buildingsToUnlock;
                    if (buildings != null)
                    {
                        int buildingSize = buildings.Count;
                        if (buildingSize != 0)
                        {
                            for (int j = 0; j < buildingSize; j++)
                            {
                                AddBuildingToShop(buildings[j], null, shopSlots != null ? shopSlots.Count : j);
                            }
                        }
                    }

                    List<CosmeticData> cosmetics = data.cosmeticsToUnlock;
                    if (cosmetics != null)
                    {
                        int cosmeticSize = cosmetics.Count;
                        if (cosmeticSize != 0)
                        {
                            for (int j = 0; j < cosmeticSize; j++)
                            {
                                CosmeticData cosmeticData = cosmetics[j];
                                // Cosmetics are unlocked directly through UnlockCosmetic rather
                                // than being added as shop slots.
                                UnlockCosmetic(cosmeticData.cosmeticType, cosmeticData.idNum);
                            }
                        }
                    }

                    var animalList = data.animalsToUnlock;
                    if (animalList != null)
                    {
                        int animalListCount = animalList.Count;
                        if (animalListCount != 0)
                        {
                            for (int j = 0; j < animalListCount; j++)
                            {
                                unlockedAnimals.Add(animalList[j]);
                            }
                        }
                    }

                    // Every purchase tile is re-synced after each finished progress entry: shown
                    // if its animal is unlocked, hidden otherwise. SetActive is called only when
                    // the state actually changes.
                    foreach (var unlockAnimal in animalPurchaseTiles)
                    {
                        if (unlockedAnimals.Contains(unlockAnimal.animalToCheck))
                        {
                            var animalPurchase = unlockAnimal.animalPurchaseTileToEnable;

                            if (!animalPurchase.activeSelf)
                                animalPurchase.SetActive(true);
                        }
                        else
                        {
                            var animalPurchase = unlockAnimal.animalPurchaseTileToEnable;

                            if (animalPurchase.activeSelf)
                                animalPurchase.SetActive(false);
                        }
                    }


                    // Unlock animal button if animals are available
                    var button = animalButton.gameObject;
                    // The animal button is only ever switched on here. It is enabled once there is
                    // any animal slot or unlocked animal.
                    if (!button.activeSelf)
                    {
                        if ((animalSlots != null && animalSlots.Count > 0) ||
                            (unlockedAnimals != null && unlockedAnimals.Count > 0))
                        {
                            button.SetActive(true);
                        }
                    }
                }

                // The counter advances once per progress entry, not once per unlocked item, so a
                // single entry's inner loops never pause partway.
                framegen++;
                if (framegen % 20 == 0)
                {
                    if (watch != null)
                    {
                        await SaveManager.WatchCheckWait(watch);
                    }
                    else
                    {
                        await Awaitable.NextFrameAsync();
                    }

                    SaveManager.CheckLoadProgress(1);
                }
            }
        }
    }

    /// <summary>
    /// The order matters: shop generation finishes before the journal starts, and the recipe
    /// refresh runs last. A pause and one CheckLoadProgress(1) call follow each step.
    /// </summary>
    private async Awaitable InitializeGameWorldAsync(Stopwatch watch = null)
    {
        await GenerateShopItemsAsync(watch);
        
        // Add frame yielding after shop generation
        if (watch != null)
        {
            await SaveManager.WatchCheckWait(watch);
        }
        else
        {
            await Awaitable.NextFrameAsync();
        }

        SaveManager.CheckLoadProgress(1);

        // Uses the Journal singleton and falls back to a scene search. If neither finds one,
        // StartStuff is skipped but the pause and progress report still happen.
        var j = Journal.instance != null ? Journal.instance : UnityEngine.Object.FindFirstObjectByType<Journal>();

        if (j != null)
        {
            j.StartStuff();
        }
        
        // Add frame yielding after starting journal
        if (watch != null)
        {
            await SaveManager.WatchCheckWait(watch);
        }
        else
        {
            await Awaitable.NextFrameAsync();
        }

        SaveManager.CheckLoadProgress(1);

        // The recipe book reference is cached in the field, so the lookup only runs while it is
        // still null.
        if (recipeBook == null)
        {
            recipeBook = RecipeBookHandler.instance != null ? RecipeBookHandler.instance : FindAnyObjectByType<RecipeBookHandler>();
        }

        if (recipeBook != null)
        {
            // The same stopwatch is passed on, so the recipe refresh can use the same pause check
            // as the rest of the load.
            await recipeBook.UpdateAllRecipesForNewUnlocksAsync(watch);
        }
        
        // Final yield
        if (watch != null)
        {
            await SaveManager.WatchCheckWait(watch);
        }
        else
        {
            await Awaitable.NextFrameAsync();
        }

        // Final progress report. This method makes three CheckLoadProgress(1) calls of its own,
        // besides any made by the methods it awaits.
        SaveManager.CheckLoadProgress(1);
    }
}
