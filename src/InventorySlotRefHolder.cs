/*
 * Holds inspector-assigned references to one inventory slot's UI parts (button, texts, image,
 * overlay, hover handlers, label) so other scripts can reach them directly.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventorySlotRefHolder : MonoBehaviour
{
    public ButtonHover hoverRef;
    public Translator mainTranslator;
    public RectTransform overlay;
    public TMP_Text valueText;

    public Button button;
    public TMP_Text nameText;
    public TMP_Text amountText;
    public TMP_Text amountShadowText;
    public Image image;
    public ButtonHover slotHoverRef;
    public GameObject waterPlantLabel;
}
