using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The recipe picker that opens beside a production building, or beside an auto seeder with its
/// seeds. It shows one button per recipe the building can make now and marks the building's
/// current one; a click selects that recipe on the building.
/// </summary>
public class RecipeGridSelector : MonoBehaviour
{
    public static RecipeGridSelector instance;

    /// <summary>
    /// The scroll area the recipe buttons are laid out in.
    /// </summary>
    public RectTransform parentRecipeHolderGrid;
    /// <summary>
    /// The whole picker, kept beside the building on screen.
    /// </summary>
    [SerializeField] private RectTransform gridPanel;
    /// <summary>
    /// Copied once per recipe; its Image shows the recipe's item.
    /// </summary>
    [SerializeField] private Button recipeButtonPrefab;
    /// <summary>
    /// Moved onto the button of the building's current recipe.
    /// </summary>
    [SerializeField] private RectTransform selectedHighlight;
    [SerializeField] private Vector3 screenOffset;

    private readonly List<Button> recipeButtons = new List<Button>();
    private readonly List<Item> shownItems = new List<Item>();
    private MonoBehaviour currentBuilding;
    private Vector3 buildingWorldPos;
    private Manager manager;

    private void Awake()
    {
        instance = this;
    }

    public void EnableRecipeGrid(MonoBehaviour building, BuildingData data, Vector3 worldPos)
    {
        if (manager == null)
            manager = Manager.instance != null ? Manager.instance : FindAnyObjectByType<Manager>();

        currentBuilding = building;
        buildingWorldPos = worldPos;
        FillGrid();

        gridPanel.gameObject.SetActive(true);
        manager.recipeGridActive = true;
        SetPositionAfterCameraMove();
    }

    public void DisableRecipeGrid()
    {
        currentBuilding = null;
        gridPanel.gameObject.SetActive(false);
        if (manager != null)
            manager.recipeGridActive = false;
    }

    /// <summary>
    /// Marks item as the current pick, when the grid is open for this building.
    /// </summary>
    public void HighlightExternalSelectedRecipe(MonoBehaviour building, Item item)
    {
        if (currentBuilding == null || building != currentBuilding)
            return;

        int index = shownItems.IndexOf(item);
        selectedHighlight.gameObject.SetActive(index >= 0);
        if (index >= 0)
        {
            selectedHighlight.SetParent(recipeButtons[index].transform, false);
            selectedHighlight.localPosition = Vector3.zero;
        }
    }

    public void HighlightExternalSelectedSeed(AutoSeeder seeder, Item seed)
    {
        HighlightExternalSelectedRecipe(seeder, seed);
    }

    /// <summary>
    /// After an unlock the open grid is opened again for its building, which rechecks the
    /// building's recipes and shows the new ones.
    /// </summary>
    public void CheckForNewRecipes()
    {
        switch (currentBuilding)
        {
            case Oven b: b.OpenUpRecipeSelectGrid(); break;
            case CookingPot b: b.OpenUpRecipeSelectGrid(); break;
            case JuiceBarrel b: b.OpenUpRecipeSelectGrid(); break;
            case FermentationRock b: b.OpenUpRecipeSelectGrid(); break;
            case UsefulBarrel b: b.OpenUpRecipeSelectGrid(); break;
            case Windmill b: b.OpenUpRecipeSelectGrid(); break;
            case AutoSeeder b: b.OpenUpRecipeSelectGrid(); break;
        }
    }

    /// <summary>
    /// Keeps the open grid beside its building when the camera has moved.
    /// </summary>
    public void SetPositionAfterCameraMove()
    {
        if (currentBuilding == null)
            return;
        Camera cam = Manager.mainCamera != null ? Manager.mainCamera : Camera.main;
        gridPanel.position = cam.WorldToScreenPoint(buildingWorldPos) + screenOffset;
    }

    private void FillGrid()
    {
        shownItems.Clear();
        switch (currentBuilding)
        {
            case Oven: AddRecipes(Oven.availableRecipes); break;
            case CookingPot: AddRecipes(CookingPot.availableRecipes); break;
            case JuiceBarrel: AddRecipes(JuiceBarrel.availableRecipes); break;
            case FermentationRock: AddRecipes(FermentationRock.availableRecipes); break;
            case Windmill: AddRecipes(Windmill.availableRecipes); break;
            case UsefulBarrel:
                if (UsefulBarrel.availableRecipes != null) shownItems.AddRange(UsefulBarrel.availableRecipes);
                break;
            case AutoSeeder:
                foreach (Manager.InventoryItem seed in manager.AvailableSeeds) shownItems.Add(seed.itemRef);
                break;
        }

        // Buttons are reused; spare ones are hidden rather than destroyed.
        selectedHighlight.gameObject.SetActive(false);
        selectedHighlight.SetParent(parentRecipeHolderGrid, false);
        while (recipeButtons.Count < shownItems.Count)
        {
            Button button = Instantiate(recipeButtonPrefab, parentRecipeHolderGrid);
            int index = recipeButtons.Count;
            button.onClick.AddListener(() => PickRecipe(index));
            recipeButtons.Add(button);
        }
        for (int i = 0; i < recipeButtons.Count; i++)
        {
            bool used = i < shownItems.Count;
            recipeButtons[i].gameObject.SetActive(used);
            if (used)
            {
                Item item = shownItems[i];
                recipeButtons[i].GetComponent<Image>().sprite = item.displaySpriteUI != null ? item.displaySpriteUI : item.displaySprite;
            }
        }
    }

    private void AddRecipes(List<StoredRecipe> recipes)
    {
        if (recipes == null)
            return;
        foreach (StoredRecipe recipe in recipes)
            shownItems.Add(recipe.itemHoldingRecipe);
    }

    /// <summary>
    /// The grid lists the building's own recipe list, so the button index is the recipe index;
    /// the building steps to it and calls back to move the highlight.
    /// </summary>
    private void PickRecipe(int index)
    {
        switch (currentBuilding)
        {
            case Oven b: b.SwapRecipe(index - b.currentlySelectedRecipe); break;
            case CookingPot b: b.SwapRecipe(index - b.currentlySelectedRecipe); break;
            case JuiceBarrel b: b.SwapRecipe(index - b.currentlySelectedRecipe); break;
            case FermentationRock b: b.SwapRecipe(index - b.currentlySelectedRecipe); break;
            case UsefulBarrel b: b.SwapRecipe(index - b.currentlySelectedRecipe); break;
            case Windmill b: b.SwapRecipe(index - b.currentlySelectedRecipe); break;
            case AutoSeeder b: b.SelectAnotherSeed(index - b.currentIndex); break;
        }
    }
}
