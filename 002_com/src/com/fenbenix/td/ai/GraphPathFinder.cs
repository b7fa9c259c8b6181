using System;
using System.Collections.Generic;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.utils;
using System.Linq;

namespace com.fenbenix.td.ai 
{
	public class GraphPathFinder<T> where T : IWaypoint
		{
		private	Graph<T>				_graph;                 // алгоритму дейкстры необходим граф
		private	IDictionary<int, float>	_dist;                  // таблицы с минимальными длинами путей́
		private	IDictionary<int, object>	_route;             // и последними вершинами минимальных путей
	
		//
		//	c-tor
		public GraphPathFinder()
			{
			}

		//
		//	инициализирует поиск путей уже готовым графом
		public void InitWithGraph(Graph<T> graph)
			{
			// An empty graph leaves any earlier graph in place, so ShortestPath keeps using the
			// previous one.
			if (graph.Nodes.Count < 1)
				return;

			_graph = graph;
			}

		//
		//	инициализирует поиск путей массивом вершин
		public Graph<T>	InitWithNodes(List<T> nodes)
			{
			if (nodes.Count < 1)
				return null;

			// создаем граф
			Graph<T> graph	= new Graph<T>();

			foreach (T node in nodes)
				{
				graph.AddNode(node);
				}

			// и рассчитываем веса рёбер, ВНИМАНИЕ! ↓↓↓↓
			graph.GenerateEdges(80);

			_graph			= graph;
			return graph;
			} // InitWithNodes
		
		// 
		//	рассчитывает таблицы _dist и _route
		private void InitDistRouteTables(Node<T> start)
			{
			// The tables are rebuilt on every search, so distances never carry over from an
			// earlier start node.
			_dist					= new Dictionary<int, float>();
			_route					= new Dictionary<int, object>();

			foreach (Node<T> node in _graph.Nodes)
				{
				if (_dist.ContainsKey(node.Key))
					continue;

				_dist.Add(node.Key, float.MaxValue);
				_route.Add(node.Key, null);
				}

			_dist[start.Key]		= 0;
			} // InitDistRouteTables

		//
		//	функция из алгоритма Дейкстры
		private bool Relax(Node<T> fromNode, Node<T> toNode, float cost)
			{
			float distFromNode		= _dist[fromNode.Key];
			float distToNode		= _dist[toNode.Key];
			// An occupied target costs a flat 1000000 instead of the edge cost, so routes through
			// towers stay possible but lose to any free route.
			if (distToNode	 > distFromNode + (toNode.occupied ? 1000000 : cost))
				{
				_dist[toNode.Key]	= distFromNode + (toNode.occupied ? 1000000 : cost);
				_route[toNode.Key]	= fromNode;
				return true;
				}

			return false;
			} // Relax

		private Node<T> GetMin(List<Node<T>> nodes)
			{
			float min				= float.MaxValue;
			Node<T> result			= null;
			foreach (Node<T> node in nodes)
				{
				// Using <= means that among equal distances the last node in the list wins, and a
				// list of only unreachable nodes still returns one instead of null.
				if (_dist[node.Key] <= min) 
					{
					min				= _dist[node.Key];
					result			= node;
					}
				}
			return result;
			}
		
		//
		//	рассчитывает кратчайший маршрут
		public	List<Node<T>> ShortestPath(Node<T> start, Node<T> end)
			{
			if (start == end)
				{
				Logger.LogInfo("There's no shortest path: start " + start.stringKey + " and end " + end.stringKey + " nodes are equal.");

				List<Node<T>> shortestPath	= new List<Node<T>>();
				shortestPath.Add(start);
				return shortestPath;
				}

			InitDistRouteTables(start);

			// The shallow copy lets the loop remove visited nodes without touching _graph.Nodes.
			List<Node<T>> nodes		= _graph.Nodes.ConvertAll(input => input); // ↑↑↑↑ ВНИМАНИЕ-ВНИМАНИЕ! ↑↑↑↑
			bool foundEnd			= false;

			// список узлов маршрута, последний узел \/\/\/\/
			while (nodes.Count > 0)
				{
				Node<T> closest				= GetMin(nodes); // выбираем узел который в данный момент 
				nodes.Remove(closest);				// ближе остальных находящихся в списке

				if (closest.Neighbors == null)
					{
					Logger.LogWarning("WARNING: No neighbors for node " + closest.stringKey);
					continue;
					}

				// проверяем все соседние вершины
				foreach (GraphNode<T> node in closest.Neighbors)
					{
					// ищем минимальный вес и записываем в таблицы relax()
					if (Relax(closest, node, node.Costs[closest.Key]))
						{
						// foundEnd is set only when the end's distance actually improves, so an
						// end with no incoming relaxation yields null.
						if (node == end)
							foundEnd	= true;
						}
					} // foreach
				} // while nodes		\/\/\/\/

			if (_route.Count > 0 && foundEnd)
				{
				// строим список с узлами которые соответствуют кратчайшему маршруту  (∩_∩)
				List<Node<T>> shortestPath = new List<Node<T>>();
				Node<T> node		= end;

				do 
					{
					// This walks _route backwards from end; it relies on every node on the chain
					// having a predecessor, which holds only when foundEnd is true.
					node			= ((Node<T>) _route[node.Key]);
					shortestPath.Add(node);
					} 
				while (node.Key != start.Key);

				shortestPath.Reverse();
				// The walk adds predecessors only, so end is appended after reversing to complete
				// start..end.
				shortestPath.Add(end);
				return shortestPath;
				}

			return null;
			} // ShortestPath




		} // GraphPathFinder
}
