using UnityEngine;

/// <summary>
/// The start-up splash screen. firstLoadHold is true while the first load without a save runs the
/// menu intro, and false once the initial load is done.
/// </summary>
public class SplashScreenHandler : MonoBehaviour
{
    public static bool firstLoadHold;
}
