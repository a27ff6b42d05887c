/*
 * Holds references to title text, cost text and a seed-purchase button image.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AreaPlantRefHolder : MonoBehaviour
{
    public TMP_Text title;
    public TMP_Text cost;
    public Image purchaseSeedsButtonSprite;
}
