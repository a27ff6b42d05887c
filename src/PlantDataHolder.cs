using UnityEngine;

/// <summary>
/// Sits on a planted crop or weed object and links it to its farm tile. The object, transform and
/// renderer are cached so the farm loops do not look them up every time.
/// </summary>
public class PlantDataHolder : MonoBehaviour
{
    public GameObject obRef;
    public Transform transRef;
    public SpriteRenderer renderRef;
    /// <summary>
    /// The placement point, before any random offset.
    /// </summary>
    public Vector3 position;

    public Manager.FarmTileData dataRef;
    public bool isWeed;
    /// <summary>
    /// Set while a shake runs, so shakes do not stack; the shaker clears it when it settles.
    /// </summary>
    public bool shaking;

    private void Awake()
    {
        // A copy made with Instantiate caches its own object, not the prefab's.
        obRef = gameObject;
        transRef = transform;
        renderRef = GetComponent<SpriteRenderer>();
    }
}
