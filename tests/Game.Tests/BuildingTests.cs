using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BuildingTests
{
    static Manager.FarmTileData Tile(Manager manager, int x, int y) => manager.GetFarmTileAt(x, y);

    /// <summary>A farm with the given gold whose shop sells the building, picked up from its shop slot.</summary>
    static Manager FarmWithShopBuilding(string name, int cost, int gold, out BuildingData building, bool floor = false)
    {
        BuildingData data = null;
        Manager manager = GameScene.StartFarm(save =>
        {
            FarmSetup.Farm(save);
            save.saveGoldAmount = gold;
            data = floor ? FarmSetup.NewFloor(name, cost) : FarmSetup.NewBuilding(name, cost); // its prefab a scene object
            Manager.instance.availableBuildingsForShop.Add(data); // the shop the load builds sells it
        });
        building = data;
        manager.shopItems.Find(s => s.buildRef == data).slotRef.GetComponent<Button>().onClick.Invoke();
        return manager;
    }

    [Fact]
    public void ShopBuildingIsPlacedOnTheClickedTileForItsCost()
    {
        Manager manager = FarmWithShopBuilding("Bench", 40, 100, out BuildingData bench);

        GameScene.Click(2, 3);

        Manager.FarmTileData tile = Tile(manager, 2, 3);
        Assert.True(tile.isOccupied);
        Assert.Equal(bench, tile.buildRef.GetComponent<BuildingRef>().dataRef);
        Assert.Equal(new Vector3(2.5f, 3.5f, 0f), tile.buildRef.position);
        Assert.Equal(60, manager.GoldCurrency);
    }

    [Fact]
    public void PlacementIsRefusedOnATakenOrLockedTileAndWhenGoldIsShort()
    {
        Manager manager = FarmWithShopBuilding("Bench", 40, 100, out BuildingData bench);
        GameScene.Click(2, 3);
        Transform first = Tile(manager, 2, 3).buildRef;

        Tile(manager, 4, 4).locked = true;
        GameScene.Click(4, 4);
        Assert.False(Tile(manager, 4, 4).isOccupied);

        GameScene.Click(2, 3);           // back from another tile, so this one is checked again
        Assert.Equal(first, Tile(manager, 2, 3).buildRef);
        Assert.Equal(60, manager.GoldCurrency);

        GameScene.Click(1, 1);           // 20 left: short of another
        GameScene.Click(0, 5);
        Assert.True(Tile(manager, 1, 1).isOccupied);
        Assert.False(Tile(manager, 0, 5).isOccupied);
        Assert.Equal(20, manager.GoldCurrency);
    }

    [Fact]
    public void HeldMouseLaysAFloorOnEachTilePassedOverForItsCostEach()
    {
        Manager manager = FarmWithShopBuilding("Stone Path", 5, 100, out BuildingData path, floor: true);

        GameScene.Point(1, 1);
        Input.SetKey(KeyCode.Mouse0, true);
        GameScene.Frames(1);
        GameScene.Point(2, 1);
        GameScene.Point(3, 1);
        Input.SetKey(KeyCode.Mouse0, false);
        GameScene.Frames(1);
        GameScene.Click(2, 1);           // the same floor again: refused, not charged

        for (int x = 1; x <= 3; x++)
        {
            Assert.Equal(path.buildingTile, manager.flooringTilemap.GetTile(new Vector3Int(x, 1, 0)));
            Assert.Equal(path, Tile(manager, x, 1).floorData.data);
        }
        Assert.Null(manager.flooringTilemap.GetTile(new Vector3Int(4, 1, 0)));
        Assert.Equal(85, manager.GoldCurrency);
    }

    [Fact]
    public void RightClickPutsTheHeldBuildingDown()
    {
        Manager manager = FarmWithShopBuilding("Bench", 40, 100, out BuildingData bench);

        GameScene.Click(2, 3, button: 1);
        GameScene.Click(3, 3);

        Assert.Null(manager.buildingToPlace);
        Assert.False(Tile(manager, 3, 3).isOccupied);
        Assert.Equal(100, manager.GoldCurrency);
    }

    [Fact]
    public void BuildModeDragMovesABuildingToAnotherTile()
    {
        Manager manager = FarmWithShopBuilding("Bench", 40, 100, out BuildingData bench);
        GameScene.Click(2, 2);
        Transform placed = Tile(manager, 2, 2).buildRef;

        manager.BuildModeButton();
        GameScene.Point(2, 2);
        Input.SetKey(KeyCode.Mouse0, true);
        GameScene.Frames(2);
        GameScene.Point(4, 2);           // dragged more than half a tile: the move starts
        Input.SetKey(KeyCode.Mouse0, false);
        GameScene.Frames(1);
        GameScene.Click(4, 4);           // the next click puts it down

        Assert.False(Tile(manager, 2, 2).isOccupied);
        Assert.True(Tile(manager, 4, 4).isOccupied);
        Assert.Equal(placed, Tile(manager, 4, 4).buildRef);
        Assert.Equal(new Vector3(4.5f, 4.5f, 0f), placed.position);
        Assert.False(manager.buildMove_IsMoving);
    }

    [Fact]
    public void DestructionModeClickQueuesTheBuildingAndConfirmRefundsIt()
    {
        Manager manager = FarmWithShopBuilding("Bench", 40, 100, out BuildingData bench);
        GameScene.Click(2, 2);
        GameObject placed = Tile(manager, 2, 2).buildRef.gameObject;

        manager.DestructionModeButton();
        GameScene.Click(2, 2);
        manager.DestroyAllBuildingsInDestructionList();
        GameScene.Frames(1);

        Assert.False(Tile(manager, 2, 2).isOccupied);
        Assert.True(placed == null);
        Assert.DoesNotContain(placed, manager.allBuildings);
        Assert.Equal(100, manager.GoldCurrency);
    }

    [Fact]
    public void TheLastStorageIsNotDestroyed()
    {
        Manager manager = FarmWithShopBuilding("Storage", 0, 100, out BuildingData storage);
        manager.storage = storage;
        foreach (GameObject market in manager.markets) Object.Destroy(market); // the farm's storage is the one placed here
        manager.markets.Clear();
        GameScene.Click(2, 2);
        Assert.Single(manager.markets);

        manager.DestructionModeButton();
        GameScene.Click(2, 2);
        manager.DestroyAllBuildingsInDestructionList();
        GameScene.Frames(1);

        Assert.True(Tile(manager, 2, 2).isOccupied);
        Assert.Single(manager.markets);
    }

    [Fact]
    public void SortingLayerDimsTheOtherLayersUntilSortingIsOff()
    {
        Manager manager = FarmWithShopBuilding("Bench", 40, 100, out BuildingData bench);
        GameScene.Click(2, 2);
        SpriteRenderer benchSprite = Tile(manager, 2, 2).buildRef.GetComponent<SpriteRenderer>();
        GameScene.Press(SaveManager.instance.key_quickSort1.keycode);
        Assert.Equal(0.1f, benchSprite.color.a);
        Assert.Equal(1f, manager.flooringTilemap.color.a);
        Assert.Equal(0.1f, manager.buildingTilemap.color.a);

        GameScene.Press(SaveManager.instance.key_sortVisibilityToggle.keycode);
        Assert.Equal(1f, benchSprite.color.a);
        Assert.Equal(1f, manager.buildingTilemap.color.a);
    }
}

/// <summary>
/// The scene content and game data that no scene file gives here, as the tests of buildings, the shop and the
/// inventory set it up: a painted farm in the save, data assets, the notices' four slots, the item pool; and the
/// player's mouse and keys.
/// </summary>
static class FarmSetup
{
    public static Item NewItem(string id, int cost = 0, int value = 1)
    {
        Item item = GameScene.NewItem(id, cost);
        item.value = value;
        item.purchasable = cost > 0;
        return item;
    }

    /// <summary>A building placed as an object; its prefab (a BuildingRef, a sprite and a collider on the buildings
    /// layer) sits on an inactive shelf, as a prefab asset does.</summary>
    public static BuildingData NewBuilding(string name, int cost)
    {
        var data = new BuildingData { name = name, buildingName = name, cost = cost, isObject = true };
        var prefab = GameScene.Prefab(name);
        prefab.tag = "Building"; prefab.layer = LayerMask.NameToLayer("Buildings");
        prefab.AddComponent<SpriteRenderer>();
        prefab.AddComponent<BoxCollider2D>();
        prefab.AddComponent<BuildingRef>().dataRef = data;
        data.prefabBuildingObject = prefab;
        return data;
    }

    /// <summary>A floor: a tile building laid on the flooring layer.</summary>
    public static BuildingData NewFloor(string name, int cost) =>
        new BuildingData { name = name, buildingName = name, cost = cost, isTile = true, tile_Flooring = true, buildingTile = new UnityEngine.Tilemaps.Tile { name = name } };

    /// <summary>A save whose farm is a size x size square of owned grass at (0, 0).</summary>
    public static void Farm(SaveManager.SaveObject save, int size = 6)
    {
        GameScene.PaintFarm(save, size, 2);
    }

}
