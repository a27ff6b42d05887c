/*
 * Holds an array of sprite atlases assigned in the Inspector. The component has no behavior of its
 * own.
 */
using UnityEngine;
using UnityEngine.U2D;

public class AtlasHolder : MonoBehaviour
{
    
    public SpriteAtlas[] atlases;
}
