/*
 * Land purchase tests use a 4 x 4 farm. CropFarm.Start takes the starting gold and a predicate
 * that says which tiles are owned, and locked tiles grow forest. Buying means pressing the axe key
 * and clicking a tile; the tests check the tile's locked state, the gold, the count of bought
 * tiles and the tiles next to it.
 */
using UnityEngine;
using Xunit;

public class LandTests
{
    /// <summary>Columns 0 and 1 of the 4 x 4 farm are owned; columns 2 and 3 are forest.</summary>
    static bool WestHalf(int x, int y) => x < 2;

    [Fact]
    public void AxeBuysTheForestTileNextToOwnedLand()
    {
        // 10 gold and a first price of 5 leave 5 after one purchase; (2,1) borders owned column 1,
        // while (3,1) becomes purchasable only once (2,1) is bought.
        Manager manager = CropFarm.Start(10, owned: WestHalf);
        Manager.FarmTileData bought = manager.GetFarmTileAt(2, 1), beyond = manager.GetFarmTileAt(3, 1);
        Assert.True(bought.purchasable);
        Assert.False(beyond.purchasable);

        GameScene.Press(CropFarm.AxeKey);
        Assert.True(manager.axeTool);
        GameScene.Click(2, 1);

        Assert.False(bought.locked);
        Assert.Same(manager.farm_Empty, manager.farmTilemap.GetTile(new Vector3Int(2, 1, 0)));
        Assert.Equal(5, manager.GoldCurrency);
        Assert.Equal(1, manager.purchasedTileAmount);
        Assert.True(beyond.purchasable);
        Assert.Equal(new Vector2(0, 2), manager.farmAreaXBounds);
        Assert.Equal(new Vector2(0, 4), manager.farmAreaYBounds);
    }

    [Fact]
    public void TheLoadGrowsTheForestOnLockedTilesAndBuyingATreeTileFellsIt()
    {
        Manager manager = CropFarm.Start(10, owned: WestHalf);
        Assert.False(manager.mainMenu.gameObject.activeSelf); // the slide closed the menu for the load
        Manager.FarmTileData bought = manager.GetFarmTileAt(2, 1);
        // The locked tile holds one of the forest plants, while the owned tile has no crop.
        Assert.Contains(bought.cropData, manager.forestPlants);
        Assert.Null(manager.GetFarmTileAt(1, 1).cropData);
        GameObject tree = bought.gameObRef;
        int trees = manager.plantsInForest.Count;

        GameScene.Press(CropFarm.AxeKey);
        GameScene.Click(2, 1);

        Assert.False(bought.locked);
        // Buying the tile destroys its tree, so the object compares equal to null and the forest
        // list shrinks by one.
        Assert.True(tree == null);
        Assert.Equal(trees - 1, manager.plantsInForest.Count);
    }

    [Fact]
    public void LandPriceRisesByOneForEveryFifteenTilesBoughtUpToAHundred()
    {
        Manager manager = GameScene.Start();
        // The price is 5 plus one per fifteen tiles bought, capped at 100: 14 gives 5, 15 gives 6,
        // 1439 gives 5 + 95 = 100, and 5000 stays at 100.
        foreach (var (bought, price) in new[] { (0, 5), (14, 5), (15, 6), (1439, 100), (5000, 100) })
        {
            manager.purchasedTileAmount = bought;
            Assert.Equal(price, manager.GetLandPurchasePrice());
        }
    }

    [Fact]
    public void AxeRefusesLandWhenGoldIsShort()
    {
        // With 4 gold against a price of 5 the purchase is refused, nothing changes and a popup is
        // raised.
        Manager manager = CropFarm.Start(4, owned: WestHalf);
        GameScene.Press(CropFarm.AxeKey);
        GameScene.Click(2, 1);

        Assert.True(manager.GetFarmTileAt(2, 1).locked);
        Assert.Equal(4, manager.GoldCurrency);
        Assert.Equal(0, manager.purchasedTileAmount);
        Assert.NotNull(PopupController.instance.spawnedPopups[0]);
    }

    [Fact]
    public void AxeRefusesLandAwayFromOwnedLandAndRightClickPutsItAway()
    {
        Manager manager = CropFarm.Start(10, owned: WestHalf);
        GameScene.Press(CropFarm.AxeKey);
        // Column 3 doesn't border owned land, so the click is refused.
        GameScene.Click(3, 1);
        Assert.True(manager.GetFarmTileAt(3, 1).locked);

        // A right-click puts the axe away, so the next click doesn't buy even the purchasable tile
        // and the gold stays at 10.
        GameScene.Click(3, 1, button: 1);
        Assert.False(manager.axeTool);
        GameScene.Click(2, 1);
        Assert.True(manager.GetFarmTileAt(2, 1).locked);
        Assert.Equal(10, manager.GoldCurrency);
    }
}
