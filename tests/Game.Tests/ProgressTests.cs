/*
 * These tests cover progress goals. Each one builds goals that need an amount of one item, starts
 * a farm from a save holding that item and a list of finished goal ids, and runs frames. It then
 * checks the finished ids, the spent inventory, the unlocked shop items and rewards, the
 * requirement text and the unlock panel. One goal at a time is worked, and the next waits until
 * the panel is stopped. After each test, Dispose clears the static panel flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProgressTests : System.IDisposable
{
    // A completed goal leaves its unlock panel up, in a static flag that outlives the scene.
    public void Dispose() => ProgressUnlockManager.progressUnlockActive = false;

    static Item NewItem(string id)
    {
        // Every test item is made purchasable, and the completion test expects an unlocked item
        // among the shop items.
        Item item = GameScene.NewItem(id);
        item.purchasable = true;
        return item;
    }

    static ProgressLevelData Goal(string id, Item needed, int amount, Item unlock, Item reward = null)
    {
        // requiredItemsToUnlock is not set here, so the Add below relies on the data type's own
        // default list.
        var goal = new ProgressLevelData { progressId = id, itemsToUnlock = new List<Item>(), rewards = new List<ProgressLevelItem>() };
        goal.requiredItemsToUnlock.Add(new ProgressLevelItem { item = needed, quantityNeeded = amount });
        if (unlock != null) goal.itemsToUnlock.Add(unlock);
        // A reward always asks for a quantity of 2, and it is added only when one is given.
        if (reward != null) goal.rewards.Add(new ProgressLevelItem { item = reward, quantityNeeded = 2 });
        return goal;
    }

    /// <summary>
    /// A farm whose goals (the scene's goal list) are the given ones, holding the given amount of the goals' required
    /// item; finished goals are in the save.
    /// </summary>
    static Manager StartFarm(Item needed, int held, List<ProgressLevelData> goals, params string[] finished)
    {
        return GameScene.StartFarm(save =>
        {
            Manager m = Manager.instance;
            // Replaces the scene's goal list, so only these goals are checked, in list order.
            m.allProgressDatasNew = goals;
            SaveManager.allLoadedItemsFromResources.Add(needed);
            save.saveInventoryInfoList.Add(new SaveManager.SaveInventoryInfo { id = needed.Id, amount = held });
            save.convertedProgressGoalToNewSaveType = true;
            save.saveProgressIdsCompleted = finished.ToList();
        });
    }

    /// <summary>
    /// Gives 0 when the item has no stack in the inventory, so a fully spent item reads as 0.
    /// </summary>
    static int Held(Manager m, Item item) => m.inventory.Find(i => i.itemRef == item)?.amountInStack ?? 0;

    [Fact]
    public void GoalCompletesWhenItemsAreHeld()
    {
        Item wheat = NewItem("wheat"), jam = NewItem("jam"), bread = NewItem("bread");
        var goals = new List<ProgressLevelData> { Goal("one", wheat, 3, jam, bread), Goal("two", wheat, 50, NewItem("cake")) };
        Manager manager = StartFarm(wheat, 4, goals);

        GameScene.Frames(60);

        Assert.Contains("one", manager.progressDatasFinished);
        // Finishing the goal spends its required amount: 4 held minus 3 needed leaves 1.
        Assert.Equal(1, Held(manager, wheat));
        Assert.Contains(manager.shopItems, s => s.itemRef == jam);
        // The panel has moved on to goal "two" and shows the 1 wheat left against its 50.
        Assert.Equal("1 / 50", manager.progressRefHolder.requirements[0].progressText.text);
        // The unlock panel is still playing, and the reward arrives only after the further frames
        // below.
        Assert.False(ProgressUnlockManager.instance.progressUnlockUIDone);
        GameScene.Frames(10);
        Assert.Contains(bread, manager.allUnlockedItems);
    }

    [Fact]
    public void TheFirstGoalsBannerReadsGoalOne()
    {
        Item wheat = NewItem("wheat");
        StartFarm(wheat, 4, new List<ProgressLevelData> { Goal("one", wheat, 3, NewItem("jam")) });

        GameScene.Frames(60);

        RectTransform heading = TestPrefab.Field<RectTransform>(ProgressUnlockManager.instance, "text0Rect");
        Assert.Equal("Goal 1 Completed!", heading.GetComponentInChildren<TMP_Text>().text);
    }

    [Fact]
    public void AGoalCompletedSoonAfterTheSceneLoadsPlaysItsPanelToTheOkayButton()
    {
        GameScene.Start();
        Item wheat = NewItem("wheat");
        ProgressUnlockManager.instance.StartProgressGoal(Goal("one", wheat, 3, NewItem("jam")));

        RectTransform okay = TestPrefab.Field<RectTransform>(ProgressUnlockManager.instance, "okayButton");
        // Waits up to 300 frames for the panel's animation to bring the okay button to full scale.
        GameScene.RunUntil(() => (Vector2)okay.localScale == Vector2.one, 300);
    }

    [Theory]
    [InlineData(2, true)]   // items short
    [InlineData(4, false)]  // a goal that unlocks nothing is never completed
    public void GoalStaysOpenAndItemsStay(int held, bool unlocks)
    {
        Item wheat = NewItem("wheat");
        var goals = new List<ProgressLevelData> { Goal("one", wheat, 3, unlocks ? NewItem("jam") : null) };
        Manager manager = StartFarm(wheat, held, goals);

        GameScene.Frames(60);

        Assert.DoesNotContain("one", manager.progressDatasFinished);
        Assert.Equal(held, Held(manager, wheat));
        // The count is capped at the amount needed: 2 held reads "2 / 3", and 4 held reads "3 /
        // 3".
        Assert.Equal(System.Math.Min(held, 3) + " / 3", manager.progressRefHolder.requirements[0].progressText.text);
    }

    [Fact]
    public void NextGoalWaitsUntilTheUnlockPanelIsDismissed()
    {
        Item wheat = NewItem("wheat");
        var goals = new List<ProgressLevelData> { Goal("one", wheat, 3, NewItem("jam")), Goal("two", wheat, 5, NewItem("cake")) };
        Manager manager = StartFarm(wheat, 10, goals);

        GameScene.Frames(120);
        Assert.Contains("one", manager.progressDatasFinished);
        Assert.DoesNotContain("two", manager.progressDatasFinished);
        // Only goal "one" has spent its items: 10 minus 3 leaves 7.
        Assert.Equal(7, Held(manager, wheat));

        ProgressUnlockManager.instance.StopProgressGoal(); // the panel's okay button
        GameScene.RunUntil(() => manager.progressDatasFinished.Contains("two"), 600);
        // Goal "two" then spends 5 of the 7, leaving 2.
        Assert.Equal(2, Held(manager, wheat));
    }

    [Fact]
    public void SavedFinishedGoalsAreSkippedAndAllDoneHidesThePanel()
    {
        Item wheat = NewItem("wheat");
        var goals = new List<ProgressLevelData> { Goal("one", wheat, 3, NewItem("jam")), Goal("two", wheat, 50, NewItem("cake")) };
        Manager manager = StartFarm(wheat, 4, goals, "one");
        GameScene.Frames(60);
        // Goal "one" is in the save, so it is skipped without spending: goal "two" shows all 4
        // held against 50.
        Assert.Equal("4 / 50", manager.progressRefHolder.requirements[0].progressText.text);
        Assert.Equal(4, Held(manager, wheat));

        manager = StartFarm(wheat, 4, goals, "one", "two");
        // With every goal finished, the panel's parent object is left inactive.
        Assert.False(manager.progressRefHolder.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void ProgressKeyTogglesThePanel()
    {
        Manager manager = GameScene.StartFarm();
        Transform panel = manager.progressRefHolder.transform;
        KeyCode progressKey = SaveManager.instance.key_progressGoal.keycode;

        Input.SetKey(progressKey, true);
        GameScene.Frames(30);
        Input.SetKey(progressKey, false);
        // The first press slides the panel to x = -327 and marks it as opened; the second press
        // brings it back to 0.
        Assert.Equal(-327f, panel.localPosition.x);
        Assert.True(manager.hasEverOpenedProgressButton);
        Assert.False(manager.shimmerProgress.activeSelf);

        Input.SetKey(progressKey, true);
        GameScene.Frames(30);
        Input.SetKey(progressKey, false);
        Assert.Equal(0f, panel.localPosition.x);
    }
}
