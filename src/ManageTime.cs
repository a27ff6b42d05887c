using UnityEngine;

/// <summary>
/// The scene's time keeper. Manager.PreStartStuff picks it up through instance.
/// </summary>
public class ManageTime : MonoBehaviour
{
    public static ManageTime instance;

    private void Awake()
    {
        instance = this;
    }
}
