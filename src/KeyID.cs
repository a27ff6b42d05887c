    /// <summary>
    /// Key identifiers numbered from none at 0 in declaration order, so inserting a member
    /// renumbers every member after it.
    /// </summary>
    public enum KeyID
    {
        none,
        inventory,
        littleGuy, 
        shop,
        plantingMethod,
        buildingMode,
        destructionMode,
        sortVisibilityToggle,
        progressGoal,
        hideHud, highlightGuys, seedNext, seedPrevious, quickSort0
        , quickSort1, quickSort2, animal, sickleTool, axeTool
        , journal, recipe
    }
