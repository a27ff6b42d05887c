/*
 * A serializable pairing of an Item with an Item.CraftingRecipe reference.
 */
using UnityEngine;

[System.Serializable]
public class StoredRecipe
{
   public Item itemHoldingRecipe;
   public Item.CraftingRecipe recipeRef;
}
