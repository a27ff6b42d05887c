/*
 * Tests the recipe book. A farm loads with five items whose recipes make flour from wheat, and
 * bread and cake from flour. The tests check the blocks the book builds, the search and filters
 * that show or hide them, the colours that mark seen ingredients, and the time labels. Items are
 * made fresh for each test in instance fields, and the static recipe list is cleared in the save
 * hook so the book is rebuilt from these items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class RecipeBookTests
{
    /// <summary>
    /// Shared building data; the blocks and the building filter compare against these instances.
    /// </summary>
    static readonly BuildingData mill = new BuildingData { buildingName = "Mill" }, oven = new BuildingData { buildingName = "Oven" };

    static Item NewItem(string id, params Item.CraftingRecipe[] recipes)
    {
        Item item = GameScene.NewItem(id);
        // With no recipes given, the item is only an ingredient.
        item.recipes = recipes.ToList();
        return item;
    }

    /// <summary>
    /// requiredItem is the main ingredient, and the extra items go in requiredItems_Additional; the
    /// item filter treats the two differently.
    /// </summary>
    static Item.CraftingRecipe Recipe(Item from, BuildingData building, float seconds, params Item[] more) =>
        new Item.CraftingRecipe { requiredItem = from, buildingUsedToCraft = building, productionTime = seconds, requiredItems_Additional = more.ToList() };

    /// <summary>
    /// Set by StartFarm; xUnit makes a new instance for each test, so each test has its own items.
    /// </summary>
    Item wheat, egg, flour, bread, cake;

    /// <summary>
    /// A farm whose item data holds three recipes: flour from wheat at the mill (75 s), bread from flour and an egg in
    /// the oven (30 s), cake from flour in the oven (120 s); the load builds the book.
    /// </summary>
    Manager StartFarm()
    {
        wheat = NewItem("wheat");
        egg = NewItem("egg");
        flour = NewItem("flour", Recipe(wheat, mill, 75));
        bread = NewItem("bread", Recipe(flour, oven, 30, egg));
        cake = NewItem("cake", Recipe(flour, oven, 120));
        Manager manager = GameScene.StartFarm(save =>
        {
            RecipeBookHandler.allItemsWithRecipesOfThisType = null; // the static list is built once per run
            SaveManager.allLoadedItemsFromResources.AddRange(new[] { wheat, egg, flour, bread, cake });
        });
        return manager;
    }

    /// <summary>
    /// Returns the first block whose output matches, or null if the item has no recipe.
    /// </summary>
    static RecipeBookHandler.RecipeData Of(Item output) => RecipeBookHandler.instance.allSpawnedRecipes.Find(r => r.outputItem == output);

    /// <summary>
    /// A block counts as shown when its UI object is active.
    /// </summary>
    static bool Shown(Item output) => Of(output).dataRef.obj.activeSelf;

    [Fact]
    public void BookListsTheRecipesAndSearchFiltersThem()
    {
        Manager manager = StartFarm();
        RecipeBookHandler book = RecipeBookHandler.instance;

        // One block per recipe.
        Assert.Equal(3, book.allSpawnedRecipes.Count);
        Assert.Same(wheat, Of(flour).requiredItem);
        Assert.Same(mill, Of(flour).buildingThatMakesItem);

        // Holding the recipe key for two frames opens the menu with every block shown.
        Input.SetKey(SaveManager.instance.key_recipe.keycode, true);
        GameScene.Frames(2);
        Input.SetKey(SaveManager.instance.key_recipe.keycode, false);
        Assert.True(manager.recipeMenuActive);
        Assert.True(Shown(flour) && Shown(bread) && Shown(cake));

        // "bread" matches only bread's output name.
        book.ForceSearch("bread");
        Assert.True(Shown(bread));
        Assert.False(Shown(flour));
        Assert.False(Shown(cake));

        book.ForceSearch("FLOUR"); // matches the product or the main ingredient
        Assert.True(Shown(flour) && Shown(bread) && Shown(cake));

        // A search that matches nothing hides every block and shows the no-recipes text.
        book.ForceSearch("zzzzz");
        Assert.False(Shown(bread));
        Assert.True(GetNoRecipesText(book).activeSelf);
    }

    [Fact]
    public void FiltersByItemAndByBuilding()
    {
        StartFarm();
        RecipeBookHandler book = RecipeBookHandler.instance;

        book.SortToRecipesOfItem(flour); // as a progress goal's slot does
        // Flour matches as the output of its own recipe and as the main ingredient of bread and
        // cake.
        Assert.True(Shown(flour) && Shown(bread) && Shown(cake));
        book.SortToRecipesOfItem(wheat);
        Assert.True(Shown(flour));
        Assert.False(Shown(bread) || Shown(cake));
        book.SortToRecipesOfItem(egg); // an additional ingredient only
        Assert.False(Shown(flour) || Shown(bread) || Shown(cake));
        // When the filter matches nothing, the no-recipes text shows.
        Assert.True(GetNoRecipesText(book).activeSelf);

        // Filtering by building keeps the oven's bread and cake and hides the no-recipes text
        // again.
        book.SortByType(oven);
        Assert.True(Shown(bread) && Shown(cake));
        Assert.False(Shown(flour));
        Assert.False(GetNoRecipesText(book).activeSelf);
    }

    [Fact]
    public void RecipeShowsOnceAllItsIngredientsAreSeen()
    {
        Manager manager = StartFarm();
        // Black marks an ingredient the player has not seen; white marks one that has been seen.
        Color Required(Item output) => Of(output).dataRef.requiredImage.color;
        Assert.Equal(Color.black, Required(flour));

        // Seeing wheat and flour turns flour's wheat slot and its output white, and cake's flour
        // slot too.
        manager.CheckItemForUnlocked(wheat);
        manager.CheckItemForUnlocked(flour);
        Assert.Equal(Color.white, Required(flour));
        Assert.Equal(Color.white, Of(flour).dataRef.outputImage.color);
        Assert.Equal(Color.white, Required(cake));
        Assert.Equal(Color.black, Required(bread)); // the egg is still unseen

        manager.CheckItemForUnlocked(egg);
        // Seeing the egg, bread's extra ingredient, completes bread's ingredients.
        Assert.Equal(Color.white, Required(bread));
        Assert.True(Of(bread).dataRef.requiredUnlocked);
    }

    [Fact]
    public void RecipeTimeShowsMinutesAndSeconds()
    {
        StartFarm();
        // The time label is the second child of the block's third child.
        string Time(Item output) => Of(output).dataRef.transform.GetChild(2).GetChild(1).GetComponent<TMP_Text>().text;

        // 75 s splits into 1 minute 15 seconds; 30 s shows no minutes part and 120 s no seconds
        // part.
        Assert.Equal("1m 15s", Time(flour));
        Assert.Equal("30s", Time(bread));
        Assert.Equal("2m", Time(cake));
    }

    // An item made two ways (flour from wheat or from rye at the mill) gets a block in the book for each way.
    [Fact]
    public void ItemMadeTwoWaysGetsABlockForEachWay()
    {
        // These locals hide the fields of the same names; this test builds its own farm.
        Item rye = NewItem("rye"), wheat = NewItem("wheat");
        Item flour = NewItem("flour", Recipe(wheat, mill, 75), Recipe(rye, mill, 90));
        GameScene.StartFarm(save =>
        {
            RecipeBookHandler.allItemsWithRecipesOfThisType = null;
            SaveManager.allLoadedItemsFromResources.AddRange(new[] { wheat, rye, flour });
        });

        List<RecipeBookHandler.RecipeData> blocks = RecipeBookHandler.instance.allSpawnedRecipes.FindAll(r => r.outputItem == flour);
        // Blocks follow the order of the item's recipes: wheat first, then rye.
        Assert.Equal(new[] { wheat, rye }, blocks.Select(r => r.requiredItem));
    }

    /// <summary>
    /// noRecipesText is a private field, so it is read through reflection.
    /// </summary>
    static GameObject GetNoRecipesText(RecipeBookHandler book) =>
        (GameObject)typeof(RecipeBookHandler).GetField("noRecipesText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(book);
}
