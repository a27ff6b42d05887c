// Stand-in for the A* Pathfinding Project asset's AstarPath component (global namespace), with the project's own additions rspf and ScanGraph: graphs, scans, work items and nearest-node queries.
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class AstarPath : MonoBehaviour, IWorkItemContext
{
    public static AstarPath active;

    public AstarData data = new AstarData();
    public NavGraph[] graphs => data.graphs;

    // The game raises it to scan faster; the stand-in's scans don't read it.
    public float rspf = 10f;

    public bool isScanning { get; private set; }

    readonly Queue<AstarWorkItem> workItems = new Queue<AstarWorkItem>();

    void Awake() { active = this; }

    void OnDestroy() { if (active == this) active = null; }

    // Runs each graph's scan to the end at once.
    public void Scan()
    {
        isScanning = true;
        try
        {
            foreach (NavGraph graph in graphs)
                foreach (float _ in ScanGraph(graph)) { }
        }
        finally { isScanning = false; }
    }

    // One step for each row of a grid graph, reporting the fraction scanned.
    public IEnumerable<float> ScanGraph(NavGraph graph)
    {
        int rows = graph is GridGraph grid ? grid.depth : 0;
        for (int z = 1; z <= rows; z++) yield return (float)z / rows;
        yield return 1f;
    }

    // Graph updates change nothing here: every node stays walkable and paths are straight lines.
    public void UpdateGraphs(Bounds bounds, float delay) { }

    public void AddWorkItem(AstarWorkItem item) { workItems.Enqueue(item); }

    public void FlushWorkItems()
    {
        while (workItems.Count > 0) workItems.Dequeue().init?.Invoke(this);
    }

    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        return new NNInfo { node = new GraphNode(), position = position };
    }
}
