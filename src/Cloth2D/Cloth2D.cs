/*
 * Simulates a 2D cloth as a grid of points joined by neighbour constraints and redraws it each
 * frame as one mesh. Start builds the points, constraints, control-point indices and mesh buffers,
 * then runs iterationBeforeStart simulation steps. Each LateUpdate shifts every point by a damped
 * share of globalTransform's movement, pins control points, moves the points, relaxes the
 * constraints NumIterations times, pins again and rebuilds the mesh. OnValidate derives the tuning
 * values and calls Start again, so any inspector change rebuilds the cloth from scratch.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cloth2D
{
	[RequireComponent(typeof(MeshRenderer))]
	[RequireComponent(typeof(MeshFilter))]
	public class Cloth2D : MonoBehaviour
	{
		public int NumIterations = 2;
		public Vector2 resolution = Vector2.one * 15.0f;
		public Vector2 spacingFactor = Vector2.one;
		public Color color;
		public Vector2 force;
		public float dumping;
		[HideInInspector] public Vector2 globalForce;
		[HideInInspector] public float speedSpacingCurrent;
		[HideInInspector] public float speedSpacingPrevious;
		public float speedSpacing = 0.001f;
		public Transform[] controlPointsTrans;
		public Transform[] controlSelectPoints;
		/// <summary>
		/// Grid cells picked by GetClosestPoint; entry i is pinned to controlPointsTrans[i] every
		/// frame.
		/// </summary>
		private List<Index2D> controlPoints;

		private Point[,] points;
		private List<Constraint> constraints;
		private float max_dim;
		private float min_dim;
		private float x_offset;
		private float y_offset;

		private int xPoints;
		private int yPoints;
		private Transform myTrans;
		private MeshFilter meshFilter;
		private Vector3[] vertices;
		private int[] triangles;
		private Vector2[] texcoords;
		private Color[] colors;
		private int pointsLength;
		private float invYPoints;
		private float invXPoints;
		public Transform globalTransform;
		public Vector2 globalSpeedLimit;
		public Vector2 globalOffsetSpeedLimiter;
		[HideInInspector] public Vector2 currentPosition;
		private Vector2 lastPosition;
		private Vector2 globalTranslate;
		public int iterationBeforeStart = 60;
		private float deltaPosition;
		public float alphaGradiant;

		private void Start()
		{
			// Resolution is rounded to whole point counts, so 15.4 gives 15 points along that
			// axis.
			xPoints = Mathf.RoundToInt(resolution.x);
			yPoints = Mathf.RoundToInt(resolution.y);
			invXPoints = 1.0f / (xPoints - 1);
			invYPoints = 1.0f / (yPoints - 1);
			points = new Point[yPoints, xPoints];
			constraints = new List<Constraint>();
			float x;
			// Points start at spacingFactor rather than zero, and each row and column adds one
			// more spacingFactor step.
			float y = spacingFactor.y;
			for (int i = 0; i < yPoints; i++)
			{
				x = spacingFactor.x;
				for (int j = 0; j < xPoints; j++)
				{
					Point p = new Point(new Vector2(x, y), this);
					points[i, j] = p;

					// Each point is linked to the point above it and the point to its left, so
					// each neighbouring pair gets exactly one constraint.
					if (i > 0)
					{
						Constraint c = new Constraint(points[i - 1, j], points[i, j]);
						constraints.Add(c);
					}
					if (j > 0)
					{
						Constraint c = new Constraint(points[i, j - 1], points[i, j]);
						constraints.Add(c);
					}

					x += spacingFactor.x;
				}

				y += spacingFactor.y;
			}

			myTrans = GetComponent<Transform>();
			controlPoints = new List<Index2D>();
			// Select points farther than one unit from every grid point return xIndex -1 and are
			// skipped.
			foreach (var t in controlSelectPoints)
			{
				Index2D p = GetClosestPoint(t.localPosition);
				if (p.xIndex == -1) continue;
				controlPoints.Add(p);
			}
			pointsLength = points.Length;
			colors = new Color[pointsLength];
			for (int i = 0, ident = 0; i < yPoints; i++)
			{
				for (int j = 0; j < xPoints; j++)
				{

					// Alpha grows with the row index, so with alphaGradiant 0.1 row 5 gets alpha
					// 0.5; Color does not clamp this value.
					Color c = new Color(color.r, color.g, color.b, i * alphaGradiant);
					colors[ident] = c;
					ident++;
				}
			}
			meshFilter = GetComponent<MeshFilter>();
			vertices = new Vector3[pointsLength];
			triangles = new int[(pointsLength) * 6];
			texcoords = new Vector2[pointsLength];

			meshFilter.sharedMesh = new Mesh();

			UpdateMesh();
			// Pre-runs the simulation so the cloth has settled before its first shown frame; each
			// call returns at once when globalTransform is unset.
			for (int i = 0; i < iterationBeforeStart; i++)
			{

				LateUpdate();
			}
		}

		private void UpdateMesh()
		{
			var pos = (Vector2)myTrans.position;
			for (int i = 0, vertexIdx = 0, triangleIdx = 0; i < yPoints; i++)
			{
				for (int j = 0; j < xPoints; j++, vertexIdx++)
				{
					// Vertices are made relative to the object's position because the mesh is
					// drawn in the object's space while points hold positions in that other frame.
					vertices[vertexIdx] = points[i, j].current - pos;
					// The first UV coordinate runs down the rows and the second across the
					// columns, both from 0 to 1.
					texcoords[vertexIdx] = new Vector2(i * invYPoints, j * invXPoints);

					if (j < xPoints - 1 && i < yPoints - 1)
					{
						int nextColumn = j + 1;
						int nextRowStart = (i + 1) * xPoints;
						int rowStart = i * xPoints;
						// Each grid cell becomes two triangles: top-left, bottom-left, top-right
						// and bottom-left, bottom-right, top-right.
						triangles[triangleIdx++] = j + rowStart;
						triangles[triangleIdx++] = j + nextRowStart;
						triangles[triangleIdx++] = nextColumn + rowStart;
						triangles[triangleIdx++] = j + nextRowStart;
						triangles[triangleIdx++] = nextColumn + nextRowStart;
						triangles[triangleIdx++] = nextColumn + rowStart;
					}

				}
			}



			// Clearing first lets the new vertex array be assigned before triangles that index
			// into it.
			meshFilter.sharedMesh.Clear();

			meshFilter.sharedMesh.vertices = vertices;
			meshFilter.sharedMesh.uv = texcoords;

			meshFilter.sharedMesh.triangles = triangles;
			meshFilter.sharedMesh.colors = colors;
		}


		// Translate a point
		static void TranslatePoint(Point point, Vector2 position)
		{
			if (point == null) return;
			// Shifting current and previous together moves the point without changing the
			// difference between them.
			point.current -= position;
			point.previous -= position;

		}
		static void SetPoint(Point point, Vector2 position)
		{
			if (point == null) return;
			// Setting both positions equal leaves the point with no difference between current and
			// previous.
			point.current = point.previous = position;
		}
		Index2D GetClosestPoint(Vector2 pos)
		{
			// Only points strictly closer than one unit can be chosen; the nearest of them wins.
			float minDst = 1;
			Index2D closest = new Index2D { xIndex = -1 };
			for (int y = 0; y < yPoints; y++)
			{
				for (int x = 0; x < xPoints; x++)
				{
					float dst = Constraint.Length(pos - points[y, x].current);
					if (dst < minDst)
					{
						minDst = dst;
						// xIndex holds the row and yIndex the column, matching points[xIndex,
						// yIndex] where the result is used.
						closest = new Index2D { xIndex = y, yIndex = x };
					}
				}
			}
			return closest;
		}
		void LateUpdate()
		{
			if (!globalTransform)
			{
				return;
			}
			currentPosition = (Vector2)globalTransform.position;
			// The difference is last minus current, the opposite of the movement; lastPosition
			// starts at zero, so the first call sees the whole position as movement.
			globalTranslate = lastPosition - currentPosition;
			lastPosition = currentPosition;
			for (int i = 0; i < yPoints; i++)
			{
				for (int j = 0; j < xPoints; j++)
				{
					// SmoothStep clamps its weight to 0..1, so movement below the offset is
					// ignored and larger movement passes through in full. Example: translate.x
					// 0.5, limit 2, offset 0.5 gives weight 0.5, smoothed to 0.5, so every point
					// shifts by 0.25. The value is the same for every point.
					var forceToAdd = new Vector2(
						Mathf.SmoothStep(0, globalTranslate.x, Mathf.Max(0, globalTranslate.x * globalSpeedLimit.x - globalOffsetSpeedLimiter.x))
						, Mathf.SmoothStep(0, globalTranslate.y, Mathf.Max(0, globalTranslate.y * globalSpeedLimit.y - globalOffsetSpeedLimiter.y)));
					TranslatePoint(points[i, j], forceToAdd);
				}
			}

			// Pinning before Move makes the integration start from the control transforms' world
			// positions.
			for (int i = 0; i < controlPoints.Count; i++)
			{

				SetPoint(points[controlPoints[i].xIndex, controlPoints[i].yIndex], controlPointsTrans[i].position);

			}

			for (int i = 0; i < yPoints; i++)
			{
				for (int j = 0; j < xPoints; j++)
				{
					points[i, j].Move();
				}
			}

			// More passes make the constraints hold their rest length more closely at more cost.
			for (int j = 0; j < NumIterations; j++)
			{
				for (int i = 0; i < constraints.Count; i++)
				{
					constraints[i].Satisfy();
				}
			}

			// Constraint relaxation can drag pinned points, so they are reset once more before the
			// mesh is built.
			for (int i = 0; i < controlPoints.Count; i++)
			{

				SetPoint(points[controlPoints[i].xIndex, controlPoints[i].yIndex], controlPointsTrans[i].position);

			}



			UpdateMesh();
		}

		private void OnValidate()
		{
			// Example: speedSpacing 0.001 gives speedSpacingCurrent 1.999 and speedSpacingPrevious
			// 0.999.
			globalForce = force * 1e-3f;
			speedSpacingCurrent = 2.0f - speedSpacing;
			speedSpacingPrevious = 1.0f - speedSpacing;
			Start();
		}

		private struct Index2D
		{
			public int xIndex, yIndex;
		};

	}

}
