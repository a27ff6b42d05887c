/*
 * Links a scene object to its item data, its transform, an optional sprite renderer and the pool
 * record used to release it.
 */
using UnityEngine;
using Autofill;

public class ItemRef : MonoBehaviour
{
    public Item itemRef;
    /// <summary>
    /// Set by ItemTracker.CreateItem so the object can be handed back through
    /// ItemTracker.ReleaseItem.
    /// </summary>
    public ItemTracker.ItemTracked trackedItemForRelease;
    public GameObject obRef;
    [AutofillAttribute] public Transform transRef;
    [AutofillOptional] public SpriteRenderer renderRef;

    private void OnValidate()
    {
        // Fill obRef if empty
        if (obRef == null)
        {
            obRef = this.gameObject;
        }
    }
}
