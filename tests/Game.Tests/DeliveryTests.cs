/*
 * Tests for animal deliveries: buying an animal, the courier and its delivery panel row, and
 * hatching the egg it brings. Farm wraps FarmHands.Farm to set the gold and apply an optional fill
 * to the save before the load. Couriers finds every DeliveryMan in the scene. Purchases go through
 * Manager.PurchaseAnimal, and the tests check the gold, the couriers and the rows of
 * DeliveryHolder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DeliveryTests
{
    /// <summary>A hatchable chicken for sale: its egg prefab (an asset holding a HatchingScript) hatches into the chick.</summary>
    static AnimalPurchaseData Chicken(int price = 1000, float hatchTime = 1f)
    {
        // The egg prefab carries a HatchingScript, so the courier's child can be found by that
        // component.
        var egg = GameScene.Prefab("Egg");
        egg.AddComponent<HatchingScript>();
        return new AnimalPurchaseData
        {
            name = "Chicken", basePurchasePrice = price, hatchable = true, hatchTimeInSeconds = hatchTime,
            prefabToSpawn = egg, prefabAnimal = AnimalTests.Kind(GameScene.NewItem("Egg")).prefabAnimal,
        };
    }

    /// <summary>A farm with the given gold (the scene's delivery panel has three rows and one animal button); the
    /// save's deliveries and the scene's list of animals for sale are set by fill.</summary>
    static Manager Farm(int gold, Action<SaveManager.SaveObject> fill = null) => FarmHands.Farm(save =>
    {
        save.saveGoldAmount = gold;
        // fill runs after the gold is set, so it can add deliveries or animals for sale to the
        // same save.
        fill?.Invoke(save);
    });

    static DeliveryMan[] Couriers() => UnityEngine.Object.FindObjectsByType<DeliveryMan>(FindObjectsSortMode.None);

    [Fact]
    public void BuyingAChickenSendsACourierWithItsEgg()
    {
        Manager m = Farm(1500);
        AnimalPurchaseData chicken = Chicken();
        DeliverUI slot = DeliveryHolder.instance.deliverySlots[0];

        m.PurchaseAnimal(chicken);
        // The default price is 1000, so 1500 gold leaves 500.
        Assert.Equal(500, m.GoldCurrency);
        DeliveryMan courier = Assert.Single(Couriers());
        Assert.True(slot.filled);
        Assert.Same(chicken, slot.purchaseDataSave);
        // A bought delivery takes 300 s.
        Assert.Equal(300f, courier.TimeToArrival);
        Assert.NotNull(courier.GetComponentInChildren<HatchingScript>());

        GameScene.Frames(50);
        // After 50 frames the held progress is 299 s, one second less, which the row shows as "4m
        // 59s".
        Assert.Equal(299f, slot.holdProgressForSave, 1);
        Assert.True(slot.slideRef.value > 0f);
        Assert.Equal("4m 59s", slot.text.text);
        Assert.False(courier.arrived);
    }

    [Fact]
    public void NoCourierIsSentWhenGoldIsShort()
    {
        Manager m = Farm(900);

        m.PurchaseAnimal(Chicken());

        // 900 gold is below the price of 1000, so nothing is charged and no courier is sent.
        Assert.Equal(900, m.GoldCurrency);
        Assert.Empty(Couriers());
    }

    [Fact]
    public void TheThirdDeliveryUnderWayLocksTheAnimalButtonsAndAFourthFindsNoRow()
    {
        Manager m = Farm(5000);
        var button = ((List<Button>)FarmHands.Get(DeliveryHolder.instance, "allAnimalButtons"))[0];

        m.PurchaseAnimal(Chicken());
        m.PurchaseAnimal(Chicken());
        // With two deliveries under way the animal button stays usable. The third purchase locks
        // it.
        Assert.True(button.interactable);
        m.PurchaseAnimal(Chicken());

        Assert.False(button.interactable);
        Assert.Equal(3, Couriers().Length);
        Assert.Equal(new Vector3(0, -55.75f, 0), DeliveryHolder.instance.deliverySlots[2].transform.localPosition);

        m.PurchaseAnimal(Chicken());
        // Only three purchases were charged: 5000 - 3 × 1000 = 2000. The fourth found no free row.
        Assert.Equal(2000, m.GoldCurrency);
        Assert.Equal(3, Couriers().Length);
    }

    [Fact]
    public void ASavedDeliveryArrivesAndTheCourierLeavesOnceTheEggIsTaken()
    {
        Manager m = Farm(0, save =>
        {
            SaveManager.instance.animalPurchaseDatas.Add(Chicken());
            // animalIndex 0 points at the chicken just added to animalPurchaseDatas. With one
            // second left, the courier arrives soon after the load.
            save.saveDeliveryInfos.Add(new SaveManager.SaveDeliveryInfo { deliveryTimeRemaining = 1f, animalIndex = 0 });
        });
        DeliverUI slot = DeliveryHolder.instance.deliverySlots[0];
        DeliveryMan courier = Assert.Single(Couriers());

        GameScene.RunUntil(() => courier.arrived, 60);
        Assert.True(Vector2.Distance(courier.targetPos, courier.transform.position) < 0.001f);
        Assert.True(m.eggPopup.activeSelf);
        // On arrival the courier stands at its target, the egg popup shows and the row's slider is
        // full.
        Assert.Equal(1f, slot.slideRef.value, 3);

        courier.SendAwayDeliveryMan();
        Assert.False(slot.filled);
        // After the courier is sent away, the row is emptied, its saved progress is set to -1 and
        // the row is hidden.
        Assert.Equal(-1f, slot.holdProgressForSave);
        Assert.False(slot.gameObject.activeSelf);
        // The courier is destroyed later, and Unity's overloaded == then reports it as null.
        GameScene.RunUntil(() => courier == null);
    }

    [Fact]
    public void APlacedEggHatchesIntoTheChickWhichAsksForAName()
    {
        Manager m = Farm(1000);
        m.PurchaseAnimal(Chicken(hatchTime: 1f));
        HatchingScript egg = Couriers()[0].GetComponentInChildren<HatchingScript>();

        // The egg is taken off the courier and moved to (1,1) before it is placed.
        egg.transform.parent = null;
        egg.transform.position = new Vector3(1, 1, 0);
        GameScene.Frames(60);
        // The egg is not destroyed before it is placed.
        Assert.True(egg != null);
        egg.PlaceEgg();
        // After placing, 51 frames pass, just past the 1 s hatch time if 50 frames make one second
        // as in the first test.
        GameScene.Frames(51);

        Assert.True(egg == null);
        Assert.True(m.animalNeeded);
        m.SubmitAnimalName("Nugget");
        Animal chick = Assert.Single(m.animalSlots).animalRef;
        // The named chick stands where the egg was placed.
        Assert.Equal(new Vector3(1, 1, 0), chick.transform.position);
    }
}
