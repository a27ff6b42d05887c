/*
 * Draws a polyline on a UI canvas from child Image objects. Each pair of consecutive points is cut
 * into segmentsPerPoint equal pieces, and each piece is an Image stretched, rotated and centred
 * between its two ends. Every setter stores its value and then calls UpdateLine, which grows or
 * shrinks the pool of child objects to the needed count and repositions all of them. Awake only
 * fills the point list, so no pieces exist until a setter runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UILineRenderer : MonoBehaviour
{
    [Header("Line Settings")]
    [SerializeField]
    private int pointCount = 2;
    [SerializeField]
    private int segmentsPerPoint = 10;
    [SerializeField]
    private float thickness = 2f;
    [SerializeField]
    private Color lineColor = Color.white;
    [SerializeField]
    private bool useWorldSpace;
    [SerializeField]
    private Sprite lineSprite;

    /// <summary>
    /// Points in this object's local UI space, whether given directly or converted from world
    /// positions.
    /// </summary>
    private List<Vector2> points = new List<Vector2>();
    /// <summary>
    /// Child pieces in drawing order; piece k belongs to point k / segmentsPerPoint and the point
    /// after it.
    /// </summary>
    private List<GameObject> segments = new List<GameObject>();
    private RectTransform rectTransform;
    private Canvas canvas;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            rectTransform = gameObject.AddComponent<RectTransform>();
        }

        // The nearest parent canvas supplies the camera that SetPoint uses for world-space
        // conversion.
        canvas = GetComponentInParent<Canvas>();

        // Initialize with the serialized point count, at least 2 points
        for (int i = 0; i < Mathf.Max(2, pointCount); i++)
            points.Add(Vector2.zero);
    }

    public void SetPointCount(int count)
    {
        if (count < 2) count = 2; // Minimum 2 points for a line

        pointCount = count;
        // Pads the list with points at the origin or trims from the end, so earlier points are
        // kept.
        while (points.Count < count)
        {
            points.Add(Vector2.zero);
        }
        while (points.Count > count)
        {
            points.RemoveAt(points.Count - 1);
        }

        UpdateLine();
    }

    public void SetPoint(int index, Vector2 position)
    {
        if (index < 0 || index >= points.Count)
            return;

        // The conversion happens once, when the point is stored. Later camera moves or toggling
        // useWorldSpace don't change points already stored.
        if (useWorldSpace)
        {
            // Convert world position to local position
            Vector2 localPoint;
            // Projects the world position to the screen through the canvas camera, then back into
            // this rectangle's local space.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rectTransform,
                RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, position),
                canvas.worldCamera,
                out localPoint);
            points[index] = localPoint;
        }
        else
        {
            points[index] = position;
        }

        UpdateLine();
    }

    public Vector2 GetPoint(int index)
    {
        if (index < 0 || index >= points.Count)
        {
            Debug.LogWarning($"Index {index} out of range. Point count: {points.Count}");
            return Vector2.zero;
        }
        return points[index];
    }

    public void SetSegmentsPerPoint(int segments)
    {
        // At least one piece per span keeps the lerp fractions in UpdateLine from dividing by
        // zero.
        segmentsPerPoint = Mathf.Max(1, segments);
        UpdateLine();
    }

    public void SetThickness(float newThickness)
    {
        // Thickness becomes each piece's height in UI units, with a floor of 0.1.
        thickness = Mathf.Max(0.1f, newThickness);
        UpdateLine();
    }

    public void SetColor(Color color)
    {
        lineColor = color;
        UpdateLine();
    }

    public void SetUseWorldSpace(bool worldSpace)
    {
        useWorldSpace = worldSpace;
        UpdateLine();
    }

    private void UpdateLine()
    {
        if (points.Count < 2)
            return;

        // For example, 3 points with 10 pieces per span need (3 - 1) * 10 = 20 pieces.
        int totalSegments = (points.Count - 1) * segmentsPerPoint;

        // Create or destroy segments as needed
        while (segments.Count < totalSegments)
        {
            CreateSegment();
        }
        while (segments.Count > totalSegments)
        {
            DestroySegment(segments.Count - 1);
        }

        // Update segments
        int currentSegment = 0;
        for (int i = 0; i < points.Count - 1; i++)
        {
            Vector2 start = points[i];
            Vector2 end = points[i + 1];

            // Calculate intermediate points
            for (int j = 0; j < segmentsPerPoint; j++)
            {
                // Piece j covers fractions j/n to (j+1)/n of its span; with n = 10, piece 3 runs
                // from 0.3 to 0.4 of the way.
                float t1 = (float)j / segmentsPerPoint;
                float t2 = (float)(j + 1) / segmentsPerPoint;

                Vector2 segmentStart = Vector2.Lerp(start, end, t1);
                Vector2 segmentEnd = Vector2.Lerp(start, end, t2);

                UpdateSegment(currentSegment, segmentStart, segmentEnd);
                currentSegment++;
            }
        }
    }

    private void CreateSegment()
    {
        GameObject segment = new GameObject($"LineSegment_{segments.Count}");
        segment.transform.SetParent(transform, false);

        Image imageComponent = segment.AddComponent<Image>();
        // The sprite is set only on creation, so pieces created earlier keep the sprite they were
        // given.
        imageComponent.sprite = lineSprite;
        imageComponent.color = lineColor;
        imageComponent.raycastTarget = false;

        RectTransform rectTransform = segment.GetComponent<RectTransform>();
        // Centred anchors make anchoredPosition relative to the parent's centre. UpdateSegment
        // later replaces this pivot with a centre pivot.
        rectTransform.pivot = new Vector2(0, 0.5f);
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);

        segments.Add(segment);
    }

    private void DestroySegment(int index)
    {
        if (index >= 0 && index < segments.Count)
        {
            // At runtime Destroy defers removal to the end of the frame; in edit mode
            // DestroyImmediate is needed.
            if (Application.isPlaying)
                Destroy(segments[index]);
            else
                DestroyImmediate(segments[index]);

            segments.RemoveAt(index);
        }
    }

    private void UpdateSegment(int index, Vector2 start, Vector2 end)
    {
        if (index >= segments.Count)
            return;

        RectTransform rectTransform = segments[index].GetComponent<RectTransform>();
        Image imageComponent = segments[index].GetComponent<Image>();

        // This is how a colour change from SetColor reaches existing pieces, on the next
        // UpdateLine.
        if (imageComponent.color != lineColor)
        {
            imageComponent.color = lineColor;
        }

        // Calculate segment properties
        Vector2 direction = end - start;
        float length = direction.magnitude;
        Vector2 midPoint = (start + end) / 2;
        // For start (0, 0) and end (10, 10), the length is about 14.14, the midpoint (5, 5) and
        // the angle 45 degrees. The piece becomes a 14.14 by thickness box rotated 45 degrees
        // about its centre.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        // Set position and rotation
        rectTransform.anchoredPosition = midPoint;
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        rectTransform.localRotation = Quaternion.Euler(0, 0, angle);

        // Set size
        rectTransform.sizeDelta = new Vector2(length, thickness);
    }

    /// <summary>
    /// Removes each piece still alive when this component is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        foreach (GameObject segment in segments)
        {
            if (segment != null)
            {
                if (Application.isPlaying)
                    Destroy(segment);
                else
                    DestroyImmediate(segment);
            }
        }
        segments.Clear();
    }

    private void OnDrawGizmos()
    {
        // Gizmos draw only in play mode, as yellow spheres of radius 5 at each point mapped
        // through this transform.
        if (!Application.isPlaying)
            return;

        Gizmos.color = Color.yellow;
        foreach (Vector2 point in points)
        {
            Vector3 worldPoint = transform.TransformPoint(point);
            Gizmos.DrawSphere(worldPoint, 5f);
        }
    }
}
