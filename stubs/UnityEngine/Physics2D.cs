// Stand-in for the Unity engine's 2D physics (Rigidbody2D, Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D, Physics2D.Raycast): no simulation; a body moves its transform, and a raycast finds the collider whose shape holds its origin.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void MovePosition(Vector2 position) => this.position = position;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        // The shape's centre in world space.
        protected Vector2 WorldCenter
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y);
            }
        }

        public virtual bool OverlapPoint(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public override bool OverlapPoint(Vector2 point)
        {
            Vector3 s = transform.lossyScale;
            Vector2 d = point - WorldCenter;
            return Mathf.Abs(d.x) <= Mathf.Abs(size.x * s.x) / 2f && Mathf.Abs(d.y) <= Mathf.Abs(size.y * s.y) / 2f;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        public override bool OverlapPoint(Vector2 point)
        {
            Vector3 s = transform.lossyScale;
            return Vector2.Distance(point, WorldCenter) <= radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        readonly List<Vector2[]> paths = new List<Vector2[]>();

        // The game sets the number of paths through shapeCount (one shape per path here).
        public int shapeCount
        {
            get => paths.Count;
            set
            {
                while (paths.Count > value) paths.RemoveAt(paths.Count - 1);
                while (paths.Count < value) paths.Add(new Vector2[0]);
            }
        }

        public void SetPath(int index, Vector2[] points) => paths[index] = points;

        // Inside any path (even-odd rule), in the collider's local space.
        public override bool OverlapPoint(Vector2 point)
        {
            Vector3 s = transform.lossyScale;
            Vector2 p = point - WorldCenter;
            p = new Vector2(p.x / s.x, p.y / s.y);
            foreach (Vector2[] path in paths)
            {
                bool inside = false;
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                    if ((path[i].y > p.y) != (path[j].y > p.y) && p.x < (path[j].x - path[i].x) * (p.y - path[i].y) / (path[j].y - path[i].y) + path[i].x)
                        inside = !inside;
                if (inside) return true;
            }
            return false;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        // The game casts along +z only (a 2D direction of zero), so the hit is the first enabled
        // collider on the mask's layers, within the depth band, whose shape holds the origin.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            foreach (Collider2D c in Object.FindObjectsByType<Collider2D>(FindObjectsSortMode.None))
            {
                float z = c.transform.position.z;
                if (c.isActiveAndEnabled && (layerMask & (1 << c.gameObject.layer)) != 0 && z >= minDepth && z <= maxDepth && c.OverlapPoint(origin))
                    return new RaycastHit2D { collider = c };
            }
            return default;
        }
    }
}
