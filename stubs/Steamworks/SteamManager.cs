// Stand-in for the SteamManager script from Steamworks.NET's samples (global namespace): it starts the Steam API; Steam is not running here, so it is never initialized.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}
