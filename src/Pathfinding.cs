/*
 * Finds a grid route between two world positions, using one of two searches chosen by Algorithm,
 * and returns it as DisplayNode cells. Astar and Ahstar each keep a static grid of nodes built by
 * GenerateGrid from tile settings. Every FindPath call first resets that grid's per-search fields,
 * then searches, then follows parent links back from the target. Entering a cell costs
 * actionRecover plus the tile's travel time, plus a prop-breaking cost where a prop stands. Astar
 * adds a distance heuristic and weights props heavily, while Ahstar orders nodes by accumulated
 * cost alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Pathfinding
{
    public static List<DisplayNode> FindPath(Algorithm algorithm, Vector2 startPos, Vector2 targetPos, float moveSpeed, float attackSpeed, float actionRecover)
    {
        switch (algorithm)
        {
            case Algorithm.Astar:
                // A null search result becomes an empty list through ToDisplayNode, so callers can
                // test Count.
                return Astar.ToDisplayNode(Astar.FindPath(startPos, targetPos, moveSpeed, attackSpeed, actionRecover));
            case Algorithm.Ahstar:
                return Ahstar.ToDisplayNode(Ahstar.FindPath(startPos, targetPos, moveSpeed, attackSpeed, actionRecover));
            default:
                return null;
        }
    }
    
    public enum Algorithm {
        Astar,
        Ahstar
    }
    
    public static class Astar
    {
        public static Node[,] grid;
        /// <summary>
        /// Two fCosts closer than this count as equal, so the hCost tie-break decides between them.
        /// </summary>
        private const float epsilon = 0.00001f; // tolérance pour les flottants
    
        public static List<DisplayNode> ToDisplayNode(List<Node> nodes)
        {
            List<DisplayNode> displayNodes = new List<DisplayNode>();
            if (nodes == null) return displayNodes;
            foreach (Node node in nodes)
            {
                displayNodes.Add(new DisplayNode(node.gridX, node.gridY));
            }

            return displayNodes;
        }

        private static float GetWalkTimeCost(int x, int y, float moveSpeed, float attackSpeed, float actionRecover)
        {
            // Cost of entering cell (x,y). Example: actionRecover 0.2, moveSpeed 0.5, multiplier
            // 1, and a prop with 3 hp under attackSpeed 0.3 give 0.2 + 0.5 + 3 × 0.5 × 10 = 15.7.
            TileSettings tileSettings = WorldManager.GetTileSettings(x, y);
            PropObject propObject = WorldManager.GetPropObject(x, y);
            
            float walkTimeCost = actionRecover; // Ajouter le temps de récupération de l'action
            walkTimeCost += moveSpeed * (1 / tileSettings.speedMultiplier); // Le temps pour parcourir le chemin

            if (propObject?.currentProp) // S'il y a une objet prop, additionner le temps maximum pour le briser
            {
                // The ×10 weight makes a prop far costlier than open tiles, so this search
                // strongly prefers routes around props.
                walkTimeCost += propObject.currentProp.hp * (attackSpeed + actionRecover) * 10;
            }

            return walkTimeCost;
        }
        
        public static void GenerateGrid(int worldSize)
        {
            // The grid is square and indexed [x, y]. It must be built before any FindPath call,
            // which reads its size and nodes.
            grid = new Node[worldSize, worldSize];
            for (int y = 0; y < worldSize; y++)
            {
                for (int x = 0; x < worldSize; x++)
                {
                    TileSettings tileSettings = WorldManager.GetTileSettings(x, y);
                    // A cell is walkable only when its speed multiplier is positive. Because
                    // walkable is readonly, a tile change only takes effect after GenerateGrid
                    // runs again. walkCost starts at 0 and is filled in by ResetGrid.
                    grid[x, y] = new Node(tileSettings.speedMultiplier > 0, x, y, 0);
                }
            }
        }
    
        private static List<Node> GetNeighbours(Node node)
        {
            List<Node> neighbours = new List<Node>();
            int x = node.gridX;
            int y = node.gridY;

            // Only the four orthogonal neighbours are used, so GetDistance between neighbours is
            // always 10.
            var directions = new List<(int dx, int dy)>
            {
                (0, 1), (0, -1), (1, 0), (-1, 0)
            };

            foreach (var (dx, dy) in directions)
            {
                int nx = x + dx;
                int ny = y + dy;

                // Cells outside the grid are skipped here. Unwalkable cells are still returned and
                // filtered out by FindPath.
                if (nx >= 0 && nx < grid.GetLength(0) && ny >= 0 && ny < grid.GetLength(1))
                {
                    neighbours.Add(grid[nx, ny]);
                }
            }

            return neighbours;
        }

        private static Node WorldPosToNode(Vector2 pos)
        {
            // Rounds to the nearest cell; a position outside the grid throws
            // IndexOutOfRangeException.
            return grid[Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y)];
        }

        private static void ResetGrid(float moveSpeed, float attackSpeed, float actionRecover)
        {
            for (int y = 0; y < grid.GetLength(1); y++)
            {
                for (int x = 0; x < grid.GetLength(0); x++)
                {
                    Node node = grid[x, y];
                    node.gCost = 0;
                    node.hCost = 0;
                    // Walk costs are recomputed for the whole grid on every search, so each search
                    // sees the current stats and props.
                    node.walkCost = GetWalkTimeCost(x, y, moveSpeed, attackSpeed, actionRecover);
                    node.parent = null;
                }
            }
        }
        
        /// <summary>
        /// Get the nodes of the shortest path between startPos and targetPos
        /// </summary>
        public static List<Node> FindPath(Vector2 startPos, Vector2 targetPos, float moveSpeed, float attackSpeed, float actionRecover)
        {
            ResetGrid(moveSpeed, attackSpeed, actionRecover);
            Node startNode = WorldPosToNode(startPos);
            Node targetNode = WorldPosToNode(targetPos);
            List<Node> openSet = new List<Node>();
            HashSet<Node> closedSet = new HashSet<Node>();

            openSet.Add(startNode);
            while (openSet.Count > 0)
            {
                // A linear scan picks the lowest fCost, breaking near-ties by lower hCost.
                Node currentNode = openSet[0];
                for (int i = 1; i < openSet.Count; i++)
                {
                    if (openSet[i].fCost < currentNode.fCost || (Mathf.Abs(openSet[i].fCost - currentNode.fCost) < epsilon && openSet[i].hCost < currentNode.hCost))
                    {
                        currentNode = openSet[i];
                    }
                }

                openSet.Remove(currentNode);
                closedSet.Add(currentNode);

                if (currentNode == targetNode)
                {
                    return RetracePath(startNode, targetNode);
                }

                foreach (Node neighbour in GetNeighbours(currentNode))
                {
                    if (!neighbour.walkable || closedSet.Contains(neighbour))
                    {
                        continue;
                    }

                    // The step cost is the grid distance plus the entered cell's walk cost. For
                    // example, 10 + 15.7 = 25.7 to enter a cell holding a prop.
                    float newCostToNeighbour = currentNode.gCost + GetDistance(currentNode, neighbour) + neighbour.walkCost;
                    // gCost is reset to 0, not infinity, so a node not yet opened must be accepted
                    // through the Contains test. Otherwise its 0 would reject every first visit.
                    if (newCostToNeighbour < neighbour.gCost || !openSet.Contains(neighbour))
                    {
                        neighbour.gCost = newCostToNeighbour;
                        // hCost estimates the remaining distance in the same 10/14 units and
                        // ignores walk costs.
                        neighbour.hCost = GetDistance(neighbour, targetNode);
                        neighbour.parent = currentNode;

                        if (!openSet.Contains(neighbour))
                        {
                            openSet.Add(neighbour);
                        }
                    }
                }
            }
            // The open set is exhausted, so the target cannot be reached from the start.
            return null;
        }

        private static List<Node> RetracePath(Node startNode, Node endNode)
        {
            List<Node> path = new List<Node>();
            Node currentNode = endNode;

            // Each opened node's parent chain leads back to the start, so this loop ends. The list
            // is then reversed to run from start to target.
            while (currentNode != startNode)
            {
                path.Add(currentNode);
                currentNode = currentNode.parent;
            }

            path.Add(startNode);
            path.Reverse();
            return path;
        }
        
        private static float GetDistance(Node nodeA, Node nodeB)
        {
            int dstX = Mathf.Abs(nodeA.gridX - nodeB.gridX);
            int dstY = Mathf.Abs(nodeA.gridY - nodeB.gridY);
            if (dstX > dstY)
                return 14 * dstY + 10 * (dstX - dstY);
            return 14 * dstX + 10 * (dstY - dstX);
        }

        /// <summary>
        /// Per-cell search record. Its costs and parent are overwritten by every search on the
        /// shared static grid.
        /// </summary>
        public class Node
        {
            public readonly bool walkable;
            public float gCost;
            public float hCost;
            public float walkCost;
            public readonly int gridX;
            public readonly int gridY;
            public Node parent;

            public float fCost => gCost + hCost;

            public Node(bool _walkable, int _gridX, int _gridY, float _walkCost)
            {
                walkable = _walkable;
                gridX = _gridX;
                gridY = _gridY;
                walkCost = _walkCost;
            }
        }
    }
    
    /// <summary>
    /// Uniform-cost search: nodes are expanded by accumulated walk cost only, with no distance term
    /// and no prop weighting.
    /// </summary>
    public static class Ahstar
    {
        public static Node[,] grid;

        public static List<DisplayNode> ToDisplayNode(List<Node> nodes)
        {
            List<DisplayNode> displayNodes = new List<DisplayNode>();
            if (nodes == null) return displayNodes;
            foreach (Node node in nodes)
            {
                displayNodes.Add(new DisplayNode(node.gridX, node.gridY));
            }

            return displayNodes;
        }

        private static float GetWalkTimeCost(int x, int y, float moveSpeed, float attackSpeed, float actionRecover)
        {
            TileSettings tileSettings = WorldManager.GetTileSettings(x, y);
            PropObject propObject = WorldManager.GetPropObject(x, y);
            
            float walkTimeCost = actionRecover; // Ajouter le temps de récupération de l'action
            walkTimeCost += moveSpeed * (1 / tileSettings.speedMultiplier); // Le temps pour parcourir le chemin

            // Without weighting, the earlier example gives 0.2 + 0.5 + 3 × (0.3 + 0.2) = 2.2.
            if (propObject?.currentProp != null) // S'il y a une objet prop, additionner le temps maximum pour le briser
            {
                walkTimeCost += propObject.currentProp.hp * (attackSpeed + actionRecover);
            }

            return walkTimeCost;
        }
        
        public static void GenerateGrid(int worldSize)
        {
            grid = new Node[worldSize, worldSize];
            for (int y = 0; y < worldSize; y++)
            {
                for (int x = 0; x < worldSize; x++)
                {
                    TileSettings tileSettings = WorldManager.GetTileSettings(x, y);
                    // This grid is separate from Astar's, so each class needs its own GenerateGrid
                    // call.
                    grid[x, y] = new Node(tileSettings.speedMultiplier > 0, x, y);
                }
            }
        }
    
        private static List<Node> GetNeighbours(Node node)
        {
            List<Node> neighbours = new List<Node>();
            int x = node.gridX;
            int y = node.gridY;

            var directions = new List<(int dx, int dy)>
            {
                (0, 1), (0, -1), (1, 0), (-1, 0)
            };

            foreach (var (dx, dy) in directions)
            {
                int newX = x + dx;
                int newY = y + dy;

                if (newX >= 0 && newX < grid.GetLength(0) && newY >= 0 && newY < grid.GetLength(1))
                {
                    neighbours.Add(grid[newX, newY]);
                }
            }

            return neighbours;
        }

        private static Node WorldPosToNode(Vector2 pos)
        {
            return grid[Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y)];
        }

        private static void ResetGrid()
        {
            for (int y = 0; y < grid.GetLength(1); y++)
            {
                for (int x = 0; x < grid.GetLength(0); x++)
                {
                    Node node = grid[x, y];
                    node.parent = null;
                    // Infinity marks an unreached node, so any first route to it passes the plain
                    // comparison in FindPath.
                    node.accumulatedWalkTimeCost = float.PositiveInfinity;
                }
            }
        }
        
        /// <summary>
        /// Get the nodes of the shortest path between startPos and targetPos
        /// </summary>
        public static List<Node> FindPath(Vector2 startPos, Vector2 targetPos, float moveSpeed, float attackSpeed, float actionRecover)
        {
            ResetGrid();
            Node startNode = WorldPosToNode(startPos);
            Node targetNode = WorldPosToNode(targetPos);
            // Verify that the nodes are walkable
            if (!startNode.walkable || !targetNode.walkable)
                return null;
            // The start cell's own walk cost is never counted; only cells that are entered add
            // cost.
            startNode.accumulatedWalkTimeCost = 0;
            
            List<Node> openSet = new List<Node> { startNode };
            HashSet<Node> closedSet = new HashSet<Node>();

            while (openSet.Count > 0)
            {
                // Sorts the open set each iteration to pick the cheapest node. OrderBy is stable,
                // so ties go to the node added earliest.
                Node currentNode = openSet.OrderBy(node => node.accumulatedWalkTimeCost).First();
                // The target is checked when it is taken as the cheapest open node, which is when
                // its cost is final.
                if (currentNode == targetNode)
                {
                    return RetracePath(startNode, targetNode);
                }
                openSet.Remove(currentNode);
                closedSet.Add(currentNode);

                foreach (Node neighbour in GetNeighbours(currentNode))
                {
                    if (!neighbour.walkable || closedSet.Contains(neighbour))
                    {
                        continue;
                    }
                    
                    // Only the entered cell is costed. For example, two plain steps at 0.7 each
                    // reach 1.4.
                    float newCostToNeighbour = currentNode.accumulatedWalkTimeCost + GetWalkTimeCost(neighbour.gridX, neighbour.gridY, moveSpeed, attackSpeed, actionRecover);
                    if (newCostToNeighbour < neighbour.accumulatedWalkTimeCost)
                    {
                        neighbour.accumulatedWalkTimeCost = newCostToNeighbour;
                        neighbour.parent = currentNode;

                        if (!openSet.Contains(neighbour))
                        {
                            openSet.Add(neighbour);
                        }
                    }
                }
            }
            return null;
        }
        
        private static List<Node> RetracePath(Node startNode, Node endNode)
        {
            List<Node> path = new List<Node>();
            Node currentNode = endNode;

            while (currentNode != startNode)
            {
                path.Add(currentNode);
                currentNode = currentNode.parent;
            }

            path.Add(startNode);
            path.Reverse();
            return path;
        }

        public class Node
        {
            public readonly bool walkable;
            public readonly int gridX;
            public readonly int gridY;
            public Node parent;
            public float accumulatedWalkTimeCost;

            public Node(bool _walkable, int _gridX, int _gridY)
            {
                walkable = _walkable;
                gridX = _gridX;
                gridY = _gridY;
                accumulatedWalkTimeCost = float.PositiveInfinity;
            }
        }
    }
}
