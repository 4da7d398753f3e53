/*
 * Builds a 2D level piece from the points of the BGCurve on the same object: colliders, prefab art
 * placed along each segment, a continuous extruded frieze mesh, an optional fill mesh and
 * scattered decoration. ToBoxes drives the whole build. It walks the segments in order, and fields
 * such as the override points, the corner flags, the hide and skip toggles and the list of points
 * to drop from the mesh are set by one segment and read by the next, so segments must be processed
 * in sequence. After that loop it adds the polygon collider and builds the frieze with
 * BuildContinousMesh. That fills a ContinousFriezeData, which CreatePopulateObjects reads, and
 * returns edge rows that CreateFill turns into the fill mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;

/// <summary>
/// Lets Start and Update run in the editor as well, so the alwaysUpate regeneration can run while a
/// level is being edited.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(BGCurve))]
public class BGCurveToBoxCollider : MonoBehaviour
{
	/// <summary>
	/// None creates no AllBoxes holder at all. MultiBoxes creates one BoxCollider2D per segment in
	/// GenerateBoxColliders. Polygon adds a single PolygonCollider2D, and only on closed curves.
	/// </summary>
	public enum ColliderType
	{
		None,
		MultiBoxes,
		Polygon
	}

	/// <summary>
	/// GetLevelArtPointType only ever returns horizontal, vertical or roof. The corner and edge
	/// values serve as keys for looking up parameter points in CornerHandling and EdgeHandling.
	/// </summary>
	public enum LevelArtPointType
	{
		horizontal,
		vertical,
		roof,
		cornerExt,
		cornerInt,
		cornerExtRoof,
		cornerIntRoof,
		horizontalEdge,
		verticalEdge
	}

	/// <summary>
	/// Chooses the texture band of the frieze (roof uses the bottom third of V, both verticals the
	/// middle third, horizontal the top third), and in CreatePopulateObjects it also chooses the
	/// prefab set and base angle.
	/// </summary>
	public enum eFriezeOrientation
	{
		horizontal,
		verticalLeft,
		verticalRight,
		roof
	}

	/// <summary>
	/// One candidate prefab for a segment, together with its length measured between its StartPoint
	/// and EndPoint markers.
	/// </summary>
	[Serializable]
	public class LevelArtObject
	{
		public GameObject gameObject;

		public Transform startPoint;

		public Transform endPoint;

		/// <summary>
		/// Prefab length divided by segment length. For example, a prefab 2 units long on an 8-unit
		/// segment gives 0.25, so four copies at scale 1 fill the segment exactly.
		/// </summary>
		public float scaleDependingOfBox;

		public float distanceStartToEnd;

		/// <summary>
		/// Weight used by GetRandomLevelArtIndex. An entry whose gameObject is missing still
		/// carries its weight, and that weight is the chance of placing no art at all.
		/// </summary>
		public float ratioRandom;

		/// <summary>
		/// Removes the entry from random picks. The retry loop in ToBoxes sets it, and
		/// InitLevelArtObject clears it again on complete entries before each segment.
		/// </summary>
		public bool excluded;
	}

	/// <summary>
	/// Parallel per-point lists filled by BuildContinousMesh and read by CreatePopulateObjects.
	/// Points are duplicated where the orientation changes, so all the lists share the frieze's
	/// final point indexing.
	/// </summary>
	public struct ContinousFriezeData
	{
		public GameObject groundGo;

		public List<Vector2> pointV2;

		/// <summary>
		/// Cumulative distance along the frieze in texture repeats, after the whole-number rescale.
		/// </summary>
		public List<float> pointDistances;

		public List<eFriezeOrientation> pointOrientations;

		public List<Color> pointColors;

		/// <summary>
		/// Inward depth available at each point, divided by the profile step count. This is the
		/// spacing between extruded rows.
		/// </summary>
		public List<float> sizeAdjustements;

		/// <summary>
		/// Unit bisector of the corner at each point. Profile rows are extruded along it.
		/// </summary>
		public List<Vector2> angleNormals;

		/// <summary>
		/// True where no quad is emitted from this point to the next one, such as the hidden end of
		/// a crossfade split or the appended closing point.
		/// </summary>
		public List<bool> isBroken;
	}

	/// <summary>
	/// Build settings for BuildContinousMesh. The method clamps its own copy of this struct, so the
	/// caller's values stay unchanged.
	/// </summary>
	public struct ContinousMesh_Param
	{
		public Color vertexColor;

		/// <summary>
		/// x is the extrusion depth along the normals. y scales the clamped profile value into z.
		/// </summary>
		public Vector2 size;

		/// <summary>
		/// Evaluated from 0 to 1 across the rows. Each result is clamped to -1..1, multiplied by
		/// size.y, and then ajustZ is subtracted to give the row's z.
		/// </summary>
		public AnimationCurve profile;

		/// <summary>
		/// Number of extruded rows. The build raises it to at least 3.
		/// </summary>
		public int profileStep;

		/// <summary>
		/// Moves the base line against the normal by size.x * groundCenter. For example, size.x 4
		/// and groundCenter 0.9 move each point 3.6 units.
		/// </summary>
		public float groundCenter;

		/// <summary>
		/// Extra length for the last row only. The build multiplies it by 1.001 first.
		/// </summary>
		public float backFriezeStrech;

		/// <summary>
		/// Multiplied by 0.001 to turn world distance into texture U before the whole-number
		/// rescale.
		/// </summary>
		public float vRatio;

		public float ajustZ;

		/// <summary>
		/// Adds a lead-in point before long segments and drops points that lie within 0.75 units of
		/// their predecessor.
		/// </summary>
		public bool enableAutoSmooth;

		/// <summary>
		/// When true, the first and last points are treated as neighbours for normals, splits and
		/// the closing quad.
		/// </summary>
		public bool isClosed;
	}

	[Header("Colliders")]
	[CustomToolTip(true, "colliderTypeDesc", 15f)]
	public ColliderType colliderType = ColliderType.Polygon;

	/// <summary>
	/// Height of each MultiBoxes collider. The same value is used as the inset at exterior corners
	/// in CornerHandling.
	/// </summary>
	[ShowOnCondition("colliderType", typeof(ColliderType), ColliderType.MultiBoxes, false)]
	public float thickness = 5f;

	/// <summary>
	/// Flips sideVector, so the boxes sit on the other side of each segment.
	/// </summary>
	[ShowOnCondition("colliderType", typeof(ColliderType), ColliderType.MultiBoxes, false)]
	public bool invertBoxes;

	/// <summary>
	/// Resolved with LayerMask.NameToLayer each time it is used.
	/// </summary>
	[ShowOnCondition("colliderIsNotNone", false)]
	public string colliderLayer = "Ground";

	/// <summary>
	/// Adds a PlatformEffector2D with useOneWay to each collider object.
	/// </summary>
	[ShowOnCondition("colliderIsNotNone", false)]
	public bool oneWayColliders;

	/// <summary>
	/// When false, the frieze mesh is still built, because the fill edges and the populate data
	/// come from it, but it is not attached to any object.
	/// </summary>
	[Header("Frieze")]
	public bool enableFrieze;

	[ShowOnCondition("enableFrieze", false)]
	public Material friezeMaterial;

	[ShowOnCondition("enableFrieze", false)]
	public AnimationCurve profile;

	[ShowOnCondition("enableFrieze", false)]
	public int profileStep;

	[ShowOnCondition("enableFrieze", false)]
	public float groundCenter = 0.5f;

	[ShowOnCondition("enableFrieze", false)]
	public Vector2 groundSize = new Vector2(4f, 4f);

	[ShowOnCondition("enableFrieze", false)]
	public float backFriezeStrech = 1f;

	/// <summary>
	/// Passed to the mesh build as vRatio.
	/// </summary>
	[ShowOnCondition("enableFrieze", false)]
	public float strechFrieze = 0.02f;

	/// <summary>
	/// Passed as ajustZ and subtracted from the z of every frieze row. ToBoxes resets it before
	/// each build.
	/// </summary>
	[ShowOnCondition("enableFrieze", false)]
	public float offsetFromCenterFrieze;

	/// <summary>
	/// Subtracted from frieze vertex z and from the populate holder's local z.
	/// </summary>
	[ShowOnCondition("enableFrieze", false)]
	public float centerPositionFrieze;

	[ShowOnCondition("enableFrieze", false)]
	public bool enableAutoSmooth;

	[Header("Populate")]
	public bool enablePopulate;

	/// <summary>
	/// Fully transparent black means "use the curve colour" (see ToBoxes).
	/// </summary>
	[ShowOnCondition("enablePopulate", false)]
	public Color populateColor;

	[ShowOnCondition("enablePopulate", false)]
	public FriezePopulatePrefab horizontalPopulate;

	[ShowOnCondition("enablePopulate", false)]
	public FriezePopulatePrefab verticalPopulate;

	[ShowOnCondition("enablePopulate", false)]
	public FriezePopulatePrefab roofPopulate;

	/// <summary>
	/// Colour actually applied to populated objects, with alpha forced to 1.
	/// </summary>
	private Color _populateColor;

	[Header("Fill")]
	public bool enableFill;

	[ShowOnCondition("enableFill", false)]
	public Material fillMaterial;

	[ShowOnCondition("enableFill", false)]
	public Color fillColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	/// <summary>
	/// Added into the fill object's local z together with the frieze offsets.
	/// </summary>
	[ShowOnCondition("enableFill", false)]
	public float centerPositionFill;

	/// <summary>
	/// Added to every fill vertex z whenever it is not zero.
	/// </summary>
	[ShowOnCondition("enableFill", false)]
	public float offsetFromCenterFill = -10f;

	[ShowOnCondition("enableFill", false)]
	public float uvScale = 0.005f;

	[ShowOnCondition("enableFill", false)]
	public float uvRatio = 1f;

	[Header("Prefab")]
	public bool enablePrefab = true;

	/// <summary>
	/// The last point that had art lists of its own leaves them here, so later points without lists
	/// reuse them.
	/// </summary>
	private List<LevelArtObject> lastHorizontalArtObjects = new List<LevelArtObject>();

	private List<LevelArtObject> lastVerticalArtObjects = new List<LevelArtObject>();

	private List<LevelArtObject> lastRoofArtObjects = new List<LevelArtObject>();

	/// <summary>
	/// Reseeded for each segment from that point's seed, so a segment's System.Random draws start
	/// from the same state on every build. CreatePopulateObjects continues with the generator as
	/// the final segment left it.
	/// </summary>
	private System.Random currentRandomLevelArt;

	/// <summary>
	/// Counts Update calls since the last automatic rebuild.
	/// </summary>
	private int lastAlwaysUpdate;

	[HideInInspector]
	public bool alwaysUpate;

	[SerializeField]
	[HideInInspector]
	public int alwaysUpdateEveryFrames = 3;

	/// <summary>
	/// Candidates for the current segment. It can be the same list instance as one of the last*
	/// lists, so excluded flags written here also show up there.
	/// </summary>
	private List<LevelArtObject> artObjectsForThisPoint;

	/// <summary>
	/// Toggled by flagged points. While it is set, no regular prefab art is spawned.
	/// </summary>
	private bool hideNextObjects;

	/// <summary>
	/// Toggled by flagged points. While it is set, GenerateBoxColliders creates nothing.
	/// </summary>
	private bool skipNextColliders;

	/// <summary>
	/// Curve point indices to remove before the frieze is built. These are the points whose art was
	/// merged into the following segment.
	/// </summary>
	private List<int> indexToSkipForMeshGeneration;

	/// <summary>
	/// Set by CornerHandling when the next segment is shorter than the collider thickness. It
	/// suppresses that one segment's box.
	/// </summary>
	private bool skipOnceNextColliders;

	/// <summary>
	/// All four override points use Vector2.zero to mean unset, so a point exactly at the world
	/// origin cannot act as an override.
	/// </summary>
	private Vector2 overrideStartPointForGraphics = Vector2.zero;

	private Vector2 overrideEndPointForGraphics = Vector2.zero;

	private Vector2 overrideNextStartPointForGraphics = Vector2.zero;

	private Vector2 overrideNextStartPointForColliders = Vector2.zero;

	/// <summary>
	/// lastPointIsCorner is the previous segment's thisPointIsCorner. CornerHandling shifts it at
	/// the start of each segment.
	/// </summary>
	private bool lastPointIsCorner;

	private bool thisPointIsCorner;

	/// <summary>
	/// Set by InitLevelArtObject. FlipVerticalObjectIfNeeded reads it while scaling.
	/// </summary>
	private LevelArtPointType currentLevelArtPointType;

	[ShowOnCondition("enablePrefab", false)]
	public float yStrecht = 1f;

	[ShowOnCondition("enablePrefab", false)]
	public float minStretch = 0.5f;

	[ShowOnCondition("enablePrefab", false)]
	public float maxStretch = 1.5f;

	[ShowOnCondition("enablePrefab", false)]
	public bool flipClimbingVerticalPrefabs = true;

	/// <summary>
	/// When true, corner pieces are limited to scale 1 in both directions.
	/// </summary>
	[ShowOnCondition("enablePrefab", false)]
	public bool noStretchCorner = true;

	[HideInInspector]
	public bool autoGen = true;

	private BGCurve curve;

	private GroundFXInfo groundFXInfo;

	/// <summary>
	/// When true, Start replaces several frieze and fill offsets with fixed values.
	/// </summary>
	private bool hackParam;

	/// <summary>
	/// Lazily caches the BGCurve. The Unity bool check also fetches it again after the component
	/// was destroyed.
	/// </summary>
	public BGCurve Curve
	{
		get
		{
			if (!curve)
			{
				curve = GetComponent<BGCurve>();
			}
			return curve;
		}
	}

	/// <summary>
	/// Optional component. When present, it is disabled during the build and its type is copied
	/// onto each box collider.
	/// </summary>
	private GroundFXInfo GroundFXInfo
	{
		get
		{
			if (!groundFXInfo)
			{
				groundFXInfo = GetComponent<GroundFXInfo>();
			}
			return groundFXInfo;
		}
	}

	private void Start()
	{
		alwaysUpate = false;
		// The curve is worked with in the XY plane only.
		Curve.Mode2D = BGCurve.Mode2DEnum.XY;
		if (hackParam)
		{
			groundCenter = 0.8f;
			groundSize.y = 5f;
			profileStep = 5;
			offsetFromCenterFrieze = -2.5f;
			centerPositionFrieze = 2.5f;
			centerPositionFill = 3.635f;
			offsetFromCenterFill = -5.97f;
		}
	}

	public void Update()
	{
		if (alwaysUpate)
		{
			lastAlwaysUpdate++;
			// Ticks only while alwaysUpate is set. Start clears that flag at runtime.
			if (lastAlwaysUpdate > alwaysUpdateEveryFrames)
			{
				lastAlwaysUpdate = 0;
				ToBoxes();
			}
		}
	}

	/// <summary>
	/// Runs the full build. skipClean keeps existing children instead of calling CleanUp.
	/// </summary>
	public void ToBoxes(bool skipClean = false)
	{
		// These five values are reset before every build, so inspector values and the Start
		// overrides for them are replaced here.
		groundCenter = 0.9f;
		offsetFromCenterFrieze = -2f;
		centerPositionFrieze = 2f;
		centerPositionFill = -1f;
		offsetFromCenterFill = -5f;
		// A populate colour of exactly (0,0,0,0) falls back to the curve colour. Any other colour
		// is used with its alpha set to 1.
		_populateColor = ((populateColor == new Color(0f, 0f, 0f, 0f)) ? curve.curveColor : new Color(populateColor.r, populateColor.g, populateColor.b, 1f));
		BGCurvePoint[] points = Curve.points;
		// A closed curve has one segment per point, including last-to-first. An open curve with 5
		// points has 4 segments.
		int segmentCount = (Curve.Closed ? Curve.points.Length : (Curve.points.Length - 1));
		GenerationInitialisation(skipClean);
		GenerateGameObjectHolders(out var allboxes, out var allLevelArt);
		for (int i = 0; i < segmentCount; i++)
		{
			// Wraps the closing segment of a closed curve: with 5 points, segment 4 ends at point
			// 0.
			int nextIndex = (i + 1) % Curve.points.Length;
			currentRandomLevelArt = new System.Random(points[i].pointRandomSeed);
			Vector2 A = points[i].PositionWorldScaled;
			// The scaled world positions are multiplied again by the object's lossyScale,
			// component by component.
			A.Set(A.x * base.transform.lossyScale.x, A.y * base.transform.lossyScale.y);
			Vector2 B = points[nextIndex].PositionWorldScaled;
			B.Set(B.x * base.transform.lossyScale.x, B.y * base.transform.lossyScale.y);
			Vector2 AB = B - A;
			// Perpendicular to AB with length thickness. For A (0,0) and B (10,0) it is (0,-5)
			// when thickness is 5, so the box hangs below a left-to-right segment.
			Vector2 sideVector = new Vector2(0f - AB.normalized.y, AB.normalized.x) * (0f - thickness);
			if (invertBoxes)
			{
				sideVector = -sideVector;
			}
			// Unsigned angle from 0 to 180. The rotation code recovers the sign from AB.y.
			float angle = Vector2.Angle(Vector2.right, AB);
			// Applies the start points that the previous segment's corner pushed forward, before
			// colliders or art use A.
			OverrideNextPointsForGraphicsAndColliders(ref A, ref B, ref AB, ref sideVector, ref angle);
			// The one-shot flag is captured and cleared before CornerHandling runs, so a flag set
			// now applies to the next segment only.
			bool skipCollidersOnce = skipOnceNextColliders;
			skipOnceNextColliders = false;
			// Corners take priority. Edge caps are tried only if no corner fully handled the
			// segment, and neither runs when enablePrefab is off.
			bool handled = (enablePrefab ? CornerHandling(points, segmentCount, i, A, ref B, ref AB, angle, allLevelArt) : false);
			if (!handled)
			{
				handled = (enablePrefab ? EdgeHandling(ref A, ref B, AB, angle, i, allLevelArt) : false);
			}
			// The toggles of point i take effect for segment i itself, because they run before
			// colliders and art.
			HideOrUnhideIfNeeded(i);
			// Colliders are built before the graphics overrides move A or B, so art insets do not
			// shorten the boxes.
			GenerateBoxColliders(allboxes, i, A, AB, sideVector, angle, skipCollidersOnce);
			// Passes the field by reference so consuming the override also clears it.
			OverridePointsForGraphics(ref overrideStartPointForGraphics, ref A, ref B, ref AB, ref sideVector, ref angle);
			// InitLevelArtObject runs, and draws a random number, even for handled segments. Only
			// the spawn itself is skipped when handled is true.
			if (enablePrefab && !hideNextObjects && InitLevelArtObject(i, AB) && artObjectsForThisPoint != null && artObjectsForThisPoint.Count > 0 && !handled)
			{
				// -1 means nothing could be chosen, for example when every weight belongs to empty
				// or excluded entries.
				int artIndex = GetRandomLevelArtIndex(artObjectsForThisPoint);
				if (artIndex == -1)
				{
					continue;
				}
				GameObject instance = UnityEngine.Object.Instantiate(artObjectsForThisPoint[artIndex].gameObject);
				InitSpawnedObject(AB, angle, instance, artObjectsForThisPoint[artIndex].gameObject.transform.localScale);
				Transform startPoint = instance.FindComponentInChildWithTag<Transform>("StartPoint");
				Transform endPoint = instance.FindComponentInChildWithTag<Transform>("EndPoint");
				// How many copies of the prefab fit the segment. For AB 6 units and markers 2
				// apart this is 3. A value below 1 means the prefab is longer than the segment.
				float desiredScale = AB.magnitude / ((Vector2)(startPoint.position - endPoint.position)).magnitude;
				// Even the most compressed copy is too long, so the code falls back to the
				// candidate whose ratio is closest to 1.
				if (desiredScale < 1f && desiredScale < minStretch)
				{
					instance.Destroy();
					GetBestObjectAndSetVariables(1f, AB, out instance, out startPoint, out endPoint, out desiredScale, out var bestOne, out artIndex, angle, artObjectsForThisPoint);
					if (desiredScale < minStretch)
					{
						// Gives up on art here. The next segment's graphics start is set back to
						// this A, so its art spans both segments, and point i+1 is dropped from
						// the frieze.
						overrideStartPointForGraphics = A;
						if (!lastPointIsCorner && i < Curve.points.Length - 1)
						{
							indexToSkipForMeshGeneration.Add(i + 1);
						}
						instance.Destroy();
						continue;
					}
				}
				// A single compressed copy, at no less than minStretch, covers the segment.
				if (desiredScale < 1f)
				{
					float effectiveScale = Mathf.Max(desiredScale, minStretch);
					InitSpawnedObject(AB, angle, instance, artObjectsForThisPoint[artIndex].gameObject.transform.localScale);
					ChangeToDesiredScale(instance, effectiveScale);
					// Moves the instance so its StartPoint lands on A, keeping the holder's z.
					instance.transform.position = (Vector3)A + (instance.transform.position - startPoint.position) + Vector3.forward * base.transform.position.z;
					ApplyGameObjectParameters(allLevelArt, i, instance);
				}
				else
				{
					// Fills the segment with a chain of random picks. With every ratio 0.3: room
					// after the first is 0.7, three more are added, room ends at -0.2 and
					// totalRatio at 1.2.
					float remainingRoom = 1f - artObjectsForThisPoint[artIndex].scaleDependingOfBox;
					List<LevelArtObject> followingObjects = new List<LevelArtObject>();
					int lastIndex = artIndex;
					float totalRatio = 1f - remainingRoom;
					int followingCount;
					bool retry;
					do
					{
						retry = false;
						while (remainingRoom > 0f)
						{
							lastIndex = GetRandomLevelArtIndex(artObjectsForThisPoint);
							if (lastIndex != -1)
							{
								followingObjects.Add(artObjectsForThisPoint[lastIndex]);
								remainingRoom -= artObjectsForThisPoint[lastIndex].scaleDependingOfBox;
								totalRatio += artObjectsForThisPoint[lastIndex].scaleDependingOfBox;
								continue;
							}
							// When no pick is possible, lastIndex falls back to the last chained
							// object, or the first one, and filling stops.
							lastIndex = ((followingObjects.Count > 0) ? artObjectsForThisPoint.IndexOf(followingObjects[followingObjects.Count - 1]) : artIndex);
							remainingRoom = 0f;
							break;
						}
						followingCount = followingObjects.Count;
						// Reconsiders the last object when the leftover or overshoot is more than
						// half of its minimum-stretched size. For a last ratio 0.3 and minStretch
						// 0.5 the limit is 0.075.
						if (Mathf.Abs(remainingRoom) > artObjectsForThisPoint[lastIndex].scaleDependingOfBox * minStretch * 0.5f)
						{
							bool betterFitExists = false;
							float overflow = totalRatio - 1f;
							foreach (LevelArtObject item in artObjectsForThisPoint)
							{
								// Substituting algebra shows this is true for any other
								// non-excluded candidate with a smaller ratio than the last
								// object.
								if (item != artObjectsForThisPoint[lastIndex] && totalRatio - artObjectsForThisPoint[lastIndex].scaleDependingOfBox + item.scaleDependingOfBox - 1f < overflow && !item.excluded)
								{
									betterFitExists = true;
									break;
								}
							}
							if (betterFitExists)
							{
								totalRatio -= artObjectsForThisPoint[lastIndex].scaleDependingOfBox;
								followingObjects.Remove(artObjectsForThisPoint[lastIndex]);
								// The excluded flag stays on this entry until InitLevelArtObject
								// clears it, so this kind of object is not picked again in the
								// retry.
								artObjectsForThisPoint[lastIndex].excluded = true;
								remainingRoom += artObjectsForThisPoint[lastIndex].scaleDependingOfBox;
								retry = true;
							}
						}
					}
					while (retry);
					// Total distortion either way: shrinking all 1+n objects to fit, or growing
					// the n objects left after dropping the last one. Example: total 1.2, n 3,
					// last 0.3 gives 0.667 with and 0.333 without.
					float stretchWithLast = (1f - 1f / totalRatio) * (float)(1 + followingCount);
					float stretchWithoutLast = (1f / (totalRatio - artObjectsForThisPoint[lastIndex].scaleDependingOfBox) - 1f) * (float)followingCount;
					// Continuing the example: 1/1.2 is 0.833, above minStretch 0.5, and 1/0.9 is
					// 1.111, below maxStretch 1.5, so both fit and the cheaper option drops the
					// last object.
					bool fitsWithLast = 1f / totalRatio > minStretch;
					bool fitsWithoutLast = 1f / (totalRatio - artObjectsForThisPoint[lastIndex].scaleDependingOfBox) < maxStretch;
					// Neither option fits. This is handled like the give-up case above, but it is
					// not applied on the last two segments.
					if (!fitsWithLast && !fitsWithoutLast && i < Curve.points.Length - 2)
					{
						overrideStartPointForGraphics = A;
						if (!lastPointIsCorner)
						{
							indexToSkipForMeshGeneration.Add(i + 1);
						}
						instance.Destroy();
					}
					else
					{
						// If only the version with the last object fits, nothing is removed.
						if (fitsWithLast && fitsWithoutLast)
						{
							if (stretchWithLast > stretchWithoutLast)
							{
								totalRatio -= artObjectsForThisPoint[lastIndex].scaleDependingOfBox;
								followingObjects.Remove(artObjectsForThisPoint[lastIndex]);
							}
						}
						else if (fitsWithoutLast && !fitsWithLast)
						{
							totalRatio -= artObjectsForThisPoint[lastIndex].scaleDependingOfBox;
							followingObjects.Remove(artObjectsForThisPoint[lastIndex]);
						}
						// All copies share one scale. In the example that is 1/0.9, about 1.111.
						float scale = Mathf.Clamp(1f / totalRatio, minStretch, maxStretch);
						InitSpawnedObject(AB, angle, instance, artObjectsForThisPoint[artIndex].gameObject.transform.localScale);
						ChangeToDesiredScale(instance, scale);
						instance.transform.position = (Vector3)A + (instance.transform.position - startPoint.position) + Vector3.forward * base.transform.position.z;
						ApplyGameObjectParameters(allLevelArt, i, instance);
						// Each following copy is placed with its StartPoint on the previous copy's
						// EndPoint, which joins them end to end.
						Vector2 nextStart = endPoint.position;
						for (int j = 0; j < followingObjects.Count; j++)
						{
							instance = UnityEngine.Object.Instantiate(followingObjects[j].gameObject);
							InitSpawnedObject(AB, angle, instance, followingObjects[j].gameObject.transform.localScale);
							startPoint = instance.FindComponentInChildWithTag<Transform>("StartPoint");
							endPoint = instance.FindComponentInChildWithTag<Transform>("EndPoint");
							ChangeToDesiredScale(instance, scale);
							instance.transform.position = (Vector3)nextStart + (instance.transform.position - startPoint.position) + Vector3.forward * base.transform.position.z;
							ApplyGameObjectParameters(allLevelArt, i, instance);
							nextStart = endPoint.position;
						}
					}
				}
			}
		}
		// Each box receives its own copy of the type, so the component on the curve object is
		// turned off. ToEdge turns it back on.
		if (GroundFXInfo != null)
		{
			GroundFXInfo.enabled = false;
		}
		if (colliderType == ColliderType.Polygon)
		{
			GeneratePolygonCollider(allboxes);
		}
		// Empty lists that BuildContinousMesh appends to or replaces.
		ContinousFriezeData cd = new ContinousFriezeData
		{
			pointDistances = new List<float>(),
			pointOrientations = new List<eFriezeOrientation>(),
			pointV2 = new List<Vector2>(),
			pointColors = new List<Color>(),
			sizeAdjustements = new List<float>(),
			angleNormals = new List<Vector2>(),
			isBroken = new List<bool>()
		};
		// The frieze data is built whether or not fill is enabled, because populate reads it.
		if (enableFill)
		{
			CreateFill(CreateContinuousGround(ref cd));
		}
		else
		{
			CreateContinuousGround(ref cd);
		}
		// Must follow the frieze build, because it uses the lists that build left in cd.
		if (enablePopulate)
		{
			CreatePopulateObjects(ref cd);
		}
	}

	/// <summary>
	/// Uses the curve's world point positions directly as the polygon, and adds nothing for open
	/// curves.
	/// </summary>
	private void GeneratePolygonCollider(GameObject allboxes)
	{
		if (curve.Closed)
		{
			PolygonCollider2D polygonCollider2D = allboxes.AddComponent<PolygonCollider2D>();
			polygonCollider2D.points = curve.points.Select((BGCurvePoint point) => (Vector2)point.PositionWorld).ToArray();
			if (oneWayColliders)
			{
				PlatformEffector2D platformEffector2D = allboxes.AddComponent<PlatformEffector2D>();
				polygonCollider2D.usedByEffector = true;
				platformEffector2D.useColliderMask = false;
				platformEffector2D.useOneWay = true;
			}
		}
	}

	/// <summary>
	/// Creates one box per segment when neither the running nor the one-shot skip is set. For A
	/// (0,0), B (10,0) and thickness 5, the box is 10 by 5 and centred at (5,-2.5), so its top face
	/// lies on the segment.
	/// </summary>
	private void GenerateBoxColliders(GameObject allboxes, int i, Vector2 A, Vector2 AB, Vector2 sideVector, float angle, bool skipNextCol)
	{
		if (!skipNextColliders && !skipNextCol && colliderType == ColliderType.MultiBoxes)
		{
			GameObject gameObject = new GameObject();
			BoxCollider2D boxCollider2D = gameObject.AddComponent<BoxCollider2D>();
			boxCollider2D.size = new Vector2(AB.magnitude, thickness);
			gameObject.AddComponent<VisibleCollider>();
			if (GroundFXInfo != null)
			{
				gameObject.AddComponent<GroundFXInfo>().type = GroundFXInfo.type;
			}
			if (oneWayColliders)
			{
				PlatformEffector2D platformEffector2D = gameObject.AddComponent<PlatformEffector2D>();
				boxCollider2D.usedByEffector = true;
				platformEffector2D.useColliderMask = false;
				platformEffector2D.useOneWay = true;
			}
			// Rotating about back for downward segments turns the unsigned angle into a clockwise
			// rotation.
			gameObject.transform.Rotate((AB.y < 0f) ? Vector3.back : Vector3.forward, angle);
			gameObject.transform.position = A + AB * 0.5f + sideVector * 0.5f;
			gameObject.transform.SetParent(allboxes.transform, worldPositionStays: true);
			// Boxes are named by the segment's point indices, for example "3-4".
			gameObject.name = i + "-" + (i + 1);
			gameObject.layer = LayerMask.NameToLayer(colliderLayer);
		}
	}

	/// <summary>
	/// Clears all state carried between segments, so one build does not leak into the next.
	/// </summary>
	private void GenerationInitialisation(bool skipClean)
	{
		hideNextObjects = false;
		skipNextColliders = false;
		indexToSkipForMeshGeneration = new List<int>();
		overrideStartPointForGraphics = Vector2.zero;
		overrideEndPointForGraphics = Vector2.zero;
		overrideNextStartPointForGraphics = Vector2.zero;
		overrideNextStartPointForColliders = Vector2.zero;
		if (!skipClean)
		{
			CleanUp();
		}
	}

	/// <summary>
	/// Each flagged point flips the state. Flags at points 2 and 5 hide art on segments 2, 3 and 4.
	/// Collider skipping works the same way.
	/// </summary>
	private void HideOrUnhideIfNeeded(int i)
	{
		if (!hideNextObjects && Curve.points[i].hideNextObjects)
		{
			hideNextObjects = true;
		}
		else if (hideNextObjects && Curve.points[i].hideNextObjects)
		{
			hideNextObjects = false;
		}
		if (!skipNextColliders && Curve.points[i].skipNextColliders)
		{
			skipNextColliders = true;
		}
		else if (skipNextColliders && Curve.points[i].skipNextColliders)
		{
			skipNextColliders = false;
		}
	}

	/// <summary>
	/// Holders are only created for enabled features, and callers receive null otherwise.
	/// </summary>
	private void GenerateGameObjectHolders(out GameObject allboxes, out GameObject allLevelArt)
	{
		allboxes = null;
		if (colliderType != ColliderType.None)
		{
			allboxes = new GameObject();
			allboxes.name = "AllBoxes";
			// The polygon collider sits on the holder itself, so the holder takes the collider
			// layer. Boxes get that layer individually.
			if (colliderType == ColliderType.Polygon)
			{
				allboxes.layer = LayerMask.NameToLayer(colliderLayer);
			}
			else
			{
				allboxes.layer = base.gameObject.layer;
			}
			allboxes.transform.SetParent(base.transform);
		}
		allLevelArt = null;
		if (enablePrefab)
		{
			allLevelArt = new GameObject();
			allLevelArt.name = "AllLevelArt";
			allLevelArt.layer = base.gameObject.layer;
			allLevelArt.transform.SetParent(base.transform);
		}
	}

	/// <summary>
	/// The parameter shadows the field of the same name. Because it is passed by reference,
	/// clearing it consumes the pending override.
	/// </summary>
	private void OverridePointsForGraphics(ref Vector2 overrideStartPointForGraphics, ref Vector2 A, ref Vector2 B, ref Vector2 AB, ref Vector2 sideVector, ref float angle)
	{
		if (overrideStartPointForGraphics != Vector2.zero)
		{
			A = overrideStartPointForGraphics;
			AB = B - A;
			sideVector = new Vector2(0f - AB.normalized.y, AB.normalized.x) * (0f - thickness);
			angle = Vector2.Angle(Vector2.right, AB);
			overrideStartPointForGraphics = Vector2.zero;
		}
		if (overrideEndPointForGraphics != Vector2.zero)
		{
			B = overrideEndPointForGraphics;
			AB = B - A;
			sideVector = new Vector2(0f - AB.normalized.y, AB.normalized.x) * (0f - thickness);
			angle = Vector2.Angle(Vector2.right, AB);
			overrideEndPointForGraphics = Vector2.zero;
		}
	}

	/// <summary>
	/// A collider start override moves A for both colliders and graphics of this segment. A pending
	/// graphics start is queued for OverridePointsForGraphics, which runs after the colliders.
	/// </summary>
	private void OverrideNextPointsForGraphicsAndColliders(ref Vector2 A, ref Vector2 B, ref Vector2 AB, ref Vector2 sideVector, ref float angle)
	{
		if (overrideNextStartPointForColliders != Vector2.zero)
		{
			A = overrideNextStartPointForColliders;
			AB = B - A;
			sideVector = new Vector2(0f - AB.normalized.y, AB.normalized.x) * (0f - thickness);
			angle = Vector2.Angle(Vector2.right, AB);
			overrideNextStartPointForColliders = Vector2.zero;
		}
		if (overrideNextStartPointForGraphics != Vector2.zero)
		{
			overrideStartPointForGraphics = overrideNextStartPointForGraphics;
			overrideNextStartPointForGraphics = Vector2.zero;
		}
	}

	/// <summary>
	/// Handles a near-right-angle turn between this segment and the next by spawning a corner
	/// prefab at B and moving the neighbouring art ends to its markers. It returns true only when
	/// the corner fully fits.
	/// </summary>
	private bool CornerHandling(BGCurvePoint[] points, int lastPoint, int i, Vector2 A, ref Vector2 B, ref Vector2 AB, float angle, GameObject allLevelArt)
	{
		// The previous segment's result moves into lastPointIsCorner before this segment resets
		// thisPointIsCorner.
		lastPointIsCorner = thisPointIsCorner;
		thisPointIsCorner = false;
		// With noStretchCorner on, both limits are 1, so only corner pieces that match the segment
		// exactly qualify.
		float effectiveMinStretch = (noStretchCorner ? 1f : minStretch);
		float effectiveMaxStretch = (noStretchCorner ? 1f : maxStretch);
		Vector2 segment = B - A;
		// If art start was already pushed forward, the corner is measured against the shortened
		// segment.
		if (overrideStartPointForGraphics != Vector2.zero)
		{
			segment = B - overrideStartPointForGraphics;
		}
		// Requires a third point, so closing segments of closed curves never get corners.
		if (i + 2 < points.Length)
		{
			Vector2 C = points[i + 2].PositionWorldScaled;
			Vector2 BC = C - B;
			Vector2 AC = C - A;
			float cornerAngle = Vector3.Angle(AB, BC);
			// Only turns between 75 and 105 degrees count as corners.
			if (cornerAngle > 75f && cornerAngle < 105f)
			{
				Vector2 direction = Curve.points[i].PositionWorldScaled - Curve.points[i + 1].PositionWorldScaled;
				LevelArtPointType typeBefore = GetLevelArtPointType(i, direction, AB);
				Vector2 nextDirection = Curve.points[i + 1].PositionWorldScaled - Curve.points[i + 2].PositionWorldScaled;
				LevelArtPointType typeAfter = GetLevelArtPointType(i + 1, nextDirection, BC);
				// A negative z means a clockwise turn. AB (1,0) followed by BC (0,-1) gives -1,
				// which is exterior.
				bool isExterior = Vector3.Cross(AB, BC).z < 0f;
				bool goesUp = AC.y > 0f;
				bool isRoof = typeBefore == LevelArtPointType.roof || typeAfter == LevelArtPointType.roof;
				// Exterior or interior, and roof or not, select one of four corner keys and prefab
				// lists.
				BGCurvePoint parameterPoint = (isRoof ? (isExterior ? points[i].Curve.GetLastPointWithArtObjectParameters(LevelArtPointType.cornerExtRoof, i) : points[i].Curve.GetLastPointWithArtObjectParameters(LevelArtPointType.cornerIntRoof, i)) : (isExterior ? points[i].Curve.GetLastPointWithArtObjectParameters(LevelArtPointType.cornerExt, i) : points[i].Curve.GetLastPointWithArtObjectParameters(LevelArtPointType.cornerInt, i)));
				if (parameterPoint != null)
				{
					List<LevelArtObject> cornerObjects = new List<LevelArtObject>();
					List<BGCurvePoint.GameObjectAndRatio> candidates = (isRoof ? (isExterior ? parameterPoint.cornerExteriorRoofLevelArtGameObjects : parameterPoint.cornerInteriorRoofLevelArtGameObjects) : (isExterior ? parameterPoint.cornerExteriorLevelArtGameObjects : parameterPoint.cornerInteriorLevelArtGameObjects));
					foreach (BGCurvePoint.GameObjectAndRatio item in candidates)
					{
						if (item == null)
						{
							continue;
						}
						LevelArtObject levelArtObject = new LevelArtObject();
						levelArtObject.gameObject = item.gameObject;
						levelArtObject.startPoint = levelArtObject.gameObject.FindComponentInChildWithTag<Transform>("StartPoint");
						levelArtObject.endPoint = levelArtObject.gameObject.FindComponentInChildWithTag<Transform>("EndPoint");
						levelArtObject.ratioRandom = item.ratio;
						levelArtObject.excluded = false;
						if (levelArtObject.startPoint && levelArtObject.endPoint)
						{
							if (isExterior)
							{
								// The length is measured along a single axis: y for exterior
								// corners that go up, x otherwise, and the other way round for
								// interior corners. Positions use the prefab's world markers
								// scaled by this object's localScale.
								levelArtObject.distanceStartToEnd = (goesUp ? Mathf.Abs(Vector3.Scale(levelArtObject.startPoint.position, base.transform.localScale).y - Vector3.Scale(levelArtObject.endPoint.position, base.transform.localScale).y) : Mathf.Abs(Vector3.Scale(levelArtObject.startPoint.position, base.transform.localScale).x - Vector3.Scale(levelArtObject.endPoint.position, base.transform.localScale).x));
							}
							else
							{
								levelArtObject.distanceStartToEnd = (goesUp ? Mathf.Abs(Vector3.Scale(levelArtObject.startPoint.position, base.transform.localScale).x - Vector3.Scale(levelArtObject.endPoint.position, base.transform.localScale).x) : Mathf.Abs(Vector3.Scale(levelArtObject.startPoint.position, base.transform.localScale).y - Vector3.Scale(levelArtObject.endPoint.position, base.transform.localScale).y));
							}
							if (levelArtObject.distanceStartToEnd != 0f)
							{
								// A zero length is rejected with a warning instead of dividing by
								// it later.
								levelArtObject.scaleDependingOfBox = levelArtObject.distanceStartToEnd / segment.magnitude;
								cornerObjects.Add(levelArtObject);
							}
							else
							{
								MagicDebug.DebugLogWarning("LevelArt object in BGCurve " + base.gameObject.name + " has a bad setup. Add a Start , End (with tags) and be sure the distance between them is > 0");
							}
						}
					}
					if (cornerObjects.Count > 0)
					{
						thisPointIsCorner = true;
						// The candidate whose ratio is nearest to 1 wins. Among equal distances,
						// the earlier one in the ratio-sorted order wins.
						List<LevelArtObject> sortedObjects = cornerObjects.OrderByCustom((LevelArtObject obj) => obj.scaleDependingOfBox).ToList();
						LevelArtObject bestOne = sortedObjects.OrderByCustom((LevelArtObject obj) => Mathf.Abs(1f - obj.scaleDependingOfBox)).FirstOrDefault();
						// The best piece's extent on the axis not used above, which is its length
						// along BC.
						float bestSize = ((!isExterior) ? (goesUp ? Mathf.Abs(Vector3.Scale(bestOne.startPoint.position, base.transform.localScale).y - Vector3.Scale(bestOne.endPoint.position, base.transform.localScale).y) : Mathf.Abs(Vector3.Scale(bestOne.startPoint.position, base.transform.localScale).x - Vector3.Scale(bestOne.endPoint.position, base.transform.localScale).x)) : (goesUp ? Mathf.Abs(Vector3.Scale(bestOne.startPoint.position, base.transform.localScale).x - Vector3.Scale(bestOne.endPoint.position, base.transform.localScale).x) : Mathf.Abs(Vector3.Scale(bestOne.startPoint.position, base.transform.localScale).y - Vector3.Scale(bestOne.endPoint.position, base.transform.localScale).y)));
						// How far the piece may stretch along BC. For BC 3, a size of 2 and
						// maxStretch 1.5 it is 1.5. The lower bound is 1 when noStretchCorner is
						// on.
						float maxRatioOtherCoordinate = Mathf.Clamp(BC.magnitude / bestSize, noStretchCorner ? 1f : 0.01f, effectiveMaxStretch);
						// Only reachable when noStretchCorner is off. A short next segment then
						// gets no box, since the corner already covers it.
						if (maxRatioOtherCoordinate < 1f && BC.magnitude < thickness)
						{
							skipOnceNextColliders = true;
						}
						// The best piece fits the segment within the stretch limits, so it is
						// spawned at full size.
						if (bestOne.scaleDependingOfBox * effectiveMaxStretch >= 1f && bestOne.scaleDependingOfBox * effectiveMinStretch <= 1f)
						{
							Transform[] cornerPoints = SpawnCorner(maxRatioOtherCoordinate, i, B, AB, angle, allLevelArt, BC, isExterior, isRoof, goesUp, bestOne, 1f, effectiveMinStretch, effectiveMaxStretch, out var instantiatedLevelArtCornerOut);
							// For corners that do not go up, this segment's art ends at the
							// corner's StartPoint and the next one starts at its EndPoint.
							// Exterior corners also push the next box's start along BC by
							// thickness.
							if (!goesUp)
							{
								overrideEndPointForGraphics = cornerPoints[0].position;
								overrideNextStartPointForGraphics = cornerPoints[1].position;
								if (isExterior)
								{
									overrideNextStartPointForColliders = B + BC.normalized * thickness;
								}
							}
							else
							{
								// Going up, the piece is mirrored, so the markers swap roles, and
								// exterior corners pull B back by thickness so this segment's box
								// stops short.
								if (isExterior)
								{
									B -= AB.normalized * thickness;
									AB = B - A;
								}
								overrideEndPointForGraphics = cornerPoints[1].position;
								overrideNextStartPointForGraphics = cornerPoints[0].position;
							}
							return true;
						}
						// Fallback when the best piece does not fit: room is reserved for the
						// smallest regular piece at minimum stretch, and the corner nearest to the
						// remainder is used. This path returns false, so regular art still fills
						// the rest.
						float minimumNeededRoom = GetMinimumNeededRoom(i, segment, effectiveMinStretch);
						sortedObjects = cornerObjects.OrderByCustom((LevelArtObject obj) => obj.scaleDependingOfBox).ToList();
						int index = cornerObjects.IndexOf(sortedObjects.OrderByCustom((LevelArtObject obj) => Mathf.Abs(1f - minimumNeededRoom - obj.scaleDependingOfBox)).FirstOrDefault());
						if (index != -1)
						{
							float activatedAreaX = 1f;
							// Uses 90% of the remainder when it exceeds the corner's minimum size.
							// With a reserve of 0.3 and a corner of 0.5 the target is 0.63. A
							// reserve of -1, meaning no art, makes the remainder 2.
							if (1f - minimumNeededRoom > cornerObjects[index].scaleDependingOfBox * effectiveMinStretch)
							{
								activatedAreaX = (1f - minimumNeededRoom) * 0.9f;
							}
							Transform[] shrunkCornerPoints = SpawnCorner(maxRatioOtherCoordinate, i, B, AB, angle, allLevelArt, BC, isExterior, isRoof, goesUp, cornerObjects[index], activatedAreaX, effectiveMinStretch, effectiveMaxStretch, out var shrunkCornerInstance);
							if (!goesUp)
							{
								overrideEndPointForGraphics = shrunkCornerPoints[0].position;
								overrideNextStartPointForGraphics = shrunkCornerPoints[1].position;
								if (isExterior)
								{
									overrideNextStartPointForColliders = B + BC.normalized * thickness;
								}
							}
							else
							{
								if (isExterior)
								{
									B -= AB.normalized * thickness;
									AB = B - A;
								}
								overrideEndPointForGraphics = shrunkCornerPoints[1].position;
								overrideNextStartPointForGraphics = shrunkCornerPoints[0].position;
							}
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Smallest candidate ratio times the stretch limit. Ratios 0.2 and 0.4 with limit 0.5 give
	/// 0.1. It returns -1 when there is nothing to add, and 0 when an empty entry is in the list.
	/// </summary>
	private float GetMinimumNeededRoom(int i, Vector2 AB, float minStretchLoc)
	{
		bool noObject = false;
		LevelArtPointType laPointType = LevelArtPointType.horizontal;
		List<LevelArtObject> levelArtObjects = new List<LevelArtObject>();
		Vector2 direction = Curve.points[i].PositionWorldScaled - Curve.points[i + 1].PositionWorldScaled;
		laPointType = GetLevelArtPointType(i, direction, AB);
		switch (laPointType)
		{
		case LevelArtPointType.horizontal:
			noObject = !AddLevelArtObjectIfPossible(ref levelArtObjects, Curve.GetLastPointWithArtObjectParameters(LevelArtPointType.horizontal, i).horizontalLevelArtGameObjects, AB);
			break;
		case LevelArtPointType.vertical:
			noObject = !AddLevelArtObjectIfPossible(ref levelArtObjects, Curve.GetLastPointWithArtObjectParameters(LevelArtPointType.vertical, i).verticalLevelArtGameObjects, AB);
			break;
		case LevelArtPointType.roof:
			noObject = !AddLevelArtObjectIfPossible(ref levelArtObjects, Curve.GetLastPointWithArtObjectParameters(LevelArtPointType.roof, i).roofLevelArtGameObjects, AB);
			break;
		}
		if (noObject)
		{
			return -1f;
		}
		return levelArtObjects[levelArtObjects.Select((LevelArtObject obj) => obj.scaleDependingOfBox).ToList().GetMinIndex()].scaleDependingOfBox * minStretchLoc;
	}

	/// <summary>
	/// Same as the other overload, except that the caller supplies the point type instead of
	/// deriving it from the segment.
	/// </summary>
	private float GetMinimumNeededRoom(int i, Vector2 AB, float minStretchLoc, LevelArtPointType laPointType)
	{
		bool noObject = false;
		List<LevelArtObject> levelArtObjects = new List<LevelArtObject>();
		switch (laPointType)
		{
		case LevelArtPointType.horizontal:
			noObject = !AddLevelArtObjectIfPossible(ref levelArtObjects, Curve.GetLastPointWithArtObjectParameters(LevelArtPointType.horizontal, i).horizontalLevelArtGameObjects, AB);
			break;
		case LevelArtPointType.vertical:
			noObject = !AddLevelArtObjectIfPossible(ref levelArtObjects, Curve.GetLastPointWithArtObjectParameters(LevelArtPointType.vertical, i).verticalLevelArtGameObjects, AB);
			break;
		case LevelArtPointType.roof:
			noObject = !AddLevelArtObjectIfPossible(ref levelArtObjects, Curve.GetLastPointWithArtObjectParameters(LevelArtPointType.roof, i).roofLevelArtGameObjects, AB);
			break;
		}
		if (noObject)
		{
			return -1f;
		}
		return levelArtObjects[levelArtObjects.Select((LevelArtObject obj) => obj.scaleDependingOfBox).ToList().GetMinIndex()].scaleDependingOfBox * minStretchLoc;
	}

	/// <summary>
	/// Spawns a corner prefab with its pivot at B and returns its StartPoint and EndPoint. They are
	/// read after placement, so their positions are final.
	/// </summary>
	private Transform[] SpawnCorner(float maxRatioOtherCoordinate, int i, Vector2 B, Vector2 AB, float angle, GameObject allLevelArt, Vector2 BC, bool isExterior, bool isRoof, bool flipXPrefab, LevelArtObject bestOne, float changeScale, float minStrechLoc, float maxStrechLoc, out GameObject instantiatedLevelArtCornerOut)
	{
		GameObject instance = UnityEngine.Object.Instantiate(bestOne.gameObject);
		InitRandomizers(instance);
		// Signed angle of BC, measured from right for exterior corners and from up for interior
		// corners. It is negative when BC points down.
		float cornerAngle = (isExterior ? ((!(BC.y < 0f)) ? Vector3.Angle(Vector3.right, BC) : (0f - Vector3.Angle(Vector3.right, BC))) : ((!(BC.y < 0f)) ? Vector3.Angle(Vector3.up, BC) : (0f - Vector3.Angle(Vector3.up, BC))));
		// Mirrored corners, which are those going up, rotate to follow BC. The others follow the
		// segment angle, less 90 degrees for interior corners.
		if (flipXPrefab)
		{
			ApplyRotationIfNeeded(AB, cornerAngle, instance, startEndCompensation: false, isRoof, isRoof);
		}
		else
		{
			ApplyRotationIfNeeded(AB, isExterior ? angle : (-90f + angle), instance, startEndCompensation: false, isRoof);
		}
		ChangeScaleIfNeeded(instance, bestOne.gameObject.transform.localScale);
		ApplyColorChanges(instance);
		Transform startPoint = instance.FindComponentInChildWithTag<Transform>("StartPoint");
		Transform endPoint = instance.FindComponentInChildWithTag<Transform>("EndPoint");
		// A changeScale of 1 aims at exactly filling the segment. The stretch along BC is capped
		// by maxRatioOtherCoordinate and the other direction by the stretch limits.
		if (changeScale > 0f)
		{
			float effectiveScaleX = 1f;
			float effectiveScaleY = 1f;
			if ((isExterior && !flipXPrefab) || (!isExterior && flipXPrefab))
			{
				effectiveScaleX = Mathf.Clamp(changeScale / bestOne.scaleDependingOfBox, minStrechLoc, maxStrechLoc);
				effectiveScaleY = Mathf.Clamp(changeScale / bestOne.scaleDependingOfBox, minStrechLoc, maxRatioOtherCoordinate);
			}
			else
			{
				effectiveScaleX = Mathf.Clamp(changeScale / bestOne.scaleDependingOfBox, minStrechLoc, maxRatioOtherCoordinate);
				effectiveScaleY = Mathf.Clamp(changeScale / bestOne.scaleDependingOfBox, minStrechLoc, maxStrechLoc);
			}
			ChangeToDesiredScaleNoYStretch(instance, effectiveScaleX, effectiveScaleY);
		}
		// Mirrors the piece on x. The CornerTrigger direction is negated to match the mirrored
		// art.
		if (flipXPrefab)
		{
			instance.transform.localScale = new Vector3(0f - instance.transform.localScale.x, instance.transform.localScale.y, instance.transform.localScale.z);
			CornerTrigger cornerTrigger = instance.GetComponentInChildren<CornerTrigger>();
			if (cornerTrigger)
			{
				cornerTrigger.directionSign *= -1f;
			}
		}
		instance.transform.position = (Vector3)B + Vector3.forward * base.transform.position.z;
		ApplyGameObjectParameters(allLevelArt, i, instance);
		instantiatedLevelArtCornerOut = instance;
		return new Transform[2] { startPoint, endPoint };
	}

	/// <summary>
	/// Parents the instance under the holder without moving it, names it after the segment and puts
	/// it on the Art layer. It does nothing when the holder is null.
	/// </summary>
	private static void ApplyGameObjectParameters(GameObject gameobject, int i, GameObject levelArtObjectInstantiated)
	{
		if (gameobject)
		{
			if (levelArtObjectInstantiated)
			{
				levelArtObjectInstantiated.transform.SetParent(gameobject.transform, worldPositionStays: true);
				levelArtObjectInstantiated.name = i + "-" + (i + 1);
				levelArtObjectInstantiated.layer = LayerMask.NameToLayer("Art");
			}
		}
	}

	/// <summary>
	/// Randomizers run first, then rotation, then scaling to this object's localScale, then colour
	/// tinting.
	/// </summary>
	private void InitSpawnedObject(Vector2 AB, float angle, GameObject levelArtObjectInstantiated, Vector3 prefabLocalScale)
	{
		InitRandomizers(levelArtObjectInstantiated);
		ApplyRotationIfNeeded(AB, angle, levelArtObjectInstantiated);
		ChangeScaleIfNeeded(levelArtObjectInstantiated, prefabLocalScale);
		ApplyColorChanges(levelArtObjectInstantiated);
	}

	/// <summary>
	/// On vertical segments where StartPoint is below EndPoint, mirrors x and swaps the marker
	/// positions, so the placement code still anchors StartPoint at the segment start.
	/// </summary>
	private void FlipVerticalObjectIfNeeded(GameObject levelArtObjectInstantiated)
	{
		if (flipClimbingVerticalPrefabs && currentLevelArtPointType == LevelArtPointType.vertical)
		{
			Transform startPoint = levelArtObjectInstantiated.FindComponentInChildWithTag<Transform>("StartPoint");
			Transform endPoint = levelArtObjectInstantiated.FindComponentInChildWithTag<Transform>("EndPoint");
			if (startPoint.position.y < endPoint.position.y)
			{
				levelArtObjectInstantiated.transform.localScale = new Vector3(levelArtObjectInstantiated.transform.localScale.x * -1f, levelArtObjectInstantiated.transform.localScale.y, levelArtObjectInstantiated.transform.localScale.z);
				Vector3 startPosition = startPoint.position;
				startPoint.position = endPoint.position;
				endPoint.position = startPosition;
			}
		}
	}

	/// <summary>
	/// Tints every sprite and mesh builder by the curve colour. Mesh builders are rebuilt so the
	/// new colour reaches their mesh.
	/// </summary>
	private void ApplyColorChanges(GameObject levelArtObjectInstantiated)
	{
		SpriteRenderer[] spriteRenderers = levelArtObjectInstantiated.GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer spriteRenderer in spriteRenderers)
		{
			Color colorToChange = spriteRenderer.color;
			ChangeColor(ref colorToChange);
			spriteRenderer.color = colorToChange;
		}
		MeshBuilder[] meshBuilders = levelArtObjectInstantiated.GetComponentsInChildren<MeshBuilder>();
		foreach (MeshBuilder meshBuilder in meshBuilders)
		{
			Color meshBuilderColor = meshBuilder.myColor;
			ChangeColor(ref meshBuilderColor);
			meshBuilder.myColor = meshBuilderColor;
			meshBuilder.CompleteBuildMesh();
		}
	}

	private void ChangeColor(ref Color colorToChange)
	{
		ChangeColorCoordinate(ref colorToChange.r, Curve.curveColor.r);
		ChangeColorCoordinate(ref colorToChange.g, Curve.curveColor.g);
		ChangeColorCoordinate(ref colorToChange.b, Curve.curveColor.b);
	}

	/// <summary>
	/// A curve channel above 0.5 brightens and one at or below 0.5 darkens. A channel of 0.75 adds
	/// 0.5, 0.25 multiplies by 0.5, and 0.5 leaves the value unchanged.
	/// </summary>
	private void ChangeColorCoordinate(ref float coordToChange, float change)
	{
		if (change > 0.5f)
		{
			coordToChange += (change - 0.5f) * 2f;
		}
		else
		{
			coordToChange *= change * 2f;
		}
	}

	private void ChangeToDesiredScale(GameObject levelArtObjectInstantiated, float effectiveScale)
	{
		// x is multiplied by the scale. y also grows with the stretch: a local scale of (2,2)
		// under parent scale 2, scale 1.5 and yStrecht 1 gives y = 2*(1*(1.5-1)+1) = 3.
		levelArtObjectInstantiated.transform.localScale = new Vector3(levelArtObjectInstantiated.transform.localScale.x * effectiveScale, levelArtObjectInstantiated.transform.localScale.y * (yStrecht * (levelArtObjectInstantiated.transform.localScale.y / levelArtObjectInstantiated.transform.localScale.x) * (effectiveScale - levelArtObjectInstantiated.transform.localScale.x / base.transform.localScale.x) + levelArtObjectInstantiated.transform.localScale.y / base.transform.localScale.y), levelArtObjectInstantiated.transform.localScale.z);
		FlipVerticalObjectIfNeeded(levelArtObjectInstantiated);
	}

	/// <summary>
	/// Scales x and y independently, with no coupling. Corners use it.
	/// </summary>
	private void ChangeToDesiredScaleNoYStretch(GameObject levelArtObjectInstantiated, float effectiveScaleX, float effectiveScaleY)
	{
		levelArtObjectInstantiated.transform.localScale = new Vector3(levelArtObjectInstantiated.transform.localScale.x * effectiveScaleX, levelArtObjectInstantiated.transform.localScale.y * effectiveScaleY, levelArtObjectInstantiated.transform.localScale.z);
	}

	/// <summary>
	/// Every randomizer draws from the segment's generator, so the variations follow the point's
	/// seed.
	/// </summary>
	private void InitRandomizers(GameObject levelArtObjectInstantiated)
	{
		VisualRandomizer[] randomizers = levelArtObjectInstantiated.GetComponentsInChildren<VisualRandomizer>();
		foreach (VisualRandomizer visualRandomizer in randomizers)
		{
			visualRandomizer.InitRandomizer(currentRandomLevelArt);
		}
	}

	/// <summary>
	/// Skips prefabs that were authored with a z rotation. Otherwise it first turns the
	/// Start-to-End direction onto +x, then rotates by the segment angle.
	/// </summary>
	private static void ApplyRotationIfNeeded(Vector2 AB, float angle, GameObject levelArtObjectInstantiated, bool startEndCompensation = true, bool changeRotationSideFromAngle = false, bool reverseSide = false)
	{
		if (!(levelArtObjectInstantiated.transform.rotation.eulerAngles.z != 0f))
		{
			if (startEndCompensation)
			{
				Transform startPoint = levelArtObjectInstantiated.FindComponentInChildWithTag<Transform>("StartPoint");
				Transform endPoint = levelArtObjectInstantiated.FindComponentInChildWithTag<Transform>("EndPoint");
				if (startPoint && endPoint)
				{
					Vector2 startToEnd = endPoint.position - startPoint.position;
					float compensationAngle = Vector2.Angle(startToEnd, Vector2.right);
					levelArtObjectInstantiated.transform.Rotate(Vector3.back, compensationAngle);
				}
			}
			// Chooses the rotation direction that turns the unsigned angle into a signed one: by
			// the sign of AB.y by default, or by the sign of the angle for corners.
			Vector3 rotationAxis = (changeRotationSideFromAngle ? (reverseSide ? ((angle < 0f) ? Vector3.back : Vector3.forward) : ((angle < 0f) ? Vector3.forward : Vector3.back)) : (reverseSide ? ((angle < 0f) ? Vector3.back : Vector3.forward) : ((!(AB.y < 0f)) ? Vector3.forward : Vector3.back)));
			levelArtObjectInstantiated.transform.Rotate(rotationAxis, angle);
		}
	}

	/// <summary>
	/// Only instances still at the prefab's localScale are multiplied by this object's localScale.
	/// Prefab (1,1,1) under (2,2,1) becomes (2,2,1).
	/// </summary>
	private void ChangeScaleIfNeeded(GameObject levelArtObjectInstantiated, Vector3 normalRotation)
	{
		if (levelArtObjectInstantiated.transform.localScale == normalRotation)
		{
			levelArtObjectInstantiated.transform.localScale = Vector3.Scale(levelArtObjectInstantiated.transform.localScale, base.transform.localScale);
		}
	}

	/// <summary>
	/// Picks the candidate whose ratio is closest to neededRatio and instantiates it. desiredScale
	/// is computed as in ToBoxes, from the instance's actual markers.
	/// </summary>
	private void GetBestObjectAndSetVariables(float neededRatio, Vector2 AB, out GameObject levelArtObjectInstantiated, out Transform startPointPos, out Transform endPointPos, out float desiredScale, out LevelArtObject bestOne, out int indexRandomLevelArtObject, float angle, List<LevelArtObject> artObjectsForThisPoint)
	{
		List<LevelArtObject> sortedObjects = artObjectsForThisPoint.OrderByCustom((LevelArtObject obj) => obj.scaleDependingOfBox).ToList();
		bestOne = sortedObjects.OrderByCustom((LevelArtObject obj) => Mathf.Abs(neededRatio - obj.scaleDependingOfBox)).FirstOrDefault();
		levelArtObjectInstantiated = UnityEngine.Object.Instantiate(bestOne.gameObject);
		InitSpawnedObject(AB, angle, levelArtObjectInstantiated, bestOne.gameObject.transform.localScale);
		startPointPos = levelArtObjectInstantiated.FindComponentInChildWithTag<Transform>("StartPoint");
		endPointPos = levelArtObjectInstantiated.FindComponentInChildWithTag<Transform>("EndPoint");
		// A value below 1 means the instance is longer than the segment.
		desiredScale = AB.magnitude / ((Vector2)(startPointPos.position - endPointPos.position)).magnitude;
		indexRandomLevelArtObject = artObjectsForThisPoint.IndexOf(bestOne);
	}

	/// <summary>
	/// Same pick and setup as GetBestObjectAndSetVariables, without measuring markers or returning
	/// an index.
	/// </summary>
	private void GetBestObjectAndSetVariablesLight(List<LevelArtObject> artObjectsForThisPoint, float angle, float neededRatio, Vector2 AB, out GameObject levelArtObjectInstantiated)
	{
		List<LevelArtObject> sortedObjects = artObjectsForThisPoint.OrderByCustom((LevelArtObject obj) => obj.scaleDependingOfBox).ToList();
		LevelArtObject bestOne = sortedObjects.OrderByCustom((LevelArtObject obj) => Mathf.Abs(neededRatio - obj.scaleDependingOfBox)).FirstOrDefault();
		levelArtObjectInstantiated = UnityEngine.Object.Instantiate(bestOne.gameObject);
		InitSpawnedObject(AB, angle, levelArtObjectInstantiated, bestOne.gameObject.transform.localScale);
	}

	/// <summary>
	/// Caps the open ends of an open curve on horizontal or vertical end segments. The first
	/// segment gets a mirrored cap anchored at A, and the last one a cap anchored at B.
	/// </summary>
	private bool EdgeHandling(ref Vector2 overrideA, ref Vector2 overrideB, Vector2 AB, float angle, int curveIndex, GameObject allLevelArtObject)
	{
		int lastSegment = Curve.points.Length - 2;
		// A curve with one segment has both ends on it, so the loop runs a second pass for the end
		// cap.
		bool singleSegment = curveIndex == 0 && curveIndex == lastSegment;
		bool flipX = curveIndex == 0;
		bool secondPassDone = false;
		while (true)
		{
			// Closed curves and middle segments are skipped, and the method returns false.
			if (!curve.Closed && (curveIndex == 0 || curveIndex == lastSegment))
			{
				LevelArtPointType pointType = LevelArtPointType.horizontal;
				Vector2 direction = Curve.points[curveIndex].PositionWorldScaled - Curve.points[curveIndex + 1].PositionWorldScaled;
				pointType = GetLevelArtPointType(curveIndex, direction, AB);
				if (pointType == LevelArtPointType.horizontal || pointType == LevelArtPointType.vertical)
				{
					List<BGCurvePoint.GameObjectAndRatio> edgeObjects = null;
					BGCurvePoint parameterPoint = Curve.GetLastPointWithArtObjectParameters((pointType == LevelArtPointType.horizontal) ? LevelArtPointType.horizontalEdge : LevelArtPointType.verticalEdge, curveIndex);
					if (parameterPoint != null)
					{
						edgeObjects = ((pointType == LevelArtPointType.horizontal) ? parameterPoint.edgeHorizontalLevelArtGameObjects : parameterPoint.edgeVerticalLevelArtGameObjects);
					}
					if (edgeObjects != null && edgeObjects.Count > 0)
					{
						List<LevelArtObject> candidates = new List<LevelArtObject>();
						foreach (BGCurvePoint.GameObjectAndRatio item in edgeObjects)
						{
							if (item == null)
							{
								continue;
							}
							LevelArtObject levelArtObject = new LevelArtObject();
							levelArtObject.gameObject = item.gameObject;
							levelArtObject.startPoint = levelArtObject.gameObject.FindComponentInChildWithTag<Transform>("StartPoint");
							levelArtObject.endPoint = levelArtObject.gameObject.FindComponentInChildWithTag<Transform>("EndPoint");
							levelArtObject.ratioRandom = item.ratio;
							levelArtObject.excluded = false;
							if (levelArtObject.startPoint && levelArtObject.endPoint)
							{
								levelArtObject.distanceStartToEnd = ((Vector2)(Vector3.Scale(levelArtObject.startPoint.position, base.transform.localScale) - Vector3.Scale(levelArtObject.endPoint.position, base.transform.localScale))).magnitude;
								if (levelArtObject.distanceStartToEnd != 0f)
								{
									levelArtObject.scaleDependingOfBox = levelArtObject.distanceStartToEnd / AB.magnitude;
									candidates.Add(levelArtObject);
								}
								else
								{
									MagicDebug.DebugLogWarning("LevelArt object in BGCurve " + base.gameObject.name + " has a bad setup. Add a Start , End (with tags) and be sure the distance between them is > 0");
								}
							}
						}
						if (candidates.Count > 0)
						{
							List<LevelArtObject> sortedObjects = candidates.OrderByCustom((LevelArtObject obj) => obj.scaleDependingOfBox).ToList();
							LevelArtObject bestOne = sortedObjects.OrderByCustom((LevelArtObject obj) => Mathf.Abs(1f - obj.scaleDependingOfBox)).FirstOrDefault();
							// The cap that fits best covers the whole segment, so it is placed and
							// the segment is reported handled. On a single segment this returns
							// before the end-cap pass.
							if (bestOne.scaleDependingOfBox * maxStretch >= 1f && bestOne.scaleDependingOfBox * minStretch <= 1f)
							{
								GameObject instance = UnityEngine.Object.Instantiate(bestOne.gameObject);
								InitSpawnedObject(AB, angle, instance, bestOne.gameObject.transform.localScale);
								ChangeToDesiredScale(instance, Mathf.Clamp(1f / bestOne.scaleDependingOfBox, minStretch, maxStretch));
								if (flipX)
								{
									instance.transform.localScale = new Vector3(0f - instance.transform.localScale.x, instance.transform.localScale.y, instance.transform.localScale.z);
									CornerTrigger cornerTrigger = instance.GetComponentInChildren<CornerTrigger>();
									if (cornerTrigger)
									{
										cornerTrigger.directionSign *= -1f;
									}
								}
								Transform endPoint = instance.FindComponentInChildWithTag<Transform>("EndPoint");
								// The EndPoint marker is the anchor: at A for the mirrored start
								// cap and at B for the end cap.
								instance.transform.position = (flipX ? ((Vector3)overrideA + (instance.transform.position - endPoint.position) + Vector3.forward * base.transform.position.z) : ((Vector3)overrideB + (instance.transform.position - endPoint.position) + Vector3.forward * base.transform.position.z));
								ApplyGameObjectParameters(allLevelArtObject, curveIndex, instance);
								return true;
							}
							// The cap is too long, so it is shrunk to leave room for at least the
							// smallest regular piece.
							if (bestOne.scaleDependingOfBox * minStretch <= 1f)
							{
								float minimumNeededRoom = GetMinimumNeededRoom(curveIndex, AB, minStretch, pointType);
								sortedObjects = candidates.OrderByCustom((LevelArtObject obj) => obj.scaleDependingOfBox).ToList();
								int index = candidates.IndexOf(sortedObjects.OrderByCustom((LevelArtObject obj) => Mathf.Abs(1f - minimumNeededRoom - obj.scaleDependingOfBox)).FirstOrDefault());
								if (index != -1)
								{
									float scale = 1f;
									float room = 1f - minimumNeededRoom;
									if (singleSegment)
									{
										// A single segment gives each end cap half the room when
										// both sizes allow it.
										if (candidates[index].scaleDependingOfBox * maxStretch >= 0.5f && bestOne.scaleDependingOfBox * minStretch <= 0.5f)
										{
											room = 0.5f;
											scale = Mathf.Clamp(room / candidates[index].scaleDependingOfBox, minStretch, maxStretch);
										}
										else
										{
											// Otherwise room is reserved for the regular piece and
											// for a second cap. If nothing is left over, scale
											// stays 1.
											minimumNeededRoom += candidates[index].scaleDependingOfBox * minStretch;
											if (minimumNeededRoom + candidates[index].scaleDependingOfBox * minStretch < 1f)
											{
												room = 1f - (minimumNeededRoom + candidates[index].scaleDependingOfBox * minStretch);
												scale = Mathf.Clamp(room / candidates[index].scaleDependingOfBox, minStretch, 1f);
											}
										}
									}
									else
									{
										// For example, a reserve of 0.1, a cap ratio of 0.6 and
										// minStretch 0.5 leave room 0.6, giving scale 1.
										room = 1f - (minimumNeededRoom + candidates[index].scaleDependingOfBox * minStretch);
										scale = Mathf.Clamp(room / candidates[index].scaleDependingOfBox, minStretch, 1f);
									}
									GameObject shortCap = UnityEngine.Object.Instantiate(candidates[index].gameObject);
									InitSpawnedObject(AB, angle, shortCap, candidates[index].gameObject.transform.localScale);
									ChangeToDesiredScale(shortCap, scale);
									if (flipX)
									{
										shortCap.transform.localScale = new Vector3(0f - shortCap.transform.localScale.x, shortCap.transform.localScale.y, shortCap.transform.localScale.z);
										CornerTrigger shortCapTrigger = shortCap.GetComponentInChildren<CornerTrigger>();
										if (shortCapTrigger)
										{
											shortCapTrigger.directionSign *= -1f;
										}
									}
									Transform shortCapStart = shortCap.FindComponentInChildWithTag<Transform>("StartPoint");
									Transform shortCapEnd = shortCap.FindComponentInChildWithTag<Transform>("EndPoint");
									shortCap.transform.position = (flipX ? ((Vector3)overrideA + (shortCap.transform.position - shortCapEnd.position) + Vector3.forward * base.transform.position.z) : ((Vector3)overrideB + (shortCap.transform.position - shortCapEnd.position) + Vector3.forward * base.transform.position.z));
									ApplyGameObjectParameters(allLevelArtObject, curveIndex, shortCap);
									// The regular art on this segment then starts or ends at the
									// cap's StartPoint. The method still returns false, so ToBoxes
									// fills the remainder.
									if (flipX)
									{
										overrideStartPointForGraphics = shortCapStart.position;
									}
									else
									{
										overrideEndPointForGraphics = shortCapStart.position;
									}
								}
							}
						}
					}
				}
			}
			// The second pass repeats the checks on the same segment without mirroring.
			// lastSegment equals curveIndex there, so it caps the end.
			if (singleSegment && !secondPassDone)
			{
				secondPassDone = true;
				flipX = false;
				continue;
			}
			return false;
		}
	}

	/// <summary>
	/// Prepares artObjectsForThisPoint for the segment. It returns false when the random draw lands
	/// in the weight of empty entries, which means no art on this segment.
	/// </summary>
	private bool InitLevelArtObject(int curveIndex, Vector2 AB)
	{
		bool noObject = false;
		currentLevelArtPointType = LevelArtPointType.horizontal;
		bool result = true;
		float emptyRatio = 0f;
		// The closing segment of a closed curve runs from the last point back to point 0.
		if (curve.Closed && curveIndex == Curve.points.Length - 1)
		{
			Vector2 direction = Curve.points[curveIndex].PositionWorldScaled - Curve.points[0].PositionWorldScaled;
			currentLevelArtPointType = GetLevelArtPointType(curveIndex, direction, AB);
		}
		else
		{
			Vector2 direction = Curve.points[curveIndex].PositionWorldScaled - Curve.points[curveIndex + 1].PositionWorldScaled;
			currentLevelArtPointType = GetLevelArtPointType(curveIndex, direction, AB);
		}
		switch (currentLevelArtPointType)
		{
		case LevelArtPointType.horizontal:
			noObject = !AddLevelArtObjectIfPossible(ref artObjectsForThisPoint, Curve.points[curveIndex].horizontalLevelArtGameObjects, AB);
			break;
		case LevelArtPointType.vertical:
			noObject = !AddLevelArtObjectIfPossible(ref artObjectsForThisPoint, Curve.points[curveIndex].verticalLevelArtGameObjects, AB);
			break;
		case LevelArtPointType.roof:
			noObject = !AddLevelArtObjectIfPossible(ref artObjectsForThisPoint, Curve.points[curveIndex].roofLevelArtGameObjects, AB);
			break;
		}
		// A point with any list of its own replaces all three remembered lists, with ratios
		// measured against this segment.
		if (Curve.points[curveIndex].horizontalLevelArtGameObjects.Count > 0 || Curve.points[curveIndex].verticalLevelArtGameObjects.Count > 0 || Curve.points[curveIndex].roofLevelArtGameObjects.Count > 0)
		{
			lastHorizontalArtObjects = new List<LevelArtObject>();
			lastVerticalArtObjects = new List<LevelArtObject>();
			lastRoofArtObjects = new List<LevelArtObject>();
			AddLevelArtObjectIfPossible(ref lastHorizontalArtObjects, Curve.points[curveIndex].horizontalLevelArtGameObjects, AB, resetList: false);
			AddLevelArtObjectIfPossible(ref lastVerticalArtObjects, Curve.points[curveIndex].verticalLevelArtGameObjects, AB, resetList: false);
			AddLevelArtObjectIfPossible(ref lastRoofArtObjects, Curve.points[curveIndex].roofLevelArtGameObjects, AB, resetList: false);
		}
		// Without usable entries of the right type, the remembered list is reused and its ratios
		// are recomputed for this segment's length.
		if (noObject)
		{
			artObjectsForThisPoint = new List<LevelArtObject>();
			switch (currentLevelArtPointType)
			{
			case LevelArtPointType.horizontal:
				artObjectsForThisPoint = lastHorizontalArtObjects;
				break;
			case LevelArtPointType.vertical:
				artObjectsForThisPoint = lastVerticalArtObjects;
				break;
			case LevelArtPointType.roof:
				artObjectsForThisPoint = lastRoofArtObjects;
				break;
			}
			foreach (LevelArtObject item in artObjectsForThisPoint)
			{
				if (item.gameObject && item.startPoint && item.endPoint)
				{
					item.scaleDependingOfBox = item.distanceStartToEnd / AB.magnitude;
				}
			}
		}
		// Clears exclusions left over from earlier retries. Empty entries keep their excluded
		// flag.
		foreach (LevelArtObject levelArtObject in artObjectsForThisPoint)
		{
			if (levelArtObject.gameObject && levelArtObject.startPoint && levelArtObject.endPoint)
			{
				levelArtObject.excluded = false;
			}
		}
		// Adds up the weight of empty entries. 0.3 gives a 30% chance of skipping the segment.
		foreach (LevelArtObject levelArtObject in artObjectsForThisPoint)
		{
			if (levelArtObject.gameObject == null)
			{
				emptyRatio += levelArtObject.ratioRandom;
			}
		}
		if (emptyRatio > (float)currentRandomLevelArt.NextDouble())
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Classifies a segment by slope. Below maxSlopeAngle it is horizontal when it runs rightwards
	/// and roof when AB points more than 90 degrees from right, for example AB (-4,1). Steeper
	/// segments are vertical.
	/// </summary>
	private LevelArtPointType GetLevelArtPointType(int curveIndex, Vector2 direction, Vector2 AB)
	{
		LevelArtPointType result;
		float slopeAngle = 0f;
		// The slope is folded into 0..90 degrees, so the sign of direction does not matter.
		slopeAngle = ((direction.x < 0f) ? Vector2.Angle(direction, Vector2.left) : Vector2.Angle(direction, Vector2.right));
		if (slopeAngle < GlobalParam.GlobalGameParam.maxSlopeAngle)
		{
			float segmentAngle = Vector2.Angle(Vector2.right, AB);
			result = ((!(segmentAngle > 90f)) ? LevelArtPointType.horizontal : LevelArtPointType.roof);
		}
		else
		{
			result = LevelArtPointType.vertical;
		}
		return result;
	}

	/// <summary>
	/// Converts prefab entries into candidates with ratios for this segment. It returns true if any
	/// usable or empty entry was added, and it only resets the list when toAdd has entries.
	/// </summary>
	private bool AddLevelArtObjectIfPossible(ref List<LevelArtObject> levelArtList, List<BGCurvePoint.GameObjectAndRatio> toAdd, Vector2 AB, bool resetList = true)
	{
		bool result = false;
		if (toAdd != null && toAdd.Count > 0)
		{
			if (resetList)
			{
				levelArtList = new List<LevelArtObject>();
			}
			foreach (BGCurvePoint.GameObjectAndRatio item in toAdd)
			{
				if (item == null)
				{
					continue;
				}
				LevelArtObject levelArtObject = new LevelArtObject();
				levelArtObject.gameObject = item.gameObject;
				// A missing prefab becomes an excluded placeholder that keeps its weight, and it
				// counts as success for the caller.
				if (!levelArtObject.gameObject)
				{
					result = true;
					levelArtObject.excluded = true;
					levelArtObject.ratioRandom = item.ratio;
					levelArtList.Add(levelArtObject);
					continue;
				}
				levelArtObject.startPoint = levelArtObject.gameObject.FindComponentInChildWithTag<Transform>("StartPoint");
				levelArtObject.endPoint = levelArtObject.gameObject.FindComponentInChildWithTag<Transform>("EndPoint");
				levelArtObject.ratioRandom = item.ratio;
				levelArtObject.excluded = false;
				if (levelArtObject.startPoint && levelArtObject.endPoint)
				{
					levelArtObject.distanceStartToEnd = ((Vector2)(Vector3.Scale(levelArtObject.startPoint.position, base.transform.localScale) - Vector3.Scale(levelArtObject.endPoint.position, base.transform.localScale))).magnitude;
					if (levelArtObject.distanceStartToEnd != 0f)
					{
						levelArtObject.scaleDependingOfBox = levelArtObject.distanceStartToEnd / AB.magnitude;
						levelArtList.Add(levelArtObject);
						result = true;
					}
					else
					{
						MagicDebug.DebugLogWarning("LevelArt object in BGCurve " + base.gameObject.name + " has a bad setup. Add a Start , End (with tags) and be sure the distance between them is > 0");
					}
				}
				else
				{
					MagicDebug.DebugLogWarning("LevelArt object in BGCurve " + base.gameObject.name + " has a bad setup. Add a Start , End (with tags) and be sure the distance between them is > 0");
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Weighted pick among usable entries. Weights are rescaled so that the empty and excluded
	/// weight is removed from the total.
	/// </summary>
	private int GetRandomLevelArtIndex(List<LevelArtObject> artObjectsForThisPoint)
	{
		int result = -1;
		float randomValue = (float)currentRandomLevelArt.NextDouble();
		float cumulativeRatio = 0f;
		// With weights A 0.5, B 0.3 and an empty entry 0.2, the factor is 1/0.8. A covers draws
		// below 0.625 and B covers draws up to 1.0, so a draw of 0.7 picks B.
		float normalisation = 1f / (1f - artObjectsForThisPoint.Where((LevelArtObject artO) => artO.gameObject == null || artO.excluded).Sum((LevelArtObject artO) => artO.ratioRandom));
		for (int i = 0; i < artObjectsForThisPoint.Count; i++)
		{
			if (artObjectsForThisPoint[i].gameObject && !artObjectsForThisPoint[i].excluded)
			{
				cumulativeRatio += artObjectsForThisPoint[i].ratioRandom * normalisation;
				if (randomValue < cumulativeRatio)
				{
					result = i;
					break;
				}
			}
		}
		// Entries with zero or negative weight can never be reached above. When nothing was
		// chosen, one of them is picked with UnityEngine.Random.
		LevelArtObject[] zeroRatioObjects = artObjectsForThisPoint.Where((LevelArtObject artO) => artO.ratioRandom <= 0f && !artO.excluded && artO.gameObject).ToArray();
		if (result == -1 && zeroRatioObjects.Count() > 0)
		{
			result = artObjectsForThisPoint.IndexOf(zeroRatioObjects[UnityEngine.Random.Range(0, zeroRatioObjects.Count())]);
		}
		return result;
	}

	/// <summary>
	/// Removes everything generated and turns the GroundFXInfo on the curve object back on.
	/// </summary>
	public void ToEdge()
	{
		CleanUp();
		if (GroundFXInfo != null)
		{
			GroundFXInfo.enabled = true;
		}
	}

	/// <summary>
	/// Removes the components that build meshes before destroying all children.
	/// </summary>
	public void CleanUp()
	{
		IMeshModifer[] meshModifiers = base.transform.GetComponentsInChildren<IMeshModifer>();
		foreach (IMeshModifer meshModifier in meshModifiers)
		{
			(meshModifier as MonoBehaviour).Destroy();
		}
		MeshBuilder[] meshBuilders = base.transform.GetComponentsInChildren<MeshBuilder>();
		foreach (MeshBuilder meshBuilder in meshBuilders)
		{
			meshBuilder.Destroy();
		}
		// Counts down so that removals taking effect at once do not shift children not yet
		// visited.
		for (int childIndex = base.transform.childCount - 1; childIndex >= 0; childIndex--)
		{
			base.transform.GetChild(childIndex).gameObject.Destroy();
		}
	}

	/// <summary>
	/// Builds the frieze from the curve points that remain. The mesh is only attached when
	/// enableFrieze is set. The three fill edge rows are returned for CreateFill either way.
	/// </summary>
	private List<Vector3>[] CreateContinuousGround(ref ContinousFriezeData cd)
	{
		List<Vector3> points = Curve.points.Select((BGCurvePoint bgPoint) => bgPoint.PositionWorldScaled).ToList();
		// Indices are removed from the highest down, so each removal leaves the lower indices in
		// place.
		foreach (int skipIndex in indexToSkipForMeshGeneration.OrderByDescending((int index) => index))
		{
			if (points.Count > skipIndex)
			{
				points.RemoveAt(skipIndex);
			}
		}
		for (int j = 0; j < points.Count; j++)
		{
			// The mesh is built in the XY plane. Depth comes only from the profile.
			points[j] = new Vector3(points[j].x, points[j].y, 0f);
		}
		ContinousMesh_Param param = new ContinousMesh_Param
		{
			vertexColor = curve.curveColor,
			size = groundSize,
			vRatio = strechFrieze,
			profile = profile,
			profileStep = profileStep,
			groundCenter = groundCenter,
			enableAutoSmooth = enableAutoSmooth,
			backFriezeStrech = backFriezeStrech,
			ajustZ = offsetFromCenterFrieze,
			isClosed = curve.Closed
		};
		List<Vector3>[] fillEdges = new List<Vector3>[3];
		fillEdges[0] = new List<Vector3>();
		fillEdges[1] = new List<Vector3>();
		fillEdges[2] = new List<Vector3>();
		Mesh mesh = BuildContinousMesh(points.ToArray(), param, ref fillEdges, ref cd);
		// The ground object sits at local z 0. The frieze depth offset is baked into the vertices
		// below.
		if (enableFrieze)
		{
			GameObject ground = new GameObject();
			ground.name = "continuousGround";
			ground.layer = LayerMask.NameToLayer("Art");
			ground.transform.SetParent(base.transform);
			ground.transform.localPosition = new Vector3(ground.transform.localPosition.x, ground.transform.localPosition.y, 0f);
			ground.transform.localScale = Vector3.one;
			cd.groundGo = ground;
			Vector3[] vertices = new Vector3[mesh.vertices.Length];
			int v = 0;
			while (v < vertices.Length)
			{
				// Moves every vertex back by centerPositionFrieze.
				vertices[v] = new Vector3(mesh.vertices[v].x, mesh.vertices[v].y, mesh.vertices[v].z - centerPositionFrieze);
				v++;
			}
			Vector2[] uv = mesh.uv;
			int[] triangles = mesh.triangles;
			Color[] colors = mesh.colors;
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.triangles = triangles;
			mesh.colors = colors;
			MeshRenderer meshRenderer = ground.AddComponent<MeshRenderer>();
			MeshFilter meshFilter = ground.AddComponent<MeshFilter>();
			meshRenderer.material = friezeMaterial;
			meshFilter.sharedMesh = mesh;
		}
		return fillEdges;
	}

	/// <summary>
	/// Scatters decoration along the frieze. Each span between consecutive frieze points is cut
	/// into unit cells of texture distance, and each prefab entry can spawn once per cell at its
	/// fractional x position.
	/// </summary>
	private void CreatePopulateObjects(ref ContinousFriezeData frieze)
	{
		GameObject holder = new GameObject();
		holder.name = "populatedObjects";
		holder.layer = LayerMask.NameToLayer("Art");
		Transform holderTransform = holder.transform;
		// This factor cancels the row spacing. sizeAdjustement * groundSize.x * depthFactor equals
		// the local depth, so position.y is a fraction of that depth, with 1 meaning the full
		// depth.
		float depthFactor = 1f / groundSize.x * (float)Mathf.Max(3, profileStep);
		FriezePopulatePrefab prefabs = horizontalPopulate;
		bool flipX = false;
		bool isVertical = false;
		float baseAngle = 0f;
		for (int i = 1; i < frieze.pointV2.Count; i++)
		{
			// Skips spans next to broken points, including the wrap-around neighbours, so nothing
			// is placed where orientations crossfade.
			if (frieze.isBroken[i - 1] || ((i == 1) ? frieze.isBroken[frieze.isBroken.Count - 1] : frieze.isBroken[i - 2]) || ((i == frieze.isBroken.Count - 1) ? frieze.isBroken[0] : frieze.isBroken[i + 1]))
			{
				continue;
			}
			// Spans are measured in texture repeats. 2.3 to 4.6 gives a length of 2.3.
			float inverseLength = 1f / (frieze.pointDistances[i] - frieze.pointDistances[i - 1]);
			// Number of unit cells the span touches. For 2.3 to 4.6 it is 5 - 2 = 3.
			int unitCount = Mathf.CeilToInt(frieze.pointDistances[i]) - Mathf.FloorToInt(frieze.pointDistances[i - 1]);
			switch (frieze.pointOrientations[i])
			{
			default:
				prefabs = horizontalPopulate;
				flipX = false;
				isVertical = false;
				baseAngle = 0f;
				break;
			case eFriezeOrientation.verticalLeft:
				flipX = (isVertical = true);
				prefabs = verticalPopulate;
				baseAngle = 90f;
				break;
			case eFriezeOrientation.verticalRight:
				prefabs = verticalPopulate;
				flipX = false;
				isVertical = true;
				baseAngle = -90f;
				break;
			case eFriezeOrientation.roof:
				prefabs = roofPopulate;
				flipX = false;
				isVertical = false;
				baseAngle = -180f;
				break;
			}
			if (prefabs == null)
			{
				continue;
			}
			for (int j = 0; j < prefabs.populatedObjects.Length; j++)
			{
				PopulatedObject populatedObject = prefabs.populatedObjects[j];
				for (int k = 0; k < unitCount; k++)
				{
					float startOffset = frieze.pointDistances[i - 1] % 1f;
					// Applies the probability draw and keeps the x position inside the span. In
					// the first cell it must exceed 0.3, and in the last cell it must stay below
					// 0.6.
					if (populatedObject.probability != 1f && !(populatedObject.probability > (float)currentRandomLevelArt.NextDouble()) || !(populatedObject.position.x > ((k == 0) ? (frieze.pointDistances[i - 1] % 1f) : 0f)) || !(populatedObject.position.x < ((k == unitCount - 1) ? (frieze.pointDistances[i] % 1f) : 1f)))
					{
						continue;
					}
					// A rangeStart above 1 spawns a random count between rangeStart and rangeEnd,
					// rounded up. Otherwise one copy is spawned.
					int spawnCount = (((int)populatedObject.spreadDensity.rangeStart > 1) ? Mathf.CeilToInt(Mathf.Lerp(populatedObject.spreadDensity.rangeStart, populatedObject.spreadDensity.rangeEnd, (float)currentRandomLevelArt.NextDouble())) : 1);
					for (int l = 0; l < spawnCount; l++)
					{
						// Fraction along the span. For x 0.5 in cell 1 it is (0.5-0.3+1)/2.3,
						// about 0.52.
						float ratio = (populatedObject.position.x - startOffset + (float)k) * inverseLength;
						Vector2 basePosition = Vector2.LerpUnclamped(frieze.pointV2[i - 1], frieze.pointV2[i], ratio);
						// A straight entry uses the span's end normal instead of blending the two.
						Vector2 normal = (populatedObject.straight ? frieze.angleNormals[i] : Vector2.Lerp(frieze.angleNormals[i - 1], frieze.angleNormals[i], ratio));
						float sizeAdjustement = Mathf.Lerp(frieze.sizeAdjustements[i - 1], frieze.sizeAdjustements[i], ratio);
						float normalAngle = MagicGeometry.AngleFromVector2(normal) - 90f;
						Vector3 spread = Vector3.zero;
						if (populatedObject.spreadBox.x != 0f || populatedObject.spreadBox.y != 0f || populatedObject.spreadBox.z != 0f)
						{
							Vector3 randomSpread = new Vector3((float)currentRandomLevelArt.NextDouble() - 0.5f, (float)currentRandomLevelArt.NextDouble() - 0.5f, (float)currentRandomLevelArt.NextDouble());
							// x and y spread swap on vertical spans. The offset is rotated into
							// the frieze's frame before it is subtracted.
							spread = new Vector3(randomSpread.x * (isVertical ? (populatedObject.spreadBox.y * 2f) : (populatedObject.spreadBox.x * 2f)), randomSpread.y * (isVertical ? (populatedObject.spreadBox.x * 2f) : (populatedObject.spreadBox.y * 2f)), randomSpread.z * populatedObject.spreadBox.z * 2f);
							basePosition -= MagicGeometry.Rotate((Vector2)spread, normalAngle);
						}
						Vector2 offsetPosition = new Vector2(basePosition.x + normal.x * sizeAdjustement * groundSize.x * populatedObject.position.y * depthFactor, basePosition.y + normal.y * sizeAdjustement * groundSize.x * populatedObject.position.y * depthFactor);
						// A positive position.z is used as a fixed depth. Otherwise the depth
						// follows the profile at position.y, like the frieze rows.
						Vector3 position = new Vector3(offsetPosition.x, offsetPosition.y, (populatedObject.position.z > 0f) ? (populatedObject.position.z + centerPositionFrieze) : (Mathf.Clamp(profile.Evaluate(populatedObject.position.y), -1f, 1f) * groundSize.y - offsetFromCenterFrieze));
						// A blend of 0 keeps the orientation's base angle and a blend of 1 follows
						// the local normal. The local angle is negated on mirrored spans.
						float angleZ = (flipX ? Mathf.LerpUnclamped((0f - populatedObject.localAngleZ) + baseAngle, normalAngle - populatedObject.localAngleZ, populatedObject.blendFriezeOrientation) : Mathf.LerpUnclamped(populatedObject.localAngleZ + baseAngle, normalAngle + populatedObject.localAngleZ, populatedObject.blendFriezeOrientation));
						if (populatedObject.angleRandomizer != 0f)
						{
							angleZ += Mathf.Lerp(0f - populatedObject.angleRandomizer, populatedObject.angleRandomizer, (float)currentRandomLevelArt.NextDouble());
						}
						Quaternion rotation = Quaternion.Euler(0f, 0f, angleZ);
						GameObject spawned = UnityEngine.Object.Instantiate(populatedObject.gameObject, position, rotation);
						PopulatedObject populated = spawned.GetComponent<PopulatedObject>();
						Transform spawnedTransform = spawned.GetComponent<Transform>();
						float scaleLerp = (float)currentRandomLevelArt.NextDouble();
						float scale = Mathf.Lerp(populatedObject.scaleRandomizer.rangeStart, populatedObject.scaleRandomizer.rangeEnd, scaleLerp);
						bool flip = flipX;
						if (populatedObject.randomFlipX)
						{
							flip = (float)currentRandomLevelArt.NextDouble() > 0.5f;
						}
						// A scale range ending at 0 turns random scaling off, so the base scale is
						// used.
						spawnedTransform.localScale = ((!(populatedObject.scaleRandomizer.rangeEnd == 0f)) ? (flip ? new Vector3((0f - populatedObject.scale.x) * scale, populatedObject.scale.y * scale, populatedObject.scale.z * scale) : (populatedObject.scale * scale)) : (flip ? new Vector3(0f - populatedObject.scale.x, populatedObject.scale.y, populatedObject.scale.z) : populatedObject.scale));
						MeshBuilderV3[] meshBuilders = populated.meshbuilders;
						foreach (MeshBuilderV3 meshBuilder in meshBuilders)
						{
							// Colour is either a random gradient sample or the existing colour,
							// and both are tinted by the resolved populate colour.
							if (populatedObject.enableColor)
							{
								meshBuilder.myColor = populatedObject.colorRandom.Evaluate((float)currentRandomLevelArt.NextDouble()) * _populateColor;
							}
							else
							{
								meshBuilder.myColor = _populateColor * meshBuilder.myColor;
							}
							meshBuilder.CompleteBuildMesh(false);
						}
						SpriteRenderer[] spriteRenderers = populated.spriteRenderers;
						foreach (SpriteRenderer spriteRenderer in spriteRenderers)
						{
							if (populatedObject.enableColor)
							{
								spriteRenderer.color = populatedObject.colorRandom.Evaluate((float)currentRandomLevelArt.NextDouble()) * _populateColor;
							}
							else
							{
								spriteRenderer.color = _populateColor * spriteRenderer.color;
							}
						}
						spawnedTransform.SetParent(holderTransform);
						// Only the helper component is removed. The spawned content stays under
						// the holder.
						spawned.GetComponent<PopulatedObject>().Destroy();
					}
				}
			}
		}
		// The holder is parented after all spawns, then moved in z by -centerPositionFrieze.
		holderTransform.SetParent(base.transform);
		holderTransform.localPosition = new Vector3(holderTransform.localPosition.x, holderTransform.localPosition.y, 0f - centerPositionFrieze);
		holderTransform.localScale = Vector3.one;
	}

	/// <summary>
	/// Turns the three edge rows from the frieze build into a fill mesh.
	/// </summary>
	private void CreateFill(List<Vector3>[] fillEdges)
	{
		GameObject fill = null;
		if (enableFill && Curve.points.Count() > 0)
		{
			fill = new GameObject();
			fill.name = "groundMesh";
			fill.layer = LayerMask.NameToLayer("Art");
			fill.transform.SetParent(base.transform);
			// The fill depth combines its own centre with the frieze's two offsets.
			fill.transform.localPosition = new Vector3(fill.transform.localPosition.x, fill.transform.localPosition.y, centerPositionFill - offsetFromCenterFrieze + centerPositionFrieze);
			fill.transform.localScale = Vector3.one;
			Mesh mesh = MagicMesh.BuildFillMesh(fillEdges, uvScale, uvRatio, fillColor);
			// Vertex arrays are copied and written back only when there is an offset to apply.
			if (offsetFromCenterFill != 0f)
			{
				Vector3[] vertices = new Vector3[mesh.vertices.Length];
				int v = 0;
				while (v < vertices.Length)
				{
					vertices[v] = new Vector3(mesh.vertices[v].x, mesh.vertices[v].y, mesh.vertices[v].z + offsetFromCenterFill);
					v++;
				}
				Vector2[] uv = mesh.uv;
				int[] triangles = mesh.triangles;
				Color[] colors = mesh.colors;
				mesh.vertices = vertices;
				mesh.uv = uv;
				mesh.triangles = triangles;
				mesh.colors = colors;
			}
			MeshRenderer meshRenderer = fill.AddComponent<MeshRenderer>();
			MeshFilter meshFilter = fill.AddComponent<MeshFilter>();
			meshRenderer.material = fillMaterial;
			meshFilter.sharedMesh = mesh;
		}
	}

	/// <summary>
	/// Lifts 2D points to z 0 and builds the same mesh.
	/// </summary>
	public static Mesh BuildContinousMesh(Vector2[] pointsParam, ContinousMesh_Param param, ref List<Vector3>[] pointToFill, ref ContinousFriezeData cd)
	{
		return BuildContinousMesh(pointsParam.Select((Vector2 point) => (Vector3)point).ToArray(), param, ref pointToFill, ref cd);
	}

	/// <summary>
	/// Builds a strip mesh along the points. It smooths, computes bisector normals and texture
	/// distances, limits depth where normals cross, splits at orientation changes, then extrudes
	/// profileStep rows. The cd lists are filled along the way.
	/// </summary>
	public static Mesh BuildContinousMesh(Vector3[] pointsParam, ContinousMesh_Param param, ref List<Vector3>[] pointToFill, ref ContinousFriezeData cd)
	{
		List<float> pointDistances = cd.pointDistances;
		List<eFriezeOrientation> pointOrientations = cd.pointOrientations;
		List<Vector2> pointV = cd.pointV2;
		List<Color> pointColors = cd.pointColors;
		List<float> sizeAdjustements = cd.sizeAdjustements;
		List<Vector2> angleNormals = cd.angleNormals;
		List<bool> isBroken = cd.isBroken;
		// The curve colour with zero alpha, used to fade the two overlapping strips at an
		// orientation change.
		Color transparentColor = new Color(param.vertexColor.r, param.vertexColor.g, param.vertexColor.b, 0f);
		List<Vector3> vertices = new List<Vector3>();
		List<Color> colors = new List<Color>();
		List<Vector2> uvs = new List<Vector2>();
		// param is a struct copy, so these clamps stay local to this call.
		param.profileStep = Mathf.Max(3, param.profileStep);
		param.size.x = Mathf.Max(0f, param.size.x);
		float vScale = param.vRatio * 0.001f;
		param.backFriezeStrech *= 1.001f;
		// Combined with the shift below, each point moves by -normal * size.x * groundCenter.
		float normalShift = param.size.x * param.groundCenter + param.size.x;
		if (param.enableAutoSmooth)
		{
			// For a segment of 2.5 units or more, an extra point goes 20% back towards the
			// previous point plus 1.25 units away from the next. Segments over 0.75 keep their
			// point, and shorter ones drop it.
			for (int i = 0; i < pointsParam.Length; i++)
			{
				if (!param.isClosed && i == 0)
				{
					pointV.Add(pointsParam[i]);
					continue;
				}
				float distance = Vector2.Distance(pointsParam[i], pointsParam[(i == 0) ? (pointsParam.Length - 1) : (i - 1)]);
				if (distance >= 2.5f)
				{
					pointV.Add(Vector2.Lerp(pointsParam[i], pointsParam[(i == 0) ? (pointsParam.Length - 1) : (i - 1)], 0.2f) + ((Vector2)(pointsParam[i] - pointsParam[(i == pointsParam.Length - 1) ? 0 : (i + 1)])).normalized * 1.25f);
					pointV.Add(pointsParam[i]);
				}
				else if (distance > 0.75f)
				{
					pointV.Add(pointsParam[i]);
				}
			}
		}
		else
		{
			for (int j = 0; j < pointsParam.Length; j++)
			{
				pointV.Add(pointsParam[j]);
			}
		}
		// Halves the counter-clockwise angle from the previous direction to the next and rotates
		// toPrevious by it to get the corner bisector. A straight run gives a normal perpendicular
		// to the line.
		for (int k = 0; k < pointV.Count; k++)
		{
			Vector2 toPrevious = pointV[(k == 0) ? (pointV.Count - 1) : (k - 1)] - pointV[k];
			Vector2 toNext = pointV[(k == pointV.Count - 1) ? 0 : (k + 1)] - pointV[k];
			float halfAngle = MagicGeometry.SignedAngleBetween(toPrevious, toNext, Vector3.forward);
			if (halfAngle < 0f)
			{
				halfAngle = 360f - Mathf.Abs(halfAngle);
			}
			halfAngle *= 0.5f;
			Vector2 bisector = MagicGeometry.RotateWithQuat(toPrevious, halfAngle);
			angleNormals.Add(-bisector.normalized);
		}
		// On open curves the wrap-around neighbours of the end points are not real, so the end
		// points copy their inner neighbour's normal.
		if (!param.isClosed)
		{
			angleNormals[0] = angleNormals[1];
			angleNormals[angleNormals.Count - 1] = angleNormals[angleNormals.Count - 2];
		}
		float totalDistance = 0f;
		pointDistances.Add(totalDistance);
		// Distance from the first point, scaled by vScale.
		for (int index = 1; index < pointV.Count; index++)
		{
			totalDistance += Vector2.Distance(pointV[index], pointV[index - 1]) * vScale;
			pointDistances.Add(totalDistance);
		}
		// Distances are rescaled so the total length is a whole number of UV repeats. For example,
		// a total of 3.4 is scaled by 3/3.4, so the texture tiles seamlessly. A total below 1
		// is stretched to one whole repeat. A total of 0 divides 1 by 0 and every distance is NaN.
		float distanceScale = (float)Mathf.Max(1, Mathf.FloorToInt(totalDistance)) / totalDistance;
		for (int l = 0; l < pointDistances.Count; l++)
		{
			pointDistances[l] *= distanceScale;
		}
		for (int m = 0; m < pointV.Count; m++)
		{
			pointOrientations.Add(GetOrientation(pointV, m));
		}
		for (int pointIndex = 0; pointIndex < pointV.Count; pointIndex++)
		{
			Vector2 normOffset = new Vector2((0f - angleNormals[pointIndex].x) * normalShift, (0f - angleNormals[pointIndex].y) * normalShift) + angleNormals[pointIndex] * param.size.x;
			pointV[pointIndex] += normOffset;
		}
		Vector2 otherEnd = Vector2.zero;
		Vector2 normalEnd = Vector2.zero;
		Vector2 intersection = Vector2.zero;
		// Each point casts a ray of length size.x along its normal. Where the ray crosses another
		// point's ray or a curve edge, its start moves to the crossing and the depth becomes the
		// remaining distance to the ray end.
		for (int current = 0; current < pointV.Count; current++)
		{
			float depth = param.size.x;
			normalEnd = angleNormals[current] * param.size.x + pointV[current];
			for (int other = 1; other < pointV.Count; other++)
			{
				if (current == other)
				{
					continue;
				}
				// normalEnd was computed before any move, so every test measures against the
				// original ray end.
				otherEnd = angleNormals[other] * param.size.x + pointV[other];
				if (MagicGeometry.IsSegmentIntersect(pointV[current], normalEnd, pointV[other], otherEnd, ref intersection))
				{
					float intersectionDistance = Vector2.Distance(normalEnd, intersection);
					if (depth > intersectionDistance)
					{
						depth = intersectionDistance;
						pointV[current] = intersection;
					}
				}
			}
			for (int edgeEnd = 1; edgeEnd < pointV.Count; edgeEnd++)
			{
				if (current == edgeEnd || current == edgeEnd - 1)
				{
					continue;
				}
				if (MagicGeometry.IsSegmentIntersect(pointV[current], normalEnd, pointV[edgeEnd], pointV[edgeEnd - 1], ref intersection))
				{
					float edgeIntersectionDistance = Vector2.Distance(normalEnd, intersection);
					if (depth > edgeIntersectionDistance)
					{
						depth = edgeIntersectionDistance;
						pointV[current] = intersection;
					}
				}
			}
			// Turns the depth into the spacing between rows. A depth of 4 with 5 steps gives 0.8.
			depth *= 1f / (float)param.profileStep;
			sizeAdjustements.Add(depth);
		}
		float profileStepRatio = 1f / (float)param.profileStep;
		List<Vector2> innerPoints = new List<Vector2>();
		List<float> innerSizes = new List<float>();
		// First-row points. Duplicates are skipped, which shortens the fill edges when points
		// coincide.
		for (int n = 0; n < pointV.Count; n++)
		{
			float innerOffset = 1f * sizeAdjustements[n];
			Vector3 innerPoint = new Vector3(angleNormals[n].x * innerOffset + pointV[n].x, angleNormals[n].y * innerOffset + pointV[n].y, Mathf.Clamp(param.profile.Evaluate(profileStepRatio), -1f, 1f) * param.size.y - param.ajustZ);
			if (!innerPoints.Contains(innerPoint))
			{
				innerPoints.Add(innerPoint);
				innerSizes.Add(sizeAdjustements[n]);
			}
		}
		// Edge 0 sits 0.0001 along the normal from edge 1 at the same z. Edge 2 follows the first
		// row.
		for (int n2 = 0; n2 < innerPoints.Count; n2++)
		{
			pointToFill[0].Add(new Vector3(pointV[n2].x + angleNormals[n2].x * 0.0001f, pointV[n2].y + angleNormals[n2].y * 0.0001f, Mathf.Clamp(param.profile.Evaluate(0f), -1f, 1f) * param.size.y - param.ajustZ));
		}
		for (int n3 = 0; n3 < innerPoints.Count; n3++)
		{
			pointToFill[1].Add(new Vector3(pointV[n3].x, pointV[n3].y, Mathf.Clamp(param.profile.Evaluate(0f), -1f, 1f) * param.size.y - param.ajustZ));
		}
		for (int n4 = 0; n4 < innerPoints.Count; n4++)
		{
			pointToFill[2].Add(new Vector3(innerPoints[n4].x, innerPoints[n4].y, Mathf.Clamp(param.profile.Evaluate(profileStepRatio), -1f, 1f) * param.size.y - param.ajustZ));
		}
		List<Vector2> newPoints = new List<Vector2>();
		List<Vector2> newNormals = new List<Vector2>();
		List<float> newSizes = new List<float>();
		List<float> newDistances = new List<float>();
		List<eFriezeOrientation> newOrientations = new List<eFriezeOrientation>();
		// At an orientation change, the strip in the old orientation runs on to a hidden copy of
		// the next point, and a transparent copy of this point starts the new strip. Both quads
		// span the same segment and fade across it.
		for (int p = 0; p < pointV.Count; p++)
		{
			newPoints.Add(pointV[p]);
			isBroken.Add(item: false);
			pointColors.Add(param.vertexColor);
			newNormals.Add(angleNormals[p]);
			newDistances.Add(pointDistances[p]);
			newSizes.Add(sizeAdjustements[p]);
			int previous = ((p == 0) ? (pointV.Count - 1) : (p - 1));
			int next = ((p == pointV.Count - 1) ? 0 : (p + 1));
			// Uses the original orientations, so the inserted copies do not affect later
			// comparisons.
			if (pointOrientations[p] != pointOrientations[previous])
			{
				if (!param.isClosed && p == pointV.Count - 1)
				{
					newOrientations.Add(pointOrientations[p - 1]);
					break;
				}
				newOrientations.Add(pointOrientations[previous]);
				newPoints.Add(pointV[next]);
				isBroken.Add(item: true);
				pointColors.Add(transparentColor);
				newOrientations.Add(pointOrientations[previous]);
				newNormals.Add(angleNormals[next]);
				newSizes.Add(sizeAdjustements[next]);
				newDistances.Add((p == pointV.Count - 1) ? (totalDistance + Vector2.Distance(pointV[0], pointV[pointV.Count - 1]) * vScale) : pointDistances[next]);
				newPoints.Add(pointV[p]);
				isBroken.Add(item: false);
				pointColors.Add(transparentColor);
				newOrientations.Add(pointOrientations[p]);
				newNormals.Add(angleNormals[p]);
				newSizes.Add(sizeAdjustements[p]);
				newDistances.Add(pointDistances[p]);
			}
			else
			{
				newOrientations.Add(pointOrientations[p]);
			}
		}
		// The split lists replace the local lists and those held by cd, so cd matches isBroken
		// and pointColors. CreatePopulateObjects reads cd.
		pointV = newPoints;
		angleNormals = newNormals;
		sizeAdjustements = newSizes;
		pointDistances = newDistances;
		pointOrientations = newOrientations;
		cd.pointV2 = pointV;
		cd.angleNormals = angleNormals;
		cd.sizeAdjustements = sizeAdjustements;
		cd.pointDistances = pointDistances;
		cd.pointOrientations = pointOrientations;
		// Closed curves repeat the first point, so the last quad joins back to the start. That
		// copy is broken, so no quad leaves it.
		if (param.isClosed)
		{
			totalDistance += Vector2.Distance(pointV[pointV.Count - 1], pointV[0]) * vScale;
			pointDistances.Add(totalDistance);
			pointV.Add(pointV[0]);
			angleNormals.Add(angleNormals[0]);
			sizeAdjustements.Add(sizeAdjustements[0]);
			pointOrientations.Add(pointOrientations[0]);
			pointColors.Add(pointColors[0]);
			isBroken.Add(item: true);
		}
		else
		{
			// Open curves repeat the last point as a broken terminator, so every list keeps a next
			// element.
			pointDistances.Add(totalDistance);
			pointV.Add(pointV[pointV.Count - 1]);
			angleNormals.Add(angleNormals[angleNormals.Count - 1]);
			sizeAdjustements.Add(sizeAdjustements[sizeAdjustements.Count - 1]);
			pointOrientations.Add(pointOrientations[pointOrientations.Count - 1]);
			pointColors.Add(pointColors[pointColors.Count - 1]);
			isBroken.Add(item: true);
		}
		// Vertices are stored in rows of pointV.Count. For 10 points and 5 steps this is 60
		// vertices, and each unbroken column links two neighbouring rows with two triangles.
		List<int> triangles = new List<int>();
		float uvStep = 1f / Mathf.Max(1f, param.profileStep);
		for (int q = 0; q < pointV.Count; q++)
		{
			vertices.Add(new Vector3(pointV[q].x, pointV[q].y, Mathf.Clamp(param.profile.Evaluate(0f), -1f, 1f) * param.size.y - param.ajustZ));
			// U is the texture distance, negated on verticalLeft spans to mirror them. V starts at
			// the bottom of the orientation's band.
			switch (pointOrientations[q])
			{
			case eFriezeOrientation.horizontal:
				uvs.Add(new Vector2(pointDistances[q], 0.66666f));
				break;
			case eFriezeOrientation.verticalLeft:
				uvs.Add(new Vector2(0f - pointDistances[q], 0.33333f));
				break;
			case eFriezeOrientation.verticalRight:
				uvs.Add(new Vector2(pointDistances[q], 0.33333f));
				break;
			case eFriezeOrientation.roof:
				uvs.Add(new Vector2(pointDistances[q], 0f));
				break;
			}
			colors.Add(pointColors[q]);
		}
		// Each row is offset from the base row along the normal by its row number times the
		// spacing, and z follows the profile at that row's fraction.
		for (int step = 0; step < param.profileStep; step++)
		{
			int stepIndex = step + 1;
			int rowStart = pointV.Count * step;
			for (int r = 0; r < angleNormals.Count; r++)
			{
				// Only the outermost row uses backFriezeStrech.
				float offset = (float)stepIndex * sizeAdjustements[r] * ((param.profileStep - 1 == step) ? param.backFriezeStrech : 1f);
				Vector3 vertex = new Vector3(angleNormals[r].x * offset + vertices[r].x, angleNormals[r].y * offset + vertices[r].y, Mathf.Clamp(param.profile.Evaluate(profileStepRatio * (float)stepIndex), -1f, 1f) * param.size.y - param.ajustZ);
				vertices.Add(vertex);
				colors.Add(pointColors[r]);
				switch (pointOrientations[r])
				{
				case eFriezeOrientation.horizontal:
					uvs.Add(new Vector2(pointDistances[r], Mathf.Lerp(0.6666f, 1f, uvStep * (float)stepIndex)));
					break;
				case eFriezeOrientation.verticalLeft:
					uvs.Add(new Vector2(0f - pointDistances[r], Mathf.Lerp(0.3333f, 0.6666f, uvStep * (float)stepIndex)));
					break;
				case eFriezeOrientation.verticalRight:
					uvs.Add(new Vector2(pointDistances[r], Mathf.Lerp(0.3333f, 0.6666f, uvStep * (float)stepIndex)));
					break;
				case eFriezeOrientation.roof:
					uvs.Add(new Vector2(pointDistances[r], Mathf.Lerp(0f, 0.3333f, uvStep * (float)stepIndex)));
					break;
				}
			}
			// A broken point stops its column from connecting to the next point, which leaves a
			// gap in this row pair.
			int rowEnd = rowStart + pointV.Count;
			for (int v = rowStart; v < rowEnd; v++)
			{
				if (!isBroken[v - rowStart])
				{
					triangles.Add(v);
					triangles.Add(v + pointV.Count);
					triangles.Add(v + 1);
					triangles.Add(v + 1);
					triangles.Add(v + pointV.Count);
					triangles.Add(v + pointV.Count + 1);
				}
			}
		}
		// Reversing the list flips the triangle winding.
		triangles.Reverse();
		Mesh mesh = new Mesh
		{
			vertices = vertices.ToArray(),
			triangles = triangles.ToArray(),
			colors = colors.ToArray(),
			uv = uvs.ToArray()
		};
		mesh.RecalculateBounds();
		return mesh;
	}

	/// <summary>
	/// Classifies the direction between two points after pushing both along their normals by
	/// normOffset. A |y| below 0.75 counts as horizontal when x is positive and as roof otherwise.
	/// Steeper directions are verticalLeft going up and verticalRight going down.
	/// </summary>
	private static eFriezeOrientation GetOrientation(List<Vector2> pointV2, List<Vector2> normals, int id, float normOffset)
	{
		int next = ((id == pointV2.Count - 1) ? 0 : (id + 1));
		Vector2 direction = (new Vector2(pointV2[next].x + normals[next].x * normOffset, pointV2[next].y + normals[next].y * normOffset) - new Vector2(pointV2[id].x + normals[id].x * normOffset, pointV2[id].y + normals[id].y * normOffset)).normalized;
		// Normalized y of 0.75 is a slope of about 48.6 degrees. For example, (0.6,0.8) is
		// verticalLeft.
		if (direction.y > -0.75f && direction.y < 0.75f)
		{
			if (direction.x > 0f)
			{
				return eFriezeOrientation.horizontal;
			}
			return eFriezeOrientation.roof;
		}
		if (direction.y > 0f)
		{
			return eFriezeOrientation.verticalLeft;
		}
		return eFriezeOrientation.verticalRight;
	}

	/// <summary>
	/// Same classification as above, using the raw direction to the next point, which wraps to
	/// point 0 after the last.
	/// </summary>
	private static eFriezeOrientation GetOrientation(List<Vector2> pointV2, int id)
	{
		Vector2 direction = (pointV2[(id == pointV2.Count - 1) ? 0 : (id + 1)] - pointV2[id]).normalized;
		if (direction.y > -0.75f && direction.y < 0.75f)
		{
			if (direction.x > 0f)
			{
				return eFriezeOrientation.horizontal;
			}
			return eFriezeOrientation.roof;
		}
		if (direction.y > 0f)
		{
			return eFriezeOrientation.verticalLeft;
		}
		return eFriezeOrientation.verticalRight;
	}
}
