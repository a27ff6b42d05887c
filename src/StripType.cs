/*
 * Strip shapes, with FullScreen at 0, then Horizontal, Vertical and Square.
 */
using UnityEngine;

public enum StripType { FullScreen, Horizontal, Vertical, Square }
