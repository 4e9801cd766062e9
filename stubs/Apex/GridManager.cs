// Stands in for Apex Path's world geometry: the grid of cells whose cost placed items raise, and the
// DynamicObstacle marker that an opened door removes. Cells are made as they are first covered.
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
