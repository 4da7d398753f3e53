using Magic.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Magic.Visual
{
	// Token: 0x0200052F RID: 1327
	[Serializable]
	public class Graph2DPoint
	{
		// Token: 0x040026A5 RID: 9893
		public Vector2 localPosition;

		// Token: 0x040026A6 RID: 9894
		public Graph2DPointData data;

		// Token: 0x040026A7 RID: 9895
		public List<int> connections;
	}

	// Token: 0x02000530 RID: 1328
	[Serializable]
	public class Graph2DPointData
	{
	}

	// Token: 0x02000531 RID: 1329
	[ExecuteInEditMode]
	public class Graph2D : MonoBehaviour
	{
		// Token: 0x17000250 RID: 592
		// (get) Token: 0x06001F25 RID: 7973 RVA: 0x000DA39F File Offset: 0x000D859F
		// (set) Token: 0x06001F26 RID: 7974 RVA: 0x000DA3A7 File Offset: 0x000D85A7
		public int minimalPoints
		{
			get
			{
				return this._minimalPoints;
			}
			set
			{
				// Values below 2 are ignored, so a graph always keeps at least two points.
				if (value >= 2)
				{
					this._minimalPoints = value;
					while (this.points.Count < this._minimalPoints)
					{
						// Fills up to the new minimum by inserting midpoints after the middle
						// index, e.g. with 4 points a point goes between index 2 and 3.
						this.InsertPoint(this.points.Count / 2, 0.5f);
					}
				}
			}
		}

		// Token: 0x06001F28 RID: 7976 RVA: 0x000DA3E8 File Offset: 0x000D85E8
		public void OnEnable()
		{
			if (this.points == null)
			{
				this.points = new List<Graph2DPoint>();
			}
		}

		// Token: 0x06001F29 RID: 7977 RVA: 0x000DA401 File Offset: 0x000D8601
		public void Reset()
		{
			// Clearing first makes Start rebuild the default square instead of returning on an
			// existing list.
			this.points = null;
			this.Start();
		}

		// Token: 0x06001F2A RID: 7978 RVA: 0x000DA410 File Offset: 0x000D8610
		public void Awake()
		{
			// Distances and reachability are cached once at play start; later point moves or edits
			// do not refresh them.
			if (Application.isPlaying)
			{
				this.ComputeDistanceBetweenPoints();
				this.ComputePointsAccessibility();
			}
		}

		// Token: 0x06001F2B RID: 7979 RVA: 0x000DA428 File Offset: 0x000D8628
		public void Start()
		{
			if (!Application.isPlaying)
			{
				if (this.points != null)
				{
					return;
				}
				// Builds a 10x10 square of four points around the origin, each linked to its two
				// neighbours in a ring.
				float d = 5f;
				this.points = new List<Graph2DPoint>();
				this.points.Add(new Graph2DPoint
				{
					localPosition = new Vector2(-d, -d),
					connections = new List<int>()
				});
				this.points.Add(new Graph2DPoint
				{
					localPosition = new Vector2(-d, d),
					connections = new List<int>()
				});
				this.points.Add(new Graph2DPoint
				{
					localPosition = new Vector2(d, d),
					connections = new List<int>()
				});
				this.points.Add(new Graph2DPoint
				{
					localPosition = new Vector2(d, -d),
					connections = new List<int>()
				});
				this.AddConnection(0, 1);
				this.AddConnection(2, 1);
				this.AddConnection(2, 3);
				this.AddConnection(3, 0);
			}
		}

		// Token: 0x06001F2C RID: 7980 RVA: 0x000DA54C File Offset: 0x000D874C
		public void CleanConnections()
		{
			if (Application.isPlaying)
			{
				return;
			}
			if (this.points == null)
			{
				return;
			}
			using (List<Graph2DPoint>.Enumerator pointEnumerator = this.points.GetEnumerator())
			{
				while (pointEnumerator.MoveNext())
				{
					Graph2DPoint point = pointEnumerator.Current;
					List<int> invalidConnections = new List<int>();
					using (List<int>.Enumerator connectionEnumerator = point.connections.GetEnumerator())
					{
						while (connectionEnumerator.MoveNext())
						{
							int item = connectionEnumerator.Current;
							// Connection indices outside the current point range are collected
							// first and removed afterwards, because removing while enumerating
							// would throw.
							if (item < 0 || item >= this.points.Count)
							{
								invalidConnections.Add(item);
							}
						}
					}
					using (List<int>.Enumerator connectionEnumerator = invalidConnections.GetEnumerator())
					{
						while (connectionEnumerator.MoveNext())
						{
							int id = connectionEnumerator.Current;
							point.connections.Remove(id);
						}
					}
				}
			}
		}

		// Token: 0x06001F2D RID: 7981 RVA: 0x000DA6A4 File Offset: 0x000D88A4
		public Vector3[] GetPointsWorldSpace()
		{
			if (this.points.Count == 0)
			{
				// An empty list is only reseeded in edit mode, since Start does nothing while
				// playing.
				this.Start();
			}
			Vector3[] worldPoints = new Vector3[this.points.Count];
			for (int i = 0; i < this.points.Count; i++)
			{
				worldPoints[i] = base.transform.TransformPoint(this.points[i].localPosition);
			}
			return worldPoints;
		}

		// Token: 0x06001F2E RID: 7982 RVA: 0x000DA71C File Offset: 0x000D891C
		public List<Vector2> GetPointsWorldSpace2D()
		{
			// Reuses one cached list to avoid allocation; callers receive the same instance each
			// time and must not keep it across calls.
			this.woldPos.Resize(this.points.Count, default(Vector2));
			for (int i = 0; i < this.points.Count; i++)
			{
				this.woldPos[i] = base.transform.TransformPoint(this.points[i].localPosition);
			}
			return this.woldPos;
		}

		// Token: 0x06001F2F RID: 7983 RVA: 0x000DA7A0 File Offset: 0x000D89A0
		public int InsertPoint(int previousPointID, float lerpValue)
		{
			// The last point wraps to index 0, treating points as a closed loop; e.g. with 4
			// points, previous 3 inserts at 0.
			int insertIndex = (previousPointID == this.points.Count - 1) ? 0 : (previousPointID + 1);
			Vector3 newPosition = Vector3.Lerp(this.points[previousPointID].localPosition, this.points[insertIndex].localPosition, lerpValue);
			this.points.Insert(insertIndex, new Graph2DPoint
			{
				localPosition = newPosition,
				connections = new List<int>()
			});
			// Indices at or above the insert slot shift up by one so existing links still name the
			// same points.
			this.IncrementConnection(insertIndex);
			return insertIndex;
		}

		// Token: 0x06001F30 RID: 7984 RVA: 0x000DA824 File Offset: 0x000D8A24
		public int InsertPointFromPreviousId(int previousPointID, Vector3 inputPosition)
		{
			int insertIndex = (previousPointID == this.points.Count - 1) ? 0 : (previousPointID + 1);
			Vector3 localPosition = base.transform.InverseTransformPoint(inputPosition);
			localPosition.z = 0f;
			// Shifting happens before the insert here, while InsertPoint shifts after; both only
			// touch existing connection lists, so the result is the same.
			this.IncrementConnection(insertIndex);
			this.points.Insert(insertIndex, new Graph2DPoint
			{
				localPosition = localPosition,
				connections = new List<int>()
			});
			return insertIndex;
		}

		// Token: 0x06001F31 RID: 7985 RVA: 0x000DA89C File Offset: 0x000D8A9C
		public void InsertPoint(int id, Vector3 inputPosition)
		{
			Vector3 localPosition = base.transform.InverseTransformPoint(inputPosition);
			localPosition.z = 0f;
			this.points.Insert(id, new Graph2DPoint
			{
				localPosition = localPosition,
				connections = new List<int>()
			});
			this.IncrementConnection(id);
		}

		// Token: 0x06001F32 RID: 7986 RVA: 0x000DA8F4 File Offset: 0x000D8AF4
		public void AddPoint(Vector3 inputPosition)
		{
			Vector3 localPosition = base.transform.InverseTransformPoint(inputPosition);
			localPosition.z = 0f;
			this.points.Add(new Graph2DPoint
			{
				localPosition = localPosition,
				connections = new List<int>()
			});
		}

		// Token: 0x06001F33 RID: 7987 RVA: 0x000DA930 File Offset: 0x000D8B30
		public void RemovePoint(int id)
		{
			// When at the minimum the point is kept and no index shifts.
			if (this.points.Count > this.minimalPoints)
			{
				// Links to the removed point are dropped both ways before its index disappears.
				foreach (Graph2DPoint graph in this.points)
				{
					this.RemoveConnection(graph, id);
				}
				this.points.RemoveAt(id);
				this.DecrementConnection(id);
			}
		}

		// Token: 0x06001F34 RID: 7988 RVA: 0x000DA9AC File Offset: 0x000D8BAC
		public void RemovePoints(List<int> selectIds)
		{
			// The whole batch is rejected if it would fall below the minimum; ids are removed from
			// the highest down, so no removal shifts an id still to come.
			if (this.points.Count - selectIds.Count < this.minimalPoints)
			{
				return;
			}
			using (List<int>.Enumerator idEnumerator = selectIds.OrderByDescending((int i) => i).ToList().GetEnumerator())
			{
				while (idEnumerator.MoveNext())
				{
					int id = idEnumerator.Current;
					this.RemovePoint(id);
				}
			}
		}

		// Token: 0x06001F35 RID: 7989 RVA: 0x000DAA18 File Offset: 0x000D8C18
		public void SetPositionFrom_World_To_Local(int id, Vector3 position)
		{
			Vector3 localPosition = base.transform.InverseTransformPoint(position);
			localPosition.z = 0f;
			this.points[id].localPosition = localPosition;
		}

		// Token: 0x06001F36 RID: 7990 RVA: 0x000DAA54 File Offset: 0x000D8C54
		public void DecrementConnection(int maxPoint)
		{
			foreach (Graph2DPoint graph in this.points)
			{
				for (int i = 0; i < graph.connections.Count; i++)
				{
					// Indices equal to the removed slot are decremented too, so any dangling link
					// to it ends up pointing at the previous index.
					if (graph.connections[i] >= maxPoint)
					{
						List<int> connections = graph.connections;
						int index = i;
						int connectedPoint = connections[index];
						connections[index] = connectedPoint - 1;
					}
				}
			}
		}

		// Token: 0x06001F37 RID: 7991 RVA: 0x000DAAF4 File Offset: 0x000D8CF4
		public void IncrementConnection(int maxPoint)
		{
			foreach (Graph2DPoint graph in this.points)
			{
				for (int i = 0; i < graph.connections.Count; i++)
				{
					if (graph.connections[i] >= maxPoint)
					{
						List<int> connections = graph.connections;
						int index = i;
						int connectedPoint = connections[index];
						connections[index] = connectedPoint + 1;
					}
				}
			}
		}

		// Token: 0x06001F38 RID: 7992 RVA: 0x000DAB94 File Offset: 0x000D8D94
		public void AddConnection(int point1, int point2)
		{
			// Both sides are recorded so the graph stays undirected.
			this.points[point1].connections.AddUniqueList(point2);
			this.points[point2].connections.AddUniqueList(point1);
		}

		// Token: 0x06001F39 RID: 7993 RVA: 0x000DABBE File Offset: 0x000D8DBE
		public void AddConnection(Graph2DPoint point1, Graph2DPoint point2)
		{
			point1.connections.AddUniqueList(this.points.IndexOf(point2));
			point2.connections.AddUniqueList(this.points.IndexOf(point1));
		}

		// Token: 0x06001F3A RID: 7994 RVA: 0x000DABEE File Offset: 0x000D8DEE
		public void RemoveConnection(Graph2DPoint point1, int index)
		{
			point1.connections.Remove(index);
			this.points[index].connections.Remove(this.points.IndexOf(point1));
		}

		// Token: 0x06001F3B RID: 7995 RVA: 0x000DAC21 File Offset: 0x000D8E21
		public void RemoveConnection(int point1, int point2)
		{
			this.points[point1].connections.Remove(point2);
			this.points[point2].connections.Remove(point1);
		}

		// Token: 0x06001F3C RID: 7996 RVA: 0x000DAC4C File Offset: 0x000D8E4C
		public void FireChange(int level)
		{
			// Level 0 signals a large structural change, level 1 a small one; other values notify
			// nobody.
			switch (level)
			{
			case 0:
				if (this.ChangedHugeUpdate != null)
				{
					this.ChangedHugeUpdate();
				}
				break;
			case 1:
				if (this.ChangeUpdate != null)
				{
					this.ChangeUpdate();
				}
				break;
			}
		}

		// Token: 0x06001F3D RID: 7997 RVA: 0x000DAC98 File Offset: 0x000D8E98
		public void ComputeDistanceBetweenPoints()
		{
			List<Vector2> pointsWorldSpace2D = this.GetPointsWorldSpace2D();
			this.distancesGlobal = new float[pointsWorldSpace2D.Count, pointsWorldSpace2D.Count];
			for (int i = 0; i < pointsWorldSpace2D.Count; i++)
			{
				for (int j = 0; j < pointsWorldSpace2D.Count; j++)
				{
					if (i == j)
					{
						// The diagonal is -1, marking self distance as unused rather than zero.
						this.distancesGlobal[i, j] = -1f;
					}
					else
					{
						this.distancesGlobal[i, j] = Vector2.Distance(pointsWorldSpace2D[i], pointsWorldSpace2D[j]);
					}
				}
			}
		}

		// Token: 0x06001F3E RID: 7998 RVA: 0x000DAD30 File Offset: 0x000D8F30
		public void ComputePointsAccessibility()
		{
			List<Vector2> pointsWorldSpace2D = this.GetPointsWorldSpace2D();
			this.pointsAccessibility = new bool[pointsWorldSpace2D.Count, pointsWorldSpace2D.Count];
			for (int i = 0; i < this.points.Count; i++)
			{
				for (int j = 0; j < this.points.Count; j++)
				{
					// Runs a full path search for every pair, so cost grows with the cube of the
					// point count and more.
					Graph2DPoint[] bestPath = this.GetBestPath(this.points[i], this.points[j]);
					if (bestPath.Length == 0)
					{
						this.pointsAccessibility[i, j] = false;
					}
					else
					{
						this.pointsAccessibility[i, j] = true;
					}
				}
			}
		}

		// Token: 0x06001F3F RID: 7999 RVA: 0x000DADDC File Offset: 0x000D8FDC
		public void UpdatePointAccessibility(int indexToUpdate)
		{
			for (int i = 0; i < this.points.Count; i++)
			{
				Graph2DPoint[] bestPath = this.GetBestPath(this.points[indexToUpdate], this.points[i]);
				if (bestPath.Length == 0)
				{
					this.pointsAccessibility[indexToUpdate, i] = false;
				}
				else
				{
					this.pointsAccessibility[indexToUpdate, i] = true;
				}
			}
		}

		// Token: 0x06001F40 RID: 8000 RVA: 0x000DAE58 File Offset: 0x000D9058
		public Graph2DPoint[] GetBestPath(Graph2DPoint start, Graph2DPoint finish)
		{
			Dictionary<Graph2DPoint, Graph2DPoint> previous = new Dictionary<Graph2DPoint, Graph2DPoint>();
			Dictionary<Graph2DPoint, float> distances = new Dictionary<Graph2DPoint, float>();
			List<Graph2DPoint> unvisited = new List<Graph2DPoint>();
			List<Graph2DPoint> path = new List<Graph2DPoint>();
			// An isolated start or finish yields an empty path, which callers treat as
			// unreachable.
			if (start.connections.Count == 0 || finish.connections.Count == 0)
			{
				return path.ToArray();
			}
			foreach (Graph2DPoint point in this.points)
			{
				if (point == start)
				{
					distances[point] = 0f;
				}
				else
				{
					// Unreached points start at about int.MaxValue so the int-cast sort below does
					// not overflow.
					distances[point] = 2.1474836E+09f;
				}
				unvisited.Add(point);
			}
			Graph2DPoint current = start;
			while (unvisited.Count != 0)
			{
				// Dijkstra-style loop picking the lowest-distance unvisited point each round.
				unvisited.Remove(current);
				if (current == finish)
				{
					path = new List<Graph2DPoint>();
					while (previous.ContainsKey(current))
					{
						Graph2DPoint step = current;
						path.Add(current);
						current = previous[current];
						previous.Remove(step);
					}
					break;
				}
				foreach (int neighbour in current.connections)
				{
					if (this.points.IndexOf(current) >= this.distancesGlobal.GetLength(0) || neighbour >= this.distancesGlobal.GetLength(1))
					{
						continue;
					}
					float distance = distances[current] + this.distancesGlobal[this.points.IndexOf(current), neighbour];
					if (distance < distances[this.points[neighbour]])
					{
						distances[this.points[neighbour]] = distance;
						previous[this.points[neighbour]] = current;
					}
				}
				// Distances are compared as truncated ints, so points within one unit of each
				// other may be ordered either way.
				unvisited.Sort((Graph2DPoint x, Graph2DPoint y) => (int)distances[x] - (int)distances[y]);
				// If finish is unreachable this eventually picks unreached points and the loop
				// ends with an empty path.
				current = unvisited[0];
			}
			path.Reverse();
			return path.ToArray();
		}

		// Token: 0x06001F41 RID: 8001 RVA: 0x000DAE68 File Offset: 0x000D9068
		public Graph2DPoint GetNextPoint(Graph2DPoint currentPoint, Graph2DPoint targetPoint, Vector2 currentPosition)
		{
			Graph2DPoint[] bestPath = this.GetBestPath(currentPoint, targetPoint);
			if (this.debugIA)
			{
				foreach (Graph2DPoint pathPoint in bestPath)
				{
					Debug.DrawRay(base.transform.TransformPoint(pathPoint.localPosition), Vector2.up * 15f, Color.blue, 1f);
				}
			}
			if (bestPath.Length > 0)
			{
				// The first entry is the next hop after currentPoint, not currentPoint itself.
				return bestPath.First<Graph2DPoint>();
			}
			// With no path the caller is sent straight to the target.
			return targetPoint;
		}

		// Token: 0x06001F42 RID: 8002 RVA: 0x000DAF04 File Offset: 0x000D9104
		public bool IsPointsOnSamePath(Graph2DPoint start, Graph2DPoint finish)
		{
			// Reads the cache built in Awake, so it reflects links as they were then.
			return start.connections.Count != 0 && finish.connections.Count != 0 && this.pointsAccessibility[this.points.IndexOf(start), this.points.IndexOf(finish)];
		}

		// Token: 0x040026A8 RID: 9896
		[SerializeField]
		public List<Graph2DPoint> points;

		// Token: 0x040026A9 RID: 9897
		public bool editMode;

		// Token: 0x040026AA RID: 9898
		public bool autoLock;

		// Token: 0x040026AB RID: 9899
		public float updatePointPosEvery = 1f;

		// Token: 0x040026AC RID: 9900
		private int _minimalPoints = 2;

		// Token: 0x040026AD RID: 9901
		public Action ChangedHugeUpdate;

		// Token: 0x040026AE RID: 9902
		public Action ChangeUpdate;

		// Token: 0x040026AF RID: 9903
		public bool debugIA;

		// Token: 0x040026B0 RID: 9904
		private float[,] distancesGlobal;

		// Token: 0x040026B1 RID: 9905
		private List<Vector2> woldPos = new List<Vector2>();

		// Token: 0x040026B2 RID: 9906
		private bool[,] pointsAccessibility;
	}
}
