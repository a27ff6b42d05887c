/*
 * Editor-created asset holding one guy type's production costs, timing, color, walk speed and
 * carry amount.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/LittleGuyRequirements")]
public class LittleGuyRequirements : ScriptableObject
{
    public GuyType littleGuyType;
    public bool unCreatable;

    [Space(30)]
    public Item itemTypeRequired;
    public int resourceQuantityRequired;

    public Color littleGuyColor = Color.white;
    /// <summary>
    /// Field initializers only seed newly created assets.
    /// </summary>
    public float timeToProduce = 15f;
    public int gearAmountRequired = 1;

    [Space(10)]
    public float walkSpeed = 1f;

    public int carryAmount = 1;
}
