using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attach this once per vine root. Drives a chain of Transforms created in the Editor:
/// Segment[0] → Segment[1] → ... → Segment[n-1]
/// Each segment rotates; tips can sway due to bending. Designed for 2D.
/// </summary>
public class VineChainSway : MonoBehaviour
{
    [Header("Base Angle Source")] public Transform baseAngleSource;
    
    [Header("Segments (Top -> Bottom)")]
    public List<Transform> segments = new List<Transform>();

    [Header("Layout")]
    public bool lockSegmentSpacing = true;
    public float segmentLength = 1f;

    [Header("Hierarchy")]
    public bool enforceChainParenting = true;

    [Header("Per-vine variations")]
    public float amplitudeScale = 1f;
    public float randomPhase;

    /// <summary>
    /// Null-safe check; SegmentCount and Segments assume the list exists, so callers test this
    /// first.
    /// </summary>
    public bool HasSegments => segments != null && segments.Count > 0;
    public int SegmentCount => segments.Count;
    public bool LockSegmentSpacing => lockSegmentSpacing;
    public float SegmentLength => segmentLength;
    public float AmplitudeScale => amplitudeScale;
    public float RandomPhase => randomPhase;
    public List<Transform> Segments => segments;

    void Reset()
    {
        AutoPopulateSegments();
    }

    void OnValidate()
    {
        // OnValidate just auto-populates when empty.
        if (segments == null || segments.Count == 0)
            AutoPopulateSegments();
    }

    void Awake()
    {
        // Zero counts as unset, so each vine gets a random phase between 0 and 2π and vines don't
        // sway in lockstep.
        if (randomPhase == 0f)
            randomPhase = Random.value * Mathf.PI * 2f;

        if (segments == null || segments.Count == 0)
            AutoPopulateSegments();

        if (enforceChainParenting)
            EnsureChainParenting();
    }

    void OnEnable()
    {
        if (VineSwayManager.Instance)
            VineSwayManager.Instance.Register(this);

        // Safety net: catch vines that get enabled late in the frame (e.g., activated by scripts)
        StartCoroutine(RegisterNextFrame());
    }

    /// <summary>
    /// Covers vines enabled before the manager's Awake set Instance; Register ignores duplicates,
    /// so registering twice is harmless.
    /// </summary>
    IEnumerator RegisterNextFrame()
    {
        yield return null;
        if (VineSwayManager.Instance)
            VineSwayManager.Instance.Register(this);
    }

    void OnDisable()
    {
        if (VineSwayManager.Instance)
            VineSwayManager.Instance.Unregister(this);
    }

    public float ReadBaseAngleDeg()
    {
        if (!baseAngleSource) return 0f;
        float ang = baseAngleSource.localEulerAngles.z;
        // Maps 0..360 to -180..180, e.g. 350 becomes -10, so small tilts to either side stay
        // small.
        if (ang > 180f) ang -= 360f;
        return ang;
    }
    
    void AutoPopulateSegments()
    {
        // Default: find all child Transforms (recursively)
        segments = new List<Transform>();
        // Inactive children are skipped, and the root itself is returned too, hence the check
        // below.
        var all = GetComponentsInChildren<Transform>();
        foreach (var t in all)
        {
            if (t == transform) continue;
            segments.Add(t);
        }
    }

    /// <summary>
    /// Ensures each segment's parent is the previous in the list, and first child is this transform.
    /// </summary>
    public void EnsureChainParenting()
    {
        for (int i = 0; i < segments.Count; i++)
        {
            // Reparenting with worldPositionStays false keeps local values, so segments may move
            // in world space.
            Transform desiredParent = (i == 0) ? transform : segments[i - 1];
            if (segments[i] && segments[i].parent != desiredParent)
                segments[i].SetParent(desiredParent, false);

            // Optional spacing so a rect-like vine is laid out vertically in 2D.
            if (lockSegmentSpacing && segments[i])
                segments[i].localPosition = (i == 0) ? Vector3.zero : new Vector3(0f, -segmentLength, 0f);
        }
    }
}
