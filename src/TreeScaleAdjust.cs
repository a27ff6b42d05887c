using UnityEngine;

/// <summary>
/// A part of a forest tree that is not a sprite (Manager.SetupForest scales the sprites itself).
/// savedScale is the tree's scale; the part takes it on at Start.
/// </summary>
public class TreeScaleAdjust : MonoBehaviour
{
    public float savedScale = 1f;

    private void Start()
    {
        if (savedScale > 0f)
        {
            transform.localScale *= savedScale;
        }
    }
}
