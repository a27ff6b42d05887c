/*
 * Holds the Inspector-assigned references for one shop slot: its hover and translator components,
 * its text fields, image, notification and label objects, plus its cost and building flag.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class ShopSlotRefHolder : MonoBehaviour
{
    public ButtonHover hoverRef;
    public Translator mainTranslator;
    public TMP_Text  titleText;
    public TMP_Text  descriptionText;
    public TMP_Text  costText;
    public TMP_Text  costShadowText;
    public Image     image;
    public GameObject notif;
    public int       cost;
    public bool isBuilding;
    public GameObject waterPlantLabel;
}
