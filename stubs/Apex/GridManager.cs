// Stands in for Apex Path's world geometry: the grid of cells whose cost placed items raise, and the
// DynamicObstacle marker that an opened door removes. Cells are made as they are first covered. A path
// over the grid (NextWaypoint) goes the cheapest way, each cell entered costing its size (more on a diagonal)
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
            var min = CellOf(bounds.min);
            var max = CellOf(bounds.max);
            var cells = new List<Cell>();
            for (int x = min.Item1; x <= max.Item1; x++)
            {
                for (int z = min.Item2; z <= max.Item2; z++)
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
            return CostAt(CellOf(position));
        }

        private int CostAt((int, int) at)
        {
            Cell cell;
            return m_cells.TryGetValue(at, out cell) ? cell.cost : 0;
        }

        /// <summary>The (x, z) index of the cell that holds the position.</summary>
        private (int, int) CellOf(Vector3 position)
        {
            return (Mathf.FloorToInt(position.x / cellSize), Mathf.FloorToInt(position.z / cellSize));
        }

        /// <summary>The first point of the cheapest way from one point to another: the centre of the next cell, or the destination when no cell lies between; searched within a margin of the two.</summary>
        public Vector3 NextWaypoint(Vector3 from, Vector3 to)
        {
            var start = CellOf(from);
            var goal = CellOf(to);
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
                        float cost = spent[at] + cellSize * (dx != 0 && dz != 0 ? 1.4142f : 1f) + CostAt(next);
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
            if (!came.ContainsKey(goal) || came[goal] == start)
            {
                return to;
            }
            var first = goal;
            while (came[first] != start)
            {
                first = came[first];
            }
            return new Vector3((first.Item1 + 0.5f) * cellSize, to.y, (first.Item2 + 0.5f) * cellSize);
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
