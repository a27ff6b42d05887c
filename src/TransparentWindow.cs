using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's desktop window: its place and size on the current display, the displays found, and
/// the moves and resizes the player drags on the window border. Positions are in pixels from the
/// top-left corner of the display's work area, the space Screen.MoveMainWindowTo uses.
/// </summary>
public class TransparentWindow : MonoBehaviour
{
    public static TransparentWindow instance;

    /// <summary>
    /// The window's position on its display; saved with the game.
    /// </summary>
    public static int setPlaceWidth, setPlaceHeight;
    /// <summary>
    /// The window's size in windowed mode; saved with the game.
    /// </summary>
    public static Vector2Int setRes;
    /// <summary>
    /// One rect per display found: its work-area position and its full size.
    /// </summary>
    public static List<RectInt> displayInfos = new List<RectInt>();

    private const int MinWindowSize = 100;

    private bool moving;
    private Vector2Int grabOffset;

    private void Awake()
    {
        instance = this;
    }

    public void GetAllMonitors()
    {
        List<DisplayInfo> displays = new List<DisplayInfo>();
        Screen.GetDisplayLayout(displays);

        displayInfos = new List<RectInt>(displays.Count);
        foreach (DisplayInfo display in displays)
            displayInfos.Add(new RectInt(display.workArea.x, display.workArea.y, display.width, display.height));

        // Without a saved size, the window keeps the size it opened with.
        if (setRes == Vector2Int.zero)
            setRes = new Vector2Int(Screen.width, Screen.height);
    }

    /// <summary>
    /// Full screen covers the whole display; the strips are windows: a horizontal strip spans the
    /// work area's width, a vertical one its height, and a square takes the smaller side of the
    /// current size; each at the anchored side.
    /// </summary>
    public void HandleWindowChange(StripType stripType)
    {
        DisplayInfo display = Screen.mainWindowDisplayInfo;
        if (stripType == StripType.FullScreen)
        {
            Screen.SetResolution(display.width, display.height, FullScreenMode.FullScreenWindow);
            return;
        }

        RectInt area = display.workArea;
        Vector2Int size = setRes == Vector2Int.zero ? new Vector2Int(Screen.width, Screen.height) : setRes;
        switch (stripType)
        {
            case StripType.Horizontal:
                size.x = area.width;
                break;
            case StripType.Vertical:
                size.y = area.height;
                break;
            case StripType.Square:
                size.x = size.y = Mathf.Min(size.x, size.y);
                break;
        }
        setRes = new Vector2Int(Mathf.Clamp(size.x, MinWindowSize, area.width), Mathf.Clamp(size.y, MinWindowSize, area.height));
        // The strip goes to the anchored side of the work area (Manager.anchorPos: x -1 left, 1 right;
        // y -1 top, 1 bottom); a strip that fills a side of the work area starts at that side.
        Vector2 anchor = Manager.instance.anchorPos;
        if (anchor.x != 0 || setRes.x == area.width) setPlaceWidth = anchor.x > 0 ? area.width - setRes.x : 0;
        if (anchor.y != 0 || setRes.y == area.height) setPlaceHeight = anchor.y > 0 ? area.height - setRes.y : 0;

        Screen.SetResolution(setRes.x, setRes.y, FullScreenMode.Windowed);
        WindowPosSet();
    }

    /// <summary>
    /// Puts the window back at the saved place on its display.
    /// </summary>
    public void WindowPosSet()
    {
        if (Screen.fullScreenMode != FullScreenMode.Windowed)
            return;
        DisplayInfo display = Screen.mainWindowDisplayInfo;
        Screen.MoveMainWindowTo(ref display, new Vector2Int(setPlaceWidth, setPlaceHeight));
    }

    /// <summary>
    /// Follows the pointer while the window border is dragged; monitorPos is the pointer on the
    /// display. The first call of a drag records where on the window it was grabbed.
    /// </summary>
    public void MoveWindowedWindow(Vector2Int monitorPos)
    {
        if (!moving)
        {
            moving = true;
            grabOffset = monitorPos - new Vector2Int(setPlaceWidth, setPlaceHeight);
        }
        Vector2Int place = monitorPos - grabOffset;
        setPlaceWidth = place.x;
        setPlaceHeight = place.y;
        WindowPosSet();
    }

    /// <summary>
    /// Ends a drag with the window at the pointer's last place.
    /// </summary>
    public void FinishMoving(Vector2Int monitorPos)
    {
        MoveWindowedWindow(monitorPos);
        moving = false;
    }

    /// <summary>
    /// Grows or shrinks the window by the pointer's movement on the grabbed side. Dragging the top
    /// or left side also moves the window, so the opposite side stays where it is.
    /// </summary>
    public void ResizeWindowedWindow(Vector2Int delta, SideGrabbed side)
    {
        Vector2Int size = setRes;
        Vector2Int place = new Vector2Int(setPlaceWidth, setPlaceHeight);
        switch (side)
        {
            case SideGrabbed.Right: size.x += delta.x; break;
            case SideGrabbed.Bottom: size.y += delta.y; break;
            case SideGrabbed.Left: size.x -= delta.x; place.x += delta.x; break;
            case SideGrabbed.Top: size.y -= delta.y; place.y += delta.y; break;
            default: return;
        }
        if (size.x < MinWindowSize || size.y < MinWindowSize)
            return;

        setRes = size;
        setPlaceWidth = place.x;
        setPlaceHeight = place.y;
        Screen.SetResolution(setRes.x, setRes.y, FullScreenMode.Windowed);
        WindowPosSet();
    }
}
