/*
 * Holds one tutorial step as a ScriptableObject asset read by TutorialHandler. Its flags choose a
 * forced full-screen display or a world-placed one with optional highlighting, and a non-empty
 * textTranslationID replaces textToDisplay.
 */
using TMPro;
using UnityEngine;

[CreateAssetMenu]
public class TutorialDetails : ScriptableObject
{
    public int index;

    public bool highlightAnArea;
    public bool farmArea;
    public bool market;

    public Vector3 pos;

    public string textTranslationID;
    public string textToDisplay;
    public Sprite spriteToDisplay;

    public bool forcedOnScreen;
    public Vector2 rectSizeForTutorialBackground;

    public TextAlignmentOptions textAlignment = TextAlignmentOptions.Center;
}
