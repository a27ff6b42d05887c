using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Filters and orders the game's lists: the inventory and shop by tab, the worker slots by guy
/// type and name, the recipe book's blocks, plus the typo-tolerant match its search uses.
/// </summary>
public class SortingHandler : MonoBehaviour
{
    public static SortingHandler instance;

    private Manager manager;

    private void Awake()
    {
        instance = this;
    }

    private Manager GetManager()
    {
        if (manager == null)
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();
        return manager;
    }

    /// <summary>
    /// Sorts again on the selected tab; this is the form that is invoked by name after items change.
    /// </summary>
    public void SortInventoryItems()
    {
        SortInventoryItems(GetManager().inventoryTabSelected);
    }

    /// <summary>
    /// Tab 0 shows every item, any other tab the items whose InventorySlots value it is. Stacks with
    /// nothing on hand (all still on their way) stay hidden.
    /// </summary>
    public void SortInventoryItems(int tab)
    {
        Manager m = GetManager();
        m.inventoryTabSelected = tab;
        foreach (Manager.InventoryItem item in m.inventory)
        {
            if (item.slotRef == null)
                continue;
            bool show = (tab == 0 || (int)item.itemRef.itemType == tab)
                && item.amountInStack - item.amountWaitingToBeRecieved > 0;
            item.isVisible = show;
            if (item.slotRef.activeSelf != show)
                item.slotRef.SetActive(show);
        }
    }

    /// <summary>
    /// Tab 0 shows every offer. Items go to the tab of their InventorySlots value and buildings to
    /// tab 2, as the shop's tab badges count them.
    /// </summary>
    public void SortShopItems(int tab)
    {
        Manager m = GetManager();
        m.shopTabSelected = tab;
        for (int i = 0; i < m.shopItems.Count && i < m.shopSlots.Count; i++)
        {
            Manager.SlotCheck offer = m.shopItems[i];
            GameObject slot = m.shopSlots[i];
            if (offer == null || slot == null)
                continue;
            int offerTab = offer.itemRef != null ? (int)offer.itemRef.itemType : offer.buildRef != null ? 2 : -1;
            bool show = tab == 0 || offerTab == tab;
            offer.isVisible = show;
            if (slot.activeSelf != show)
                slot.SetActive(show);
        }
    }

    /// <summary>
    /// Shows the worker slots of one guy type (GuyType.Undefined: all), ordered by name, and makes
    /// it the current sort type for the group focus buttons.
    /// </summary>
    public void LGH_SortLittleGuys(int type)
    {
        Manager m = GetManager();
        GuyType filter = (GuyType)type;
        m.lgh_currentSortGuyType = filter;

        List<Manager.LittleGuySlots> shown = new List<Manager.LittleGuySlots>();
        foreach (Manager.LittleGuySlots slot in m.littleGuySlots)
        {
            if (slot.slotRef == null)
                continue;
            bool show = slot.guyRef != null && (filter == GuyType.Undefined || slot.guyRef.type == filter);
            slot.isVisible = show;
            if (slot.slotRef.activeSelf != show)
                slot.slotRef.SetActive(show);
            if (show)
                shown.Add(slot);
        }

        shown.Sort((a, b) => string.Compare(a.guyRef.playerSetName, b.guyRef.playerSetName, StringComparison.OrdinalIgnoreCase));
        for (int i = 0; i < shown.Count; i++)
            SortLittleGuySlots(shown[i].slotRect, i);

        m.LGH_CheckButtonStuff(filter);
    }

    /// <summary>
    /// Rows are stacked downwards one slot height apart: index 0 at the top.
    /// </summary>
    public void SortLittleGuySlots(RectTransform slotRect, int index)
    {
        if (slotRect == null)
            return;
        slotRect.anchoredPosition = new Vector2(slotRect.anchoredPosition.x, -index * slotRect.rect.height);
    }

    /// <summary>
    /// Records whether the animal slot lies within the menu's visible height at the content's
    /// scroll offset, and keeps the slot shown while it passes the filter.
    /// </summary>
    public void CheckAnimalSlotActive(Manager.AnimalSlots slot, Vector3 offset, Vector2 menuMainSizeDelta)
    {
        RectTransform rect = slot.slotRect != null ? slot.slotRect : slot.slotRef.GetComponent<RectTransform>();
        float y = offset.y + rect.anchoredPosition.y;
        slot.inVisibleRange = Mathf.Abs(y) <= menuMainSizeDelta.y + rect.rect.height;
        slot.isActive = slot.isVisible;
        if (slot.slotRef.activeSelf != slot.isActive)
            slot.slotRef.SetActive(slot.isActive);
    }

    /// <summary>
    /// Orders the recipe book's shown blocks: unlocked recipes first, then by product name; the
    /// book's layout places them in that order.
    /// </summary>
    public void SortRecipes()
    {
        RecipeBookHandler book = RecipeBookHandler.instance != null ? RecipeBookHandler.instance : FindAnyObjectByType<RecipeBookHandler>();
        if (book == null)
            return;

        List<RecipeBookHandler.RecipeData> recipes = new List<RecipeBookHandler.RecipeData>(book.allSpawnedRecipes);
        recipes.RemoveAll(r => r.dataRef == null || !r.dataRef.obj.activeSelf);
        recipes.Sort((a, b) => a.unlocked != b.unlocked
            ? (a.unlocked ? -1 : 1)
            : string.Compare(a.translatedOutputName, b.translatedOutputName, StringComparison.OrdinalIgnoreCase));
        for (int i = 0; i < recipes.Count; i++)
            recipes[i].dataRef.obj.transform.SetSiblingIndex(i);
    }

    /// <summary>
    /// True when text contains input, or when a word of text starts with input give or take
    /// maxDistance edits (insertions, deletions, substitutions). Inputs no longer than maxDistance
    /// must match exactly, or they would match everything.
    /// </summary>
    public bool LevenshteinMatch(string text, string input, int maxDistance)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(input))
            return false;

        string lowered = text.ToLowerInvariant();
        if (lowered.Contains(input))
            return true;
        if (input.Length <= maxDistance)
            return false;

        foreach (string word in lowered.Split(' '))
        {
            string start = word.Length > input.Length ? word.Substring(0, input.Length) : word;
            if (LevenshteinDistance(start, input) <= maxDistance)
                return true;
        }
        return false;
    }

    private static int LevenshteinDistance(string a, string b)
    {
        int[] previous = new int[b.Length + 1];
        int[] current = new int[b.Length + 1];
        for (int j = 0; j <= b.Length; j++)
            previous[j] = j;

        for (int i = 1; i <= a.Length; i++)
        {
            current[0] = i;
            for (int j = 1; j <= b.Length; j++)
            {
                int substitution = previous[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1);
                current[j] = Math.Min(substitution, Math.Min(previous[j] + 1, current[j - 1] + 1));
            }
            (previous, current) = (current, previous);
        }
        return previous[b.Length];
    }
}
