using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Groups the pond tiles into ponds (side-connected tiles) and keeps the decorations floating on
/// them. Each decoration is stored by its prefab name and placement so the save can restore it.
/// </summary>
public class PondDetailManager : MonoBehaviour
{
    public static PondDetailManager Instance;

    public List<Pond> allPonds = new List<Pond>();

    [SerializeField] private List<GameObject> pondObjectPrefabs = new List<GameObject>();
    [SerializeField, Range(0f, 1f)] private float objectChancePerTile = 0.35f;

    private readonly Dictionary<Vector3Int, Pond> pondOfTile = new Dictionary<Vector3Int, Pond>();
    // Saved decorations for tiles that are not ponds yet while a save loads.
    private readonly Dictionary<Vector3Int, List<SaveManager.PondObDetails>> savedObjectsToPlace = new Dictionary<Vector3Int, List<SaveManager.PondObDetails>>();

    [System.Serializable]
    public class Pond
    {
        public List<InternalPondTile> allTilesWithinPond = new List<InternalPondTile>();
    }

    [System.Serializable]
    public class InternalPondTile
    {
        public Vector3Int tilePos;
        public List<PondObject> allObjectsWithin = new List<PondObject>();
    }

    [System.Serializable]
    public class PondObject
    {
        public string storedID;
        public Vector3 startPos;
        public GameObject obRef;
    }

    private void Awake()
    {
        Instance = this;
    }

    public bool HasPond(Vector3Int pos) => pondOfTile.ContainsKey(pos);

    public bool GetPond(Vector3Int pos, out Pond pond) => pondOfTile.TryGetValue(pos, out pond);

    /// <summary>
    /// Registers a new pond tile, joining it to the ponds beside it. A menu tile only gets
    /// decorations and is not tracked. A tile restored from a save gets its saved decorations,
    /// a new one a random one.
    /// </summary>
    public void CheckPondTile(Vector3Int pos, bool menu = false, bool fromSave = false)
    {
        InternalPondTile tile = new InternalPondTile() { tilePos = pos };
        if (menu)
        {
            SpawnRandomObject(tile);
            return;
        }
        if (pondOfTile.ContainsKey(pos)) return;

        AddTileToPonds(tile);

        if (savedObjectsToPlace.TryGetValue(pos, out List<SaveManager.PondObDetails> saved))
        {
            savedObjectsToPlace.Remove(pos);
            PlaceSavedObjects(tile, saved);
        }
        else if (!fromSave)
        {
            SpawnRandomObject(tile);
        }
    }

    public void CheckPondTile(Vector2Int pos, bool menu) => CheckPondTile((Vector3Int)pos, menu);

    /// <summary>
    /// Removes a tile and its decorations; the rest of its pond is regrouped, since it may have
    /// split in two.
    /// </summary>
    public void RemovePondTile(Vector3Int pos)
    {
        if (!pondOfTile.TryGetValue(pos, out Pond pond)) return;

        allPonds.Remove(pond);
        foreach (InternalPondTile t in pond.allTilesWithinPond)
            pondOfTile.Remove(t.tilePos);

        foreach (InternalPondTile t in pond.allTilesWithinPond)
        {
            if (t.tilePos == pos) ClearObjects(t);
            else AddTileToPonds(t);
        }
    }

    /// <summary>
    /// Called for a tile that is no longer a pond: clears any pond entry left at it.
    /// </summary>
    public void CheckPondData(Vector3Int pos)
    {
        savedObjectsToPlace.Remove(pos);
        RemovePondTile(pos);
    }

    /// <summary>
    /// Shows or hides the decorations on a tile (hidden under a bridge).
    /// </summary>
    public void HidePlantsOnTile(Vector3Int pos, bool show)
    {
        if (!pondOfTile.TryGetValue(pos, out Pond pond)) return;

        InternalPondTile tile = pond.allTilesWithinPond.Find(t => t.tilePos == pos);
        foreach (PondObject po in tile.allObjectsWithin)
        {
            if (po.obRef != null) po.obRef.SetActive(show);
        }
    }

    public void HidePlantsOnTile(Vector2Int pos, bool show) => HidePlantsOnTile((Vector3Int)pos, show);

    /// <summary>
    /// Replaces the decorations with the saved ones. Saved tiles that are not ponds yet get theirs
    /// when CheckPondTile registers them.
    /// </summary>
    public void LoadPondData(List<SaveManager.SavePondObjects> savedPonds)
    {
        savedObjectsToPlace.Clear();
        foreach (Pond pond in allPonds)
        {
            foreach (InternalPondTile t in pond.allTilesWithinPond)
                ClearObjects(t);
        }
        if (savedPonds == null) return;

        foreach (SaveManager.SavePondObjects container in savedPonds)
        {
            if (container == null || container.pondObjects == null) continue;
            foreach (SaveManager.InternalPondObject savedTile in container.pondObjects)
            {
                if (GetPond(savedTile.tilePos, out Pond pond))
                    PlaceSavedObjects(pond.allTilesWithinPond.Find(t => t.tilePos == savedTile.tilePos), savedTile.obDetails);
                else
                    savedObjectsToPlace[savedTile.tilePos] = savedTile.obDetails;
            }
        }
    }

    // Adds the tile to the pond beside it, merging every pond it touches into one.
    private void AddTileToPonds(InternalPondTile tile)
    {
        Vector3Int p = tile.tilePos;
        Vector3Int[] sides = { new Vector3Int(p.x + 1, p.y, p.z), new Vector3Int(p.x - 1, p.y, p.z), new Vector3Int(p.x, p.y + 1, p.z), new Vector3Int(p.x, p.y - 1, p.z) };

        Pond pond = null;
        foreach (Vector3Int side in sides)
        {
            if (!pondOfTile.TryGetValue(side, out Pond other) || other == pond) continue;
            if (pond == null)
            {
                pond = other;
                continue;
            }
            foreach (InternalPondTile t in other.allTilesWithinPond)
            {
                pond.allTilesWithinPond.Add(t);
                pondOfTile[t.tilePos] = pond;
            }
            allPonds.Remove(other);
        }
        if (pond == null)
        {
            pond = new Pond();
            allPonds.Add(pond);
        }
        pond.allTilesWithinPond.Add(tile);
        pondOfTile[p] = pond;
    }

    private void SpawnRandomObject(InternalPondTile tile)
    {
        if (pondObjectPrefabs.Count == 0 || Random.value >= objectChancePerTile) return;

        GameObject prefab = pondObjectPrefabs[Random.Range(0, pondObjectPrefabs.Count)];
        Vector3 startPos = new Vector3(tile.tilePos.x + Random.Range(0.2f, 0.8f), tile.tilePos.y + Random.Range(0.2f, 0.8f), 0f);
        PlaceObject(tile, prefab, startPos);
    }

    // Saved ids that match no prefab are skipped.
    private void PlaceSavedObjects(InternalPondTile tile, List<SaveManager.PondObDetails> details)
    {
        if (details == null) return;
        foreach (SaveManager.PondObDetails d in details)
        {
            GameObject prefab = pondObjectPrefabs.Find(x => x != null && x.name == d.obID);
            if (prefab != null) PlaceObject(tile, prefab, d.obPlacement);
        }
    }

    private void PlaceObject(InternalPondTile tile, GameObject prefab, Vector3 startPos)
    {
        GameObject ob = Instantiate(prefab, startPos, Quaternion.identity, transform);
        tile.allObjectsWithin.Add(new PondObject() { storedID = prefab.name, startPos = startPos, obRef = ob });
    }

    private static void ClearObjects(InternalPondTile tile)
    {
        foreach (PondObject po in tile.allObjectsWithin)
        {
            if (po.obRef != null) Destroy(po.obRef);
        }
        tile.allObjectsWithin.Clear();
    }
}
