// Stand-in for the Unity engine's Screen, window and display info, Cursor, QualitySettings and the platform enums: a windowed 1920x1080 game on one display (tests may plug in more); the values can be set and are read back, nothing is shown.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }
    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }
    public enum BatteryStatus { Unknown, Charging, Discharging, NotCharging, Full }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
    }

    public struct DisplayInfo
    {
        public string name;
        public int width;
        public int height;
        public RefreshRate refreshRate;
        public RectInt workArea;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Rect[] cutouts { get; set; } = new Rect[0];

        public static DisplayInfo mainWindowDisplayInfo { get; set; } = new DisplayInfo
        {
            name = "Display 1",
            width = 1920,
            height = 1080,
            refreshRate = { numerator = 60, denominator = 1 },
            workArea = new RectInt(0, 0, 1920, 1080),
        };

        public static Vector2Int mainWindowPosition { get; set; }

        /// <summary>The displays the machine has, in layout order (one; tests may plug in more).</summary>
        public static System.Collections.Generic.List<DisplayInfo> displays { get; } = new System.Collections.Generic.List<DisplayInfo> { mainWindowDisplayInfo };

        public static Resolution currentResolution => new Resolution { width = mainWindowDisplayInfo.width, height = mainWindowDisplayInfo.height };

        public static void GetDisplayLayout(System.Collections.Generic.List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.AddRange(displays);
        }

        /// <summary>
        /// The new size and mode take effect at once here; in Unity the switch happens when the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        /// <summary>
        /// The move takes effect at once here, before the returned operation is awaited; in Unity
        /// the window moves asynchronously.
        /// </summary>
        public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position)
        {
            mainWindowDisplayInfo = display;
            mainWindowPosition = position;
            return new AsyncOperation();
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }
}

namespace UnityEngine
{
    public enum SystemLanguage
    {
        ChineseSimplified, English, French, German, Hungarian, Italian, Japanese, Korean,
        Polish, Portuguese, Russian, Spanish, Turkish, Ukrainian, Unknown,
    }
}
