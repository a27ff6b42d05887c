/*
 * Swaps a home's sprite between open and closed while it is hovered and admits animals up to a
 * slot limit, but both behaviours apply only when coop is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalHome : MonoBehaviour
{
    private bool hovered;
    public bool Hovered
    {
        get => hovered;

        set
        {
            hovered = value;
            // Setting Hovered refreshes the sprite at once, while writing the field directly would
            // not.
            HoveredFunc();
        }
    }

    public bool coop;

    [ReadOnly, SerializeField] private List<Animal> animals = new List<Animal>();

    [SerializeField] private Sprite closedSprite;
    [SerializeField] private Sprite openedSprite;

    private SpriteRenderer spriteRenderer;

    /// <summary>
    /// With the default of 0, no animal is admitted until this is raised.
    /// </summary>
    public int animalSlots = 0;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void HoveredFunc()
    {
        if (hovered)
        {
            if (coop)
            {
                spriteRenderer.sprite = openedSprite;
            }
        }
        else
        {
            if (coop)
            {
                spriteRenderer.sprite = closedSprite;
            }
        }
    }

    public void InteractWithHome(Animal creature)
    {
        if (coop)
        {
            // With animalSlots 2 and two animals already listed, a third is turned away without
            // notice.
            if (animals.Count < animalSlots)
            {
                animals.Add(creature);
                creature.homeRef = this;
            }
        }
    }
}
