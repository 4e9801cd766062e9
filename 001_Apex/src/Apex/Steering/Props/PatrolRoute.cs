/*
 * Gathers the PatrolPoint components under this object once in Awake and sorts them, so
 * patrolPoints is in route order.
 */
using UnityEngine;
using System;

namespace Apex.Steering.Props {
	[AddComponentMenu("Apex/Navigation/Props/Patrol Route")]
	public class PatrolRoute : MonoBehaviour {
		public bool drawGizmosAlways = false;
		public Color gizmoColor = new Color(0f, 0.5882353f, 0.827451f);

		private PatrolPoint[] _patrolPoints;

		public PatrolPoint[] patrolPoints {
			get {
				// Null until Awake has run.
				return _patrolPoints;
			}
		}

		private void Awake() {
			_patrolPoints = GetComponentsInChildren<PatrolPoint>();
			// Equal orderIndex values fall back to GameObject name, so two points both at 0 named
			// "B" and "A" come out A then B.
			Array.Sort<PatrolPoint>(_patrolPoints, (PatrolPoint a, PatrolPoint b) => {
				var result = a.orderIndex.CompareTo(b.orderIndex);
				if (result == 0) {
					return a.gameObject.name.CompareTo(b.gameObject.name);
				}
				return result;
			});
		}
	}
}
