using UnityEngine;

/// <summary>
/// Marks the researcher prefab (tag "Researcher"). Manager.SetupForest finds it in the scene and
/// places copies of it on the forest's free spots.
/// </summary>
public class FindResearcher : MonoBehaviour
{
}
