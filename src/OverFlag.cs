/*
 * Sets the manager's mouseOverLanguageUI flag while the pointer is over this UI element and clears
 * it when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OverFlag : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public void OnPointerEnter(PointerEventData eventData) {
        Manager.instance.mouseOverLanguageUI = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        Manager.instance.mouseOverLanguageUI = false;
    }
}
