/*
 * Keeps per-node route data in two parallel sets, a committed one and a preview one. Each Get and
 * Set pair picks the set from its isPreview flag, so preview values can be written without
 * touching committed ones. Values stay 0, false or null until set.
 */
using com.fenbenix.td.utils.pool;

namespace com.fenbenix.td.ai {
	public class VectorNode<T> where T : IWaypoint {
		public VectorNode(Node<T> node) {
			Node = node;
		}

		public Node<T> Node { get; private set; }

		#region PathCost
		public float PathCost { get; private set; }

		public float PreviewPathCost { get; private set; }

		/// <summary>
		/// isPreview true reads the preview value; false reads the committed one.
		/// </summary>
		public float GetPathCost(bool isPreview) {
			return isPreview ? PreviewPathCost : PathCost;
		}

		public void SetPathCost(float cost, bool isPreview) {
			if (isPreview) {
				PreviewPathCost = cost;
			}
			else {
				PathCost = cost;
			}
		}
		#endregion

		#region NodesCount
		public int NodesCount { get; private set; }

		public int PreviewNodesCount { get; private set; }

		public int GetNodesCount(bool isPreview) {
			return isPreview ? PreviewNodesCount : NodesCount;
		}

		public void SetNodesCount(int nodesCount, bool isPreview) {
			if (isPreview) {
				PreviewNodesCount = nodesCount;
			}
			else {
				NodesCount = nodesCount;
			}
		}
		#endregion

		#region ContainsOccupiedNodes
		public bool ContainsOccupiedNodes { get; private set; }

		public bool PreviewContainsOccupiedNodes { get; private set; }

		public bool GetContainsOccupiedNodes(bool isPreview) {
			return isPreview ? PreviewContainsOccupiedNodes : ContainsOccupiedNodes;
		}

		public void SetContainsOccupiedNodes(bool containsOccupiedNodes, bool isPreview) {
			if (isPreview) {
				PreviewContainsOccupiedNodes = containsOccupiedNodes;
			}
			else {
				ContainsOccupiedNodes = containsOccupiedNodes;
			}
		}
		#endregion

		#region NextVector
		/// <summary>
		/// Following NextVector from node to node walks the committed route. PreviewNextVector
		/// forms a separate chain, so the two routes can differ.
		/// </summary>
		public VectorNode<T> NextVector { get; private set; }

		public VectorNode<T> PreviewNextVector { get; private set; }

		public VectorNode<T> GetNextVector(bool isPreview) {
			return isPreview ? PreviewNextVector : NextVector;
		}

		public void SetNextVector(VectorNode<T> nextVector, bool isPreview) {
			if (isPreview) {
				PreviewNextVector = nextVector;
			}
			else {
				NextVector = nextVector;
			}
		}
		#endregion
	}
}
