/*
 * Gives a sprite a liquid-fill look through a material it creates at start from the
 * "Custom/JigglyBlobbySprite" shader. Every Update copies the public settings into that material.
 * It also sends the object's velocity, measured from frame-to-frame movement and smoothed, so the
 * shader can react to motion. LateUpdate keeps the linked SpriteMask using guyRenderer's current
 * sprite. The setters clamp values into range, AnimateFillTo eases fillLevel over time, and the
 * material is destroyed with the component.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SpriteRenderer))]
public class LiquidFillController : MonoBehaviour
{
    [Header("Liquid Settings")]
    [Range(0f, 1f)]
    public float fillLevel = 0.5f;

    [Range(0f, 1f)]
    public float liquidTransparency = 0.8f;

    [Range(0f, 1f)]
    [Tooltip("Controls the alpha of the original sprite (0 = invisible sprite, 1 = full sprite)")]
    public float spriteAlpha = 1f;

    public Color liquidColor = new Color(0.2f, 0.6f, 1f, 0.8f);

    [Header("Wave Settings")]
    [Range(0f, 0.05f)]
    public float waveAmplitude = 0.01f;

    [Range(0f, 10f)]
    public float waveFrequency = 2f;

    [Range(0f, 5f)]
    public float waveSpeed = 1f;

    [Range(0f, 3f)]
    public float movementResponse = 1f;

    [Header("Bubble Settings")]
    [Range(0, 20)]
    public int bubbleCount = 5;

    [Range(0.005f, 0.05f)]
    public float bubbleSize = 0.02f;

    [Range(0f, 2f)]
    public float bubbleSpeed = 0.5f;

    [Range(0f, 1f)]
    public float bubbleAlpha = 0.3f;

    [Header("Movement Tracking")]
    public bool trackMovement = true;

    public float velocitySmoothing = 0.2f;

    [Tooltip("Higher values create more pronounced curves and fill changes")]
    public float curveIntensity = 1f;   

    [Tooltip("Multiplier for vertical movement affecting fill level")]
    public float verticalFillSensitivity = 1f;

    private Material liquidMaterial;
    private SpriteRenderer spriteRenderer;

    // Property IDs for better performance
    private static readonly int FillLevelId = Shader.PropertyToID("_FillLevel");
    private static readonly int LiquidColorId = Shader.PropertyToID("_LiquidColor");
    private static readonly int LiquidAlphaId = Shader.PropertyToID("_LiquidAlpha");
    private static readonly int SpriteAlphaId = Shader.PropertyToID("_SpriteAlpha");
    private static readonly int WaveAmplitudeId = Shader.PropertyToID("_WaveAmplitude");
    private static readonly int WaveFrequencyId = Shader.PropertyToID("_WaveFrequency");
    private static readonly int WaveSpeedId = Shader.PropertyToID("_WaveSpeed");
    private static readonly int MovementMultiplierId = Shader.PropertyToID("_MovementMultiplier");
    private static readonly int BubbleCountId = Shader.PropertyToID("_BubbleCount");
    private static readonly int BubbleSizeId = Shader.PropertyToID("_BubbleSize");
    private static readonly int BubbleSpeedId = Shader.PropertyToID("_BubbleSpeed");
    private static readonly int BubbleAlphaId = Shader.PropertyToID("_BubbleAlpha");
    private static readonly int VelocityId = Shader.PropertyToID("_Velocity");
    private static readonly int PixelsPerUnitId = Shader.PropertyToID("_PixelsPerUnit");

    private Vector3 lastPosition;
    private Vector3 velocity;
    private Vector3 smoothedVelocity;

    public SpriteMask mask;
    public SpriteRenderer guyRenderer;
    Sprite lastSprite;
    void Start()
    {
        // mask must be assigned whenever guyRenderer is, because only guyRenderer is checked.
        if (guyRenderer != null)
        {
            lastSprite = guyRenderer.sprite;
            mask.sprite = lastSprite;
        }
        spriteRenderer = GetComponent<SpriteRenderer>();

        // Shader.Find works by name, so the shader must be included in the build. Each component
        // gets its own material, so the per-instance values below do not leak into other sprites.
        liquidMaterial = new Material(Shader.Find("Custom/JigglyBlobbySprite"));
        spriteRenderer.material = liquidMaterial;

        // The pixels-per-unit value is set once here. UpdateShaderProperties never sends it again.
        liquidMaterial.SetFloat(PixelsPerUnitId, 16f);

        lastPosition = transform.position;

        UpdateShaderProperties();
    }

    void LateUpdate()
    {
        if (guyRenderer != null && guyRenderer.sprite != lastSprite)
        {
            lastSprite = guyRenderer.sprite;
            mask.sprite = lastSprite;
        }
    }
    void Update()
    {
        if (trackMovement)
        {
            Vector3 currentPosition = transform.position;
            // When deltaTime is zero, for example while time is paused, the last velocity is kept
            // and no division by zero happens.
            if (Time.deltaTime > 0f)
                velocity = (currentPosition - lastPosition) / Time.deltaTime;
            lastPosition = currentPosition;

            // This is per-frame exponential smoothing. With the default factor of 0.2, a jump from
            // 0 to 10 gives 2, then 3.6, then 4.88. Lerp clamps the factor, so 0 freezes the value
            // and 1 or more follows the raw velocity.
            smoothedVelocity = Vector3.Lerp(smoothedVelocity, velocity, velocitySmoothing);
        }

        UpdateShaderProperties();
    }

    void UpdateShaderProperties()
    {
        // This does nothing until Start has created the material.
        if (liquidMaterial == null)
            return;

        liquidMaterial.SetFloat(FillLevelId, fillLevel);
        liquidMaterial.SetColor(LiquidColorId, liquidColor);
        liquidMaterial.SetFloat(LiquidAlphaId, liquidTransparency);
        liquidMaterial.SetFloat(SpriteAlphaId, spriteAlpha);
        liquidMaterial.SetFloat(WaveAmplitudeId, waveAmplitude);
        liquidMaterial.SetFloat(WaveFrequencyId, waveFrequency);
        liquidMaterial.SetFloat(WaveSpeedId, waveSpeed);
        liquidMaterial.SetFloat(MovementMultiplierId, movementResponse);
        // The shader receives the bubble count as a float.
        liquidMaterial.SetFloat(BubbleCountId, (float)bubbleCount);
        liquidMaterial.SetFloat(BubbleSizeId, bubbleSize);
        liquidMaterial.SetFloat(BubbleSpeedId, bubbleSpeed);
        liquidMaterial.SetFloat(BubbleAlphaId, bubbleAlpha);


        // Horizontal speed is scaled by curveIntensity and vertical speed by
        // verticalFillSensitivity. For example, moving right at 2 units/s with curveIntensity 1.5
        // sends x = 3.
        Vector4 vel = new Vector4(
            smoothedVelocity.x * curveIntensity,
            smoothedVelocity.y * verticalFillSensitivity,
            0,
            0);
        liquidMaterial.SetVector(VelocityId, vel);
    }

    /// <summary>
    /// These setters clamp to 0..1. Values set directly on the public fields are not clamped.
    /// </summary>
    public void SetFillLevel(float level)
    {
        fillLevel = Mathf.Clamp01(level);
    }
    public void SetLiquidColor(Color color)
    {
        liquidColor = color;
    }
    public void SetTransparency(float alpha)
    {
        liquidTransparency = Mathf.Clamp01(alpha);
    }
    public void SetSpriteAlpha(float alpha)
    {
        spriteAlpha = Mathf.Clamp01(alpha);
    }
    /// <summary>
    /// Each call starts its own coroutine and does not stop earlier ones, so overlapping calls all
    /// write fillLevel every frame. targetLevel is not clamped.
    /// </summary>
    public void AnimateFillTo(float targetLevel, float duration)
    {
        StartCoroutine(AnimateFillCoroutine(targetLevel, duration));
    }

    private IEnumerator AnimateFillCoroutine(float targetLevel, float duration)
    {
        float startLevel = fillLevel;
        float elapsedTime = 0;

        // A duration of zero or less skips the loop and sets the target at once.
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / duration;
            // This is a smoothstep ease, so t = 0.25 gives 0.15625 and t = 0.5 gives 0.5. The last
            // step can overshoot t = 1, and the assignment after the loop lands exactly on the
            // target.
            t = t * t * (3f - 2f * t); 

            fillLevel = Mathf.Lerp(startLevel, targetLevel, t);
            yield return null;
        }

        fillLevel = targetLevel;
    }

    void OnDestroy()
    {
        if (liquidMaterial != null)
        {
            // The material was created by this component in Start, so it is destroyed here along
            // with it.
            DestroyImmediate(liquidMaterial);
        }
    }

    void OnDrawGizmosSelected()
    {
        // smoothedVelocity changes only during play, so the velocity ray is drawn only then.
        if (trackMovement && Application.isPlaying)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawRay(transform.position, smoothedVelocity);
        }
    }
}
