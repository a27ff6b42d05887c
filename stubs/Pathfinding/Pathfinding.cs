// Stand-in for the A* Pathfinding Project asset (namespace Pathfinding): graphs, nodes, paths and a Seeker that finds straight paths on an open, fully walkable graph.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class AstarData
    {
        public GridGraph gridGraph;
        public NavGraph[] graphs;

        public AstarData()
        {
            gridGraph = new GridGraph { name = "Grid Graph" };
            graphs = new NavGraph[] { gridGraph };
        }
    }

    public class NavGraph
    {
        public string name;
    }

    public class GridGraph : NavGraph
    {
        public int width;
        public int depth;
        public float nodeSize = 1f;
        public Vector3 center;
    }

    public class GraphNode
    {
        public bool Walkable = true;
    }

    public class NNConstraint
    {
        public bool constrainWalkability = true;
        public bool walkable = true;

        public static NNConstraint Default => new NNConstraint();
    }

    public struct NNInfo
    {
        public GraphNode node;
        public Vector3 position;
    }

    public class Path
    {
        public bool error;
        public string errorLog = "";
        public List<GraphNode> path;
        public List<Vector3> vectorPath;
    }

    public delegate void OnPathDelegate(Path p);

    public class Seeker : MonoBehaviour
    {
        public OnPathDelegate pathCallback;

        // The path runs straight from start to end and is handed to pathCallback at once.
        public Path StartPath(Vector3 start, Vector3 end)
        {
            var p = new Path
            {
                path = new List<GraphNode> { new GraphNode(), new GraphNode() },
                vectorPath = new List<Vector3> { start, end },
            };
            // In the A* Pathfinding Project the path is queued and this callback runs once it is
            // computed, usually on a later frame; here it runs before StartPath returns.
            pathCallback?.Invoke(p);
            return p;
        }
    }

    public static class PathUtilities
    {
        /// <summary>
        /// The library also requires both nodes to lie in the same area.
        /// </summary>
        public static bool IsPathPossible(GraphNode node1, GraphNode node2) => node1.Walkable && node2.Walkable;
    }

    public interface IWorkItemContext
    {
    }

    public struct AstarWorkItem
    {
        public Action<IWorkItemContext> init;

        public AstarWorkItem(Action<IWorkItemContext> init) { this.init = init; }
    }
}

namespace Pathfinding.Serialization.JsonFx { internal static class NamespaceAnchor { } }
namespace Pathfinding.RVO.Sampling { internal static class NamespaceAnchor { } }
