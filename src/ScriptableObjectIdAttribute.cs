/*
 * Empty marker attribute for tagging serialized fields; it carries no data of its own.
 */
using UnityEngine;

public class ScriptableObjectIdAttribute : PropertyAttribute
{
}
