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
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { run(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    [Fact]
    public void TwoStartsOnOneFolderLogNoErrorAndTheSecondShowsTheFirstsSaveOnItsSlotCard()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        string log = "";
        for (int run = 0; run < 2; run++)
        {
            GameScene.FreshProcess();
            log += Log(() => Program.Run(300));
            Assert.True(PlayerLoopRunner.QuitRequested);
        }

        Assert.DoesNotContain("[Exception]", log);
        Assert.DoesNotContain("[Error]", log);
        Assert.True(File.Exists(Path.Combine(folder, "main_gamesavefileEn.dat")));
        Transform card = SaveManager.instance.saveSlotsRef[0].transform;
        Assert.True(card.Find("MainSection/InnerBack/HolderOfFilledSlot").gameObject.activeSelf);
        Assert.False(card.Find("MainSection/InnerBack/EmptySlotText").gameObject.activeSelf);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void FarmLoadsFromSaveAndStarts()
    {
        Manager manager = null;
        string log = Log(() =>
        {
            manager = GameScene.StartFarm(save => save.saveGoldAmount = 75);
            GameScene.Click(1, 1); // nothing held: the release drops nothing
            GameScene.Frames(300);
        });
        Assert.True(manager.Started);
        Assert.Equal(75, manager.GoldCurrency);
        Assert.DoesNotContain("[Exception]", log);
        Assert.DoesNotContain("[Error]", log);
    }
}
