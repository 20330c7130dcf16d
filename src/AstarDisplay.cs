/*
 * Keeps one globally reachable instance, set in Awake, holding the latest path as grid-coordinate
 * DisplayNodes. The SetPath overloads take display nodes directly or convert Astar or Ahstar node
 * lists with their ToDisplayNode helpers, and each call replaces the stored path.
 */
using System.Collections.Generic;
using UnityEngine;
using static Pathfinding;

public class AstarDisplay : MonoBehaviour
{
    public static AstarDisplay Instance;

    [Header("Settings")] public Algorithm pathfindingAlgorithm;

    [Header("Debug")] public bool displayNodeCosts;
    private List<DisplayNode> path;

    private void Awake()
    {
        Instance = this;
    }

    // Set new path to update
    // ReSharper disable Unity.PerformanceAnalysis
    public void SetPath(List<DisplayNode> newPath)
    {
        // Keeps the caller's list reference, so later changes the caller makes to that list show
        // through here.
        path = newPath;
    }

    public void SetPath(List<Astar.Node> astarPath)
    {
        path = Astar.ToDisplayNode(astarPath);
    }

    public void SetPath(List<Ahstar.Node> ahstarPath)
    {
        path = Ahstar.ToDisplayNode(ahstarPath);
    }
}

public class DisplayNode
{
    public readonly int gridX, gridY;

    public DisplayNode(int _gridX, int _gridY)
    {
        gridX = _gridX;
        gridY = _gridY;
    }
}
