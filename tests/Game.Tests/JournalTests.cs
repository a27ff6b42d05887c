/*
 * Achievement and journal tests. StartFarm registers the given achievements in the Resources
 * folder only while the farm loads. Stats are raised with Journal.UpAchievementStat, and frames
 * are run so the unlock and popup sequence can progress. xUnit builds a new instance for each test
 * and calls Dispose after it, and Dispose resets the journal's static state through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JournalTests : IDisposable
{
    // Static state outlives the scene: the open flags, and the stats' cached places in the scene's stat list.
    public void Dispose()
    {
        Journal.journalOpen = Journal.achievementsOpen = false;
        ((System.Collections.IDictionary)typeof(Journal).GetField("achieveReRoute", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
    }

    /// <summary>
    /// Every test achievement tracks itemsSold; a reward, when given, grants two of its item.
    /// </summary>
    static Achievement Achieve(string id, int target, Item reward = null) => new Achievement
    {
        a_ID = id, a_Name = id + " name", a_StatToUse = AchievementStat.itemsSold, a_StatTarget = target,
        a_UnlockItem = reward == null ? null : new Achievement.ItemUnlock { itemRef = reward, itemAmountToGive = 2 },
    };

    /// <summary>
    /// A farm with the given achievements (Resources "Achievements", unregistered afterwards), whose journal the load
    /// starts.
    /// </summary>
    static Manager StartFarm(Achievement[] achievements, Action<SaveManager.SaveObject> fill = null)
    {
        // The achievements sit in the Achievements folder only for the load; the finally block
        // removes the folder even if the start throws.
        foreach (var a in achievements) Resources.Register("Achievements", a);
        try
        {
            Manager manager = GameScene.StartFarm(save =>
            {
                // Reward items are added to the loaded-items list inside the save callback, next
                // to the save's own fields.
                foreach (var a in achievements) if (a.a_UnlockItem != null) SaveManager.allLoadedItemsFromResources.Add(a.a_UnlockItem.itemRef);
                fill?.Invoke(save);
            });
            return manager;
        }
        finally
        {
            // Resources keeps its folders in a private static dictionary, which reflection
            // reaches.
            var folders = (System.Collections.IDictionary)typeof(Resources).GetField("folders", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            folders.Remove("Achievements");
        }
    }

    /// <summary>
    /// The current itemsSold value from the tracked stat list; it fails if that stat isn't tracked.
    /// </summary>
    static int Sold() => SaveManager.instance.achievementStatsToTrack.Find(s => s.statToTrack == AchievementStat.itemsSold).currentStat;

    /// <summary>
    /// Zero when the item has no stack.
    /// </summary>
    static int Held(Manager m, Item item) => m.inventory.Find(i => i.itemRef == item)?.amountInStack ?? 0;

    [Fact]
    public void AchievementUnlocksWhenItsStatIsReached()
    {
        Item hat = GameScene.NewItem("hat");
        Manager manager = StartFarm(new[] { Achieve("seller", 3, hat) });
        Journal journal = Journal.instance;
        Journal.AchieveHold hold = journal.allAchievementButtons[0];

        // Two sales out of three don't unlock; one more reaches exactly 3, grants two hats, and
        // the unlock is still in progress 150 frames later.
        Journal.UpAchievementStat(AchievementStat.itemsSold, 2);
        GameScene.Frames(150);
        Assert.False(hold.completedUnlock);

        Journal.UpAchievementStat(AchievementStat.itemsSold, 1);
        GameScene.Frames(150);

        Assert.Equal(3, Sold());
        Assert.True(hold.completedUnlock);
        Assert.Equal(2, Held(manager, hat));
        Assert.True(journal.achievementUnlockInProgress);
    }

    [Fact]
    public void SecondAchievementWaitsForTheFirstPopup()
    {
        Item hat = GameScene.NewItem("hat"), scarf = GameScene.NewItem("scarf");
        Manager manager = StartFarm(new[] { Achieve("first", 1, hat), Achieve("second", 2, scarf) });
        Journal journal = Journal.instance;
        Journal.AchieveHold first = journal.allAchievementButtons[0], second = journal.allAchievementButtons[1];

        // A count of 2 reaches both targets, but the second waits in the queue while the first
        // one's popup runs, and it completes within 1000 frames.
        Journal.UpAchievementStat(AchievementStat.itemsSold, 2);
        GameScene.Frames(150);
        Assert.True(first.completedUnlock);
        Assert.False(second.completedUnlock);
        Assert.Equal(new[] { second }, journal.achievementsQueueToUnlock);

        GameScene.RunUntil(() => second.completedUnlock, 1000);
        Assert.Equal(2, Held(manager, hat));
        Assert.Equal(2, Held(manager, scarf));
    }

    [Fact]
    public void AchievementUnlockedInTheSaveIsNotGrantedAgain()
    {
        Item hat = GameScene.NewItem("hat");
        Manager manager = StartFarm(new[] { Achieve("seller", 3, hat) }, save =>
        {
            // The save brings a stat of 5 with the achievement already unlocked and finished, so
            // loading grants nothing and starts no unlock.
            save.saveAchievementStats = new List<SaveManager.AchieveStat> { new SaveManager.AchieveStat { statToTrack = AchievementStat.itemsSold, currentStat = 5 } };
            save.saveAchievementInfosList = new List<SaveManager.SaveAchievementsInfo> { new SaveManager.SaveAchievementsInfo { ID = "seller", unlocked = true, finished = true } };
        });
        GameScene.Frames(150);

        Assert.Equal(5, Sold());
        Assert.True(Journal.instance.allAchievementButtons[0].completedUnlock);
        Assert.False(Journal.instance.achievementUnlockInProgress);
        Assert.Equal(0, Held(manager, hat));
    }

    [Fact]
    public void JournalKeyOpensTheFirstTabAndTheAchievementTabChecksAtOnce()
    {
        Manager manager = StartFarm(new[] { Achieve("seller", 3) });
        Journal journal = Journal.instance;
        KeyCode journalKey = SaveManager.instance.key_journal.keycode;
        // The key is held for three frames so the press registers.
        Input.SetKey(journalKey, true);
        GameScene.Frames(3);
        Input.SetKey(journalKey, false);
        Assert.True(Journal.journalOpen);
        Assert.Equal(0, journal.selectedTab);
        Assert.True(journal.tabs[0].mainObj.activeSelf);

        journal.SelectTab(journal.tabs[1].tabObj); // the tab's button
        Assert.True(Journal.achievementsOpen);
        Assert.False(journal.tabs[0].mainObj.activeSelf);
        // With the achievements tab open, reaching the target marks the achievement finished at
        // once, with no frames run.
        Journal.UpAchievementStat(AchievementStat.itemsSold, 3);
        Assert.True(journal.allAchievementButtons[0].achievementFinished);

        manager.Settings_CloseJournal(); // the journal's close button
        Assert.False(Journal.journalOpen);
    }

    [Fact]
    public void TheHelpersTabShowsTheSelectedHelpersCarryAndSpeed()
    {
        StartFarm(new Achievement[0]);
        Journal journal = Journal.instance;
        journal.SelectTab(journal.tabs.Find(t => t.tabName == Journal.tabNames.Info).tabObj);

        // Invoking the tab button's onClick stands in for clicking it.
        journal.guySelectorObs[0].tab.GetComponent<Button>().onClick.Invoke(); // the first helper's tab: the starter's
        LittleGuyRequirements starter = journal.guySelectorObs[0].requirementRef;
        Assert.EndsWith(" " + starter.carryAmount, journal.guySideDetails[1].text);
        // The speed line shows walkSpeed times 10.
        Assert.EndsWith(" " + starter.walkSpeed * 10f, journal.guySideDetails[2].text);
    }

    [Fact]
    public void StatPanelShortensLargeCounts()
    {
        StartFarm(new Achievement[0]);
        TMP_Text text = Journal.instance.allStatPanels.Find(p => p.statToUse == AchievementStat.itemsSold).textRef;

        // The count is set outright and shortened: 999 stays as is, 4500 becomes "4.5k", 1234567
        // "1.23M" and 2000000000 "2B"; fifteen frames let the panel refresh.
        foreach (var (count, shown) in new[] { (999, "999"), (4500, "4.5k"), (1234567, "1.23M"), (2000000000, "2B") })
        {
            Journal.UpAchievementStat(AchievementStat.itemsSold, count, set: true);
            GameScene.Frames(15);
            Assert.Equal(shown, text.text);
        }
    }
}
