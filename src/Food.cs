using UnityEngine;

/// <summary>
/// Food on a pooled bug. Animals claim portions through assignedAmount and eat foodValue down;
/// an eaten-up bug is deactivated so the pool can reuse it.
/// </summary>
public class Food : MonoBehaviour
{
    public int baseFoodValue = 1;
    [ReadOnly] public int assignedAmount;
    [ReadOnly, SerializeField] private int currentFoodValue;

    public int foodValue
    {
        get => currentFoodValue;
        set
        {
            currentFoodValue = value;
            if (value <= 0 && gameObject.activeSelf)
                gameObject.SetActive(false);
        }
    }
}
