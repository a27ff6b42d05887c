/*
 * Animates a fog shader on a UI raw image. Start clones the reference material so the per-frame
 * values never touch the shared asset, and Update pushes elapsed time, both strengths and the tile
 * scale into that clone every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WeatherFogController : MonoBehaviour
{
    [Range(0f, 1f)] public float fogStrength = 0.5f;
    [Range(0f, 1f)] public float baseOverlayStrength = 0.2f;

    public Vector2 windDir = new Vector2(1f, 0.2f);
    public Vector2 tileScale = new Vector2(0.2f, 0.2f);

    public Material fogMaterialRef;
    [ReadOnly, SerializeField]
    Material fogMat;
    
    float timeOffset;
    public RawImage rawImag;

    public static WeatherFogController instance;

    void Start()
    {
        fogMat = Instantiate(fogMaterialRef);
        rawImag.material = fogMat;
        fogMat.SetFloat("_PixelSize", 0.0625f);
        // Set after the clone is assigned, so code using this handle finds a ready material.
        instance = this;
    }

    void Update()
    {
        // --- Motion Control ---
        timeOffset += Time.deltaTime;

        // --- Apply to Material ---
        fogMat.SetFloat("_TimeOffset", timeOffset);
        fogMat.SetFloat("_FogStrength", fogStrength);
        fogMat.SetFloat("_BaseColorStrength", baseOverlayStrength);
        // Only x and y carry the tiling; z and w are sent as zero.
        fogMat.SetVector("_TileScale", new Vector4(tileScale.x, tileScale.y, 0f, 0f));
    }
}
