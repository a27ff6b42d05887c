/*
 * Serializable grabbed sides, with None at 0 before Top, Left, Right and Bottom.
 */
using System;

[Serializable]
public enum SideGrabbed
{
    None, Top, Left, Right, Bottom
}
