/*
 * Builds an undirected graph of Vertex and Edge objects from tile nodes once in the constructor,
 * then answers route queries for units from per-destination caches of PathToVertex arrays. Each
 * cached array is filled by a Dijkstra-style search run outward from a destination, so following a
 * vertex's previous-path links leads toward that destination, and the results are copied into
 * VectorNode objects holding direction, cost and step count. Every entry keeps a regular and a
 * preview set of results chosen by an isPreview flag, so occupied tiles can be tried out through
 * UpdateAllPreviewPaths without disturbing the regular routes. InitWays must run before
 * UpdateLockedNodes: it records the required start/end pairs, seeds the cache with their ends and
 * recomputes the regular paths. UpdateLockedNodes then finds cut vertices and bridges by
 * depth-first search and flags nodes whose blocking would disconnect a required pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.utils;
using UnityEngine;
using Logger = com.fenbenix.td.utils.Logger;

namespace com.fenbenix.td.ai 
{
    public class GraphPathFinder2<T> where T : IWaypoint
    {
        /// <summary>
        /// Keys are the search origin of FindPathsFrom, which every caller passes as the route end;
        /// each value holds one PathToVertex per vertex, indexed by Vertex.index, and is reused and
        /// overwritten by later searches from the same origin.
        /// </summary>
        private Dictionary<Vertex, PathToVertex[]> _pathCache = new Dictionary<Vertex, PathToVertex[]>(); // <С какой вершины, <В какую вершину, путь>>
        /// <summary>
        /// Lock for the depth-first search state (used, tin, fup, cut-vertex and bridge flags); the
        /// cache and path results use lock(this) instead. Monitor locks are re-entrant, so
        /// UpdateLockedNodes can hold it while UpdateGraphCutVertexAndBridges takes it again.
        /// </summary>
        private object _dsfSync = new object();

        /// <summary>
        /// Two passes: the first wraps each node in a Vertex keyed by stringKey, the second builds
        /// edges and gives each vertex its index into _graph.
        /// </summary>
        public GraphPathFinder2(IEnumerable<Node<T>> nodes)
        {
            _vertexDict = new Dictionary<string, Vertex>();

            // создаем список вершин, 
            // используем dictionary для более быстрого поиска при строительстве ребер. 
            foreach (var node in nodes)
            {
                Vertex vert = new Vertex();
                vert.node = node;
                if (_vertexDict.ContainsKey(node.stringKey))
                {
                    Logger.LogError("ERROR: Found duplicate of field tile name " + node.stringKey);
                }
                _vertexDict.Add(node.stringKey, vert);
            }

            // строим ребра соединяющие вершины            
            _graph = new Vertex[_vertexDict.Count];
            int index = 0;
            // The index is the enumeration position, so _graph[v.index] == v holds for every
            // vertex and the PathToVertex arrays can use the same indices.
            foreach (var v in _vertexDict.Values)
            {
                // Build and Obstacle tiles get an empty edge array, so no search, DFS or flood
                // ever enters or leaves them.
                if (v.IsPathNode)
                {
                    var node = v.node;
                    if (node.Neighbors != null)
                    {
                        List<Edge> edges = new List<Edge>(node.Neighbors.Count);
                        for (int i = 0; i < node.Neighbors.Count; i++)
                        {
                            var neighborNode = node.Neighbors[i];
                            if (!v.IsPathNode)
                            {
                                continue;
                            }

                            // Every neighbor must be among the nodes given to the constructor; the
                            // dictionary indexer throws otherwise.
                            Vertex neighborVertex = _vertexDict[neighborNode.stringKey];
                            // If the neighbor was handled earlier and already built an edge back
                            // to v, that same Edge object is reused, so both endpoints share one
                            // cost and one isBridge flag; the DFS sets the flag from one side and
                            // IsBridge can read it from either. Neighbors not yet handled still
                            // have null edges, which FindEdgeTo treats as no edge.
                            Edge edge = neighborVertex.FindEdgeTo(v);
                            if (edge == null)
                            {
                                edge = new Edge(v, neighborVertex);
                                // Cost is the neighbor's stored cost toward this node plus 1, or
                                // just 1 when the neighbor is not a GraphNode; a stored cost of 3
                                // gives an edge cost of 4.
                                edge.cost = (neighborNode is GraphNode<T> ? (neighborNode as GraphNode<T>).Costs[node.Key] : 0) + 1;
                            }
                            edges.Add(edge);
                        }
                        v.edges = edges.ToArray();
                    }
                    else
                    {
                        v.edges = new Edge[0];
                    }
                }
                else
                {
                    v.edges = new Edge[0];
                }
                _graph[index] = v;
                v.index = index;
                index++;
            }
        }

        // жадный алгоритм
        private PathToVertex[] FindPathsFrom(Vertex start, bool isPreview)
        {
            // Dijkstra-style search from start over all reachable vertices, writing only the
            // fields chosen by isPreview. isVisited has three states: null means never reached,
            // false means waiting in pathCandidates, true means settled. A step costs the settled
            // cost plus the edge cost plus the Weight of the entered vertex, so with edge cost 1
            // and free tiles costs run 0, 2, 4, while entering an occupied vertex adds 1000000,
            // making it a last resort rather than a wall.
            PathToVertex[] paths = null;
            // On a cache hit only the chosen mode's fields are reset, so the other mode's last
            // results stay intact; on a miss TryGetFromCache has just stored a fresh array with
            // both costs infinite.
            if (TryGetFromCache(start, ref paths))
            {
                for (int i = 0; i < paths.Length; i++)
                {
                    paths[i].SetCost(float.PositiveInfinity, isPreview);
                    paths[i].SetVertexCount(0, isPreview);
                    paths[i].SetContainsOccupiedNodes(false, isPreview);
                    paths[i].isVisited = null;
                    paths[i].SetPrevPath(null, null, isPreview);
                }
            }

            Vertex current;
            float newCost;
            List<PathToVertex> pathCandidates = new List<PathToVertex>(8);

            // создаем путь из начальной вершины
            PathToVertex startPath = paths[start.index];
            startPath.SetCost(0, isPreview);
            startPath.SetVertexCount(0, isPreview);
            startPath.isVisited = false;


            while (true)
            {
                current = startPath.vertex;
                
                // просматриваем соседей текущей вершины, соседи будут кандидатами на выбор при следующей итерации
                for (int i = 0; i < current.edges.Length; i++)
                {
                    PathToVertex nextPath = paths[current.edges[i].GetVertex(current).index];
                    // Settled vertices are skipped; a vertex still waiting as a candidate can be
                    // improved again.
                    if (nextPath.isVisited == null || nextPath.isVisited.Value == false)
                    {
                        newCost = startPath.GetCost(isPreview) + current.edges[i].cost + nextPath.vertex.Weight(isPreview);
                        if (nextPath.GetCost(isPreview) > newCost)
                        {
                            nextPath.SetCost(newCost, isPreview);
                            nextPath.SetPrevPath(startPath, current.edges[i], isPreview);
                            nextPath.SetVertexCount(startPath.GetVertexCount(isPreview) + 1, isPreview);
                            // The occupied flag is inherited along the chain: it is true when the
                            // predecessor or any vertex before it back to the origin is occupied;
                            // the entered vertex itself is not counted.
                            nextPath.SetContainsOccupiedNodes(startPath.GetContainsOccupiedNodes(isPreview) || startPath.vertex.Occupied(isPreview), isPreview);
                        }

                        // Only a first sighting adds the vertex to the list, so each vertex
                        // appears there at most once.
                        if (nextPath.isVisited == null)
                        {
                            pathCandidates.Add(nextPath);
                            nextPath.isVisited = false;
                        }
                    }
                }
                
                // пометка как посещенной 
                startPath.isVisited = true;
                // On the first pass the start was never added, and Remove simply returns false.
                pathCandidates.Remove(startPath);

                // находим ближний путь
                if (pathCandidates.Count > 0)
                {
                    startPath = GetMin(pathCandidates, isPreview);
                }
                else
                {
                    // The loop ends when no reachable unsettled vertex remains; unreachable
                    // vertices keep infinite cost and a null previous path.
                    break;
                }
            }


            // Since the search runs from the destination, the previous path is the next step
            // toward it, so each VectorNode is pointed one step closer; unreachable vertices get
            // null.
            for (int i = 0; i < paths.Length; i++)
            {
                paths[i].vectorNode.SetNextVector(paths[i].GetPrevPath(isPreview) != null ? paths[i].GetPrevPath(isPreview).vectorNode : null, isPreview);
                paths[i].vectorNode.SetPathCost(paths[i].GetCost(isPreview), isPreview);
                paths[i].vectorNode.SetNodesCount(paths[i].GetVertexCount(isPreview), isPreview);
                paths[i].vectorNode.SetContainsOccupiedNodes(paths[i].GetContainsOccupiedNodes(isPreview), isPreview);
            }

            return paths;
        }

        /// <summary>
        /// Linear scan for the lowest cost in the chosen mode; the strict comparison keeps the
        /// earliest of equal costs. Callers only pass non-empty lists.
        /// </summary>
        private PathToVertex GetMin(IList<PathToVertex> list, bool isPreview)
        {
            PathToVertex result = list[0];
            for (int i = 1; i < list.Count; i++)
            {
                if (result.GetCost(isPreview) > list[i].GetCost(isPreview))
                {
                    result = list[i];
                }
            }

            return result;
        }
        
        private PathToVertex[] GetFromCache(Vertex start)
        {
            PathToVertex[] paths = null;
            TryGetFromCache(start, ref paths);
            return paths;
        }

        /// <summary>
        /// Returns true on a hit. On a miss it allocates one entry per vertex with both costs
        /// infinite and isVisited null, stores the array under start and returns false, so
        /// afterwards paths is always set and start is always cached.
        /// </summary>
        private bool TryGetFromCache(Vertex start, ref PathToVertex[] paths)
        {
            if (!_pathCache.TryGetValue(start, out paths))
            {
                // в наш кеш
                paths = new PathToVertex[_graph.Length];
        {
                    for (int i = 0; i < _graph.Length; i++)
                    {
                        PathToVertex path = new PathToVertex(_graph[i]);
                        path.SetCost(float.PositiveInfinity, true);
                        path.SetCost(float.PositiveInfinity, false);
                        path.isVisited = null;
                        paths[i] = path;
                    }
                }
                _pathCache.Add(start, paths);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Seeds the cache for start the same way as a TryGetFromCache miss, returning true only
        /// when a new entry was added; its entries stay at infinite cost until a search from start
        /// runs.
        /// </summary>
        private bool AddToCache(Vertex start)
        {
            if (!_pathCache.ContainsKey(start))
            {
                // в наш кеш
                var paths = new PathToVertex[_graph.Length];
                {
                    for (int i = 0; i < _graph.Length; i++)
                    {
                        PathToVertex path = new PathToVertex(_graph[i]);
                        path.SetCost(float.PositiveInfinity, true);
                        path.SetCost(float.PositiveInfinity, false);
                        path.isVisited = null;
                        paths[i] = path;
                    }
                }
                _pathCache.Add(start, paths);
                return true;
            }
            return false;
        }

        // алгоритм поиска в глубину ( обход графа., время O( V + E ) );
        private void DepthFirstSearch(Vertex current, Vertex parent)
        {
            // Tarjan-style search: tin is the discovery time, fup the lowest tin reachable from
            // this subtree through one back edge. Occupied neighbors are skipped like walls, using
            // regular occupancy only, and the parent is skipped by vertex rather than by edge.
            current.used = true;
            current.tin = current.fup = _dsfTimer++;
            bool hasNext = false;
            {
                for (int i = 0; i < current.edges.Length; i++)
                {
                    Edge edge = current.edges[i];
                    Vertex next = edge.GetVertex(current);

                    // не смотрим обратно, если там у нас занятая ячейка.
                    if (next == parent || next.Occupied(false))
                        continue;

                    //  вершина next уже была посещена
                    if (next.used)
                        current.fup = Mathf.Min(current.fup, next.tin);
                    else 
                    {
                        DepthFirstSearch(next, current);
                        current.fup = Mathf.Min(current.fup, next.fup);
                        // A non-root vertex is a cut vertex when a child subtree cannot reach
                        // above it: in a chain A-B-C started at A, tin is 0, 1, 2, and C's fup
                        // stays 2, which is at least B's tin 1, so B is marked.
                        if (next.fup >= current.tin && parent != null)
                            current.isCutVertex = true;
                        // Strictly greater means the child subtree cannot even get back to
                        // current, so this edge is its only link; in the same chain C's fup 2 >
                        // B's tin 1 marks B-C as a bridge.
                        if (next.fup > current.tin)
                            edge.isBridge = true;
                        hasNext = true;
                    }
                }
            }

            // The root is marked as a cut vertex whenever it has at least one DFS child.
            if (parent == null && hasNext)
                current.isCutVertex = true;
        }

        // BFS
        private void VisitAllVertex(Vertex start, Vertex ignore, bool[] visit)
        {
            // Breadth-first flood from start that treats occupied vertices and ignore as walls,
            // marking reachable vertices in visit, which the caller sizes to _graph.Length; start
            // itself is always marked.
            Queue<Vertex> queue = new Queue<Vertex>();
            visit[start.index] = true;
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                Vertex current = queue.Dequeue();
                foreach (var edge in current.edges)
                {

                    Vertex next = edge.GetVertex(current);
                    if (!visit[next.index] && !next.Occupied(false) && next != ignore)
                    {
                        visit[next.index] = true;
                        queue.Enqueue(next);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null and logs a warning when no vertex has the node's stringKey.
        /// </summary>
        private Vertex FindVertex(Node<T> node)
        {
            if (node == null)
            {
                Logger.LogError("GraphPathFinder2:FindVertex:Node is null");
            }
            Vertex vert;
            if (_vertexDict.TryGetValue(node.stringKey, out vert))
            {
                return vert;
            }
            Logger.LogWarning("Not found vertex with tileName " + node.stringKey);
            return null;
        }
        
		/// <summary>
		/// Same lookup by a raw tile key, used for endpoints read from PathSL.
		/// </summary>
		Vertex FindVertex(string key)
		{
			Vertex vert;
			if (_vertexDict.TryGetValue(key, out vert))
			{
				return vert;
			}
			Logger.LogWarning("Not found vertex with tileName " + key);
			return null;
		}

		/// <summary>
		/// Either vertex may be null when its tile key is unknown.
		/// </summary>
		private VertexPair PathSLToVertexPair(PathSL pathSL, int groupIndex)
		{
            var vertexFrom = FindVertex(pathSL.fromTile);
            var vertexTo = FindVertex(pathSL.toTile);
            return new VertexPair(vertexFrom, vertexTo, groupIndex);
		}

		/// <summary>
		/// Clears all DFS state, then starts a search from every unvisited path vertex with edges,
		/// so each connected component gets its own root; _dsfTimer is reset only once, so tin
		/// values stay unique across components.
		/// </summary>
		private void UpdateGraphCutVertexAndBridges()
		{
			lock (_dsfSync)
			{
                _dsfTimer = 0;
                foreach (var vert in _graph)
                {
                    vert.used = false;
                    vert.tin = 0;
                    vert.fup = 0;
                    vert.isCutVertex = false;
                    foreach (var edge in vert.edges)
                    {
                        edge.isBridge = false;
                    }
                }

                // DepthFirstSearch - алгоритм поиска в глубину на графе изменений,
                // находим точки сочленения и мосты.
                // устанавливит fup и tin для вершин, там где это нужно.
                foreach (var vert in _graph)
                {
                    if (vert.IsPathNode && vert.edges.Length > 0 && !vert.used)
                    {
                        DepthFirstSearch(vert, null);
                    }
                }
            }
		}

        // получить длину пути от одной вершины до другой
        private PathToVertex GetPathToVertex(Vertex vFrom, Vertex vTo)
        {
            PathToVertex[] vertArray;
            lock (this)
            {
                if (!_pathCache.TryGetValue(vTo, out vertArray))
                {
                    vertArray = FindPathsFrom(vTo, false);
                }
            }
            return vertArray[vFrom.index];
        }

        /// <summary>
        /// Checks whether treating vert as blocked disconnects any required pair in _ways, which is
        /// sorted by GroupIndex. The first pair of each group floods from From with vert ignored,
        /// and later pairs of that group need both ends in the flooded set. When a new group starts
        /// with both ends already reached by the previous flood, that flood is reused; if exactly
        /// one end was reached, the result is true. With group pairs A→B and B→C, a flood from A
        /// that misses C returns true.
        /// </summary>
        private bool CheckVertexIsLockPath(Vertex vert)
        {
			bool[] visited = null;
			int lastGroupIndex = int.MinValue;

			foreach (VertexPair pair in _ways)
			{
				if (pair.GroupIndex > lastGroupIndex)
				{
					if (lastGroupIndex > int.MinValue)
					{
						if (visited[pair.From.index] && !visited[pair.To.index]) return true;
						if (!visited[pair.From.index] && visited[pair.To.index]) return true;
						if (visited[pair.From.index] && visited[pair.To.index])
						{
							lastGroupIndex = pair.GroupIndex;
							continue;
						}
					}

					visited = new bool[ _graph.Length ];
					lastGroupIndex = pair.GroupIndex;
					VisitAllVertex(pair.From, vert, visited);
					if (!visited[pair.To.index]) return true;
				}
				else if (pair.GroupIndex == lastGroupIndex)
				{
					if (!visited[pair.From.index] || !visited[pair.To.index]) return true;
				}
			}
			return false;
        }


        #region PubMethod
        /// <summary>
        /// Null or empty input clears _ways, which turns UpdateLockedNodes into a no-op.
        /// </summary>
        public void InitWays(WaySL[] ways)
        {
            if (ways == null || ways.Length == 0)
            {
                _ways = null;
                return;
            }
            List<VertexPair> vertexPairList = new List<VertexPair>();
			foreach(WaySL waySL in ways)
            {
                if (waySL.OrderedPaths == null)
                {
                    continue;
                }

                foreach (PathSL pathSL in waySL.OrderedPaths)
                {
                    // All pairs of one way share its index as their group.
                    VertexPair newPair = PathSLToVertexPair(pathSL, waySL.index);
                    if(newPair.To == null)
                    {
                        Logger.LogError("pair.To is null!!! " + pathSL);
                    }
                    if (newPair.From == null)
                    {
                        Logger.LogError("pair.From is null!!! " + pathSL);
                    }
                    // исключаем дубликаты
                    if(vertexPairList.Count  == 0 || vertexPairList.FirstOrDefault(vp => ((vp.From == newPair.From) && (vp.To == newPair.To) && (vp.GroupIndex == newPair.GroupIndex))) == null)
                    {
                        // Duplicates are matched on From, To and group, so a pair repeated in
                        // another way is kept. Each kept end is seeded in the cache, so
                        // UpdateAllPaths below and every later UpdateAllPreviewPaths searches from
                        // every route end.
                        vertexPairList.Add(newPair);
                        AddToCache(newPair.To);
                    }
                }
            }
            // Sorting gives CheckVertexIsLockPath contiguous groups to walk.
            vertexPairList.Sort((x, y) => x.GroupIndex - y.GroupIndex);
            _ways = vertexPairList.ToArray();

            // Fills the regular results of every cached array, so later GetPathToVertex and
            // GetVectorNode calls read finished routes.
            UpdateAllPaths();
        }
        
        // обновляет информацию locked для всех вершин.
        public void UpdateLockedNodes()
        {
            lock (_dsfSync)
            {
                if (_ways == null)
                {
                    return;
                }

                // Bridge and cut-vertex flags must be fresh before the route walk below reads
                // them.
                UpdateGraphCutVertexAndBridges();
                HashSet<int> vertexForCheck = new HashSet<int>();
                foreach (var vert in _graph)
                {
                    vert.node.isLockPath = false;
                }

                foreach (var pair in _ways)
                {
                    // обновляем информацию о путях
                    for (PathToVertex pathTo = GetPathToVertex(pair.From, pair.To); pathTo != null; pathTo = pathTo.GetPrevPath(false))
                    {
                        // Walks the regular route from pair.From toward pair.To. Each entry's edge
                        // joins its vertex to the previous path's vertex, so a bridge means both
                        // ends are locked: every route between them must use that edge.
                        if (pathTo.IsBridge(false))
                        {
                            pathTo.vertex.node.isLockPath = true;
                            var pathFrom = pathTo.GetPrevPath(false);
                            if (pathTo.vertex.IsBuildPathNode) // мост состоит из вершин pathable или simple_pathable
                            {
                                // A vertex already proven locked by a bridge no longer needs the
                                // flood check.
                                vertexForCheck.Remove(pathTo.vertex.index);
                            }
                            if (pathFrom != null)
                            {
                                pathFrom.vertex.node.isLockPath = true;
                                if (pathFrom.vertex.IsBuildPathNode) // мост состоит из вершин pathable или simple_pathable
                                {
                                    vertexForCheck.Remove(pathFrom.vertex.index);
                                }
                            }
                        }
                        else if (pathTo.vertex.isCutVertex && pathTo.vertex.IsBuildPathNode && !pathTo.vertex.node.isLockPath) // не обрабатываем пока не подключен путь а вершины переаодятся в unused статус
                        {
                            // A cut vertex only splits off some part of the graph, not necessarily
                            // this pair's ends, so it waits for the flood check in
                            // CheckVertexIsLockPath.
                            vertexForCheck.Add(pathTo.vertex.index);
                        }
                    }
                }


                if (vertexForCheck.Count > 0)
                {
                    foreach (var index in vertexForCheck)
                    {
                        var v = _graph[index];
                        // Skips vertices that a bridge met later in the walk already marked.
                        if (!v.node.isLockPath)
                        {
                            v.node.isLockPath = CheckVertexIsLockPath(v);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// With occupiedNodes null it recomputes only the regular results; with an array it sets
		/// previewOccupied on every vertex, all false for an empty array, and recomputes only the
		/// preview results. Either way every cached destination is searched again.
		/// </summary>
		public void UpdateAllPreviewPaths(Node<T>[] occupiedNodes)
		{
            lock (this)
            {
                bool needCalcPreviewProp = occupiedNodes != null;
                if (needCalcPreviewProp)
                {
                    if (occupiedNodes.Length > 0)
                    {
                        foreach (var vert in _graph)
                        {
                            // A single node is compared directly; longer arrays use a linear
                            // Contains, so this loop costs vertices times occupied nodes.
                            vert.previewOccupied = occupiedNodes.Length > 1 ? occupiedNodes.Contains(vert.node) : vert.node == occupiedNodes[0];
                        }
                    }
                    else
                    {
                        foreach (var vert in _graph)
                        {
                            vert.previewOccupied = false;
                        }
                    }
                }
                
                foreach (var vert in _pathCache.Keys)
                {
                    FindPathsFrom(vert, needCalcPreviewProp);
                }
            }
        }

        /// <summary>
        /// DFS discovery counter, reset to 0 before each full pass.
        /// </summary>
        private int _dsfTimer;

        public void UpdateAllPaths()
        {            
            UpdateAllPreviewPaths(null);
        }

        /// Рассчитывает кратчайший маршрут, используется для ходьбы юнитов. 
        public Node<T>[] ShortestPath(Node<T> fromNode, Node<T> toNode)
        {
            // Returns the nodes after fromNode up to and including toNode, so a route A, B, C
            // gives [B, C]; null when the nodes are equal or no route exists.
            lock (this)
            {
                if (fromNode != toNode)
                {
                    PathToVertex[] pathArray;
                    Vertex vertTo = FindVertex(toNode);
                    // The search runs from the destination, so each entry's previous path leads
                    // toward toNode.
                    if (!_pathCache.TryGetValue(vertTo, out pathArray))
                    {
                        pathArray = FindPathsFrom(vertTo, false);
                    }

                    Vertex vertFrom = FindVertex(fromNode);
                    List<Node<T>> shortestPath = new List<Node<T>>();

                    PathToVertex pathTo = pathArray[vertFrom.index];
                    while (pathTo.GetPrevPath(false) != null)
                    {
                        pathTo = pathTo.GetPrevPath(false);
                        shortestPath.Add(pathTo.vertex.node);
                    }

                    // An unreachable start has no previous path, leaving the list empty, and null
                    // is returned.
                    if (pathTo.vertex == vertTo && shortestPath.Count > 0)
                    {
                        return shortestPath.ToArray();
                    }
                }
            }

            return null;
        }


        /// Рассчитывает маршрут в виде векторной ноды. В которую встроенно направление, точно так же как и длинна текущего пути.
        public VectorNode<T> GetVectorNode(Node<T> currentNode, Node<T> pathEndNode)
        {
            // Returns the cached VectorNode for currentNode in the search from pathEndNode; its
            // regular fields reflect the last search for that end.
            Vertex vertFrom = FindVertex(currentNode);
            Vertex vertTo = FindVertex(pathEndNode);
            PathToVertex pathTo = GetPathToVertex(vertFrom, vertTo);
            return pathTo != null ? pathTo.vectorNode : null;            
        }

        public Node<T> GetPathNodeByKey(string strKey)
        {
            Vertex vert;
            if (_vertexDict.TryGetValue(strKey, out vert))
            {
                return vert.node;                
            }
            return null;
        }

        /// <summary>
        /// Flattens consecutive paths into checkpoints, writing a shared endpoint once: A→B, B→C
        /// gives [A, B, C], while A→B, D→C gives [A, B, D, C]. Unknown tile keys add null entries.
        /// </summary>
        public Node<T>[] OrderedPathsToCheckpoints(PathSL[] orderedPaths)
        {
            List<Node<T>> checkpoints = new List<Node<T>>(orderedPaths.Length);
            foreach (PathSL path in orderedPaths)
            {
                if (checkpoints.Count <= 0 || checkpoints[checkpoints.Count - 1].stringKey != path.fromTile)
                {
                    checkpoints.Add(GetPathNodeByKey(path.fromTile));
                }
                checkpoints.Add(GetPathNodeByKey(path.toTile));
            }
            return checkpoints.ToArray();
        }

        public VectorNode<T> GetPreviewVectorNode(Node<T> currentNode, Node<T> endNode)
        {
            Vertex vertTo = FindVertex(endNode);
            Vertex vertFrom = FindVertex(currentNode);
            PathToVertex[] pathArray;
            lock (this)
            {
                // On a miss both the regular and the preview results are computed for the new
                // destination; on a hit the preview fields hold whatever the last
                // UpdateAllPreviewPaths call produced.
                if (!_pathCache.TryGetValue(vertTo, out pathArray))
                {
                    FindPathsFrom(vertTo, false);
                    pathArray = FindPathsFrom(vertTo, true);
                }
            }

            return pathArray[vertFrom.index].vectorNode;
        }

        /// <summary>
        /// Reads the flag from the last UpdateGraphCutVertexAndBridges; false when node1 has no
        /// vertex or no edge to node2.
        /// </summary>
        public bool IsBridge(Node<T> node1, Node<T> node2)
        {
            Vertex vertex1 = FindVertex(node1);
            bool result = false;
            if (vertex1 != null)
            {
                foreach (var edge in vertex1.edges)
                {
                    if (edge.GetVertex(vertex1).node == node2)
                    {
                        result = edge.isBridge;
                        break;
                    }
                }
            }

            return result;
        }

        #endregion
		
		#region classes
        /// <summary>
        /// One undirected link shared by both endpoint vertices; its orientation matters only to
        /// IsDouble.
        /// </summary>
        class Edge
        {
            public bool isBridge;   // не умещается в основную вершину, так как сокращает кеширование памяти
            public float cost;
            private Vertex _vertex1;
            private Vertex _vertex2;

            public Edge(Vertex vert1, Vertex vert2)
            {
                _vertex1 = vert1;
                _vertex2 = vert2;
            }

            /// <summary>
            /// Returns the other endpoint, or null when fromVertex is not on this edge.
            /// </summary>
            public Vertex GetVertex(Vertex fromVertex)
            {
                if (fromVertex == _vertex1)
                {
                    return _vertex2;
                }
                if (fromVertex == _vertex2)
                {
                    return _vertex1;
                }

                return null;
            }

            /// <summary>
            /// Matches only the same endpoints in the same order; IsAliquot also accepts the
            /// reversed order.
            /// </summary>
            public bool IsDouble(Edge edge)
            {
                return (_vertex1 == edge._vertex1 && _vertex2 == edge._vertex2);
            }

            public bool IsAliquot(Edge edge)
            {
                return (_vertex1 == edge._vertex1 && _vertex2 == edge._vertex2)
                    || (_vertex2 == edge._vertex1 && _vertex1 == edge._vertex2);
            }
		}

        class Vertex
        {
            // dsf
            public bool used;
            public int tin;
            public int fup;
            public bool isCutVertex;

            public int index;
            public Edge[] edges;
            public Node<T> node;
            public bool previewOccupied; // обновляется при изменении башен под предпросмотр

            public Vertex()
            {

            }

            public Edge FindEdgeTo(Vertex neighbor)
            {
                if (edges != null)
                {
                    if (edges.Length > 0)
                    {
                        foreach (var e in edges)
                        {
                            if (e.GetVertex(this) == neighbor)
                            {
                                return e;
                            }
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Cost of entering this vertex: 1 normally, 1000000 when the node's value or the node
            /// itself is occupied, and in preview mode also when previewOccupied is set.
            /// </summary>
            public float Weight(bool isPreview)
            {
                if (isPreview && previewOccupied)
                    return 1000000f; // просто число больше чем максимальное количество ребер в графе.

                if (node != null)
                {
                    // для простоты строим все пути так как будто башни все установлены. occupied - координаты занятые башнями
                    if (node.Value.occupied || node.occupied)
                        return 1000000f;  
                }
                    
                return 1;
            }

            public bool Occupied(bool isPreview)
            {
                // && binds tighter than ||, so previewOccupied counts only in preview mode, while
                // the node's own occupied flags count in both modes.
                return isPreview && previewOccupied || (node != null && (node.Value.occupied || node.occupied));
            }

            /// <summary>
            /// Vertices without a node count as path; Build and Obstacle tiles do not.
            /// </summary>
            public bool IsPathNode
            {
                get
                {
                    return node == null || (node.Value.tileType != TileTypes.Build && node.Value.tileType != TileTypes.Obstacle);
                }
            }
            
            /// <summary>
            /// UpdateLockedNodes adds only these vertices to its flood-check candidates.
            /// </summary>
            public bool IsBuildPathNode
            {
                get
                {
                    return node != null && (node.Value.tileType == TileTypes.Build_Pathable || node.Value.tileType == TileTypes.Build_Pathable_Static);
                }
            }
        }

        /// <summary>
        /// A required connection from From to To within way GroupIndex.
        /// </summary>
        class VertexPair
        {
            public VertexPair(Vertex vFrom, Vertex vTo, int index)
            {
                From = vFrom;
                To = vTo;
                GroupIndex = index;
            }

            public Vertex From { get; private set; }
            public Vertex To { get; private set; }
            public int GroupIndex { get; private set; }
        }

        /// <summary>
        /// One vertex's entry in a search from a single origin, with separate regular and preview
        /// copies of cost, previous path and its edge, step count and occupied flag, picked by
        /// isPreview in every accessor. isVisited is shared by both modes and reset at each search.
        /// </summary>
        class PathToVertex
        {
            public Vertex vertex;
			Edge _edge;
            Edge _previewEdge;
            PathToVertex _prevPath;
            PathToVertex _previewPrevPath;

            public bool? isVisited;
            private float _cost;
            private float _previewCost;

            // используються для определения Locked узлов.
            private int _vertexCount;
            private int _previewVertexCount;
            private bool _containsOccupiedNodes;
            private bool _previewContainsOccupiedNodes;
            
            /// <summary>
            /// Created once per entry and updated in place by FindPathsFrom, so references handed
            /// out earlier see later recomputations.
            /// </summary>
            public VectorNode<T> vectorNode;

            public PathToVertex(Vertex vert)
            {
                this.vertex = vert;
                vectorNode = new VectorNode<T>(vert.node);
                
            }

            public void SetPrevPath(PathToVertex path, Edge edge, bool isPreview)
            {
                if (isPreview)
                {
                    _previewPrevPath = path;
                    _previewEdge = edge;
                }
                else
                {
                    _prevPath = path;
                    _edge = edge;
                }
            }

            public PathToVertex GetPrevPath(bool isPreview)
            {
                return isPreview ? _previewPrevPath : _prevPath;
            }

            public float GetCost(bool isPreview)
            {
                return isPreview ? _previewCost : _cost;
            }

            public void SetCost(float cost, bool isPreview)
            {
                if (isPreview)
                {
                    _previewCost = cost;
                }
                else
                {
                    _cost = cost;
                }
            }

            public int GetVertexCount(bool isPreview)
            {
                return isPreview ? _previewVertexCount : _vertexCount;
            }
            
            public void SetVertexCount(int vertexCount, bool isPreview)
            {
                if (isPreview)
                {
                    _previewVertexCount = vertexCount;
                }
                else
                {
                    _vertexCount = vertexCount;
                }
            }

            public bool GetContainsOccupiedNodes(bool isPreview)
            {
                return isPreview ? _previewContainsOccupiedNodes : _containsOccupiedNodes;
            }

            public void SetContainsOccupiedNodes(bool containsOccupiedNodes, bool isPreview)
            {
                if (isPreview)
                {
                    _previewContainsOccupiedNodes = containsOccupiedNodes;
                }
                else
                {
                    _containsOccupiedNodes = containsOccupiedNodes;
                }
            }

            /// <summary>
            /// True when the edge joining this entry to its previous path is a bridge; the origin
            /// entry has no edge and gives false.
            /// </summary>
            public bool IsBridge(bool isPreview)
            {
                if (isPreview)
                {
                    return _previewEdge != null ? _previewEdge.isBridge : false;
                }
                else
                {
                    return _edge != null ? _edge.isBridge : false;
                }
            }
        }
        #endregion

        /// <summary>
        /// All vertices by index, set once in the constructor.
        /// </summary>
        private Vertex[] _graph;
        /// <summary>
        /// Keyed by node stringKey for constructor edge building and every node lookup.
        /// </summary>
        private Dictionary<string, Vertex> _vertexDict;
		/// <summary>
		/// Required pairs sorted by GroupIndex, or null when InitWays received none.
		/// </summary>
		private VertexPair[] _ways;

    }
} // GraphPathFinder
