using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

// Job 29: the cursor (its kind by what is hovered or held, the press shrink, the window-border hardware cursor),
// the tile details tooltip and the hover tooltip popup of UI elements.
public class CursorTests
{
    static Manager Farm() => GameScene.StartFarm(save => GameScene.PaintFarm(save, 4));

    // The menu with the scene's side bar where it sits at the start: hidden (so its slide-out, which closes
    // popups while it runs, ends at once).
    static Manager Menu()
    {
        Manager manager = GameScene.Start();
        Vector2 bar = manager.tabHolderObject.offsetMax;
        manager.tabHolderObject.offsetMax = new Vector2(bar.x, -manager.resizeUIMainHolder.rect.size.y);
        GameScene.Frames(2);
        return manager;
    }

    [Fact]
    public void HoveringAPlantedTileShowsItsGrowthTimeLeft()
    {
        Manager manager = Farm();
        CursorHandler cursor = CursorHandler.instance;
        List<TMP_Text> texts = cursor.details; // the scene's seven: title, stage, growth, regrowths, production, fertilizer, tree tap
        Manager.FarmTileData tile = manager.GetFarmTileAt(1, 1);
        tile.cropData = new PlantData { name = "Seed_Carrot", growthTimeInSeconds = 10f };
        tile.isPlanted = true;
        tile.growthAmount = 2.3f;

        GameScene.PointAt(new Vector2(1.5f, 1.5f));
        GameScene.Frames(3);

        Assert.True(cursor.showDetails);
        Assert.True(cursor.textParent.gameObject.activeSelf);
        Assert.Equal(Manager.TimeFromSeconds(8f), texts[2].text); // 10 - 2.3, rounded up
        Assert.True(texts[2].gameObject.activeSelf);

        GameScene.PointAt(new Vector2(2.5f, 1.5f)); // an empty dirt tile shows nothing
        GameScene.Frames(3);
        Assert.False(cursor.showDetails);
        Assert.False(cursor.textParent.gameObject.activeSelf);
        GameScene.PointAt(Vector2.zero);
    }

    [Fact]
    public void CursorKindFollowsWhatIsHoveredOrHeldInOrder()
    {
        Manager manager = GameScene.Start();
        CursorHandler cursor = CursorHandler.instance;
        GameScene.Frames(1);
        Assert.Same(cursor.baseCursor, cursor.cursorSpr.sprite);

        manager.axeTool = true;
        GameScene.Frames(1);
        Assert.Same(cursor.expansionAxeCursor_Anim[0], cursor.cursorSpr.sprite);

        cursor.hoveringUI = true; // UI beats the tool
        GameScene.Frames(1);
        Assert.Same(cursor.hoveringCursor, cursor.cursorSpr.sprite);

        cursor.holdingInteractible = true; // holding beats everything
        GameScene.Frames(1);
        Assert.Same(cursor.holdingCursor, cursor.cursorSpr.sprite);

        cursor.holdingInteractible = cursor.hoveringUI = manager.axeTool = false;
        manager.mouseOverWindowBorder_Resize = true;
        manager.resizeSideGrabbed = SideGrabbed.Top;
        GameScene.Frames(1);
        Assert.Same(cursor.resizingVerticalCursor, cursor.cursorSpr.sprite);
        Assert.False(cursor.cursorUISpr.enabled); // the system cursor shows over the window border

        manager.mouseOverWindowBorder_Resize = false;
        GameScene.Frames(1);
        Assert.Same(cursor.baseCursor, cursor.cursorSpr.sprite);
        Assert.True(cursor.cursorUISpr.enabled);
    }

    [Fact]
    public void CursorShrinksWhilePressed()
    {
        GameScene.Start();
        CursorHandler cursor = CursorHandler.instance;
        Transform ui = cursor.cursorUISpr.transform;
        Input.SetKey(KeyCode.Mouse0, true);
        GameScene.Frames(10);
        Assert.Equal(0.8f * 0.65f, ui.localScale.x, 4);
        Input.SetKey(KeyCode.Mouse0, false);
        GameScene.Frames(10);
        Assert.Equal(0.65f, ui.localScale.x, 4);
    }

    [Fact]
    public void HoveringAButtonShowsItsTooltipAndGrowsIt()
    {
        Manager manager = Menu();
        var hover = GameScene.SceneObject<ButtonHover>();
        hover.hoverText = "Plant seeds here";
        hover.transform.position = new Vector3(960, 540, 0);

        hover.OnPointerEnter(null);
        GameScene.Frames(5);
        Assert.True(manager.dp_positionBox.gameObject.activeSelf);
        Assert.Equal("Plant seeds here", manager.dp_TextBox.text);
        Assert.Equal(new Vector3(960, 540, 0), manager.dp_positionBox.position);
        TMP_Text text = manager.dp_TextBox; // the box is sized to the text, with 20 padding and a quarter more height
        Assert.Equal(new Vector2(Mathf.Max(50, 20 + text.preferredWidth), Mathf.Max(60, 20 + text.preferredHeight * 1.25f)), manager.dp_expansionBox.sizeDelta);
        Assert.Equal(1.15f, hover.transform.localScale.x, 4);
        Assert.True(CursorHandler.instance.hoveringUI);

        hover.OnPointerExit(null);
        GameScene.Frames(20);
        Assert.False(manager.dp_positionBox.gameObject.activeSelf);
        Assert.Equal(1f, hover.transform.localScale.x, 4);
        Assert.False(CursorHandler.instance.hoveringUI);
    }

    // The popup hangs below its element, flips away from a screen edge, and a forced side wins over the edge.
    [Theory]
    [InlineData(960, 540, Manager.DPForceSide.None, 0.5f, 1f)]
    [InlineData(50, 540, Manager.DPForceSide.None, 0f, 0.5f)]
    [InlineData(1900, 540, Manager.DPForceSide.None, 1f, 0.5f)]
    [InlineData(960, 40, Manager.DPForceSide.None, 0.5f, 0f)]
    [InlineData(50, 540, Manager.DPForceSide.Right, 1f, 0.5f)]
    public void TooltipPopupKeepsAwayFromScreenEdges(float x, float y, Manager.DPForceSide force, float pivotX, float pivotY)
    {
        Manager manager = Menu();
        var hover = GameScene.SceneObject<ButtonHover>();
        hover.hoverText = "Sell";
        hover.forceDir = force;
        hover.transform.position = new Vector3(x, y, 0);

        hover.OnPointerEnter(null);
        GameScene.Frames(2);

        Assert.Equal(new Vector2(pivotX, pivotY), manager.dp_expansionBox.pivot);
    }
}
