using UnityEngine;

[System.Serializable]
public class CloudData
{
    public SpriteRenderer cloudSpriteRenderer;
    public Transform cloudTransform;
    public int textureWidth;
    public int textureHeight;
    public float pixelsPerUnit;
    /// <summary>
    /// Each byte packs eight pixel bits, read as byte rectIndex &gt;&gt; 3 and bit rectIndex &amp;
    /// 7.
    /// </summary>
    public byte[] bitMask; // Packed bits for cloud coverage
    public Matrix4x4 worldToLocal; // Matrix for converting world to local space
    /// <summary>
    /// Pivot in texture pixels, added after scaling local units by pixelsPerUnit.
    /// </summary>
    public Vector2 cachedPivot;
    public Rect cachedRect;
    public Vector2Int prevMinCell;
    public Vector2Int prevMaxCell;
}
