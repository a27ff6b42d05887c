using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void StartRunsFramesAndQuitSavesTheMenuFile()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        GameScene.FreshProcess();

        Program.Run(30);

        Assert.True(PlayerLoopRunner.QuitRequested);
        Assert.True(File.Exists(Path.Combine(folder, "main_gamesavefileEn.dat")));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void FarmLoadsFromSaveAndStarts()
    {
        Manager manager = GameScene.StartFarm(save => save.saveGoldAmount = 75);
        Assert.True(manager.Started);
        Assert.Equal(75, manager.GoldCurrency);
    }
}
