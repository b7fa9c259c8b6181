using System.Collections.Generic;

namespace com.fenbenix.td.ai
{
	/// <summary>
	/// Лист вершин IWaypoint, имеет два метода для поиска.
	/// </summary>
	public class NodeList<T> : List<Node<T>> where T : IWaypoint
	{
		public NodeList()
			: base()
		{ }

		/// <summary>
		/// Adds initialSize null entries, so Count starts at initialSize.
		/// </summary>
		public NodeList(int initialSize)
		{
			// Добавление начальных пустых вышин
			for (int i = 0; i < initialSize; i++)
				Add(default(Node<T>));
		}

		/// <summary>
		/// Linear search. Every entry must be non-null.
		/// </summary>
		public Node<T> FindByValue(T value)
		{
			// поискэлемента по значению информационного поля
			foreach (Node<T> node in this)
			{
				T compare = node.Value;
				if (compare.Equals(value))
					return node;
			}
			return null;
		}

		/// <summary>
		/// The hash is a cheap first filter; the string comparison rules out collisions. value must
		/// not be null.
		/// </summary>
		public Node<T> FindByKey(string value)
		{
			// поискэлемента по имени узла пути
			int intValue = value.GetHashCode();
			foreach (Node<T> node in this)
			{
				if (node.Key == intValue && node.stringKey == value)
					return node;
			}
			return null;
		}
	}
}
