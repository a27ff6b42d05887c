using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives all VineChainSway chains from a single Update/LateUpdate for perf & consistency.
/// Register/Unregister is handled automatically by VineChainSway.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class VineSwayManager : MonoBehaviour
{
    [Tooltip("Shared settings used by all registered vines.")]
    public VineSwayProfile profile;
    
    [Tooltip("At startup, find all VineChainSway2D in scene (active & inactive) and register.")]
    public bool autoDiscoverOnAwake = true;

    /// <summary>
    /// Set in Awake; the last manager to wake replaces any earlier one.
    /// </summary>
    public static VineSwayManager Instance { get; private set; }

    private readonly List<VineChainSway> _vines = new List<VineChainSway>(128);
    private float _time;

    void Awake()
    {
        Instance = this;
        if (autoDiscoverOnAwake)
        {
            // Includes inactive vines, so they are listed before their own OnEnable runs.
            var found = FindObjectsByType<VineChainSway>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int i = 0; i < found.Length; i++) Register(found[i]);
        }
    }

    public void Register(VineChainSway vine)
    {
        if (!vine) return;
        // Keeps each vine once, since a vine registers both in OnEnable and again a frame later.
        if (!_vines.Contains(vine)) _vines.Add(vine);
    }

    public void Unregister(VineChainSway vine)
    {
        if (!vine) return;
        int i = _vines.IndexOf(vine);
        if (i >= 0) _vines.RemoveAt(i);
    }

    void Update()
    {
        // Exactly one of Update or LateUpdate ticks per frame, chosen by profile.useLateUpdate;
        // with no profile neither runs.
        if (!profile || profile.useLateUpdate) return;
        Tick(Time.deltaTime);
    }

    void LateUpdate()
    {
        if (!profile || !profile.useLateUpdate) return;
        Tick(Time.deltaTime);
    }

    void Tick(float dt)
    {
        if (profile == null || _vines.Count == 0) return;
        if (!SettingsHolder.Wind) return;
        // Clamped so a zero or negative speed still advances slowly; _time feeds Sin directly, so
        // it is in radians.
        _time += dt * Mathf.Max(0.0001f, profile.swaySpeed);

        var bend = profile.bendCurve;
        var sway = profile.swayCurve;
        float baseScale = profile.baseAngleScale;
        float ampBase = profile.swayAmplitudeDeg;
        float phasePerSeg = profile.swayPhasePerSegment;
        // Keeps sharpness positive so smoothing always moves toward the target.
        float follow = Mathf.Max(0.001f, profile.followSharpness);
        float damp = Mathf.Max(0f, profile.perSegmentDamping);
        float extWind = profile.externalWindDeg;

        int vineCount = _vines.Count;
        for (int v = 0; v < vineCount; v++)
        {
            var vine = _vines[v];
            if (!vine || !vine.enabled) continue;
            if (!vine.HasSegments) continue;

            // Root angle (degrees)
            float baseDeg = vine.ReadBaseAngleDeg() * baseScale;
            int segs = vine.SegmentCount;

            // Track previous angular offset to align segment centerlines
            float prevOffset = 0f;

            for (int i = 0; i < segs; i++)
            {
                // Runs 0 at the first segment to 1 at the last, e.g. 5 segments give 0, 0.25, 0.5,
                // 0.75, 1; a single segment gets the tip weight.
                float t = (segs <= 1) ? 1f : (i / (float)(segs - 1));

                // Curves
                float bendW = Mathf.Clamp01(bend.Evaluate(t));
                float swayW = Mathf.Clamp01(sway.Evaluate(t));

                // Sway oscillation (per-vine variation via amplitudeScale)
                float swayPhase = _time + vine.RandomPhase + i * phasePerSeg;
                float swayDeg = Mathf.Sin(swayPhase) * (ampBase * swayW * vine.AmplitudeScale);

                // Target angle (degrees) for this segment
                float target = (baseDeg * bendW) + swayDeg + (extWind * swayW);

                // Convert "global" angle into a locally-offset angle so each link's centerline sits on top of the previous
                float targetOffsetFromParent = target - prevOffset;

                // Smooth toward target with follow & per-segment damping
                var seg = vine.Segments[i];
                if (!seg) continue;
                float cur = seg.localEulerAngles.z;
                if (cur > 180f) cur -= 360f;

                // Damping lowers sharpness toward the tip but never below 0.001.
                float local = Mathf.Max(0.001f, follow - damp * i);
                // Frame-rate independent blend: k = 1 - e^(-sharpness·dt), e.g. sharpness 10 at dt
                // 0.016 gives k ≈ 0.15.
                float k = 1f - Mathf.Exp(-local * Time.deltaTime);
                float next = Mathf.Lerp(cur, targetOffsetFromParent, k);

                // Apply (2D: rotate around Z in local space)
                seg.localRotation = Quaternion.Euler(0, 0, next);

                // Lock chain spacing to stay straight
                if (vine.LockSegmentSpacing)
                {
                    seg.localPosition = (i == 0) ? Vector3.zero : new Vector3(0f, -vine.SegmentLength, 0f);
                }

                // Prepare next iteration
                prevOffset = target;
            }
        }
    }
}
