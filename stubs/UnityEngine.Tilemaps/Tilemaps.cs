// Stand-in for UnityEngine.Tilemaps (Unity engine): tile assets, a Tilemap that stores its cells (tile, colour, transform, flags, collider type) with Unity's bounds rules, and a TilemapCollider2D that holds the cells whose tiles have a collider.
using System;
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
        public enum ColliderType { None, Sprite }

        public Sprite sprite;
        public Color color = Color.white;
        public ColliderType colliderType = ColliderType.Sprite;
    }

    [Flags]
    public enum TileFlags { None = 0 }

    public struct TileChangeData
    {
        public Vector3Int position { get; set; }
        public TileBase tile { get; set; }
        public Color color { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class GridLayout : Behaviour
    {
        // Cells are one unit square on the XY plane, counted from the layout's position; z is one layer.
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 p = worldPosition - transform.position;
            return new Vector3Int(Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y), 0);
        }

        public Vector3 CellToWorld(Vector3Int cellPosition)
        {
            return transform.position + new Vector3(cellPosition.x, cellPosition.y, 0f);
        }
    }

    public class Tilemap : GridLayout
    {
        class Cell
        {
            public TileBase tile;
            public Color color;
            public Matrix4x4 transform;
            public TileFlags flags;
            public Tile.ColliderType colliderType;
        }

        readonly Dictionary<Vector3Int, Cell> cells = new Dictionary<Vector3Int, Cell>();
        // Bounds grow as tiles are set and shrink only on CompressBounds or ClearAllTiles, as in Unity.
        Vector3Int boundsMin, boundsMax;
        bool hasBounds;

        public Color color { get; set; } = Color.white;

        public BoundsInt cellBounds => new BoundsInt(boundsMin, boundsMax - boundsMin);

        public Bounds localBounds
        {
            get
            {
                Vector3 min = boundsMin, max = boundsMax;
                min.z = 0f; max.z = 0f;
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) { cells.Remove(position); return; }
            Tile t = tile as Tile;
            cells[position] = new Cell
            {
                tile = tile,
                color = t != null ? t.color : Color.white,
                transform = Matrix4x4.identity,
                colliderType = t != null ? t.colliderType : Tile.ColliderType.None,
            };
            Grow(position);
        }

        public void SetTiles(TileChangeData[] tileChangeData, bool ignoreLockFlags)
        {
            foreach (TileChangeData change in tileChangeData)
            {
                SetTile(change.position, change.tile);
                if (cells.TryGetValue(change.position, out Cell cell))
                {
                    cell.color = change.color;
                    cell.transform = change.transform;
                }
            }
        }

        public TileBase GetTile(Vector3Int position) => cells.TryGetValue(position, out Cell cell) ? cell.tile : null;

        // A cell whose tile has a collider (its collider type is not None), as the tilemap's collider shapes cover.
        internal bool HasCollider(Vector3Int position) => cells.TryGetValue(position, out Cell cell) && cell.colliderType != Tile.ColliderType.None;

        public bool HasTile(Vector3Int position) => cells.ContainsKey(position);

        public Sprite GetSprite(Vector3Int position) => (GetTile(position) as Tile)?.sprite;

        public void ClearAllTiles()
        {
            cells.Clear();
            boundsMin = boundsMax = Vector3Int.zero;
            hasBounds = false;
        }

        public void CompressBounds()
        {
            boundsMin = boundsMax = Vector3Int.zero;
            hasBounds = false;
            foreach (Vector3Int position in cells.Keys) Grow(position);
        }

        public void SetColor(Vector3Int position, Color color)
        {
            if (cells.TryGetValue(position, out Cell cell)) cell.color = color;
        }

        public Color GetColor(Vector3Int position) => cells.TryGetValue(position, out Cell cell) ? cell.color : Color.white;

        public void SetTileFlags(Vector3Int position, TileFlags flags)
        {
            if (cells.TryGetValue(position, out Cell cell)) cell.flags = flags;
        }

        public void SetTransformMatrix(Vector3Int position, Matrix4x4 transform)
        {
            if (cells.TryGetValue(position, out Cell cell)) cell.transform = transform;
        }

        public void SetColliderType(Vector3Int position, Tile.ColliderType colliderType)
        {
            if (cells.TryGetValue(position, out Cell cell)) cell.colliderType = colliderType;
        }

        // Refreshing takes each cell's collider type from its tile again.
        public void RefreshAllTiles()
        {
            foreach (Cell cell in cells.Values)
                cell.colliderType = cell.tile is Tile t ? t.colliderType : Tile.ColliderType.None;
        }

        void Grow(Vector3Int position)
        {
            if (!hasBounds)
            {
                boundsMin = boundsMax = position;
                hasBounds = true;
            }
            boundsMin = new Vector3Int(Math.Min(boundsMin.x, position.x), Math.Min(boundsMin.y, position.y), Math.Min(boundsMin.z, position.z));
            boundsMax = new Vector3Int(Math.Max(boundsMax.x, position.x + 1), Math.Max(boundsMax.y, position.y + 1), Math.Max(boundsMax.z, position.z + 1));
        }
    }

    public class TilemapRenderer : Renderer
    {
    }

    public class TilemapCollider2D : Collider2D
    {
        // No physics runs here, so there are no collider shapes to rebuild.
        public void ProcessTilemapChanges() { }

        // The shape is the tilemap's cells whose tiles have a collider.
        public override bool OverlapPoint(Vector2 point)
        {
            Tilemap tilemap = GetComponent<Tilemap>();
            return tilemap != null && tilemap.HasCollider(tilemap.WorldToCell(point));
        }
    }
}
