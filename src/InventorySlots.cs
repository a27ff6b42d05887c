/*
 * Serializable inventory groups, with all at 0, then seeds, products and items.
 */
using System;

[Serializable]
public enum InventorySlots
{
    all,
    seeds,
    products,
    items
}
