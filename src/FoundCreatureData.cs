using UnityEngine;

/// <summary>
/// A creature that can be found while shaking plants (loaded from Resources/Creatures). Only the
/// ID is saved.
/// </summary>
[CreateAssetMenu]
public class FoundCreatureData : ScriptableObject
{
    public int ID;
}
