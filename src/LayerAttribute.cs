/*
 * An empty PropertyAttribute marker, applied below to SpriteOverseer.avoidLayer; it holds no data.
 */
using UnityEngine;

public class LayerAttribute : PropertyAttribute
{
}
