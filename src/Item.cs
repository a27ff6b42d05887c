using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Item_New_Custom", menuName = "Inventory/Item")]
public class Item: ScriptableObject, System.IEquatable<Item> {
    [field: ScriptableObjectId] [field: SerializeField] public string Id { get; private set; } 

    public InventorySlots itemType;
    public GameObject itemStoragePrefab;
    public Manager.FertilizerType fertilizerType;
    
    public bool setValueViaItem;
    public Item itemToSetValueFrom;
    /// <summary>
    /// Written only by UpdateSetValue, and left unchanged while setValueViaItem is off.
    /// </summary>
    [ReadOnly] public int itemSetValue;
    
    [Space(20)]    
    [Min(1)] public int value = 1;
    [Range(1, 3)] public float itemValueMultiplier = 1;

    
    public string itemName;
    public string itemDescription;
    public Sprite displaySprite;
    public Sprite displaySpriteUI;
    
    [Space(20)]    
    public bool purchasable = false;
    public int cost;
    
    [Space(20)]    
    public bool usable;
    public bool created;
    public bool forCrafting;
    public bool usableForVinegar;
    public bool forPlanting;
    public bool forBuilding;
    public Color usableColor = Color.white;
    
    public List<CraftingRecipe> recipes = new List<CraftingRecipe>();
    
    public BuildingData linkedBuilding;
    
    public CosmeticData linkedCosmetic;
    
    public PlantData[] linkedPlant = new PlantData[1];

    public FishData linkedFishData;
    
    // Value Resolution Methodology

    [System.Serializable]
    public class CraftingRecipe {
        public Item requiredItem;
        public BuildingData buildingUsedToCraft;
        public List<Item> requiredItems_Additional = new List<Item>();
        public float productionTime = 15;

    }

    public bool Equals(Item other) {
        if (other is null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        // Equality is by Id, so the visited set treats assets sharing an Id as one item.
        return Id == other.Id;
    }

    public override bool Equals(object obj) {
        if (obj is null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        if (obj.GetType() != GetType())
            return false;

        return Equals((Item)obj);
    }

    public override int GetHashCode() {
        return System.HashCode.Combine(Id);
    }

    public static bool operator ==(Item left, Item right) {
        return Equals(left, right);
    }

    public static bool operator !=(Item left, Item right) {
        return !Equals(left, right);
    }
    
    // Tracks visited items in a HashSet (avoids circular dependency)
    private float ResolveItemValue(Item itemToResolve, HashSet<Item> visited = null) {
        // Initialize visited list if null (first call)
        visited ??= new HashSet<Item>();

        // Base case: invalid item
        if (itemToResolve == null)
            return 0;

        // Safety check: if item is already visited, return base value to prevent infinite recursion
        if (visited.Contains(itemToResolve)) {
            Debug.LogWarning($"Circular dependency detected while resolving value for: {itemToResolve.name}");
            // An item reached a second time adds its stored value instead of being resolved again.
            // This happens only when the item lies on its own recipe path. Crafting items valued via
            // another item use itemSetValue; all others use value.
            return itemToResolve.forCrafting && itemToResolve.setValueViaItem ? itemToResolve.itemSetValue : itemToResolve.value;
        }
        
        // Slight performance hit but avoids circular dependency bug
        visited.Add(itemToResolve);

        // Crafting items: sum all crafting recipe item values
        if (itemToResolve.forCrafting && itemToResolve.recipes != null && itemToResolve.recipes.Count > 0) {
            float craftingTotalValue = 0;
            // Each ingredient gets its own copy of the visited set, so only items on the
            // current recipe path count as visited.
            foreach (CraftingRecipe recipe in itemToResolve.recipes) {
                if (recipe.requiredItem != null) {
                    craftingTotalValue += ResolveItemValue(recipe.requiredItem, new HashSet<Item>(visited));
                }
                
                // Include any additional required items for multi-item recipes  
                if (recipe.requiredItems_Additional != null) {
                    foreach (Item requiredItemAdditional in recipe.requiredItems_Additional) {
                        if (requiredItemAdditional != null) {
                            craftingTotalValue += ResolveItemValue(requiredItemAdditional, new HashSet<Item>(visited));
                        }
                    }
                }
            }
            
            // Ingredients resolving to 4 and 6 with multiplier 1.5 give 15. This branch takes
            // precedence over setValueViaItem whenever recipes exist.
            return craftingTotalValue * itemToResolve.itemValueMultiplier;
        }
        
        // Reached only by items that are not forCrafting or have no recipes.
        if (itemToResolve.setValueViaItem && itemToResolve.itemToSetValueFrom != null) {
            return ResolveItemValue(itemToResolve.itemToSetValueFrom, new HashSet<Item>(visited)) * itemToResolve.itemValueMultiplier;
        }
        
        // Non crafting items, return base value!
        return itemToResolve.value;
    }

    public void UpdateSetValue() {
        if (setValueViaItem) {
            // This item is already in the visited set, so a recipe that loops back to it uses its
            // stored value.
            float resolvedValue = ResolveItemValue(this);
            // Mathf.RoundToInt rounds halves to the even integer, so 2.5 becomes 2.
            itemSetValue = Mathf.RoundToInt(resolvedValue);
        }
    }
}
