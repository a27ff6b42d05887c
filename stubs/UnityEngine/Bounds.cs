// Stand-in for UnityEngine.Bounds and BoundsInt (Unity engine): axis-aligned boxes, float (centre/size) and integer cells (position/size).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        /// <summary>
        /// extents is private in this stub, while Unity's Bounds has a public extents property that
        /// can also be set.
        /// </summary>
        private Vector3 extents => size * 0.5f;
        public Vector3 min { get => center - extents; set => SetMinMax(value, max); }
        public Vector3 max { get => center + extents; set => SetMinMax(min, value); }

        private void SetMinMax(Vector3 lo, Vector3 hi)
        {
            size = hi - lo;
            center = lo + size * 0.5f;
        }

        public bool Contains(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
        }

        public override string ToString() => "Center: " + center + ", Extents: " + extents;
    }

    [Serializable]
    public struct BoundsInt
    {
        public Vector3Int position;
        public Vector3Int size;

        public BoundsInt(Vector3Int position, Vector3Int size) { this.position = position; this.size = size; }

        public int xMin => Math.Min(position.x, position.x + size.x);
        public int yMin => Math.Min(position.y, position.y + size.y);
        /// <summary>
        /// zMin and zMax are private here, while Unity's BoundsInt exposes both publicly, like the
        /// x and y limits.
        /// </summary>
        private int zMin => Math.Min(position.z, position.z + size.z);
        public int xMax => Math.Max(position.x, position.x + size.x);
        public int yMax => Math.Max(position.y, position.y + size.y);
        private int zMax => Math.Max(position.z, position.z + size.z);

        public bool Contains(Vector3Int p) =>
            p.x >= xMin && p.y >= yMin && p.z >= zMin && p.x < xMax && p.y < yMax && p.z < zMax;

        public override string ToString() => "Position: " + position + ", Size: " + size;
    }
}
