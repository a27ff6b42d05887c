/*
 * MonoBehaviour holding the UI references and state flags for one recipe entry, with no methods,
 * so its public fields are its only state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RecipeDataHolder : MonoBehaviour
{
    public TMP_Text timerText;
    public Image requiredImage;
    public Image outputImage;
    public RectTransform rectTransform;
    public GameObject obj;
    public GameObject requiredOverlay;
    public GameObject outputOverlay;
    public bool requiredUnlocked;
    public bool outputUnlocked;
    public bool wasSorted;
    public bool inVisibleRange;
    public bool isActive;
    /// <summary>
    /// Starts true, while every other flag starts false by default.
    /// </summary>
    public bool isVisible = true;
}
