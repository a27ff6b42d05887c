/*
 * Drives the desktop window through static Screen and Input state: strip shape, anchor side, main
 * display, top-most, and moving or resizing by dragging the border handlers. WindowedGame starts a
 * game at a requested size and anchors it to the left. Drag simulates a press, a move and a
 * release over a border across several frames. Pointer turns display coordinates into window-local
 * ones. Dispose puts the pointer, window, displays and TransparentWindow's static values back, so
 * each test starts from a 1920x1080 windowed screen on the first display.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// Job 25: the desktop window (strip, anchor, monitor, top-most, drag-move and drag-resize of the border).
public class WindowTests : IDisposable
{
    /// <summary>
    /// This is read once when the class loads, before any test changes it, so Dispose can restore
    /// the first display.
    /// </summary>
    static readonly DisplayInfo display1 = Screen.mainWindowDisplayInfo;

    // The window, display and pointer are the machine's (static): each test leaves them as it found them.
    public void Dispose()
    {
        Input.SetKey(KeyCode.Mouse0, false);
        Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
        Screen.mainWindowDisplayInfo = display1;
        // Only the first display is kept: with two entries, one is removed starting at index 1.
        Screen.displays.RemoveRange(1, Screen.displays.Count - 1);
        Screen.mainWindowPosition = Vector2Int.zero;
        TransparentWindow.setPlaceWidth = TransparentWindow.setPlaceHeight = 0;
        TransparentWindow.setRes = Vector2Int.zero;
    }

    // The pointer at a place on the display, given to the game as a position inside the window.
    static void Pointer(int x, int y)
    {
        Vector2Int window = Screen.mainWindowPosition;
        // Display y grows downward but the pointer's y grows upward from the window bottom, so y
        // is flipped against Screen.height and shifted by the window position. For example, with
        // the window at (200, 100) and a 1080 height, display point (500, 120) becomes (300,
        // 1060).
        Input.mousePosition = new Vector3(x - window.x, Screen.height - y + window.y);
    }

    static Manager WindowedGame(int width = 800, int height = 600)
    {
        // The requested size is set before the game starts.
        TransparentWindow.setRes = new Vector2Int(width, height);
        Manager manager = GameScene.Start();
        manager.Settings_ChangeAnchorPos(3); // left: a vertical strip, a window
        return manager;
    }

    // The scene's border that the pointer enters: the mover, or the resizer of the given side.
    static WindowBorderHandler Border(SideGrabbed side = SideGrabbed.None) =>
        Array.Find(UnityEngine.Object.FindObjectsByType<WindowBorderHandler>(FindObjectsSortMode.None),
            b => side == SideGrabbed.None ? b.windowMover : b.windowResizer && b.sideOfResize == side);

    static void Drag(WindowBorderHandler border, int fromX, int fromY, int toX, int toY)
    {
        // The border is told the pointer entered before the button goes down. The press is held
        // for two frames before the move, and one frame runs after the move and one after the
        // release.
        border.OnPointerEnter(null);
        Pointer(fromX, fromY);
        Input.SetKey(KeyCode.Mouse0, true);
        GameScene.Frames(2);
        Pointer(toX, toY);
        GameScene.Frames(1);
        Input.SetKey(KeyCode.Mouse0, false);
        GameScene.Frames(1);
        border.OnPointerExit(null);
    }

    [Fact]
    public void DraggingTheWindowBorderMovesTheWindow()
    {
        WindowedGame();

        Drag(Border(), 300, 20, 500, 120);

        // A drag of (200, 100) moves the window from the origin to (200, 100) and stores the same
        // offsets in setPlaceWidth and setPlaceHeight.
        Assert.Equal(new Vector2Int(200, 100), Screen.mainWindowPosition);
        Assert.Equal(200, TransparentWindow.setPlaceWidth);
        Assert.Equal(100, TransparentWindow.setPlaceHeight);
    }

    [Fact]
    public void DraggingASideResizesTheWindowAndRefusesTooSmall()
    {
        WindowedGame();
        WindowBorderHandler side = Border(SideGrabbed.Left);

        // The left side dragged right shrinks the window and moves it, so its right side stays.
        Drag(side, 0, 500, 50, 500);
        // Dragging 50 to the right gives 800 - 50 = 750, and the window's x grows by 50.
        Assert.Equal(750, Screen.width);
        Assert.Equal(new Vector2Int(50, 0), Screen.mainWindowPosition);

        // A drag that would leave the window under 100 pixels wide changes nothing.
        Drag(side, 50, 500, 760, 500);
        // Moving from 50 to 760 is 710 more, which would leave 750 - 710 = 40 pixels, so width and
        // position stay.
        Assert.Equal(750, Screen.width);
        Assert.Equal(new Vector2Int(50, 0), Screen.mainWindowPosition);
    }

    [Fact]
    public void StripButtonCyclesStripShapes()
    {
        Manager manager = WindowedGame(800, 600);
        manager.currentStripType = StripType.FullScreen;
        manager.Settings_SetStripType();
        // From full screen, the button goes to a windowed horizontal strip as wide as the 1920
        // display.
        Assert.Equal(StripType.Horizontal, manager.currentStripType);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal(1920, Screen.width);

        manager.Settings_SetStripType();
        Assert.Equal(StripType.Vertical, manager.currentStripType);
        Assert.Equal(1080, Screen.height);

        TransparentWindow.setRes = new Vector2Int(800, 600);
        manager.Settings_SetStripType();
        Assert.Equal(StripType.Square, manager.currentStripType);
        // Square takes the smaller side of setRes, so 800x600 becomes 600x600.
        Assert.Equal((600, 600), (Screen.width, Screen.height));

        // Past the last shape it wraps to a horizontal strip, never to full screen.
        manager.Settings_SetStripType();
        Assert.Equal(StripType.Horizontal, manager.currentStripType);
    }

    [Fact]
    public void FullScreenCoversTheDisplayAndLeavingItRestoresTheStrip()
    {
        Manager manager = WindowedGame();
        manager.Settings_EnableFullScreen();
        Assert.Equal(StripType.FullScreen, manager.currentStripType);
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        Assert.Equal((1920, 1080), (Screen.width, Screen.height));

        manager.Settings_EnableFullScreen();
        // Leaving full screen returns to the vertical strip set by WindowedGame's left anchor.
        Assert.Equal(StripType.Vertical, manager.currentStripType);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
    }

    [Fact]
    public void AnchorSetsTheStripAndPutsItAtTheAnchoredSide()
    {
        Manager manager = WindowedGame();
        manager.Settings_ChangeAnchorPos(1); // right
        Assert.Equal(StripType.Vertical, manager.currentStripType);
        Assert.Equal(1f, manager.anchorPos.x);
        Assert.Equal((800, 1080), (Screen.width, Screen.height));
        // The vertical strip is 800 wide and as tall as the display, so its x is 1920 - 800 =
        // 1120.
        Assert.Equal(new Vector2Int(1120, 0), Screen.mainWindowPosition);

        TransparentWindow.setRes = new Vector2Int(800, 600);
        manager.Settings_ChangeAnchorPos(2); // bottom keeps x
        Assert.Equal(StripType.Horizontal, manager.currentStripType);
        // x stays 1 from the right anchor, and y becomes 1 for the bottom.
        Assert.Equal(new Vector2(1, 1), manager.anchorPos);
        Assert.Equal((1920, 600), (Screen.width, Screen.height));
        // The horizontal strip spans the width at x 0, and its y is 1080 - 600 = 480.
        Assert.Equal(new Vector2Int(0, 480), Screen.mainWindowPosition);

        manager.Settings_ChangeAnchorPos(0); // top
        Assert.Equal(Vector2Int.zero, Screen.mainWindowPosition);
    }

    [Fact]
    public void DisplayButtonMovesTheWindowToTheNextDisplayAndWraps()
    {
        // The second display sits to the right of the first, and RefreshDisplays is called so the
        // manager sees it.
        Screen.displays.Add(new DisplayInfo { name = "Display 2", width = 2560, height = 1440, workArea = new RectInt(1920, 0, 2560, 1400) });
        Manager manager = WindowedGame();
        manager.RefreshDisplays();

        manager.Settings_ChangeMainDisplay(1);
        // Three frames pass for the move to apply. The second step of 1 wraps back to Display 1.
        GameScene.Frames(3);
        Assert.Equal("Display 2", Screen.mainWindowDisplayInfo.name);
        Assert.Equal("Display 2", manager.displayText.text);

        manager.Settings_ChangeMainDisplay(1);
        GameScene.Frames(3);
        Assert.Equal("Display 1", Screen.mainWindowDisplayInfo.name);
    }

    [Fact]
    public void TopMostToggleIsSavedWithTheMenuFile()
    {
        Manager manager = WindowedGame();
        manager.Settings_EnableTopMost();
        GameScene.Frames(3);
        Assert.Same(manager.focusButtonCheckBoxes[1], manager.topMostCheckBox.sprite);

        // The menu save is run to its end before the file is read back.
        GameScene.RunUntil(SaveManager.DoSave(SaveManager.SaveType.Menu));
        Assert.True(SaveSystem.Load(Path.Combine(GameScene.SaveFolder, "main_gamesavefileEn.dat")).saveTopMost);
    }
}
