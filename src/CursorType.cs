/*
 * Names the cursor states, numbered from 0 in order with Empty first.
 */
using UnityEngine;


public enum CursorType
{
    Empty, Base, Hovering, Holding, Moving, ResizeHorizontal, ResizeVertical, BuildMove, Destruction, AxeExpand, SickleHarvest,
}
