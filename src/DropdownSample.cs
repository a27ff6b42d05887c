/*
 * On a button click, writes both dropdowns' selected indices into a text field, or writes an error
 * when the placeholder dropdown has no selection.
 */
using TMPro;
using UnityEngine;

public class DropdownSample : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI   text;

    [SerializeField] private TMP_Dropdown dropdownWithoutPlaceholder;

    [SerializeField] private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        // Only the placeholder dropdown is checked. Values 2 and 0 show as "Selected values:\n2 -
        // 0".
        text.text = dropdownWithPlaceholder.value > -1
            ? "Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value
            : "Error: Please make a selection";
    }
}
