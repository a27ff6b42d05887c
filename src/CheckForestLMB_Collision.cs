using UnityEngine;

/// <summary>
/// Marks a researcher spot in the forest that blocks the left mouse button. Manager.SetupForest
/// turns every researcher that carries it into a square of the forest collider and then removes
/// the researcher.
/// </summary>
public class CheckForestLMB_Collision : MonoBehaviour
{
}
