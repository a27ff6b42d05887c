/*
 * Declares an empty MonoBehaviour that holds no fields or methods.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISwitch : MonoBehaviour
{
}
