/*
 * Declares a component with no fields or methods, so attaching it adds no behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementBu : MonoBehaviour
{
}
