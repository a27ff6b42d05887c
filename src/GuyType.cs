using System;
using UnityEngine;

/// <summary>
/// Serializable; values are positional, so append new kinds rather than reorder them.
/// </summary>
[System.Serializable]
public enum GuyType
{
    Undefined,
    None = Undefined, // the name the worker list's sort uses for "all types"
    Starter,
    Wheat,
    Wood,
    Birch,
    Barley,
    Oats,
    Romaine,
    Kale,
    Cabbage,
    Radicchio,
    Organics
}
