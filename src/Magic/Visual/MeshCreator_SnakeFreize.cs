/*
 * Builds an open strip mesh along a smoothed 2D polyline. Each interior smoothed point gets a row
 * of vertices spread along the bisector of its corner, scaled by that point's size and tinted by
 * its colour, with optional profile and alpha curves. BuildMesh drives the whole pass: it fills
 * missing point data, computes corner normals, vertices, UVs and (after reallocation) triangles.
 * It then optionally rebuilds an edge or polygon collider and corner or cliff triggers from the
 * same normals. Per-point data is copied to a serialized list before serialization and written
 * back after deserialization or on enable.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Magic.Helpers;
using System;

namespace Magic.Visual
{    
	[System.Serializable]
	[ExecuteInEditMode]
	[RequireComponent(typeof(PolyLine2D))]
	public class MeshCreator_SnakeFreize : MeshCreator, ISerializationCallbackReceiver
	{
		/// <summary>
		/// Half-extent of a row: vertices run from +width to -width times the point size along the
		/// corner normal; BuildMesh clamps it to at least 0.
		/// </summary>
		public float width = 1;
		/// <summary>
		/// Vertices per row; BuildMesh raises it to at least 2 so the step 1/(subdivision-1) stays
		/// finite.
		/// </summary>
		public int subdivision = 3;
		/// <summary>
		/// Scales control-point distances into U, so 0.2 repeats the texture once every 5 units of
		/// line.
		/// </summary>
		public float uvScale = 0.2f;
		const HideFlags flagEditor = HideFlags.DontSave | HideFlags.NotEditable;

		public bool endingMode = false;
		public bool enableProfil = false;
		public AnimationCurve profil;
		public bool enableAlpha = false;
		public AnimationCurve alpha;
		public bool enablePopulate = false;
		public GameObject[] frontObjects;
		public GameObject[] rearObjects;
		public bool isEdgeCollider = true;
		/// <summary>
		/// Requested divisor of the smoothing level for collider points; BuildMesh turns it into
		/// colReductionFixed.
		/// </summary>
		public int colliderReduction = 2;
		public LayerMask colliderMask = int.MaxValue;
		/// <summary>
		/// When set, UVs are only recomputed on a pass that reallocated the arrays, keeping the
		/// earlier mapping.
		/// </summary>
		public bool lockUv = false;
		public bool invertV = false;
		public float uOffset = 0;
		/// <summary>
		/// Collider and triggers are only built when this is above zero; it scales how far collider
		/// points sit from the line.
		/// </summary>
		public float colliderSize = 0;
		public bool isTrigger;
		public eCornerTriggerSetting cornerSetting;
		public enum eCornerTriggerSetting { both, left, right, none };
		public eCornerTriggerSetting cliffSetting = eCornerTriggerSetting.none;
		public bool enableOneWay = false;
		/// <summary>
		/// Inset along local X applied to the collider ends and trigger positions.
		/// </summary>
		public float cornerTriggerOffset = 0;
		public bool noVisual = false;
		Transform[] cornerTrans;
		Transform[] cliffTrans;
		Transform triggerCornerRoot;
		Transform triggerCliffRoot;

		[SerializeField, HideInInspector]
		List<ColorSizePoint> savePointData;

		[SerializeField, HideInInspector]
		public PolyLine2D polyline2D;
		public Collider2D pc2;
		/// <summary>
		/// Cumulative scaled length at each used control point; body rows interpolate U between
		/// these.
		/// </summary>
		float[] distances;
		Vector2[] uVs;
		Vector3[] vertices;
		Color[] vertexColors;
		/// <summary>
		/// One corner bisector per interior smoothed point; slot 0 belongs to smoothed index
		/// smoothingLevel.
		/// </summary>
		Vector3[] angleNormals;
		List<int> triangles;
		public MeshBuilderV3 mb;

		int colReductionFixed = 0;
		PlatformEffector2D platformEffector2D;
		MeshRenderer[] meshRenderers;

		public override MeshBuilderV3.MyMesh BuildMesh(MeshBuilderGenericParameters meshBuilderGenericParameters, bool isBuild)
		{
			if (polyline2D == null)
				polyline2D = gameObject.GetOrAddComponent<PolyLine2D>();

			polyline2D.closed = false;
			subdivision = Mathf.Max(2, subdivision);
			polyline2D.minimalPoints = 5;
			width = Mathf.Max(0, width);
			cornerTriggerOffset = Mathf.Max(0, cornerTriggerOffset);

			CheckPointValue();

			// Must equal the iteration count of the normal loop below (pointCount -
			// 2*smoothingLevel). Example: 6 points at smoothingLevel 2 give 4 + 3*1 = 7 rows.
			int vertexAngleNormalSize = polyline2D.points.Count - 2 + (polyline2D.points.Count - 3) * (polyline2D.smoothingLevel - 1);
			// Ending mode adds one duplicated row at the start, and one at the end only with more
			// than five points, matching the extra rows the vertex loop writes.
			int vertexSize = vertexAngleNormalSize * subdivision;
			//ending
			if (endingMode)
			{
				//add new vertices
				//endCap
				if (polyline2D.points.Count > 5)
					vertexSize += subdivision * 2;
				else
					vertexSize += subdivision;
			}

			//créé la liste des tailles en prenant en compte le smoothinglevel
			List<float> sizeList = new List<float>(polyline2D.points.Count);
			foreach (var linePoint in polyline2D.points)
			{
				sizeList.Add((linePoint.data as ColorSizePoint).size);
			}

			//créé la liste des "localPosition" en prenant en compte le smoothinglevel
			List<Vector2> smoothedPointLocalSpace = new List<Vector2>(polyline2D.GetPointsLocalSpace2D());
			int pointCount = smoothedPointLocalSpace.Count;

			//créé la liste des vecteur 2D de l'angle des contact
			bool firstCreation = false;
			// Reallocation happens only when a count changes; firstCreation then forces UVs and
			// triangles to be rebuilt, since triangles depend only on these counts.
			if (vertices == null || vertices.Length != vertexSize || angleNormals.Length != vertexAngleNormalSize)
			{
				vertices = new Vector3[vertexSize];
				vertexColors = new Color[vertexSize];
				angleNormals = new Vector3[vertexAngleNormalSize];
				triangles = new List<int>();
				uVs = new Vector2[vertexSize];
				firstCreation = true;
			}

			int indercA = 0;
			// Only points with a neighbour on each side get a normal; the first and last
			// smoothingLevel points get none.
			for (int i = polyline2D.smoothingLevel; i < pointCount - polyline2D.smoothingLevel; i++)
			{
				Vector2 diffStart = smoothedPointLocalSpace[i - 1] - smoothedPointLocalSpace[i];
				Vector2 diffEnd = smoothedPointLocalSpace[i + 1] - smoothedPointLocalSpace[i];

				// The signed angle from the incoming to the outgoing segment is folded into 0..360
				// and halved, so rotating diffStart by it bisects the corner. On a straight run
				// this gives 180, halved to 90, so the normal is square to the line.
				float angle = MagicGeometry.SignedAngleBetween(diffStart, diffEnd, Vector3.forward);
				if (angle < 0)
					angle = 360 - Mathf.Abs(angle);

				angle *= 0.5f;
				Vector2 norm = MagicGeometry.RotateWithQuat(diffStart, angle).normalized;

				angleNormals[indercA++] = norm;
			}

			// Both step values are equal; with subdivision 3 the step is 0.5, so a row sits at
			// +width, 0 and -width.
			float indexer = 1.0f / (subdivision - 1);
			float indexer2 = 1.0f / (subdivision - 1f);
			int vertexIndex = 0, colorIndex = 0, normalIndex = 0;
			int i2Ending = 2 * polyline2D.smoothingLevel;
			int i3Ending = pointCount - 1 - polyline2D.smoothingLevel * 2;
			for (int i = polyline2D.smoothingLevel; i < pointCount - polyline2D.smoothingLevel; i++)
			{
				Vector3 pos = smoothedPointLocalSpace[i];
				Color col = meshBuilderGenericParameters.color * GetColor(i);
				// normalIndex indexes angleNormals and is offset from i by smoothingLevel. GetSize(i) takes
				// the smoothed index.
				Vector3 pointNorm = angleNormals[normalIndex] * GetSize(i);

				// The parameter indexer2*j also samples the profile and alpha curves, so both run
				// from one edge (0) to the other (1).
				for (int j = 0; j < subdivision; j++)
				{
					vertices[vertexIndex++] = pos + pointNorm * Mathf.Lerp(width, -width, indexer2 * j) + new Vector3(0, 0, enableProfil ? profil.Evaluate(indexer2 * j) : 0);
					vertexColors[colorIndex++] = enableAlpha ? new Color(col.r, col.g, col.b, col.a * alpha.Evaluate(indexer2 * j)) : col;
				}

				if (endingMode)
				{
					// This row is written twice; the triangle pass skips the quad between the
					// copies, so cap and body can use different UVs at identical positions.
					if (i == i2Ending)//start
					{
						for (int j1 = 0; j1 < subdivision; j1++)
						{
							vertices[vertexIndex++] = pos + pointNorm * Mathf.Lerp(width, -width, indexer2 * j1) + new Vector3(0, 0, enableProfil ? profil.Evaluate(indexer2 * j1) : 0);
							vertexColors[colorIndex++] = enableAlpha ? new Color(col.r, col.g, col.b, col.a * alpha.Evaluate(indexer2 * j1)) : col;
						}
					}
					if (polyline2D.points.Count > 5 && i == i3Ending)//end
					{
						for (int j1 = 0; j1 < subdivision; j1++)
						{
							vertices[vertexIndex++] = pos + pointNorm * Mathf.Lerp(width, -width, indexer2 * j1) + new Vector3(0, 0, enableProfil ? profil.Evaluate(indexer2 * j1) : 0);
							vertexColors[colorIndex++] = enableAlpha ? new Color(col.r, col.g, col.b, col.a * alpha.Evaluate(indexer2 * j1)) : col;
						}
					}
				}

				normalIndex++;
			}

			// iEndCap is the first vertex of the last row. iStartEndingCapUv is the last start-cap
			// row and iEndEndingCapUv the last body row; the row after each is its duplicate.
			int iEndCap = vertices.Length - subdivision;
			int iStartEndingCapUv = polyline2D.smoothingLevel * subdivision;
			int iEndEndingCapUv = vertices.Length - polyline2D.smoothingLevel * subdivision - subdivision * 2;
			// Ending mode leaves out two control points at each end for U, otherwise one.
			int distCount = polyline2D.points.Count - (endingMode ? 4 : 2);
			distances = new float[distCount];
			if (!lockUv || firstCreation)
			{
				float dist = 0;
				distances[0] = dist;
				if (endingMode)
				{
					for (int i = 1; i < distances.Length; i++)
					{
						dist += Vector2.Distance(polyline2D.points[i + 2].localPosition, polyline2D.points[i + 1].localPosition) * uvScale;
						distances[i] = dist;
					}

					// Rescales U to a whole-number total so the texture tiles exactly; a total of
					// 3.6 becomes 3, every distance times 3/3.6.
					float offsetEnding = dist > 0 ? Mathf.FloorToInt(dist) / dist : 0;
					for (int i = 0; i < distances.Length; i++)
					{
						distances[i] *= offsetEnding;
					}
				}
				else
				{
					for (int i = 1; i < distances.Length; i++)
					{
						dist += Vector2.Distance(polyline2D.points[i + 1].localPosition, polyline2D.points[i].localPosition) * uvScale;
						distances[i] = dist;
					}

					// uOffset applies only outside ending mode, where no whole-number rescaling
					// happens.
					for (int i = 0; i < distances.Length; i++)
					{
						distances[i] += uOffset;
					}
				}

				if (endingMode)
				{
					//Left and right uVs
					float 左右uv = 1.0f / (polyline2D.smoothingLevel * 2f * subdivision);
					float 片y = indexer * 0.5f;
					for (int k = 0; k <= iStartEndingCapUv; k += subdivision)
					{
						float u = k * 左右uv;
						// invertV writes the same V values in reverse vertex order, flipping the
						// texture across the strip.
						if (invertV)
						{
							int reversedJ = subdivision - 1;
							for (int j = 0; j < subdivision; j++)
							{
								uVs[k + reversedJ] = new Vector2(u, 片y * j);
								reversedJ--;
							}
						}
						else
						{
							for (int j = 0; j < subdivision; j++)
							{
								uVs[k + j] = new Vector2(u, 片y * j);
							}
						}
					}
					//Middle one
					if (invertV)
					{
						// End cap rows, from the duplicate after iEndEndingCapUv to the last row,
						// take U from 0.5 to 1.
						for (int k = iEndEndingCapUv + subdivision; k < vertices.Length; k += subdivision)
						{
							int reversedJ = subdivision - 1;
							float u = (k - iEndEndingCapUv - subdivision) * 左右uv + 0.5f;
							for (int j = 0; j < subdivision; j++)
							{
								uVs[k + reversedJ] = new Vector2(u, 片y * j);
								reversedJ--;
							}
						}
					}
					else
					{
						for (int k = iEndEndingCapUv + subdivision; k < vertices.Length; k += subdivision)
						{
							float u = (k - iEndEndingCapUv - subdivision) * 左右uv + 0.5f;
							for (int j = 0; j < subdivision; j++)
							{
								uVs[k + j] = new Vector2(u, 片y * j);
							}
						}
					}
					//Center one
					int colID = 0, interp = 0;
					float interpDist = 0;
					// Each control-point segment covers smoothingLevel rows, so U moves by
					// interpDist per row. Example: smoothingLevel 2 and distances 0, 1.5 give U 0
					// then 0.75, with the next segment starting at 1.5. The last segment holds a
					// constant U.
					for (int i = iStartEndingCapUv + subdivision; i < iEndEndingCapUv + subdivision; i += subdivision)
					{
						if (interp == 0)
						{
							interpDist = polyline2D.smoothingLevel == 1 ? 0 : (distances[colID + (colID < distances.Length - 1 ? 1 : 0)] - distances[colID]) / polyline2D.smoothingLevel;
						}
						if (invertV)
						{
							int reversedJ = subdivision - 1;
							for (int j = 0; j < subdivision; j++)
							{
								float u = distances[colID] + interp * interpDist;
								// The 0.5 offset places the body in the texture's upper half.
								uVs[i + reversedJ] = new Vector2(u, 片y * j + 0.5f);
								reversedJ--;
							}
						}
						else
						{
							for (int j = 0; j < subdivision; j++)
							{
								float u = distances[colID] + interp * interpDist;
								uVs[i + j] = new Vector2(u, 片y * j + 0.5f);
							}
						}
						interp++;
						if (interp >= polyline2D.smoothingLevel)
						{
							interp = 0;
							colID++;
						}
					}
				}
				else
				{
					int colID = 0, interp = 0;
					float interpDist = 0;
					// Without caps every row is body: the same interpolation, with V spanning
					// 0..1.
					for (int k = 0; k < vertices.Length; k += subdivision)
					{
						if (interp == 0)
						{
							interpDist = polyline2D.smoothingLevel == 1 ? 0 : (distances[colID + (k < vertices.Length - subdivision ? 1 : 0)] - distances[colID]) / polyline2D.smoothingLevel;
						}
						if (invertV)
						{
							int reversedJ = subdivision - 1;
							for (int j = 0; j < subdivision; j++)
							{
								uVs[k + reversedJ] = new Vector2(distances[colID] + interp * interpDist, indexer * j);
								reversedJ--;
							}
						}
						else
						{
							for (int j = 0; j < subdivision; j++)
							{
								uVs[k + j] = new Vector2(distances[colID] + interp * interpDist, indexer * j);
							}
						}
						interp++;
						if (interp >= polyline2D.smoothingLevel)
						{
							interp = 0;
							colID++;
						}
					}
				}
			}

			// Triangles
			if (firstCreation)
			{
				// Adjacent rows are stitched with two triangles per column gap. In ending mode the
				// cap boundary rows are skipped, so no strip joins a row to its duplicate.
				for (int i = 0; i < iEndCap; i += subdivision)
				{
					if (endingMode && (i == iStartEndingCapUv || i == iEndEndingCapUv))
						continue;

					for (int j = 0; j < subdivision - 1; j++)
					{
						triangles.Add(i + j);
						triangles.Add(i + 1 + j);
						triangles.Add(i + subdivision + j);
						triangles.Add(i + 1 + j);
						triangles.Add(i + 1 + subdivision + j);
						triangles.Add(i + subdivision + j);
					}
				}
			}

			//Visual
			MeshBuilderV3.MyMesh mesh = null;
			// With noVisual no mesh is returned, but colliders and triggers are still updated.
			if (!noVisual)
				mesh = new MeshBuilderV3.MyMesh() { vertices = vertices, triangles = triangles.ToArray(), colors = vertexColors, uv = uVs };

			//Collider
			if (colliderSize > 0)
			{
				// colReductionFixed is moved to a divisor of smoothingLevel: upward when smaller,
				// downward otherwise. Example: smoothingLevel 6 with reduction 4 gives 6, while
				// reduction 2 stays 2. The collider then uses smoothingLevel / colReductionFixed
				// as its smoothing level, here 1 or 3.
				colReductionFixed = Mathf.Max(1, colliderReduction);

				if (polyline2D.smoothingLevel > colReductionFixed)
				{
					while (polyline2D.smoothingLevel % colReductionFixed != 0)
						colReductionFixed++;
				}
				else
				{
					while (polyline2D.smoothingLevel % colReductionFixed != 0)
						colReductionFixed--;
				}

				//限界
				if (colliderReduction < 1)
					colliderReduction = 1;
				else if (colliderReduction > polyline2D.smoothingLevel)
					colReductionFixed = polyline2D.smoothingLevel;

				CreateCollider(new List<Vector2>(polyline2D.GetPointsLocalSpace2D(polyline2D.smoothingLevel / colReductionFixed)), angleNormals, isBuild);
			}

			//Corner trigger
			if (colliderSize > 0 && cornerTriggerOffset > 0)
			{
				// Triggers need both a collider size and an inset; a side set to none has its root
				// destroyed.
				if (cornerSetting != eCornerTriggerSetting.none)
					UpdateTrigger(cornerSetting, FriezeSettingGet.FriezeSettingParam.cornerTriggerPrefab, ref triggerCornerRoot, ref cornerTrans, smoothedPointLocalSpace, angleNormals, polyline2D.smoothingLevel);
				else if (triggerCornerRoot != null)
					MagicGameObject.Destroy(triggerCornerRoot.gameObject, false);

				if (cliffSetting != eCornerTriggerSetting.none)
					UpdateTrigger(cliffSetting, FriezeSettingGet.FriezeSettingParam.cliffTriggerPrefab, ref triggerCliffRoot, ref cliffTrans, smoothedPointLocalSpace, angleNormals, polyline2D.smoothingLevel);
				else if (triggerCliffRoot != null)
					MagicGameObject.Destroy(triggerCliffRoot.gameObject, false);
			}
			else//destroy
			{
				if (triggerCornerRoot != null)
					MagicGameObject.Destroy(triggerCornerRoot.gameObject, false);
				if (triggerCliffRoot != null)
					MagicGameObject.Destroy(triggerCliffRoot.gameObject, false);
			}

			return noVisual ? null : mesh;
		}

		/// <summary>
		/// Sets up a one-way effector whose mask is colliderMask with layers 2 and 4 and bit 31
		/// cleared, and writes that mask back to the field.
		/// </summary>
		public void UpdateLayerMask(bool isBuild)
		{
			platformEffector2D = gameObject.GetAddComponent<PlatformEffector2D>();
			platformEffector2D.useColliderMask = true;
			platformEffector2D.colliderMask = colliderMask;
			//Platform Effector
			int layerFilter = int.MaxValue & ~((1 << 4) | (1 << 2));
			platformEffector2D.colliderMask &= layerFilter;

			platformEffector2D.useOneWay = true;

			this.colliderMask = platformEffector2D.colliderMask;
		}
		
		/// <summary>
		/// Creates pc2 or swaps its type when isEdgeCollider changes. An edge collider gets one
		/// point per used coarse point. A polygon walks one side forward and the other back to
		/// close its outline.
		/// </summary>
		void CreateCollider(List<Vector2> points, Vector3[] angleNormals, bool isBuild)
		{
			//if it's start creation => else update component
			if (pc2 == null)
			{
				if (isEdgeCollider)
					pc2 = gameObject.GetOrAddComponent<EdgeCollider2D>();
				else
					pc2 = gameObject.GetOrAddComponent<PolygonCollider2D>();
			}
			else
			{
				//change type between polygon and edge
				if (pc2 is EdgeCollider2D && !isEdgeCollider)
				{
					MagicGameObject.Destroy(pc2);
					pc2 = gameObject.GetOrAddComponent<PolygonCollider2D>();
				}
				else if (pc2 is PolygonCollider2D && isEdgeCollider)
				{
					MagicGameObject.Destroy(pc2);
					pc2 = gameObject.GetOrAddComponent<EdgeCollider2D>();
				}
			}

			if (pc2)
			{
				pc2.hideFlags = MeshCreator_SnakeFreize.triggerHideFlags;
			}
			pc2.isTrigger = isTrigger;

			// i is the collider smoothing level; the first and last i coarse points have no normal
			// and are left out. pointID maps a coarse index to the fine smoothed index, and
			// pointID - smoothingLevel gives its angleNormals slot.
			int i = polyline2D.smoothingLevel / colReductionFixed;
			Vector2[] pointsColl = new Vector2[(points.Count - i * 2) * (isEdgeCollider ? 1 : 2)];

			int indexA = i;
			int midLengt = pointsColl.Length / 2;
			if (isEdgeCollider)
			{
				for (int k = 0; k < pointsColl.Length; k++)
				{
					int pointID = indexA * colReductionFixed;
					pointsColl[k] = points[indexA] - (Vector2)angleNormals[pointID - polyline2D.smoothingLevel] * colliderSize * GetSize(pointID) * width;
					indexA++;
				}
				//Trigger offset
				if (cornerTriggerOffset > 0)
				{
					// Ends are pulled inward along local X only, making room for the corner
					// triggers.
					Vector2 offsetR = new Vector2(cornerTriggerOffset, 0);
					pointsColl[0] += offsetR;
					pointsColl[pointsColl.Length - 1] -= offsetR;
				}
			}
			else
			{
				for (int k = 0; k < midLengt; k++)
				{
					int pointID = indexA * colReductionFixed;
					pointsColl[k] = points[indexA] - (Vector2)angleNormals[pointID - polyline2D.smoothingLevel] * colliderSize * GetSize(pointID) * width;
					indexA++;
				}
				// The second half runs back from the last used point with the normal added, so the
				// outline does not cross itself.
				indexA = points.Count - i - 1;
				int opoID = midLengt;
				for (int k = midLengt - 1; k >= 0; k--)
				{
					int pointID = indexA * colReductionFixed;
					pointsColl[opoID] = points[indexA] + (Vector2)angleNormals[pointID - polyline2D.smoothingLevel] * colliderSize * GetSize(pointID) * width;
					indexA--;
					opoID++;
				}

				//Trigger offset
				if (cornerTriggerOffset > 0)
				{
					// Point 0 and the last point lie at the start end; midLengt-1 and midLengt lie
					// at the far end.
					Vector2 offsetR = new Vector2(cornerTriggerOffset, 0);
					pointsColl[0] += offsetR;
					pointsColl[pointsColl.Length - 1] += offsetR;
					pointsColl[midLengt] -= offsetR;
					pointsColl[midLengt - 1] -= offsetR;
				}
			}
			if (isEdgeCollider)
			{
				((EdgeCollider2D)pc2).points = pointsColl;
			}
			else
			{
				((PolygonCollider2D)pc2).points = pointsColl;
			}

			pc2.usedByEffector = enableOneWay;
		}
		

		private void UpdateTrigger(eCornerTriggerSetting setting, GameObject prefab, 
			ref Transform transRoot, ref Transform[] triggerTrans, List<Vector2> points, 
			Vector3[] angleNormals, int cutPoint)
		{
			Transform parentTrans = transform.parent;
			// defaultScale inverts the product of this object's and every ancestor's local scale,
			// so a trigger lands at unit world scale. For example, own scale 2 under a parent of
			// 0.5 gives 1. Rotation is not considered.
			Vector3 defaultScale = new Vector3(1 / transform.localScale.x, 1 / transform.localScale.y, 1 / transform.localScale.z);
			while (parentTrans)
			{
				defaultScale = new Vector3(defaultScale.x / parentTrans.localScale.x, defaultScale.y / parentTrans.localScale.y, defaultScale.z / parentTrans.localScale.z);
				parentTrans = parentTrans.parent;
			}

			if (transRoot == null)
			{
				// An existing root is found by the prefab's name when the cached reference is
				// lost.
				Transform alreadyExisting = transform.Find(prefab.name);
				if (alreadyExisting == null)
				{
					//Create
					transRoot = new GameObject(prefab.name).transform;
					transRoot.SetParent(transform, false);
					transRoot.gameObject.hideFlags = triggerHideFlags;
				}
				else
					transRoot = alreadyExisting;
			}

			if (triggerTrans == null || triggerTrans.Length != 2)
			{
				triggerTrans = new Transform[2];
				// Children are found by the names given when they were created.
				triggerTrans[0] = transRoot.Find("left");
				triggerTrans[1] = transRoot.Find("right");
			}

			//Left 
			if (setting == eCornerTriggerSetting.both || setting == eCornerTriggerSetting.left)
			{
				if (triggerTrans[0] == null)
				{
					// Instantiate takes a world position, so localPosition is set again below, in
					// this object's space, on every call.
					triggerTrans[0] = (Instantiate(prefab, points[cutPoint] - (Vector2)angleNormals[0] * colliderSize * GetSize(cutPoint) * width + new Vector2(cornerTriggerOffset, 0)
						, Quaternion.identity, transRoot) as GameObject).transform;
					triggerTrans[0].transform.localScale = defaultScale;
					triggerTrans[0].gameObject.hideFlags = triggerHideFlags;
					triggerTrans[0].name = "left";
				}
				triggerTrans[0].localPosition = points[cutPoint] - (Vector2)angleNormals[0] * colliderSize * GetSize(cutPoint) * width + new Vector2(cornerTriggerOffset, 0);
				triggerTrans[0].localScale = defaultScale;
			}
			else if (triggerTrans[0] != null)
			{
				DestroyImmediate(triggerTrans[0].gameObject);
			}

			//Right
			if (setting == eCornerTriggerSetting.both || setting == eCornerTriggerSetting.right)
			{
				if (triggerTrans[1] == null)
				{
					// The right trigger is mirrored by a negative X scale.
					triggerTrans[1] = (Instantiate(prefab, points[points.Count - cutPoint - 1] - (Vector2)angleNormals[angleNormals.Length - 1] * colliderSize * GetSize(cutPoint) * width - new Vector2(cornerTriggerOffset, 0),
						Quaternion.identity, transRoot) as GameObject).transform;
					triggerTrans[1].transform.localScale = new Vector3(-defaultScale.x, defaultScale.y, defaultScale.z);
					triggerTrans[1].gameObject.hideFlags = triggerHideFlags;
					triggerTrans[1].name = "right";
				}
				triggerTrans[1].localPosition = points[points.Count - cutPoint - 1] - (Vector2)angleNormals[angleNormals.Length - 1] * colliderSize * GetSize(cutPoint) * width - new Vector2(cornerTriggerOffset, 0);
				triggerTrans[1].localScale = new Vector3(-defaultScale.x, defaultScale.y, defaultScale.z);
			}
			else if (triggerTrans[1] != null)
			{
				DestroyImmediate(triggerTrans[1].gameObject);
			}
		}

		/// <summary>
		/// index / smoothingLevel gives the control point and fraction, and sizes are eased with
		/// SmoothStep; the last point pairs with point 0. Example: smoothingLevel 4, index 6 gives
		/// 1.5, halfway between points 1 and 2.
		/// </summary>
		private float GetSize(int interpolatedID)
		{
			if (polyline2D.smoothingLevel > 1)
			{
				float smoothID = interpolatedID / (float)polyline2D.smoothingLevel;
				int _i = (int)smoothID;
				smoothID -= _i;
				return Mathf.SmoothStep((polyline2D.points[_i].data as ColorSizePoint).size, (polyline2D.points[_i == polyline2D.points.Count - 1 ? 0 : _i + 1].data as ColorSizePoint).size, smoothID);
			}
			else
			{
				return (polyline2D.points[interpolatedID].data as ColorSizePoint).size;
			}
		}

		/// <summary>
		/// Same index mapping as GetSize, with colours blended linearly.
		/// </summary>
		public Color GetColor(int interpolatedID)
		{
			if (polyline2D.smoothingLevel > 1)
			{
				float smoothID = interpolatedID / (float)polyline2D.smoothingLevel;
				int _i = (int)smoothID;
				smoothID -= _i;
				return Color.Lerp((polyline2D.points[_i].data as ColorSizePoint).color, (polyline2D.points[_i == polyline2D.points.Count - 1 ? 0 : _i + 1].data as ColorSizePoint).color, smoothID);
			}
			else
			{
				return (polyline2D.points[interpolatedID].data as ColorSizePoint).color;
			}
		}

		public void ColliderIs(bool isEnable)
		{
			if (cornerTrans != null)
				foreach (var t in cornerTrans)
					if (t != null)
						t.gameObject.SetActive(isEnable);
			if (cliffTrans != null)
				foreach (var t in cliffTrans)
					if (t != null)
						t.gameObject.SetActive(isEnable);
			if (pc2)
				pc2.enabled = isEnable;
		}

		public MeshRenderer[] GetMeshRenders()
		{
			// The cache is refreshed when its renderer has been destroyed.
			if (meshRenderers == null || meshRenderers[0] == null)
			{
				meshRenderers = new MeshRenderer[1];
				meshRenderers[0] = GetComponent<MeshRenderer>();
			}
			return meshRenderers;
		}

		/// <summary>
		/// Unlike flagEditor, objects with these flags are saved and only locked against editing.
		/// </summary>
		private const HideFlags triggerHideFlags = HideFlags.NotEditable;

		private void OnEnable()
		{
			AfterDeserialize();
		}

		/// <summary>
		/// PolylineのDataがnullであれば片方から補完
		/// </summary>
		void CheckPointValue()
		{
			// Neighbours wrap at both ends. If the next point lacks data, size 1 and white are
			// used. Otherwise the value blends from previous to next by f = prevDistance /
			// (prevDistance + nextDistance); 1 unit from prev and 3 from next gives 0.25.
			for (int i = 0; i < polyline2D.points.Count; i++)
			{
				Polyline2DPoint p = polyline2D.points[i];
				if (p.data == null)
				{
					ColorSizePoint newP = new ColorSizePoint();
					if(	polyline2D.points[i == polyline2D.points.Count - 1 ? 0 : i + 1].data == null)
					{
						//どちらもなければ補完しない
						newP.size = 1;
						newP.color = Color.white;
					}
					else
					{
						//XY座標から近似値
						int nextIndex = i == polyline2D.points.Count - 1 ? 0 : i + 1;
						int prevIndex = i == 0 ? polyline2D.points.Count - 1 : i - 1;
						float nextDistance = Vector2.Distance(polyline2D.points[i].localPosition, polyline2D.points[nextIndex].localPosition);
						float prevDistance = Vector2.Distance(polyline2D.points[i].localPosition, polyline2D.points[prevIndex].localPosition);

						float f = 1 / ((nextDistance + prevDistance) / prevDistance);
						// A previous point without data is replaced by the next one, so both ends
						// of the blend match.
						ColorSizePoint prevP = (polyline2D.points[prevIndex].data ?? polyline2D.points[nextIndex].data) as ColorSizePoint;
						newP.size = Mathf.SmoothStep(prevP.size, (polyline2D.points[nextIndex].data as ColorSizePoint).size, f);
						newP.color = Color.Lerp(prevP.color, (polyline2D.points[nextIndex].data as ColorSizePoint).color, f);
					}
					polyline2D.points[i].data = newP;
				}
			}
		}
		public void OnBeforeSerialize()
		{
			BeforeSerialize();
		}
		public void OnAfterDeserialize()
		{
			AfterDeserialize();
		}

		/// <summary>
		/// Stores the collider's trigger state and, for active non-prefab objects, each point's
		/// ColorSizePoint; null or other data types are left out.
		/// </summary>
		public void BeforeSerialize()
		{
			//Save points data
			if (pc2)
			{
				isTrigger = pc2.isTrigger;
			}

			if (!MagicGameObject.IsPrefab(gameObject))
			{
				if (gameObject.activeSelf)
				{
					savePointData = new List<ColorSizePoint>();
					foreach (var pointData in polyline2D.points.Select(linePoint => linePoint.data))
					{
						if (pointData != null && pointData is ColorSizePoint)
							savePointData.Add((ColorSizePoint)pointData);
					}
				}
			}
		}
		public void AfterDeserialize()
		{
			// Without saved data nothing changes. Otherwise every point's data is cleared and
			// saved entries are reassigned by index; points past the saved count stay null until
			// CheckPointValue fills them.
			if (polyline2D == null || polyline2D.points == null || savePointData == null || savePointData.Count <= 0)
				return;
			//remove old setup
			foreach (var point in polyline2D.points)
				if (point != null)
					point.data = null;

			//setup loaded data
			for (int i = 0; i < savePointData.Count; i++)
			{
				if (i < polyline2D.points.Count && i < savePointData.Count)
				{
					if (polyline2D.points[i] == null)
						polyline2D.points[i] = new Polyline2DPoint();
					polyline2D.points[i].data = savePointData[i];
				}
			}
		}
	}
}
