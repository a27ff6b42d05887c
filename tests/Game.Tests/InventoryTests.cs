/*
 * Inventory and HUD tests each start a fresh farm. Items enter through Manager.AddItems as
 * ItemHeld lists, and keys, the mouse wheel and frames then drive the UI. The asserts read the
 * manager's stacks and lists, the popup controller's list and the HUD's canvas groups.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class InventoryTests
{
    /// <summary>
    /// Each item gets its own ItemHeld, so a repeated item arrives as separate entries that the
    /// manager merges into one stack.
    /// </summary>
    static List<LittleGuy.ItemHeld> Held(params Item[] items) => new List<Item>(items).ConvertAll(i => new LittleGuy.ItemHeld { item = i });

    static Manager Farm() => GameScene.StartFarm();

    [Fact]
    public void InventoryKeyOpensTheInventoryShowingTheItemsGathered()
    {
        Manager manager = Farm();
        Item apple = FarmSetup.NewItem("apple");
        // Two apples make a single stack of 2, shown as "2" on its slot.
        manager.AddItems(Held(apple, apple));

        GameScene.Press(SaveManager.instance.key_inventory.keycode);

        Assert.True(manager.openInventory);
        Assert.Equal(1f, manager.inventoryMain.GetComponent<CanvasGroup>().alpha);
        Manager.InventoryItem stack = Assert.Single(manager.inventory);
        Assert.Equal(2, stack.amountInStack);
        Assert.Equal("2", stack.hold.amountShadowText.text);
        Assert.True(stack.slotRef.activeSelf);
    }

    [Fact]
    public void StacksGrowAndRemovingReportsWhenAStackRunsOut()
    {
        Manager manager = Farm();
        Item apple = FarmSetup.NewItem("apple");
        Item pear = FarmSetup.NewItem("pear");
        manager.AddItems(Held(apple, pear, apple));
        // The extra arguments add five more apples to the existing stack, so apple goes from 2 to
        // 7 while pear stays a separate stack.
        manager.AddItems(Held(apple), true, 5);
        Assert.Equal(2, manager.inventory.Count);
        Assert.Equal(7, manager.inventory.Find(i => i.itemRef == apple).amountInStack);

        // Removing 3 leaves 4 and returns true; removing the other 4 empties the stack and returns
        // false, but the stack stays in the list at 0.
        Assert.True(manager.RemoveItemFromInventory(apple, 3));
        Assert.False(manager.RemoveItemFromInventory(apple, 4));
        Assert.Equal(0, manager.inventory.Find(i => i.itemRef == apple).amountInStack);
        // An item never added returns false and leaves the other stacks as they were.
        Assert.False(manager.RemoveItemFromInventory(FarmSetup.NewItem("plum"), 1, true));
        Assert.Equal(1, manager.inventory.Find(i => i.itemRef == pear).amountInStack);
    }

    [Fact]
    public void DroppedItemBouncesDownThenWaitsToBeCarried()
    {
        Manager manager = Farm();
        Item apple = FarmSetup.NewItem("apple");

        // The item drops from a height of 3 and stays untagged and out of itemsToCarry until its
        // bounce ends.
        manager.SpawnItemWithBounce(0f, new Vector3(2f, 3f, 0f), 0.5f, null, apple);
        ItemRef dropped = System.Array.Find(Object.FindObjectsByType<ItemRef>(FindObjectsSortMode.None), r => r.itemRef == apple && r.gameObject.activeInHierarchy);
        Assert.Equal("Untagged", dropped.gameObject.tag);
        Assert.DoesNotContain(manager.itemsToCarry, c => c.obToCarry == dropped.gameObject);

        // Once landed it gets the carry tag within 300 frames, joins itemsToCarry and rests below
        // its start height.
        GameScene.RunUntil(() => dropped.gameObject.CompareTag(Manager.tag_Carry), 300);
        Assert.Contains(manager.itemsToCarry, c => c.obToCarry == dropped.gameObject);
        Assert.True(dropped.transform.position.y < 3f);
    }

    [Fact]
    public void NoticesCountRepeatsAndKeepTheFourNewest()
    {
        Farm();
        PopupController notices = PopupController.instance;
        Item apple = FarmSetup.NewItem("apple");

        // A second notice for the same item raises the existing popup's quantity to 2 rather than
        // adding another popup.
        notices.RecieveItem(apple, 1);
        notices.RecieveItem(apple, 1);
        PopupController.Popup applePopup = notices.spawnedPopups[0];
        Assert.Equal(2, applePopup.quantity);
        Assert.Single(notices.spawnedPopups, p => p != null);

        // Four more items fill the list past its limit, which is four; the newest ends up at index
        // 0, and the apple's popup is dropped and compares equal to null.
        foreach (string id in new[] { "b", "c", "d", "e" })
            notices.RecieveItem(FarmSetup.NewItem(id), 1);
        GameScene.Frames(1);

        Assert.Equal(4, notices.spawnedPopups.Count);
        Assert.Equal("e", notices.spawnedPopups[0].itemRef.Id);
        Assert.DoesNotContain(notices.spawnedPopups, p => p != null && p.itemRef == apple);
        Assert.True(applePopup == null);
    }

    [Fact]
    public void AdjustKeyAndWheelSetTheSellAmountInTheInventoryAndTheBuyAmountInTheShop()
    {
        Manager manager = Farm();
        KeyCode adjustKey = SaveManager.instance.key_adjustMode.keycode;
        int sell = manager.amountOfItemsToSell, buy = manager.amountOfItemsToBuy;

        // The wheel and adjust key stay held over one frame in the inventory and one in the shop,
        // so each amount rises by the scroll of 3.
        manager.OpenInventory();
        Input.SetKey(adjustKey, true);
        Input.mouseScrollDelta = new Vector2(0f, 3f);
        GameScene.Frames(1);
        manager.OpenShopMenu();
        GameScene.Frames(1);
        Input.mouseScrollDelta = Vector2.zero;
        Input.SetKey(adjustKey, false);

        Assert.Equal(sell + 3, manager.amountOfItemsToSell);
        Assert.Equal(buy + 3, manager.amountOfItemsToBuy);
    }

    [Fact]
    public void HideHudKeyFadesTheHudOutAndBackIn()
    {
        Manager manager = Farm();
        KeyCode hideKey = SaveManager.instance.key_hideHud.keycode;

        // 120 frames give the fade time to finish; hidden means alpha 0 and no raycast blocking,
        // and pressing again restores both.
        GameScene.Press(hideKey);
        GameScene.Frames(120);
        Assert.Equal(0f, manager.fadeOutGroup.alpha);
        Assert.False(manager.fadeOutGroup.blocksRaycasts);

        GameScene.Press(hideKey);
        GameScene.Frames(120);
        Assert.Equal(1f, manager.fadeOutGroup.alpha);
        Assert.True(manager.fadeOutGroup.blocksRaycasts);
    }
}
