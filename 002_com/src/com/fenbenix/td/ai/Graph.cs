using System.Collections.Generic;
using UnityEngine;

namespace com.fenbenix.td.ai
{
	/// <summary>
	/// Граф вершин IWaypoint: вершины добавляются по одной, рёбра строятся между вершинами,
	/// стоящими ближе заданного расстояния; вес ребра равен расстоянию.
	/// </summary>
	public class Graph<T> where T : IWaypoint
	{
		private List<Node<T>> _nodes = new List<Node<T>>();

		public List<Node<T>> Nodes
		{
			get { return _nodes; }
		}

		/// <summary>
		/// Wraps the waypoint in a GraphNode keyed by its transform name.
		/// </summary>
		public GraphNode<T> AddNode(T value)
		{
			GraphNode<T> node = new GraphNode<T>(value);
			_nodes.Add(node);
			return node;
		}

		/// <summary>
		/// Links every pair of nodes whose transforms are no farther apart than maxDistance, both
		/// ways; each node keeps the cost of the edge under the other node's Key.
		/// </summary>
		public void GenerateEdges(float maxDistance)
		{
			for (int i = 0; i < _nodes.Count; i++)
			{
				GraphNode<T> a = (GraphNode<T>)_nodes[i];
				for (int j = i + 1; j < _nodes.Count; j++)
				{
					GraphNode<T> b = (GraphNode<T>)_nodes[j];
					float distance = Vector3.Distance(a.Value.info.transform.position, b.Value.info.transform.position);
					if (distance > maxDistance)
						continue;

					if (!a.Neighbors.Contains(b))
						a.Neighbors.Add(b);
					if (!b.Neighbors.Contains(a))
						b.Neighbors.Add(a);
					a.Costs[b.Key] = distance;
					b.Costs[a.Key] = distance;
				}
			}
		}
	}
}
