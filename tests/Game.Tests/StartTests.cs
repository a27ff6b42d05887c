/*
 * Runs the game headlessly through GameScene and Program and checks three ways of starting: two
 * full runs on one save folder, loading a prepared farm, and starting a new farm from an empty
 * slot. Each test captures console output with Log and fails if any line is marked "[Exception]"
 * or "[Error]". The assembly attribute below runs the tests one at a time, because they share
 * process-wide state such as Console.Out, the environment variable and SaveManager.instance.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    /// <summary>The log (Debug's console lines) of what runs, with the console back afterwards.</summary>
    static string Log(Action run)
    {
        // Console.Out is saved before redirecting so the finally block can restore it even when
        // run throws. Without that, later output would go to a writer nobody reads.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { run(); }
        finally { Console.SetOut(console); }
        // The text is read only after the console is back, so an exception from run propagates and
        // no log is returned.
        return log.ToString();
    }

    [Fact]
    public void TwoStartsOnOneFolderLogNoErrorAndTheSecondShowsTheFirstsSaveOnItsSlotCard()
    {
        // A random name under the temp path gives the test a folder that starts empty.
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // Both runs read the same folder through this variable, so the second run finds what the
        // first one saved.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        string log = "";
        // The logs of both runs are joined and checked once after the loop, and each run must end
        // by requesting quit.
        for (int run = 0; run < 2; run++)
        {
            GameScene.FreshProcess();
            log += Log(() => Program.Run(300));
            Assert.True(PlayerLoopRunner.QuitRequested);
        }

        Assert.DoesNotContain("[Exception]", log);
        Assert.DoesNotContain("[Error]", log);
        Assert.True(File.Exists(Path.Combine(folder, "main_gamesavefileEn.dat")));
        // The first slot card must show the filled-slot holder and hide the empty-slot text, so
        // the first run's save is seen on the second run's menu.
        Transform card = SaveManager.instance.saveSlotsRef[0].transform;
        Assert.True(card.Find("MainSection/InnerBack/HolderOfFilledSlot").gameObject.activeSelf);
        Assert.False(card.Find("MainSection/InnerBack/EmptySlotText").gameObject.activeSelf);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void AFarmLoadsWithItsGoldASlotForEachWorkerAndTheForestAroundTheMap()
    {
        // manager is assigned inside the lambda so it can be checked after Log returns.
        Manager manager = null;
        string log = Log(() =>
        {
            manager = GameScene.StartFarm(save =>
            {
                save.saveGoldAmount = 75;
                // Two starters are saved in the order Pip, Fern, and the slot names are expected
                // in that same order.
                save.saveLittleGuysList.Add(new SaveManager.SaveLittleGuyInfo { type = GuyType.Starter, guyName = "Pip" });
                save.saveLittleGuysList.Add(new SaveManager.SaveLittleGuyInfo { type = GuyType.Starter, guyName = "Fern" });
            });
            GameScene.Click(1, 1); // nothing held: the release drops nothing
            GameScene.Frames(300);
        });

        Assert.True(manager.Started);
        Assert.Equal(75, manager.GoldCurrency);
        Assert.DoesNotContain("[Exception]", log);
        Assert.DoesNotContain("[Error]", log);
        Assert.Equal(2, manager.littleGuys.Count);
        Assert.Equal(new[] { "Pip", "Fern" }, manager.littleGuySlots.ConvertAll(s => s.guyRef.playerSetName));
        BoundsInt map = manager.farmTilemap.cellBounds;
        TREEPOS[] trees = UnityEngine.Object.FindObjectsByType<TREEPOS>(FindObjectsSortMode.None);
        Assert.NotEmpty(trees);
        // Each tree's position is floored to a cell that must lie outside the tilemap's cell
        // bounds; for example, a tree at (-0.5, 3.2) maps to cell (-1, 3).
        Assert.All(trees, t => Assert.False(map.Contains(Vector3Int.FloorToInt(t.transform.position))));
    }

    [Fact]
    public void AnEmptySlotStartsANewFarmWithItsMarketInTheClearedMiddle()
    {
        Manager manager = null;
        string log = Log(() =>
        {
            manager = GameScene.StartMenu();
            // RunUntil drives the load of slot 1 to its end before more frames run.
            GameScene.RunUntil(SaveManager.instance.Load(1));
            GameScene.Frames(60);
        });

        Assert.True(manager.Started);
        Assert.Equal("Untitled Terrace", manager.currentSetFarmName);
        // A farm started from an empty slot gets the default name and 10 gold.
        Assert.Equal(10, manager.GoldCurrency);
        Assert.Equal(new Vector3(0, 1, 0), Assert.Single(manager.markets).transform.position);
        // The centre cell is open and empty, while the corner cell (-8, -8) is locked and holds
        // one of the forest plants.
        Assert.False(manager.GetFarmTileAt(0, 0).locked);
        Assert.True(manager.GetFarmTileAt(-8, -8).locked);
        Assert.Contains(manager.GetFarmTileAt(-8, -8).cropData, manager.forestPlants);
        Assert.Null(manager.GetFarmTileAt(0, 0).cropData);
        Assert.Single(manager.littleGuySlots);
        Item egg = GameScene.NewItem("Egg"); // its starter walks, and carries a drop to the market
        manager.SpawnItemWithBounce(0, new Vector3(2, 2, 0), 0.2f, null, egg);
        // This waits until FarmHands reports the egg as owned.
        GameScene.RunUntil(() => FarmHands.Owned(manager, egg) > 0);
        Assert.DoesNotContain("[Exception]", log);
        Assert.DoesNotContain("[Error]", log);
    }
}
