/*
 * Picks between two font styles: PixelFont is 0 and ReadableFont is 1.
 */
using UnityEngine;

public enum FontStyleVu
{
    PixelFont, ReadableFont
}
