/*
 * Checks the tutorial flow: the start tutorial is shown at load and finished by StopTutorial,
 * skipped when the save marks it finished, cancelled by Escape when forced, and kept when Escape
 * only leaves build mode. It also checks the one-time build-move hint and the two-part seed popup.
 * StartFarmWithFirstTutorial sets the start tutorial's text and forced flag and the save's
 * completion list in the StartFarm callback. xUnit makes a new instance per test and calls Dispose
 * after each one, so the static flags are cleared between tests.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TutorialTests : System.IDisposable
{
    // The hint and seed popup flags are static and outlive the scene.
    public void Dispose() => Manager.tutorial_buildMoveDone = Manager.seedTutorialPart1 = Manager.seedTutorialPart2 = false;

    // The scene's first tutorial, the start tutorial, with its text.
    static Manager StartFarmWithFirstTutorial(bool savedFinished = false, bool forced = false)
    {
        // The save's completion list has one entry, and the tests read it back as
        // SaveManager.instance.tutorials[0]. Setting it to true marks the start tutorial finished.
        return GameScene.StartFarm(save =>
        {
            TutorialDetails first = TutorialHandler.instance.startTutorial;
            first.textToDisplay = "Plant a seed";
            first.forcedOnScreen = forced;
            save.saveTutorialsCompleteList = new List<bool> { savedFinished };
        });
    }

    [Fact]
    public void FirstTutorialShowsAtStartAndStopFinishesIt()
    {
        StartFarmWithFirstTutorial();
        TutorialHandler th = TutorialHandler.instance;
        SaveManager.Tutorials tut = SaveManager.instance.tutorials[0];

        Assert.Same(th.startTutorial, th.activeTut);
        Assert.True(th.textDisplay.enabled);
        Assert.Equal("Plant a seed", th.textDisplay.text);
        Assert.True(tut.currentlyActive);

        th.StopTutorial();
        // One frame passes before the checks so that work done on the next update is included.
        GameScene.Frames(1);

        Assert.Null(th.activeTut);
        Assert.False(th.textDisplay.enabled);
        Assert.True(tut.finished);
        Assert.False(tut.currentlyActive);
    }

    [Fact]
    public void TutorialFinishedInTheSaveIsNotShownAgain()
    {
        StartFarmWithFirstTutorial(savedFinished: true);

        Assert.True(SaveManager.instance.tutorials[0].finished);
        Assert.Null(TutorialHandler.instance.activeTut);
    }

    [Fact]
    public void EscapeCancelsAForcedTutorialWithoutFinishingIt()
    {
        StartFarmWithFirstTutorial(forced: true);
        TutorialHandler th = TutorialHandler.instance;
        Assert.True(th.scr_TransparentBackground.activeSelf);
        Assert.Equal("Plant a seed", th.scr_Text.text);

        // Escape is held for exactly one frame and then released, so it is seen once.
        Input.SetKey(KeyCode.Escape, true);
        GameScene.Frames(1);
        Input.SetKey(KeyCode.Escape, false);

        Assert.False(th.scr_TransparentBackground.activeSelf);
        Assert.Null(th.activeTut);
        Assert.False(SaveManager.instance.tutorials[0].currentlyActive);
        // Cancelling clears currentlyActive but leaves finished false. StopTutorial, in contrast,
        // sets finished.
        Assert.False(SaveManager.instance.tutorials[0].finished);
    }

    [Fact]
    public void EscapeInBuildModeLeavesItAndKeepsTheTutorial()
    {
        StartFarmWithFirstTutorial();
        // Build mode is entered with the key bound in SaveManager, not a fixed key.
        GameScene.Press(SaveManager.instance.key_buildingMode.keycode);
        Assert.True(Manager.instance.buildMode);

        GameScene.Press(KeyCode.Escape);
        Assert.False(Manager.instance.buildMode);
        // Escape is taken by build mode, and the start tutorial stays active.
        Assert.Same(TutorialHandler.instance.startTutorial, TutorialHandler.instance.activeTut);
    }

    [Fact]
    public void HintPopupHiddenOnceNeverShowsAgain()
    {
        Manager manager = GameScene.StartFarm();
        manager.Enable_Tutorial_BuildMove(true);
        Assert.True(manager.tut_BuildMoveOb.activeSelf);

        manager.Enable_Tutorial_BuildMove(false);
        manager.Enable_Tutorial_BuildMove(true);

        // Hiding the hint sets the static done flag, and after that a request to show it does
        // nothing.
        Assert.False(manager.tut_BuildMoveOb.activeSelf);
        Assert.True(Manager.tutorial_buildMoveDone);
    }

    [Fact]
    public void SeedPopupShowsPartTwoOnceTheSeedRunsOut()
    {
        Manager manager = GameScene.StartFarm();
        manager.SeedPopupTutorial();
        Assert.True(manager.SeedTutorial_Popup.activeSelf);
        Assert.Equal("tutorial.seed.part1", manager.SeedTutorial_MainText.storeBaseKey);

        // An empty seed stack makes the popup come back with part two within 25 frames after part
        // one is closed.
        manager.plantToPlant = new Manager.InventoryItem { amountInStack = 0 };
        manager.CloseSeedPopup();
        Assert.True(Manager.seedTutorialPart1);
        Assert.False(manager.SeedTutorial_Popup.activeSelf);

        GameScene.Frames(25);
        Assert.True(manager.SeedTutorial_Popup.activeSelf);
        Assert.Equal("tutorial.seed.part2", manager.SeedTutorial_MainText.storeBaseKey);

        manager.CloseSeedPopup();
        Assert.True(Manager.seedTutorialPart2);
        Assert.False(manager.SeedTutorial_Popup.activeSelf);
    }
}
