// Stands in for Apex Path's steering: a unit moves to the point it is sent to, at the speed its
// HumanoidSpeedComponent gives (the walking speed times every speed modifier), turning to face its way:
// straight, unless the straight way crosses a grid cell that a placed item made costly (a defense), when
// it follows the grid's cheapest path.
using System.Collections.Generic;
using UnityEngine;

namespace Apex.Steering
{
    using Apex.Steering.Components;
    using Apex.WorldGeometry;

    [RequireComponent(typeof(HumanoidSpeedComponent))]
    public class SteerableUnitComponent : MonoBehaviour
    {
        /// <summary>How near the destination counts as arrived.</summary>
        public float arrivalDistance = 0.5f;

        private HumanoidSpeedComponent m_speed;
        private Vector3? m_destination;

        /// <summary>The speed of the last step, zero when standing.</summary>
        public float currentSpeed { get; private set; }

        public bool isMoving
        {
            get { return m_destination.HasValue; }
        }

        private void Awake()
        {
            m_speed = GetComponent<HumanoidSpeedComponent>();
        }

        public void MoveTo(Vector3 position, bool append)
        {
            m_destination = position;
        }

        public void Stop()
        {
            m_destination = null;
            currentSpeed = 0f;
        }

        private void FixedUpdate()
        {
            if (!m_destination.HasValue)
            {
                return;
            }
            var way = m_destination.Value - transform.position;
            way.y = 0f;
            if (way.magnitude <= arrivalDistance)
            {
                Stop();
                return;
            }
            var grid = GridManager.instance.GetGrid(transform.position);
            if (CrossesCostlyCell(grid, way))
            {
                way = grid.NextWaypoint(transform.position, m_destination.Value) - transform.position;
                way.y = 0f;
            }
            currentSpeed = m_speed.preferredSpeed;
            transform.rotation = Quaternion.LookRotation(way);
            transform.position += way.normalized * Mathf.Min(currentSpeed * Time.fixedDeltaTime, way.magnitude);
        }

        /// <summary>Whether the way ahead passes over a cell with a cost.</summary>
        private bool CrossesCostlyCell(Grid grid, Vector3 way)
        {
            for (float step = grid.cellSize / 2f; step < way.magnitude; step += grid.cellSize / 2f)
            {
                if (grid.CostAt(transform.position + way.normalized * step) > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

namespace Apex.Steering.Components
{
    public class HumanoidSpeedComponent : MonoBehaviour
    {
        public float walkSpeed = 4f;

        private readonly Dictionary<string, float> m_modifiers = new Dictionary<string, float>();

        /// <summary>The walking speed times every modifier.</summary>
        public float preferredSpeed
        {
            get
            {
                float speed = walkSpeed;
                foreach (var modifier in m_modifiers.Values)
                {
                    speed *= modifier;
                }
                return speed;
            }
        }

        /// <summary>Sets the modifier under its key (replacing one of the same key).</summary>
        public void AddSpeedModifier(string key, float modifier)
        {
            m_modifiers[key] = modifier;
        }

        public void RemoveSpeedModifier(string key)
        {
            m_modifiers.Remove(key);
        }
    }
}
