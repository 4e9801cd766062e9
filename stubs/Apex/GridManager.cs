// Stands in for Apex Path's world geometry: the grid of cells whose cost placed items raise, and the
// DynamicObstacle marker that an opened door removes. Cells are made as they are first covered. A path
// over the grid (FindPath) goes the cheapest way, each cell entered costing its size (more on a diagonal)
// plus its cost, so units go round a costly cell when that is cheaper than crossing it.
using System.Collections.Generic;
using UnityEngine;

namespace Apex.WorldGeometry
{
    public class Cell
    {
        public int cost;
    }

    public class Grid
    {
        public float cellSize = 2f;

        private readonly Dictionary<(int, int), Cell> m_cells = new Dictionary<(int, int), Cell>();

        /// <summary>The cells that the bounds overlap on the ground plane.</summary>
        public IEnumerable<Cell> GetCoveredCells(Bounds bounds)
        {
            int minX = Mathf.FloorToInt(bounds.min.x / cellSize), maxX = Mathf.FloorToInt(bounds.max.x / cellSize);
            int minZ = Mathf.FloorToInt(bounds.min.z / cellSize), maxZ = Mathf.FloorToInt(bounds.max.z / cellSize);
            var cells = new List<Cell>();
            for (int x = minX; x <= maxX; x++)
            {
                for (int z = minZ; z <= maxZ; z++)
                {
                    Cell cell;
                    if (!m_cells.TryGetValue((x, z), out cell))
                    {
                        cell = new Cell();
                        m_cells[(x, z)] = cell;
                    }
                    cells.Add(cell);
                }
            }
            return cells;
        }

        /// <summary>The cost of the cell that holds the position (0 where no item has covered it).</summary>
        public int CostAt(Vector3 position)
        {
            return CostAt(Mathf.FloorToInt(position.x / cellSize), Mathf.FloorToInt(position.z / cellSize));
        }

        private int CostAt(int x, int z)
        {
            Cell cell;
            return m_cells.TryGetValue((x, z), out cell) ? cell.cost : 0;
        }

        /// <summary>The centres of the cells of the cheapest way from one point to another, the last being the destination; searched within a margin of the two.</summary>
        public List<Vector3> FindPath(Vector3 from, Vector3 to)
        {
            var start = (Mathf.FloorToInt(from.x / cellSize), Mathf.FloorToInt(from.z / cellSize));
            var goal = (Mathf.FloorToInt(to.x / cellSize), Mathf.FloorToInt(to.z / cellSize));
            const int margin = 8;
            int minX = Mathf.Min(start.Item1, goal.Item1) - margin, maxX = Mathf.Max(start.Item1, goal.Item1) + margin;
            int minZ = Mathf.Min(start.Item2, goal.Item2) - margin, maxZ = Mathf.Max(start.Item2, goal.Item2) + margin;
            var spent = new Dictionary<(int, int), float> { { start, 0f } };
            var came = new Dictionary<(int, int), (int, int)>();
            var open = new PriorityQueue<(int, int), float>();
            open.Enqueue(start, 0f);
            while (open.Count > 0)
            {
                var at = open.Dequeue();
                if (at == goal)
                {
                    break;
                }
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        var next = (at.Item1 + dx, at.Item2 + dz);
                        if ((dx == 0 && dz == 0) || next.Item1 < minX || next.Item1 > maxX || next.Item2 < minZ || next.Item2 > maxZ)
                        {
                            continue;
                        }
                        float cost = spent[at] + cellSize * (dx != 0 && dz != 0 ? 1.4142f : 1f) + CostAt(next.Item1, next.Item2);
                        float known;
                        if (!spent.TryGetValue(next, out known) || cost < known)
                        {
                            spent[next] = cost;
                            came[next] = at;
                            open.Enqueue(next, cost + cellSize * Mathf.Max(Mathf.Abs(goal.Item1 - next.Item1), Mathf.Abs(goal.Item2 - next.Item2)));
                        }
                    }
                }
            }
            var path = new List<Vector3> { to };
            for (var cell = goal; came.ContainsKey(cell) && came[cell] != start; )
            {
                cell = came[cell];
                path.Insert(0, new Vector3((cell.Item1 + 0.5f) * cellSize, to.y, (cell.Item2 + 0.5f) * cellSize));
            }
            return path;
        }
    }

    public class GridManager
    {
        public static readonly GridManager instance = new GridManager();

        private readonly Grid m_grid = new Grid();

        /// <summary>The grid that holds the position (one grid covers the whole level here).</summary>
        public Grid GetGrid(Vector3 position)
        {
            return m_grid;
        }
    }

    public class DynamicObstacle : MonoBehaviour
    {
    }
}
