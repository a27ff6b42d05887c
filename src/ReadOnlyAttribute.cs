/*
 * A property attribute with no members; Animal and BoostFish_3 mark fields with it.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{
}
