/*
 * A* search on a grid. Each round takes the open node with the lowest _f and expands its four axis
 * neighbours at a step cost of 1, using a Manhattan estimate. On reaching the end cell it follows
 * _parent links back to build the path. Scores and parents are written onto the GridNode objects
 * of the grid set by InitializeWithGrid, which must be called before Search. Tile renderers are
 * recoloured as nodes are opened, closed and traced.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using UnityEngine;
using Logger = com.fenbenix.td.utils.Logger;

namespace com.fenbenix.td.ai {
    public class PathFinder<T> where T : IWaypoint {
        private GridNode<T>[][] _grid;

        public PathFinder() {}

        /// <summary>
        /// Neighbors looks cells up by a node's own _x and _y, so the node at _grid[x][y] must
        /// carry those coordinates.
        /// </summary>
        public void InitializeWithGrid(GridNode<T>[][] grid) {
            _grid = grid;
        }

        /// <summary>
        /// Returns the cells after start up to and including end. If either endpoint is null or the
        /// open list empties, it warns and returns null. If start and end share coordinates, the
        /// list is empty.
        /// </summary>
        public List<GridNode<T>> Search(GridNode<T> start, GridNode<T> end) {
            if (start != null && end != null) {
                List<GridNode<T>> open = new List<GridNode<T>>();
                List<GridNode<T>> closedList = new List<GridNode<T>>();

                open.Add(start);

                while (open.Count > 0) {
                    // A linear scan; the strict comparison keeps the earliest entry when _f values
                    // tie.
                    int index = 0;
                    for (int i = 0; i < open.Count; i++) {
                        if (open[i]._f < open[index]._f) {
                            index = i;
                        }
                    }

                    GridNode<T> currentNode = open[index];
                    
                    if (currentNode._x == end._x && currentNode._y == end._y) {
                        GridNode<T> curr = currentNode;
                        List<GridNode<T>> ret = new List<GridNode<T>>();
                        // Start is never added. For (0,0)->(0,1)->(1,1), the list is built as
                        // (1,1),(0,1), and Reverse makes it (0,1),(1,1). Each parent visited has
                        // its renderer disabled and its colour set by tile type.
                        while (curr._parent != null && curr._parent != curr && curr != start) {
                            ret.Add(curr);
                            curr = curr._parent;
                            curr._fieldTile.info.renderer.enabled = false;
                            switch (curr._fieldTile.tileType) {
                                case TileTypes.Start:
                                    curr._fieldTile.info.renderer.material.color = Color.green;
                                    break;
                                case TileTypes.Finish:
                                    curr._fieldTile.info.renderer.material.color = Color.red;
                                    break;
                                case TileTypes.Prime:
                                    curr._fieldTile.info.renderer.material.color = Color.blue;
                                    break;
                                default:
                                    curr._fieldTile.info.renderer.material.color = Color.blue;
                                    break;
                            }
                        }
                        ret.Reverse();
                        return ret;
                    }

                    // Removes every copy of the current node from the open list.
                    for (int i = 0; i < open.Count; i++) {
                        if (open[i] == currentNode) {
                            open.RemoveAt(i);
                        }
                    }

                    closedList.Add(currentNode);
                    currentNode._fieldTile.info.renderer.material.color = Color.red;

                    List<GridNode<T>> neighbors = Neighbors(currentNode);
                    for (int i = 0; i < neighbors.Count; i++) {
                        GridNode<T> neighbor = neighbors[i];
                        // Skips closed nodes, occupied tiles, and tiles whose type value is below
                        // 3.
                        if (findGraphNode(closedList, neighbor) || (int) neighbor._fieldTile.tileType < 3 || neighbor._fieldTile.occupied) {
                            continue;
                        }
                        float gValue = currentNode._g + 1; //g
                        bool gValueIsBest = false;
                        // A newly found neighbour always takes this parent. A known neighbour does
                        // so only if the new _g is lower, for example 3 now against 4 before. _h
                        // is computed only on first discovery.
                        if (!findGraphNode(open, neighbor)) {
                            gValueIsBest = true;
                            neighbor._h = Heuristic(neighbor._x, neighbor._y, end._x, end._y);
                            open.Add(neighbor);
                            neighbor._fieldTile.info.renderer.material.color = Color.blue;
                        } else if (gValue < neighbor._g) {
                            gValueIsBest = true;
                        }
                        if (gValueIsBest) {
                            neighbor._parent = currentNode;
                            neighbor._g = gValue;
                            neighbor._f = neighbor._g + neighbor._h;
                        }
                    }
                }
            }
            Logger.LogWarning("WARNING: No way to reach the finish point"); 
            return null;
        }

        /// <summary>
        /// From (1,2) to (4,0) this is 3 + 2 = 5.
        /// </summary>
        int Heuristic(int x0, int y0, int x1, int y1) {
            int dx = Math.Abs(x1 - x0);
            int dy = Math.Abs(y1 - y0);
            return dx + dy;
        }

        /// <summary>
        /// Checks x-1, x+1, y-1 and y+1 in that order. The y bound uses each row's own length, so
        /// rows may differ in length.
        /// </summary>
        List<GridNode<T>> Neighbors(GridNode<T> node) {
            List<GridNode<T>> list = new List<GridNode<T>>();

            int x = node._x;
            int y = node._y;

            if (x > 0 && (int) _grid[x - 1][y]._fieldTile.tileType >= 3) {
                list.Add(_grid[x - 1][y]);
            }
            if (x < _grid.Length - 1 && (int) _grid[x + 1][y]._fieldTile.tileType >= 3) {
                list.Add(_grid[x + 1][y]);
            }
            if (y > 0 && (int) _grid[x][y - 1]._fieldTile.tileType >= 3) {
                list.Add(_grid[x][y - 1]);
            }
            if (y < _grid[x].Length - 1 && (int) _grid[x][y + 1]._fieldTile.tileType >= 3) {
                list.Add(_grid[x][y + 1]);
            }
            return list;
        }

        /// <summary>
        /// Matches by reference with a linear scan.
        /// </summary>
        bool findGraphNode(List<GridNode<T>> searchin, GridNode<T> searchwhat) {
            for (int i = 0; i < searchin.Count; i++) {
                if (searchin[i] == searchwhat) {
                    return true;
                }
            }
            return false;
        }
    }
}
