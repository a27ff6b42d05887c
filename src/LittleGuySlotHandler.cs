/*
 * Serialized fields tie one slot to a guy and its buttons.
 */
using UnityEngine.UI;
using UnityEngine;

public class LittleGuySlotHandler : MonoBehaviour
{
    public LittleGuy littleGuyRef;
    public Button[] focusButtons;
}
