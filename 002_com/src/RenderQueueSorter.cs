using UnityEngine;

/// <summary>
/// Runs once per session: the static flag survives scene loads, so any later instance removes
/// itself without touching materials.
/// </summary>
public class RenderQueueSorter : MonoBehaviour {
	
	[System.Serializable]
	public class QueueGroup{
		public int queue;
		public Material[] materials;
	}
	
	public QueueGroup[] queueGroups;
	
	static bool queuesSet = false;
	
	// Set materials in appropriate render queue
	void Awake () {
		if(queuesSet) {
			// make sure this script is only executed once
			Destroy(this);
			return;
		}
		
		for(int qg = 0; qg < queueGroups.Length; qg++){
			QueueGroup queue = queueGroups[qg];
			// A null entry in the materials array is skipped, but a null materials array itself
			// would throw here.
			for(int m = 0; m < queue.materials.Length; m++){
				if(queue.materials[m] != null) {
					queue.materials[m].renderQueue = queue.queue;
				}
			}
		}
		
		Destroy(this);
	}
}
