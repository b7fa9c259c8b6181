/*
 * Base vertex of the waypoint graph, holding the waypoint value, its neighbor list, a name-based
 * lookup key and public search flags.
 */
using UnityEngine;

namespace com.fenbenix.td.ai
{
	/// <summary>
	/// Вершина плана, введены серии методов для разделения вершин на прохожндение и т.д.
	/// </summary>
	public class Node<T> where T : IWaypoint
	{
		public bool isVisited = false;
		public Node<T> PathParent;
		public bool occupied = false;
		public bool isLockPath;

		private T _data;
		private NodeList<T> _neighbors = default(NodeList<T>);
		private int _key;
		private string _stringKey;

		/// <summary>
		/// Leaves Value default, Key 0 and stringKey null.
		/// </summary>
		public Node()
		{ }

		public Node(T data)
			: this(data, default(NodeList<T>))
		{ }

		/// <summary>
		/// Needs data.info.transform set; Key hashes the transform name, stringKey keeps it, and
		/// NodeList.FindByKey checks both to survive hash collisions.
		/// </summary>
		public Node(T data, NodeList<T> neighbors)
		{
			_data = data;
			_neighbors = neighbors;
			_key = data.info.transform.name.GetHashCode();
			_stringKey = data.info.transform.name;
		}

		public T Value
		{
			get { return _data; }
			set { _data = value; }
		}

		public NodeList<T> Neighbors
		{
			get { return _neighbors; }
			set { _neighbors = value; }
		}

		public int Key
		{
			get { return _key; }
			set { _key = value; }
		}

		public string stringKey
		{
			get { return _stringKey; }
			set { _stringKey = value; }
		}
	}
}
