/*
 * Collects checkpoint transforms from scene objects named "EndPosition", using consecutive indices
 * from the current count and stopping at the first index with no object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Skiing {
	public class              CheckpointList {
		private List<Transform> checkpoints;

		public CheckpointList() {
			checkpoints = new List<Transform>();
		}

		public Transform          GetCheckpoint(int index) {
			// Indexes past the end give null instead of an exception.
			if (index < checkpoints.Count) return checkpoints[index];
			return null;
		}

		public void               CollectCheckpoints() {
			while (true) {
				// A second call resumes from the current count, so checkpoints already added are
				// not added again.
				Transform transform = FindCheckpoint(checkpoints.Count);
				if (transform == null) return;
				checkpoints.Add(transform);
			}
		}

		private Transform         FindCheckpoint(int index) {
			GameObject gameObject = GameRaceWorld.FindSceneObject("EndPosition", index);
			if (gameObject == null) return null;
			return gameObject.transform;
		}
	}
}
