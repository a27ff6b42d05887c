/*
 * Tests buying and selling. A farm loads with an item in its saved shop and a given amount of
 * gold. Clicking the shop slot's button buys and clicking the inventory stack's button sells, and
 * the tests check gold and stack counts. ChangeAmountToBuy and ChangeAmountToSell take a change
 * rather than a target, so the tests subtract the current amount to reach the amount they want.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    /// <summary>A farm with the given gold whose saved shop sells the item (its slot built by the load).</summary>
    static Manager FarmWithShopItem(Item item, int gold) => GameScene.StartFarm(save =>
    {
        // The item is added to the loaded items so the saved shop entry's id refers to it.
        SaveManager.allLoadedItemsFromResources.Add(item);
        save.saveAvailableItemsInShop.Add(item.Id);
        save.saveGoldAmount = gold;
    });

    static Manager.SlotCheck Slot(Manager manager, Item item) => manager.shopItems.Find(s => s.itemRef == item);

    /// <summary>
    /// 0 when the inventory has no stack of the item.
    /// </summary>
    static int Stack(Manager manager, Item item) => manager.inventory.Find(i => i.itemRef == item)?.amountInStack ?? 0;

    [Fact]
    public void ShopKeyOpensTheShopAndASlotBuysTheItemForItsCost()
    {
        Item carrot = FarmSetup.NewItem("carrot", cost: 30);
        Manager manager = FarmWithShopItem(carrot, 100);
        // Pressing the shop key opens the menu before the slot is clicked.
        GameScene.Press(SaveManager.instance.key_shop.keycode);
        Assert.True(manager.openShopMenu);
        Slot(manager, carrot).slotRef.GetComponent<Button>().onClick.Invoke();
        GameScene.Frames(2);

        // 100 − 30 = 70 gold left and one carrot held.
        Assert.Equal(70, manager.GoldCurrency);
        Assert.Equal(1, Stack(manager, carrot));
    }

    [Theory]
    [InlineData(100, 2, 2, 40)]   // the full amount is affordable
    [InlineData(100, 5, 3, 10)]   // short for 5: buys the 3 the gold covers
    [InlineData(20, 1, 0, 20)]    // short for one: nothing is bought
    public void BuyingTakesTheAmountChosenOrWhatTheGoldCovers(int gold, int amount, int bought, int goldLeft)
    {
        Item carrot = FarmSetup.NewItem("carrot", cost: 30);
        Manager manager = FarmWithShopItem(carrot, gold);
        manager.ChangeAmountToBuy(amount - manager.amountOfItemsToBuy);

        Slot(manager, carrot).slotRef.GetComponent<Button>().onClick.Invoke();

        // For example, with 100 gold 5 carrots cost 150, so the gold covers 3 for 90, leaving 10;
        // with 20 gold not even one is bought.
        Assert.Equal(bought, Stack(manager, carrot));
        Assert.Equal(goldLeft, manager.GoldCurrency);
    }

    [Fact]
    public void TryingToBuyClearsTheNewBadgeForGood()
    {
        Item carrot = FarmSetup.NewItem("carrot", cost: 30);
        // With 0 gold the purchase fails, yet the badge still goes away.
        Manager manager = FarmWithShopItem(carrot, 0);
        GameObject badge = Slot(manager, carrot).slotRef.GetComponent<ShopSlotRefHolder>().notif;
        Assert.True(badge.activeSelf);

        Slot(manager, carrot).slotRef.GetComponent<Button>().onClick.Invoke();

        Assert.False(badge.activeSelf);
        // The carrot is remembered as interacted with, which keeps the badge off.
        Assert.Contains(carrot, manager.shopItemsInteractedWith);
    }

    [Theory]
    [InlineData(2, false, 3, 14)]    // 2 of 5 at value 7
    [InlineData(9, false, 0, 35)]    // more than the stack: the stack is sold
    [InlineData(2, true, 3, 22)]     // valued through another item: itemSetValue (11) counts
    [InlineData(-2, false, 4, 7)]    // the amount never goes below 1
    public void SellButtonSellsTheChosenAmountAtTheItemsValue(int amount, bool setValue, int left, int goldGained)
    {
        Item jam = FarmSetup.NewItem("jam", value: 7);
        // When set, itemSetValue (11) is the sale price instead of value (7): 2 × 11 = 22.
        jam.setValueViaItem = setValue;
        jam.itemSetValue = 11;
        Manager manager = GameScene.StartFarm(save => save.saveGoldAmount = 10);
        // The inventory gets a stack of five jam.
        manager.AddItems(new System.Collections.Generic.List<LittleGuy.ItemHeld> { new LittleGuy.ItemHeld { item = jam } }, true, 5);
        manager.ChangeAmountToSell(amount - manager.amountOfItemsToSell);

        // Clicking the jam stack sells the chosen amount: 2 × 7 = 14; asking for 9 sells all 5 for
        // 35; −2 becomes 1, which sells for 7 and leaves 4.
        manager.inventory.Find(i => i.itemRef == jam).hold.button.onClick.Invoke();

        Assert.Equal(left, Stack(manager, jam));
        Assert.Equal(10 + goldGained, manager.GoldCurrency);
    }
}
