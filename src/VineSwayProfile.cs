/*
 * Holds the shared tuning that the vine sway manager reads each tick: two curves weight the base
 * lean and the sway by a segment's position along its vine, and the scalars set amplitude, speed,
 * phase lag, smoothing and a constant wind bias.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Melvidex/Vine Sway Profile", fileName = "VineSwayProfile")]
public class VineSwayProfile : ScriptableObject
{
    [Header("Angle Distribution")]
    [Tooltip("How the BASE ANGLE contribution grows along the vine (0 at base, 1 at tip).")]
    public AnimationCurve bendCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Tooltip("How the SWAY amplitude grows along the vine (0 at base, 1 at tip).")]
    public AnimationCurve swayCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Tooltip("Multiply the base angle before distributing down the chain.")]
    public float baseAngleScale = 1f; // 1.0 keeps it the same; >1 bigger lean, <1 smaller.

    [Header("Sway")]
    [Tooltip("Tip sway amplitude in degrees, before swayCurve is applied.")]
    public float swayAmplitudeDeg = 6f;

    [Tooltip("Oscillation speed (Hz-ish).")]
    public float swaySpeed = 1.5f;

    [Tooltip("Phase delay added per segment (radians).")]
    public float swayPhasePerSegment = 0.35f;

    [Header("Filtering")]
    [Tooltip("How quickly segments chase their target (bigger = snappier).")]
    public float followSharpness = 10f;

    [Tooltip("Extra damping per segment index (reduces jitter towards tip).")]
    public float perSegmentDamping = 0f;

    [Header("Global Wind (optional bias, degrees)")]
    [Tooltip("A small constant tilt applied via swayCurve taper.")]
    public float externalWindDeg = 0f;

    [Header("Execution")]
    [Tooltip("If true, manager updates in LateUpdate (good for sprites). Otherwise Update.")]
    public bool useLateUpdate = true;
}
