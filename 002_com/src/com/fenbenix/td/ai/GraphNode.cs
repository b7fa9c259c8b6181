/*
 * Graph vertex for the AI waypoint plan: adds lazily created neighbor and cost collections to Node
 * and draws Unity gizmos of its links or of one path step at Value.info.transform positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.fenbenix.td.ai
{
	/// <summary>
	/// Вершина плана, хранит запись вершин, в которые можно перейти из данной
	/// и характеристики пути до каждой из них.
	/// </summary>
	public class GraphNode<T> : Node<T> where T : IWaypoint
	{
		/// <summary>
		/// Allocated on first read of Costs.
		/// </summary>
		private Dictionary<int, float> costs;

		public GraphNode()
			: base()
		{ }

		public GraphNode(T value)
			: base(value)
		{ }

		public GraphNode(T value, NodeList<T> neighbors)
			: base(value, neighbors)
		{ }

		/// <summary>
		/// Hides the base property: only reads through a GraphNode reference lazily create the
		/// list.
		/// </summary>
		public new NodeList<T> Neighbors
		{
			get
			{
				if (base.Neighbors == null)
				{
					base.Neighbors = new NodeList<T>();
				}

				return base.Neighbors;
			}
		}

		public Dictionary<int, float> Costs
		{
			get
			{
				if (costs == null)
				{
					costs = new Dictionary<int, float>();
				}

				return costs;
			}
		}

		public void GizmoDraw()
		{
			// Neighbors must be GraphNodes or the cast throws; with none, even this node's sphere
			// is skipped.
			foreach (GraphNode<T> node in Neighbors)
			{
				Gizmos.color = Color.blue;
				if (Value.info.transform != null)
					Gizmos.DrawSphere(Value.info.transform.position, 3f);

				Gizmos.color = Color.red;
				if (Value.info.transform != null)
					Gizmos.DrawLine(Value.info.transform.position, node.Value.info.transform.position);
			}
		}

		public void GizmoPathDraw(Color color, Node<T> nodeNext)
		{
			Gizmos.color = color;
			if(Value.info.transform != null)
				Gizmos.DrawSphere(Value.info.transform.position, 3f);

			// With a null nodeNext only the sphere is drawn.
			if (nodeNext != null)
			{
				Gizmos.DrawLine(Value.info.transform.position, nodeNext.Value.info.transform.position);
			}
		}
	}
}
