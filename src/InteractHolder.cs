using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Lets a building do something of its own when the player points at it: interactEvent runs on a
/// click, hoverEvent on a tap in build mode, unHoverEvent when a build move ends on it.
/// </summary>
public class InteractHolder : MonoBehaviour
{
    public UnityEvent hoverEvent = new UnityEvent();
    public UnityEvent interactEvent = new UnityEvent();
    public UnityEvent unHoverEvent = new UnityEvent();
}
