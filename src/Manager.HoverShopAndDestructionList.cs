using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// The hovered tile and hovered objects, moving buildings, the shop's slots, the destruction list,
/// the inventory's empty label, the middle menu's seed slots and fishing on the river.
/// </summary>
public partial class Manager : MonoBehaviour
{
    #region Hovered tile
    /// <summary>
    /// Works out what the hovered tile allows: owned land, land for sale, a building on it, and
    /// whether the held building may go there (CanPlaceBuilding) or the held seed may be tried
    /// there (owned land; the planting itself tells why a seed does not fit). The cursor's tile
    /// details are shown again.
    /// </summary>
    public void CheckTile()
    {
        FarmTileData tile = hoveredData;
        overOwnedLand = tile != null && !tile.locked;
        overPurchasable = tile != null && tile.locked && tile.purchasable;
        building = tile != null && tile.isOccupied;
        placable = buildingToPlace != null ? CanPlaceBuilding(tile, buildingToPlace) : plantToPlant != null && overOwnedLand;
        ReCheckHoverDetails();
    }

    /// <summary>
    /// The cursor's details of the hovered tile are shown again (they hide while something is
    /// carried).
    /// </summary>
    void ReCheckHoverDetails()
    {
        if (cursor != null)
            cursor.ShowDetails(hoveredData);
    }

    /// <summary>
    /// The object hovered last (storedHoverOb) loses its hover UI, the same chain the hover
    /// handler shows it with, and is forgotten.
    /// </summary>
    void CheckStoredHoverToUnHover()
    {
        if (storedHoverOb != null)
        {
            Transform unhoverTrans = storedHoverOb.transform;
            if (unhoverTrans.TryGetComponent(out Beehive behive)) behive.CheckBeehiveUIStuff(false);
            else if (unhoverTrans.TryGetComponent(out Sprinkler sprinkler)) sprinkler.CheckSprinklerUIStuff(false);
            else if (unhoverTrans.TryGetComponent(out JuiceBarrel juiceBarrel)) juiceBarrel.EnableHoverUI(false);
            else if (unhoverTrans.TryGetComponent(out CookingPot cookingPot)) cookingPot.EnableHoverUI(false);
            else if (unhoverTrans.TryGetComponent(out Oven oven)) oven.EnableHoverUI(false);
            else if (unhoverTrans.TryGetComponent(out Windmill windMill)) windMill.EnableHoverUI(false);
            else if (unhoverTrans.TryGetComponent(out FermentationRock fermentationRock)) fermentationRock.EnableHoverUI(false);
            else if (unhoverTrans.TryGetComponent(out UsefulBarrel usefulBarrel)) usefulBarrel.EnableHoverUI(false);
            else if (unhoverTrans.TryGetComponent(out AutoSeeder autoSeeder)) autoSeeder.HoverShowRange(false);
        }
        storedHoverOb = null;
    }

    /// <summary>
    /// While a beehive is being moved it shows its range; when data is not a beehive (null after
    /// a move ends) or pos is off the farm, the hives' ranges are hidden.
    /// </summary>
    void CheckBeehiveUIStuff(BuildingData data, Vector3Int pos)
    {
        bool movingHive = data != null && (data == beehive_0 || data == beehive_1 || data == beehive_2)
                          && buildMoveUI_Target != null && GetFarmTileAt(pos.x, pos.y) != null;
        foreach (Beehive hive in allBeehives)
        {
            if (hive == null)
                continue;
            hive.CheckBeehiveUIStuff(movingHive && hive.gameObject == buildMoveUI_Target.gameObject);
        }
    }

    /// <summary>
    /// A left click on the river, off the farm and with no tool or mode in hand, starts the river
    /// fishing minigame.
    /// </summary>
    void CheckRiverFishingMiniGameStart()
    {
        if (!Input.GetMouseButtonDown(0) || mouseOverUI || fishingMiniGameOpen || sickleTool || axeTool || destructionMode || buildMode)
            return;
        TileBase tile = riverTilemap.GetTile(riverTilemap.WorldToCell(mousePos));
        if (tile == null || tile == forestTile)
            return;
        FishingMinigame fishMini = FishingMinigame.instance != null ? FishingMinigame.instance : FindAnyObjectByType<FishingMinigame>();
        if (fishMini != null)
            fishMini.StartFishingGame(FishingAreaType.River);
    }
    #endregion

    #region Building move
    /// <summary>
    /// Picks up the selected building (buildMoveUI_Target) to move it: its tile and position are
    /// kept so CheckBuildingMoveFinish can clear the old tile or ResetBuildingMove can put it back.
    /// </summary>
    void MoveBuilding()
    {
        BuildingRef target = buildMoveUI_Target;
        Vector3Int cell = farmTilemap.WorldToCell(target.currentPos);
        buildMove_OriginalData = GetFarmTileAt(cell.x, cell.y);
        buildMove_SnapbackPos = target.currentPos;
        buildMove_IsMoving = true;
        target.isPlaced = false;
        target.isSelectedForMove = true;

        if (buildMoveUI_Image == null)
            buildMoveUI_Image = buildMoveUI_Ob.GetComponent<Image>();
        buildMoveUI_Image.enabled = false;
    }
    #endregion

    #region Shop
    /// <summary>
    /// The translator key of a building's name: "building." and the name lowercased without
    /// spaces, so "Tree Tap" gives "building.treetap" (its title is "building.treetap.title").
    /// </summary>
    public string BuildingNameToTranslatorString(string buildingName)
    {
        return "building." + buildingName.Replace(" ", "").ToLower();
    }

    /// <summary>
    /// The description key that goes with a building's name key: "&lt;key&gt;.description", or ""
    /// for a building with no description.
    /// </summary>
    public string BuildingDescriptionKeyFromFirstKey(BuildingData data, string firstKey)
    {
        return data != null && string.IsNullOrEmpty(data.description) ? "" : firstKey + ".description";
    }

    /// <summary>
    /// Adds a shop slot for a building or an item at index (the callers pass the slot count, so it
    /// goes last); one already in the shop is not added twice. A building slot picks the building
    /// up, an item slot buys the item. shopItems and shopSlots are kept aligned. A slot the player
    /// has not looked at yet shows its "new" badge until hovered.
    /// </summary>
    void AddBuildingToShop(BuildingData building, Item item, int index)
    {
        if (building == null && item == null)
            return;
        if (shopItems.Exists(x => building != null ? x.buildRef == building : x.itemRef == item))
            return;

        GameObject slot = Instantiate(prefabShopSlotObject, shopMenuScrollable);
        ShopSlotRefHolder holder = slot.GetComponent<ShopSlotRefHolder>();
        Translator translator = holder.mainTranslator;
        int cost;
        if (building != null)
        {
            cost = building.cost;
            holder.image.sprite = building.sprite;
            holder.descriptionText.SetText(building.description);
            translator.storeBaseKey = BuildingNameToTranslatorString(building.buildingName) + ".title";
            translator.partTwoKey = "";
        }
        else
        {
            cost = item.cost;
            holder.image.sprite = item.displaySpriteUI != null ? item.displaySpriteUI : item.displaySprite;
            holder.descriptionText.SetText(item.itemDescription);
            ReturnBaseNSecondaryTranslateKeys(item, out string baseStr, out string part2Str);
            translator.storeBaseKey = baseStr;
            translator.partTwoKey = part2Str;
        }
        holder.cost = cost;
        holder.isBuilding = building != null;
        holder.costText.SetText(cost.ToString());
        holder.costShadowText.SetText(cost.ToString());

        bool isNew = building != null ? !shopBuildingsInteractedWith.Contains(building) : !shopItemsInteractedWith.Contains(item);
        holder.notif.SetActive(isNew);
        if (isNew)
        {
            shopObsWithNotification.Add(slot);
            notificationChange = true;
        }

        ButtonHover hover = holder.hoverRef;
        if (hover != null)
        {
            hover.shopRef = holder;
            hover.shopSlotForHoverCheck = true;
            hover.shopButton = isNew;
            hover.notification_Building = building != null;
            hover.notification_ItemRef = item;
            hover.notification_BuildingRef = building;
        }

        Button button = slot.GetComponent<Button>();
        if (button == null)
            button = slot.AddComponent<Button>();
        if (building != null)
            button.onClick.AddListener(() => SelectBuilding(building, slot.transform));
        else
            button.onClick.AddListener(() => PurchaseItem(item, slot.transform));

        SlotCheck check = new SlotCheck
        {
            translatedStringForSearching = translator.ReturnKey(),
            slotRef = slot,
            slotRectRef = slot.transform as RectTransform,
            buildRef = building,
            itemRef = item,
            cost = cost,
            isActive = true
        };
        // The translator keeps the slot's search string in the player's language.
        translator.shopSlotRef = check;
        translator.shopSlotAssigned = true;
        translator.ReloadKey();

        index = Mathf.Clamp(index, 0, shopSlots.Count);
        slot.transform.SetSiblingIndex(index);
        shopSlots.Insert(index, slot);
        shopItems.Insert(index, check);

        if (sortHandler == null)
            sortHandler = SortingHandler.instance != null ? SortingHandler.instance : FindAnyObjectByType<SortingHandler>();
        if (sortHandler != null)
            sortHandler.SortShopItems(shopTabSelected);
    }
    #endregion

    #region Destruction list
    /// <summary>
    /// Queues one layer of a tile for destruction: a row in the destruction list that names the
    /// building, destroys it when clicked and glides the camera to it while hovered. checkedAmount
    /// is the layer's index in destructionLayers (farm 0, floor 1, building 2). The caller sorts.
    /// </summary>
    void AddBuildingToDestruction_Internal(BuildingRefInTile check, FarmTileData data, LayerToDestroy layer)
    {
        GameObject row = Instantiate(destructionListPrefab, destructionListScrollableUI);
        DestructionListItem entry = new DestructionListItem
        {
            slotRef = row.GetComponent<RectTransform>(),
            refundAmount = check.data.cost,
            position = data.tilePos + new Vector2(0.5f, 0.5f),
            data = data,
            layerOfTarget = layer,
            checkedAmount = (int)layer - 1
        };

        Translator translator = row.GetComponentInChildren<Translator>();
        translator.storeBaseKey = check.titleKey;
        translator.partTwoKey = "";
        translator.ReloadKey();

        Button button = row.GetComponentInChildren<Button>();
        button.onClick.AddListener(() => DestroyBuildingInDestructionList(data, entry, layer, true));

        ButtonHover hover = row.GetComponentInChildren<ButtonHover>();
        hover.moveCameraOnHover = true;
        hover.cameraWorldPosOfHover = entry.position;
        hover.destroyHover_buildingName = check.titleKey;
        hover.destroyHover_hoverCheckMenu = true;

        destructionList.Add(entry);
    }

    /// <summary>
    /// Takes a row out of the destruction list; its tile layer can be queued again. A clicked row
    /// is gone before the pointer leaves it, so the camera is sent home here. With avoidRemove the
    /// list itself is left for the caller to clear.
    /// </summary>
    void RemoveBuildingFromDestructionList(DestructionListItem entry, bool clicked = false, bool avoidRemove = false)
    {
        if (entry == null)
            return;
        if (entry.layerOfTarget == LayerToDestroy.farm) entry.data.checkedFarm = false;
        else if (entry.layerOfTarget == LayerToDestroy.floor) entry.data.checkedFloor = false;
        else if (entry.layerOfTarget == LayerToDestroy.building) entry.data.checkedBuilding = false;

        if (entry.slotRef != null)
            Destroy(entry.slotRef.gameObject);

        if (clicked && !dl_atHomePos)
        {
            if (moveCamRoutine != null) StopCoroutine(moveCamRoutine);
            moveCamRoutine = StartCoroutine(MoveCameraOverTime("", dl_snapbackCameraPos, true));
        }

        if (!avoidRemove)
        {
            destructionList.Remove(entry);
            SortDestructionList();
        }
    }

    /// <summary>
    /// Leaving destruction mode: every queued row goes, nothing is destroyed.
    /// </summary>
    void ClearDestructionList()
    {
        foreach (DestructionListItem entry in destructionList)
            RemoveBuildingFromDestructionList(entry, false, true);
        destructionList.Clear();
        SortDestructionList();
    }

    /// <summary>
    /// Orders the destruction list (buildings, then floors, then farm tiles; each top to bottom,
    /// left to right) and lays its rows out one row height apart, upwards from the first, each
    /// with a background behind it. Six rows show at once; maxDestructionScrollHeight is what the
    /// scrollbar moves through for the rest. The refund of all rows is shown, then the panel's
    /// layout.
    /// </summary>
    void SortDestructionList()
    {
        destructionBacksList ??= new List<GameObject>();
        destructionList.Sort((a, b) =>
            a.layerOfTarget != b.layerOfTarget ? b.layerOfTarget.CompareTo(a.layerOfTarget)
            : a.position.y != b.position.y ? b.position.y.CompareTo(a.position.y)
            : a.position.x.CompareTo(b.position.x));

        int count = destructionList.Count;
        while (destructionBacksList.Count < count)
            destructionBacksList.Add(Instantiate(destructionListBackgroundPrefab, destructionListScrollableUI));
        while (destructionBacksList.Count > count)
        {
            Destroy(destructionBacksList[^1]);
            destructionBacksList.RemoveAt(destructionBacksList.Count - 1);
        }

        float rowHeight = 0f;
        int refund = 0;
        for (int i = 0; i < count; i++)
        {
            DestructionListItem entry = destructionList[i];
            RectTransform row = entry.slotRef;
            rowHeight = row.sizeDelta.y;
            Vector2 pos = new Vector2(0f, i * rowHeight);
            row.anchoredPosition = pos;
            RectTransform back = destructionBacksList[i].GetComponent<RectTransform>();
            back.anchoredPosition = pos;
            back.SetAsFirstSibling();
            refund += entry.refundAmount;
        }
        maxDestructionScrollHeight = Mathf.Max(0, count - 6) * rowHeight;

        destructionListRefundSection.GetComponentInChildren<TMP_Text>().SetText(refund.ToString());
        DestructionListCheck();
        ScrollDestructionList(destructionListScrollbar.value);
    }
    #endregion

    #region Inventory and seeds
    /// <summary>
    /// The "empty" label shows when the inventory holds nothing; forcedEmptyText keeps it shown.
    /// </summary>
    void InventoryEmptyCheck()
    {
        if (inventory.Count > 0)
        {
            if (!forcedEmptyText && inventoryEmptyText.activeSelf)
                inventoryEmptyText.SetActive(false);
        }
        else if (!inventoryEmptyText.activeSelf)
        {
            inventoryEmptyText.SetActive(true);
        }
    }

    /// <summary>
    /// The middle menu has one slot for each available seed (in seedScrollSection), showing how
    /// many are held; clicking it picks the seed. New seeds get a slot, all counts are refreshed
    /// and the current page of seven is shown.
    /// </summary>
    void CheckSeedsInMiddleMenu()
    {
        if (availableSeeds == null)
            return;
        seedHolders ??= new List<SeedSlotClickHolder>();
        middleSlotHolders ??= new List<MiddleSlotHolders>();

        foreach (InventoryItem seed in availableSeeds)
        {
            Item item = seed.itemRef;
            if (item == null)
                continue;
            SeedSlotClickHolder holder = seedHolders.Find(x => x.item == item);
            if (holder == null)
            {
                GameObject slot = Instantiate(prefab_displayWithinSeedPopup, seedScrollSection);
                slot.GetComponentInChildren<Image>().sprite = item.displaySpriteUI != null ? item.displaySpriteUI : item.displaySprite;
                TMP_Text[] texts = slot.GetComponentsInChildren<TMP_Text>(true);
                holder = new SeedSlotClickHolder
                {
                    item = item,
                    mainText = texts.Length > 0 ? texts[0] : null,
                    shadowText = texts.Length > 1 ? texts[1] : null
                };
                Button button = slot.GetComponent<Button>();
                if (button == null)
                    button = slot.AddComponent<Button>();
                button.onClick.AddListener(() => SelectPlant(availableSeeds.Find(x => x.itemRef == item)));
                seedHolders.Add(holder);
                middleSlotHolders.Add(new MiddleSlotHolders { item = item, slotRef = slot.transform });
            }

            string amount = RoundItemAmount(seed.amountInStack, out string amountShadow);
            if (holder.mainText != null) holder.mainText.SetText(amount);
            if (holder.shadowText != null) holder.shadowText.SetText(amountShadow);
        }

        CheckSeedMMMoveable(saveSeedScroll * 7);
    }
    #endregion
}
