/*
 * Generates level-art geometry from the closed outline of a sibling PolyLine2D. The output is a
 * continuous textured band along the edge, an optional triangulated fill, scattered sub-prefabs
 * and per-orientation snake strips, plus an optional polygon collider, one-way effector and corner
 * or cliff triggers. BuildMeshes drives everything: it runs on Start and on the polyline's
 * HugeChange event, copies shared settings, gives each control point FriezePointData, destroys
 * earlier output, then lets BuildContinousMesh fill a ContinousFriezeData record that the populate
 * and snake steps read. Per-point data survives serialization through savePointData, and every
 * random draw comes from a System.Random reseeded with globalSeed on each build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;
using Random = System.Random;  

namespace Magic.Visual
{
	/// <summary>
	/// ExecuteInEditMode lets OnEnable, Start and OnDisable run in the editor, so the generated
	/// children are rebuilt while an outline is being edited; RequireComponent keeps the PolyLine2D
	/// that OnEnable fetches on the same GameObject.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(PolyLine2D))]
	public class Frieze : MonoBehaviour, ISerializationCallbackReceiver
	{
		/// <summary>
		/// A HideFlags value of 0 is HideFlags.None, so every generated child, trigger and added
		/// component stays visible in the hierarchy and is saved with the scene like an ordinary
		/// object.
		/// </summary>
		private const HideFlags SubObjFlags = 0;

		#region public vars
		    /// <summary>
		    /// Read at the end of BuildMeshes: a PolygonCollider2D, the corner and cliff triggers
		    /// and a GroundFXInfo are set up only when enableCollider is on, and enableOneWay
		    /// switches it on by itself.
		    /// </summary>
		    public bool enableCollider;
            public bool enableCornerTrigger;
            public bool enableCliffTrigger = true;
            public bool enableOneWay;

            // frieze Material
            public bool enableFrieze;
            /// <summary>
            /// Base tint of the band: BuildContinousMesh multiplies it by HDR and by each point's
            /// opaque color for the edge ring, and blends the outer rings from it toward the point
            /// color.
            /// </summary>
            public Color friezeColor = new Color(0.5f, 0.5f, 0.5f, 1);
            public float HDR = 1;
            public Material friezeMaterial;

            // basis Frieze Param
            public float pointColorOffset = 0.0f;
            public float pointColorMul = 1;
            /// <summary>
            /// profile, profileStep, groundCenter, offsetFromCenterFrieze, centerPositionFrieze and
            /// backFriezeStrech are overwritten from FriezeSettingGet.FriezeSettingParam at the
            /// start of every build, so values typed here do not last; groundWidth is kept and
            /// copied into groundSize.x.
            /// </summary>
            public AnimationCurve profile;
            public int profileStep;
            public float groundCenter = 0.5f;
            public float groundWidth = 8;
            /// <summary>
            /// x is the band width before each point's color alpha scales it; y scales the profile
            /// curve's output, clamped to [−1, 1], into vertex z.
            /// </summary>
            public Vector2 groundSize = new Vector2(4,4);
            public float backFriezeStrech = 1;
            public float offsetFromCenterFrieze = 0;
            /// <summary>
            /// Becomes vRatio: U along the outline is distance × strechFrieze × 0.001, so at 15 one
            /// U unit, which is also one populate cell, spans about 66.7 local units.
            /// </summary>
            public float strechFrieze = 15;
            public float centerPositionFrieze = 0.0f;
            private PolygonCollider2D pCollider2D;
            
            // population object
            public bool enableSubPrefabs;
            /// <summary>
            /// Sub-prefab sets chosen by segment orientation in CreatePopulateObjects:
            /// horizontalPopulate for horizontal, verticalPopulate for both vertical kinds,
            /// roofPopulate for roof; a null set leaves those segments empty.
            /// </summary>
            public FriezeSubPrefab horizontalPopulate;
            public FriezeSubPrefab verticalPopulate;
            public FriezeSubPrefab roofPopulate;
            /// <summary>
            /// Fully transparent black means no override: BuildMeshes then uses friezeColor as
            /// _populateColor, and any other value is used with its alpha forced to 1.
            /// </summary>
            public Color populateColor = new Color(0,0,0,0);
            private Color _populateColor;

            // Frieze SnakeFrieze
            public bool enableSnakeFriezes;
            /// <summary>
            /// The populated root gets a CombineMeshBuilder only when BuildMeshes receives isBuild
            /// true; the Start and HugeChange rebuilds pass false.
            /// </summary>
            public bool isDrawCallKiller = true;
            /// <summary>
            /// Templates whose settings CreateSnakeFrieze copies into each generated strip;
            /// verticalSnakeFrieze serves both vertical orientations, and a null template skips the
            /// strips of that orientation.
            /// </summary>
            public MeshCreator_SnakeFreize horizontalSnakeFrieze;
            /// <summary>
            /// The Z fields become a strip's local z, and the NormalOffset fields shift it
            /// sideways: horizontal by +offset in y, roof by −offset in y, verticalLeft by −offset
            /// in x and verticalRight by +offset in x.
            /// </summary>
            public float horizontalZ = 0;
            public float horizontalNormalOffset;
            /// <summary>
            /// Per-slot probability is clamp01(probability × globalSubPrefabProbabilityMul), so a
            /// multiplier of 2 turns 0.3 into 0.6 and anything reaching 1 always spawns; the scale
            /// multiplier is applied to every axis of each spawned object's scale.
            /// </summary>
            public float globalSubPrefabProbabilityMul = 1;
            public float globalSubPrefabScaleyMul = 1;
            /// <summary>
            /// A run of equal orientation gets a strip only if its summed segment length is
            /// strictly greater than this value.
            /// </summary>
            public float minSizeSnakeFrieze = 2;
            public MeshCreator_SnakeFreize verticalSnakeFrieze;
            public float verticalZ = -1;
            public float verticalNormalOffset = -1;
            public MeshCreator_SnakeFreize roofSnakeFrieze;
            public float roofZ = -0.5f;
            public float roofNormalOffset = -0.5f;
            /// <summary>
            /// Lerp factor used where a strip end meets certain corners: 0 keeps the corner point,
            /// and 0.5 moves it halfway toward the point extrapolated one segment beyond, so the
            /// strip reaches past the corner.
            /// </summary>
            public float horizontalExtension = 0.5f;

            // Fill
            public bool enableFill;
            /// <summary>
            /// centerFill and offsetFromCenterFill are also overwritten from the shared settings on
            /// each build; centerFill becomes the fill object's local z, and offsetFromCenterFill
            /// is added to each fill vertex's z.
            /// </summary>
            public float centerFill;
            public float offsetFromCenterFill = -10;
            /// <summary>
            /// Multiplied by 0.001 inside GetFill before the planar mapping, so the default 0.005
            /// gives u = x × 0.000005.
            /// </summary>
            public float uvScale = 0.005f;
            public Color fillColor = new Color(0.5f,0.5f,0.5f,1);
            public Material fillMaterial;

            /// <summary>
            /// Root of the last set of spawned sub-prefabs; CleanUp destroys it with the other
            /// children on the next build.
            /// </summary>
            public GameObject populateGo;
            /// <summary>
            /// Trigger roots made by UpdateTrigger and switched by ColliderIs; as a private field
            /// without SerializeField it is not saved, so after a reload it stays empty until the
            /// next build with the collider enabled.
            /// </summary>
            private List<GameObject> triggerGoRoots = new List<GameObject>();
            /// <summary>
            /// Not serialized, so OnEnable fetches it again; while it is null, BuildMeshes and both
            /// serialization hooks do nothing.
            /// </summary>
            [NonSerialized] public PolyLine2D polyline2D;
            
            /// <summary>
            /// Replaced by a new list on every build and filled with the ground and fill renderers;
            /// GetMeshRenders hands out this list.
            /// </summary>
            [SerializeField] private List<MeshRenderer> meshrenderers;
			/// <summary>
			/// Serialized copy of the FriezePointData attached to the polyline points, kept in
			/// point order so that AfterDeserialize can reattach entry i to point i.
			/// </summary>
			[SerializeField, HideInInspector] private List<FriezePointData> savePointData;

            /// <summary>
            /// Seed for currentRandom, which BuildMeshes recreates each time; because the draws
            /// happen in a fixed order, the same seed, outline and settings repeat the same
            /// sub-prefab placement, scale, flips and colors.
            /// </summary>
            public int globalSeed;
            private Random currentRandom;
            /// <summary>
            /// Receives a copy of the frieze data at the start of CreateSnakeFriezes; the struct
            /// holds lists, so the copy shares those lists.
            /// </summary>
            public ContinousFriezeData debugData;

            /// <summary>
            /// Unity serialization callbacks; they can arrive while polyline2D is still unset, and
            /// in that case both worker methods return at once.
            /// </summary>
            public void OnBeforeSerialize () {
                BeforeSerialize();
            }

            public void OnAfterDeserialize () {
                AfterDeserialize();
            }

            public void BeforeSerialize()
            {
                if(polyline2D == null)
                    return;

                // Captures data only when MagicGameObject.IsPrefab returns false and the object is
                // active; otherwise savePointData keeps whatever it held before.
                if(MagicGameObject.IsPrefab(gameObject) == false && gameObject.activeSelf)
                {	
                    // Rebuilt from scratch in point order; a point whose data is null or not a
                    // FriezePointData adds nothing, so the list has one entry per point only when
                    // every point carries FriezePointData.
                    savePointData = new List<FriezePointData>();
                    foreach (var pointData in polyline2D.points.Select(linePoint => linePoint.data))
                    {
                        if(pointData!= null && pointData is FriezePointData)
                        {
                            savePointData.Add((FriezePointData)pointData);
                        }
                    }
                }
            }

            public void AfterDeserialize()
            {
                // Does nothing when nothing was saved, so the existing point data stays in place;
                // a saved list with zero entries counts as nothing.
                if(polyline2D == null || polyline2D.points == null || savePointData == null || savePointData.Count <= 0)
                    return;
            
                // All point data is cleared first, so points past the end of savePointData end up
                // with null data, which the next BuildMeshes fills in from their neighbours.
                foreach (var p in polyline2D.points)
                {
                    if(p != null)
                    {
                        p.data = null;
                    }
                }
                for (int i = 0; i < savePointData.Count; i++)
                {
                    // Saved entries beyond the current point count are dropped, and a null point
                    // slot is replaced by a new Polyline2DPoint so that its entry has somewhere to
                    // go.
                    if(i < polyline2D.points.Count && i < savePointData.Count)
                    {
                        if(polyline2D.points[i] == null)
                            polyline2D.points[i] = new Polyline2DPoint();

                        polyline2D.points[i].data = savePointData[i];
                    }
                }
            }
            
            /// <summary>
            /// id indexes control points, not smoothed ones; the point must already carry
            /// FriezePointData, which BuildMeshes attaches to every point that has no data.
            /// </summary>
            public void SetColor (int id,Color color)
            {
                (polyline2D.points[id].data as FriezePointData).color = color;	
            }

            /// <summary>
            /// Maps an index in the smoothed outline back to control points. With smoothingLevel s
            /// &gt; 1, id / s gives the control index, and its fraction blends that point's color
            /// toward the next point's, the last point wrapping to 0. With s = 4, id 6 gives 1.5,
            /// so the result lies halfway between points 1 and 2; with s ≤ 1 the index is used as a
            /// control index. The alpha of the result sets the local band width in
            /// BuildContinousMesh.
            /// </summary>
            public Color GetColor(int interpolatedID)
            {
                if (polyline2D.smoothingLevel > 1)
                {
                    float level = interpolatedID / (float)polyline2D.smoothingLevel;
                    int lvlInt = (int)level;
                    level -= lvlInt;
                    return Color.Lerp((polyline2D.points[lvlInt].data as FriezePointData).color, (polyline2D.points[(lvlInt == polyline2D.points.Count - 1) ? 0 : lvlInt + 1].data as FriezePointData).color ,level);
                }
                else
                {
                    return (polyline2D.points[interpolatedID].data as FriezePointData).color;
                }
            }

            /// <summary>
            /// Same split as GetColor but returns only the fraction: with s = 4, id 6 gives 0.5 and
            /// id 8 gives 0; without smoothing it returns 1.
            /// </summary>
            public float GetInterpolationLevel(int interpolatedID)
            {
                if (polyline2D.smoothingLevel > 1)
                {
                    float level = interpolatedID / (float)polyline2D.smoothingLevel;
                    int lvlInt = (int)level;
                    level -= lvlInt;
                    return level;
                }
                else
                {
                    return 1;
                }
            }


            /// <summary>
            /// Applies SetColor to every control point, so each point must already carry
            /// FriezePointData.
            /// </summary>
            public void SetColorAll(Color color)
            {
                for (int i = 0; i < polyline2D.points.Count ; i++)
                {
                    SetColor(i,color);
                }
            }
		#endregion
	

		#region private vars
			/// <summary>
			/// Parent of the snake strips, created by the first CreateSnakeFrieze call that finds
			/// it null and reused by the later calls.
			/// </summary>
			private Transform snakeRoot;
			/// <summary>
			/// distanceSegments[i] is the length of the segment ending at point i; entry 0 holds
			/// the closing segment from the last point back to the first.
			/// </summary>
			private float[] distanceSegments;
            #endregion
		
		#region Enable
			/// <summary>
			/// Fetches the polyline, subscribes the rebuild, then reattaches the saved point data,
			/// which a deserialization callback may have skipped while polyline2D was still null.
			/// </summary>
			private void OnEnable()
			{
				//No reference to the polyline2
				if (polyline2D == null)
				{
					polyline2D = GetComponent<PolyLine2D>();
				}

                if (polyline2D != null)
                {
                    // Every HugeChange raised by the polyline triggers a full rebuild of all
                    // generated output.
                    polyline2D.HugeChange += BuildMeshes;
                }

                AfterDeserialize();
			}

			private void Start ()
			{	
				// First build on start, in the editor as well; it passes isBuild false, so no
				// CombineMeshBuilder is added.
				BuildMeshes(false);
			}

            /// <summary>
            /// Removes the handler added in OnEnable, so enable and disable cycles never stack
            /// subscriptions and a disabled frieze stops rebuilding.
            /// </summary>
            private void OnDisable()
            {
                if (polyline2D)
                {
                    polyline2D.HugeChange -= BuildMeshes;
                }            
            }
		#endregion

        public void BuildMeshes()
        {
            BuildMeshes(false);
        }
        
        /// <summary>
        /// Full rebuild in a fixed order: shared settings, point data, CleanUp, continuous ground
        /// with its data record, then fill, sub-prefabs, snake strips, and last the effector,
        /// collider and triggers. The later steps read the record filled by the ground step, so
        /// that step must come first. isBuild only decides whether the sub-prefab root gets a
        /// CombineMeshBuilder.
        /// </summary>
        public void BuildMeshes(bool isBuild)
        {
            if (polyline2D == null)
            {
                return;
            }
            
            // Shared settings replace these fields on every build, and groundSize becomes
            // (groundWidth, groundHeight from the settings).
            profile = FriezeSettingGet.FriezeSettingParam.profile;
            groundCenter = FriezeSettingGet.FriezeSettingParam.groundCenter;
            groundSize.x = groundWidth;
            groundSize.y = FriezeSettingGet.FriezeSettingParam.groundHeight;
            profileStep = FriezeSettingGet.FriezeSettingParam.profileStep;
            offsetFromCenterFrieze = FriezeSettingGet.FriezeSettingParam.offsetFromCenterFrieze;
            centerPositionFrieze = FriezeSettingGet.FriezeSettingParam.centerPositionFrieze;
            centerFill = FriezeSettingGet.FriezeSettingParam.centerFill;
            offsetFromCenterFill = FriezeSettingGet.FriezeSettingParam.offsetFromCenterFill;
            backFriezeStrech = FriezeSettingGet.FriezeSettingParam.backFriezeStrech;

            // A new list on each build, so renderers destroyed by CleanUp are not kept.
            meshrenderers = new List<MeshRenderer>();
            // The outline is always treated as a loop, and every neighbour lookup below wraps from
            // the last point to the first.
            polyline2D.closed = true;

            // initialize all data in points
            for (int i = 0; i < polyline2D.points.Count; i++)
            {
                var p = polyline2D.points[i];
                // A point without data gets FriezePointData built from its neighbours; if the next
                // point has no data either, the new data starts white with both flags off.
                if (p.data == null)
                {
                    FriezePointData pData = new FriezePointData();
                    if (polyline2D.points[i == polyline2D.points.Count - 1 ? 0 : i + 1].data == null)
                    {
                        pData.color = Color.white;
                        pData.noCorner = false;
                        pData.noSubPrefabs = false;
                    }
                    else
                    {
                        int id0 = i == polyline2D.points.Count - 1 ? 0 : i + 1;
                        int id2 = i == 0 ? polyline2D.points.Count - 1 : i - 1;

                        float distance0 = Vector2.Distance(polyline2D.points[i].localPosition,
                            polyline2D.points[id0].localPosition);
                        float distance2 = Vector2.Distance(polyline2D.points[i].localPosition,
                            polyline2D.points[id2].localPosition);

                        // Otherwise the color is the previous point's blended toward the next
                        // one's by t = distance2 / (distance0 + distance2), the share taken by the
                        // distance to the previous point; 1 unit to the previous point and 3 to
                        // the next give t = 0.25, staying close to the previous color.
                        pData.color = Color.Lerp((polyline2D.points[id2].data as FriezePointData).color,
                            (polyline2D.points[id0].data as FriezePointData).color, 1 / ((distance0 + distance2) / distance2));
                        // A flag is set only when both neighbours set it, so a point inserted
                        // between a corner-free point and a normal one keeps its corner and its
                        // sub-prefabs.
                        pData.noCorner = (polyline2D.points[id2].data as FriezePointData).noCorner &&
                                         (polyline2D.points[id0].data as FriezePointData).noCorner;
                        pData.noSubPrefabs = (polyline2D.points[id2].data as FriezePointData).noSubPrefabs &&
                                             (polyline2D.points[id0].data as FriezePointData).noSubPrefabs;
                    }

                    polyline2D.points[i].data = pData;
                }
            }

            // Earlier generated children and mesh components are destroyed before anything new is
            // made, so repeated builds do not stack output.
            CleanUp();
            
            // Fresh lists on every build; BuildContinousMesh appends to them, so reusing old lists
            // would mix two outlines.
            ContinousFriezeData friezeData = new ContinousFriezeData()
            {
                pointDistances = new List<float>(),
                pointOrientations = new List<eFriezeOrientation>(),
                pointV2 = new List<Vector2>(),
                pointColors = new List<Color>(),
                sizeAdjustements = new List<float>(),
                angleNormals = new List<Vector2>(),
                isBroken = new List<bool>()
            };

            _populateColor = populateColor == new Color(0, 0, 0, 0)
                ? friezeColor
                : new Color(populateColor.r, populateColor.g, populateColor.b, 1);
            // Reseeding here makes each build start the same random sequence; the populate step is
            // the only one that draws from it.
            currentRandom = new Random(globalSeed);

            // The ground step always runs because it fills friezeData for the populate and snake
            // steps; its three edge rings matter only when they are handed to CreateFill.
            if(enableFill)
            {
                CreateFill(CreateContinuousGround(ref friezeData));
            }
            else
            {
               CreateContinuousGround(ref friezeData);
            }

            if (enableSubPrefabs)
            {
                CreatePopulateObjects(ref friezeData,isBuild);
            }

            if (enableSnakeFriezes)
            {
                CreateSnakeFriezes(ref friezeData);
            }

            if (enableOneWay)
            {
                // One-way mode adds a PlatformEffector2D and forces enableCollider on; the
                // collider below is then marked usedByEffector so the effector acts on it.
                platformEffector2D = gameObject.GetAddComponent<PlatformEffector2D>();
                platformEffector2D.hideFlags = SubObjFlags;
                platformEffector2D.useColliderMask = false;
                platformEffector2D.useOneWay = true;
                enableCollider = true;
            }

            if (enableCollider)
            {
                // The collider follows the outline at half the render smoothing, the triggers are
                // rebuilt under a new root list, and GroundFXInfo is added only together with a
                // collider.
                pCollider2D = gameObject.GetAddComponent<PolygonCollider2D>();
                pCollider2D.hideFlags = SubObjFlags;
                UpdateCollider();
                if (enableOneWay)
                {
                    pCollider2D.usedByEffector = true;
                }
                
                // Replaced before new roots are made; the old roots were children and CleanUp has
                // already passed them to MagicGameObject.Destroy.
                triggerGoRoots = new List<GameObject>();
                if (enableCornerTrigger)
                {
					// Corner and cliff triggers use the same corner rule in UpdateTrigger and
					// differ only in the prefab taken from the shared settings.
					UpdateTrigger(FriezeSettingGet.FriezeSettingParam.cornerTriggerPrefab);
                }

                if (enableCliffTrigger)
                {
					UpdateTrigger(FriezeSettingGet.FriezeSettingParam.cliffTriggerPrefab);
                }

                // Add additional scripts
                gameObject.GetOrAddComponent<GroundFXInfo>();
            }
        }

        #region base funct
            /// <summary>
            /// Runs CleanUp unless skipClean is true.
            /// </summary>
            private void GenerationInitialisation(bool skipClean)
            {
                if(!skipClean)
                    CleanUp();
            }

            /// <summary>
            /// Maps change in [0, 1] onto a coordinate: above 0.5 it adds (change − 0.5) × 2, so
            /// 0.75 adds 0.5; at or below 0.5 it multiplies by change × 2, so 0.25 halves the value
            /// and 0.5 leaves it as it is.
            /// </summary>
            private void ChangeColorCoordinate(ref float coordToChange, float change)
            {
                if (change > 0.5f)
                {
                    coordToChange += (change-0.5f) * 2;
                }
                else
                {
                    coordToChange *= (change * 2);
                }
            }

            /// <summary>
            /// Removes generated output: IMeshModifer and MeshBuilder components first, then every
            /// child GameObject. GetComponentsInChildren also returns components on this
            /// GameObject, so such components on the frieze itself are removed too.
            /// </summary>
            public void CleanUp()
            {
                var meshModifers = transform.GetComponentsInChildren<IMeshModifer>();
                for (var i = 0; i < meshModifers.Length; i++)
                {
                    MagicGameObject.Destroy(meshModifers[i] as MonoBehaviour);
                }

                var meshbuilders = transform.GetComponentsInChildren<MeshBuilder>();
                for (var i = 0; i < meshbuilders.Length; i++)
                {
                    MagicGameObject.Destroy(meshbuilders[i]);
                }

                // Counting down keeps the remaining child indices valid if a child leaves the
                // hierarchy at once.
                for (var i = transform.childCount - 1; i >= 0; i--)
                {
                    MagicGameObject.Destroy(transform.GetChild(i).gameObject, false);
                }
            }

            /// <summary>
            /// collider Updater
            /// </summary>
            private void UpdateCollider()
            {
                // Collider detail is half the render smoothing by integer division and at least 1:
                // smoothing 5 gives 2, and smoothing 3 gives 1.
                int smoothLevel = (polyline2D.smoothingLevel > 1) ? polyline2D.smoothingLevel / 2 : 1;
                
                if (pCollider2D)
                {
                    pCollider2D.points = polyline2D.GetPointsLocalSpace2D(smoothLevel);
                }
            }
            
            /// <summary>
            /// Places one prefab instance at each corner of the unsmoothed outline where an upward
            /// segment (verticalLeft) is followed by a rightward one (horizontal), and a copy
            /// mirrored by x scale −1 where a rightward segment is followed by a downward one
            /// (verticalRight). All instances go under one root named after the prefab.
            /// </summary>
            private void UpdateTrigger(GameObject prefab)
            {
                GameObject thisGo= new GameObject
                {
                    name = prefab.name,
                    hideFlags = SubObjFlags,
                };
                
                Transform thisTr = thisGo.transform;
                
                List<Vector2> pointV2 = new List<Vector2>(polyline2D.GetPointsLocalSpace2D(1));
                // Orientation of the closing segment, so the first vertex is judged against the
                // segment arriving at it.
                eFriezeOrientation lastOri = GetOrientation(pointV2, pointV2.Count - 1);
            
                for (int i = 0; i < pointV2.Count ; i++)
                {
                    bool hasCorner;
                
                    // Without smoothing, the vertex's own noCorner flag decides; with smoothing,
                    // the next control point's flag is read, wrapping at the end.
                    if(polyline2D.smoothingLevel == 1)
                    {
                        hasCorner = !(polyline2D.points[i].data as FriezePointData).noCorner;
                    }
                    else
                    {
                        hasCorner = !(polyline2D.points[i == pointV2.Count - 1 ? 0 : i + 1].data as FriezePointData).noCorner;
                    }
                    
                    eFriezeOrientation ori = GetOrientation(pointV2,i);
                    
                    if (hasCorner)
                    {
                        //corner up left
                        if (ori == eFriezeOrientation.horizontal && lastOri == eFriezeOrientation.verticalLeft)
                        {   
                            // Instantiate takes a world position, but SetParent with
                            // worldPositionStays false keeps those values as the local position,
                            // so the outline's local coordinates are reproduced under the root,
                            // which is parented the same way afterwards.
                            GameObject trigger = (GameObject)Instantiate(prefab, new Vector3(pointV2[i].x,pointV2[i].y), 
                                Quaternion.identity);
                            
                            trigger.transform.SetParent(thisTr, false);
                            trigger.hideFlags = SubObjFlags;
                        }
                        else if (lastOri == eFriezeOrientation.horizontal && ori == eFriezeOrientation.verticalRight)
                        {   
                            GameObject trigger = (GameObject)Instantiate(prefab, new Vector3(pointV2[i].x,pointV2[i].y),
                                Quaternion.identity);
                            trigger.transform.localScale = new Vector3(-1,1,1);
                            trigger.transform.SetParent(thisTr, false);
                            trigger.hideFlags = SubObjFlags;
                        }
                    }
                    
                    lastOri = ori;
                }
            
                thisTr.SetParent(transform, false);
                triggerGoRoots.Add(thisGo);
            }
            #endregion

        #region MeshBuilderFriezeData

            /// <summary>
            /// Per-outline-point record filled by BuildContinousMesh and read by
            /// CreatePopulateObjects and CreateSnakeFriezes. pointV2 holds the inset positions
            /// after intersection clamping, pointDistances the unscaled cumulative U,
            /// pointOrientations the raw segment orientations, sizeAdjustements one ring step,
            /// angleNormals the unit corner normals and isBroken the orientation-change flags, each
            /// with one entry per point. pointColors also receives the extra vertices added at
            /// orientation changes and the closing vertex.
            /// </summary>
            public struct ContinousFriezeData
            {
                /// <summary>
                /// Set to the band's GameObject only when enableFrieze is on; otherwise it stays
                /// null.
                /// </summary>
                public GameObject groundGo;
                public List<Vector2> pointV2;
                public List<float> pointDistances;
                public List<eFriezeOrientation> pointOrientations;
                public List<Color> pointColors;
                public List<float> sizeAdjustements;
                public List<Vector2> angleNormals;
                public List<bool> isBroken;
            }

            /// <summary>
            /// Passed by value, so the clamps BuildContinousMesh applies to profileStep, size.x and
            /// backFriezeStrech stay inside that call. vRatio scales U, ajustZ is subtracted from
            /// every vertex z, and isClosed false copies the end normals from their neighbours.
            /// </summary>
            public struct ContinousMesh_Param
            {
                public Vector2 size;
                public AnimationCurve profile;
                public int profileStep;
                public float groundCenter;
                public float backFriezeStrech;
                public float vRatio;
                public float ajustZ;
                public bool isClosed;
            }
        #endregion

        #region functMeshframe
            #region ground
        /// <summary>
        /// Wraps BuildContinousMesh, which always fills cd and the three fill rings; only when
        /// enableFrieze is on does it also get a mesh, placed on a new continuousGround child with
        /// friezeMaterial.
        /// </summary>
        private List<Vector3>[] CreateContinuousGround(ref ContinousFriezeData cd)
        {
            ContinousMesh_Param param = new ContinousMesh_Param
            {
                size = groundSize,
                vRatio = strechFrieze,
                profile = profile,
                profileStep = profileStep,
                groundCenter = groundCenter,
                backFriezeStrech = backFriezeStrech,
                ajustZ = offsetFromCenterFrieze,
                isClosed = true
            };

            // Index 0 is the band's starting edge nudged along the normals and used for
            // triangulation, 1 is that edge itself, and 2 is the first profile ring, which GetFill
            // makes transparent.
            List<Vector3>[] pointFill = new List<Vector3>[3]
            {
                new List<Vector3>(),
                new List<Vector3>(),
				new List<Vector3>()		
            };

            Mesh continousMesh = BuildContinousMesh(polyline2D.GetPointsLocalSpace2D(), param, ref pointFill,ref cd,enableFrieze);
            if (enableFrieze)
            {
                GameObject continuousGround = new GameObject {
                    name = "continuousGround",
                    layer = gameObject.layer,
                    hideFlags = SubObjFlags
                };

                continuousGround.transform.SetParent(transform, false);
                cd.groundGo = continuousGround;

                // Shifts each vertex's z by −centerPositionFrieze, so z 0.2 with
                // centerPositionFrieze 0.5 becomes −0.3; Mesh.vertices returns a copy, so the
                // edited array must be assigned back.
                Vector3[] newVertexArray = new Vector3[continousMesh.vertices.Length];
                for (int i = 0; i < newVertexArray.Length; i++)
                {
                    newVertexArray[i] = new Vector3(continousMesh.vertices[i].x, continousMesh.vertices[i].y, continousMesh.vertices[i].z - centerPositionFrieze);
                }

                Vector2[] newUV = continousMesh.uv;
                int[] newTriangles = continousMesh.triangles;
                Color[] newColors = continousMesh.colors;

                continousMesh.vertices = newVertexArray;
                continousMesh.uv = newUV;
                continousMesh.triangles = newTriangles;
                continousMesh.colors = newColors;
                
                MeshRenderer meshRenderer = continuousGround.AddComponent<MeshRenderer>();
                meshrenderers.Add(meshRenderer);
                MeshFilter meshFilter = continuousGround.AddComponent<MeshFilter>();
                meshRenderer.material = friezeMaterial;
                meshFilter.sharedMesh = continousMesh;
            }
           
            return pointFill;
        }
        #endregion
            #region collider
                private PlatformEffector2D platformEffector2D;
            #endregion
            #region populate

                /// <summary>
                /// Scatters sub-prefab instances along the outline segments. Each segment is cut
                /// into unit cells of cumulative U distance, and every populated object in the set
                /// for the segment's orientation may spawn once per cell, plus spread copies, at
                /// its position.x within the cell, with position.y choosing the depth across the
                /// band. Random draws decide probability, copy count, spread noise, angle, scale,
                /// flips and colors. Instances are parented under a populatedObjects root shifted
                /// to z offsetFromCenterFrieze.
                /// </summary>
                private void CreatePopulateObjects(ref ContinousFriezeData frieze, bool isBuild)
                {
                    populateGo = new GameObject
                    {
                        name = "populatedObjects",
                        hideFlags = SubObjFlags
                    };
                    
	                int _layerGomponent = gameObject.layer;
	                populateGo.layer = _layerGomponent;
                    
                    Transform populateTr = populateGo.transform;

                    float po;
                    float poLerp;
                    float porange2;
                    PopulatedObject po_obj;
                    Vector2 spreadV2;
                    Vector2 pos;
                    int spreadCount;
                    GameObject newObj;
                    Transform newObjTr;

                    // position.y is a fraction of the band depth: the normal offset is sizeAdjust
                    // × groundSize.x × position.y × gAdjust, where groundSize.x cancels and leaves
                    // sizeAdjust × max(3, profileStep), the clamped band width. With width 8,
                    // position.y 0.5 lands 4 units from the band's starting edge.
                    float gAdjust = (1f / groundSize.x) * Mathf.Max(3, profileStep);
                    
                    FriezeSubPrefab subPrefabStruct = horizontalPopulate;
                    
                    bool forceFlipX = false;
                    bool forceFlipY = false;
                    float rotate = 0;

                    // Segments run from pointV2[i − 1] to pointV2[i]; the pair formed by the last
                    // and first points is not among them.
                    for (int i = 1; i < frieze.pointV2.Count; i++)
                    {
                        // A segment is skipped when it or a nearby point was marked broken, or
                        // when its source point sets noSubPrefabs.
                        if(frieze.isBroken[i-1] || (i == 1 ? frieze.isBroken[frieze.isBroken.Count-1] : frieze.isBroken[i-2]) || 
                            (i == frieze.isBroken.Count-1 ? frieze.isBroken[0] : frieze.isBroken[i+1]) || 
                            (polyline2D.points[i /polyline2D.smoothingLevel].data as FriezePointData).noSubPrefabs)
                            continue;
                        
                        // porange2 is the inverse of the segment's U length, and spreadCount
                        // counts the unit cells the segment touches: from U 2.3 to 4.1 it is 5 − 2
                        // = 3 cells (2, 3 and 4).
                        porange2 = 1 / (frieze.pointDistances[i] - frieze.pointDistances[i - 1]);
                        spreadCount = Mathf.CeilToInt(frieze.pointDistances[i]) -
                                      Mathf.FloorToInt(frieze.pointDistances[i - 1]);

                        // Orientation picks the set and a base rotation: 0 for horizontal, 90 for
                        // verticalLeft, −90 for verticalRight and −180 for roof. Both vertical
                        // kinds swap the spread box's x and y, and verticalLeft also mirrors in x.
                        switch (frieze.pointOrientations[i])
                        {
                            case eFriezeOrientation.horizontal:
                            default:
                                subPrefabStruct = horizontalPopulate;
                                forceFlipX = forceFlipY = false;
                                rotate = 0;
                                break;
                            case eFriezeOrientation.verticalLeft:
                                forceFlipX = forceFlipY = true;
                                subPrefabStruct = verticalPopulate;
                                rotate = 90;
                                break;
                            case eFriezeOrientation.verticalRight:
                                subPrefabStruct = verticalPopulate;
                                forceFlipX = false;
                                forceFlipY = true;
                                rotate = -90;
                                break;
                            case eFriezeOrientation.roof:
                                subPrefabStruct = roofPopulate;
                                forceFlipX = false;
                                forceFlipY = false;
                                rotate = -180;
                                break;
                        }

                        if (subPrefabStruct == null)
                            continue;
                        for (int j = 0;
                            j < subPrefabStruct.populatedObjects.Length;
                            j++) //loop Type of object per type
                        {
                            po_obj = subPrefabStruct.populatedObjects[j];

                            for (int z = 0; z < spreadCount; z++)
                            {
                                // po is the fractional U at the segment start, 0.3 in the example
                                // above.
                                po = frieze.pointDistances[i - 1] % 1;
                                
                                if(po_obj == null)
                                    continue;
                                
                                // The probability draw comes before the position checks, so a slot
                                // rejected later has still used a draw; at exactly 1 no draw is
                                // taken.
                                float localProb = Mathf.Clamp01(po_obj.probability * globalSubPrefabProbabilityMul);
                                
                                if(localProb != 1 && localProb <= (float)currentRandom.NextDouble())
                                    continue;

                                // Only the first and last cells are trimmed to the part that lies
                                // inside the segment. In the 2.3 to 4.1 example with position.x
                                // 0.5, cell 2 passes (0.5 > 0.3), cell 3 passes, and cell 4 fails
                                // (0.5 ≥ 0.1), giving U 2.5 and 3.5.
                                if (po_obj.position.x <= (z == 0 ? frieze.pointDistances[i - 1] % 1 : 0))
                                    continue;
                                
                                if (po_obj.position.x >= (z == spreadCount -1 ? frieze.pointDistances[i] % 1 : 1))
                                    continue;

                                // The cast applies to rangeStart alone, so copies are drawn only
                                // when rangeStart is at least 2: from 2 to 4 with a draw of 0.3
                                // the lerp gives 2.6 and ceil gives 3, while rangeStart 1.9 gives
                                // one copy and takes no draw.
                                int spread = (int) po_obj.spreadDensity.rangeStart > 1 ? Mathf.CeilToInt(
                                    Mathf.Lerp(po_obj.spreadDensity.rangeStart, po_obj.spreadDensity.rangeEnd,
                                        (float) currentRandom.NextDouble())) : 1;

                                for (int s = 0; s < spread; s++)
                                {
                                    // All copies of a slot share this segment fraction; in the
                                    // example, cell 2 gives (0.5 − 0.3 + 0) / 1.8 ≈ 0.111.
                                    // Position, normal and width are interpolated with it, except
                                    // that straight uses the segment's end normal.
                                    poLerp = (po_obj.position.x - po + z) * porange2;

                                    pos = Vector2.LerpUnclamped(frieze.pointV2[i - 1], frieze.pointV2[i], poLerp);
                                    var normal = po_obj.straight ? frieze.angleNormals[i] : Vector2.Lerp(frieze.angleNormals[i - 1], frieze.angleNormals[i],poLerp);
                                    
                                    float sizeAdjust = Mathf.Lerp(frieze.sizeAdjustements[i - 1],
                                        frieze.sizeAdjustements[i], poLerp);
                                    float angle =  MagicGeometry.AngleFromVector2(normal) - 90;
                                    Vector3 spreadBonus = Vector3.zero;
                                    
                                    // A non-zero spreadBox adds noise: the x and y draws span −0.5
                                    // to 0.5 and are scaled by twice the box, with its x and y
                                    // swapped on vertical segments, then rotated by the object
                                    // angle and subtracted from the position; three draws are
                                    // taken whenever the box is non-zero.
                                    if (po_obj.spreadBox.x != 0 || po_obj.spreadBox.y != 0 || po_obj.spreadBox.z != 0)
                                    {
                                        Vector3 noisePos =  new Vector3((float) currentRandom.NextDouble()-0.5f,(float) currentRandom.NextDouble()-0.5f,(float) currentRandom.NextDouble());

                                        spreadBonus =  new Vector3(noisePos.x * ((forceFlipY) ? po_obj.spreadBox.y * 2 : po_obj.spreadBox.x * 2),
                                            noisePos.y * ((forceFlipY) ? po_obj.spreadBox.x * 2 : po_obj.spreadBox.y*2),
                                            noisePos.z* po_obj.spreadBox.z * 2);
                                        pos -= MagicGeometry.Rotate((Vector2)spreadBonus, angle);
                                    }
                                    
                                    // Moves along the interpolated normal by position.y of the
                                    // band width, as worked out at gAdjust.
                                    spreadV2 = new Vector2(
                                        pos.x + (normal.x * sizeAdjust * groundSize.x * po_obj.position.y * gAdjust),
                                        pos.y + (normal.y * sizeAdjust * groundSize.x * po_obj.position.y * gAdjust));

                                    // A positive position.z is used as a fixed depth plus
                                    // centerPositionFrieze; otherwise z follows the band's profile
                                    // at that depth, so position.z 0, a profile value of 0.4,
                                    // groundSize.y 4 and offsetFromCenterFrieze 1 give 0.6, before
                                    // the root's own z shift.
                                    Vector3 spreadV3 = new Vector3(spreadV2.x, spreadV2.y,
                                        po_obj.position.z > 0 ? po_obj.position.z + centerPositionFrieze : 
                                            po_obj.position.z + Mathf.Clamp(profile.Evaluate(po_obj.position.y), -1, 1) * groundSize.y - offsetFromCenterFrieze);

                                    // blendFriezeOrientation 0 keeps the fixed orientation
                                    // rotation plus localAngleZ, 1 follows the normal's angle plus
                                    // localAngleZ, and values outside 0 to 1 extrapolate; mirrored
                                    // (verticalLeft) segments negate localAngleZ.
                                    float localAngle = forceFlipX
                                        ? Mathf.LerpUnclamped(-po_obj.localAngleZ + rotate, angle - po_obj.localAngleZ,
                                            po_obj.blendFriezeOrientation)
                                        : Mathf.LerpUnclamped(po_obj.localAngleZ + rotate, angle + po_obj.localAngleZ,
                                            po_obj.blendFriezeOrientation);
                                    
                                    // An angleRandomizer of r adds a uniform draw in [−r, r]; at 0
                                    // no draw is taken.
                                    if (po_obj.angleRandomizer != 0)
                                    {
                                        localAngle += Mathf.Lerp(-po_obj.angleRandomizer, po_obj.angleRandomizer,
                                            (float) currentRandom.NextDouble());
                                    }

                                    Quaternion eulerTemp = Quaternion.Euler(0,0,localAngle);

                                    // The later SetParent with worldPositionStays false turns this
                                    // position and rotation into local values under the populated
                                    // root.
                                    newObj = Instantiate(po_obj.gameObject, spreadV3, eulerTemp);
                                    newObj.layer = _layerGomponent;
                                    newObj.hideFlags = SubObjFlags;
                                    
                                    PopulatedObject newObjComp = newObj.GetComponent<PopulatedObject>();
                                    newObjTr = newObj.GetComponent<Transform>();
                                    
                                    // The scale draw is taken for every copy whether or not it is
                                    // used, so changing the range does not shift later draws;
                                    // randomFlipX replaces the orientation's mirror with a coin
                                    // flip that takes another draw.
                                    float randScale = Mathf.Lerp(po_obj.scaleRandomizer.rangeStart,
                                        po_obj.scaleRandomizer.rangeEnd, (float) currentRandom.NextDouble());

                                    bool flipX = forceFlipX;
                                    if (po_obj.randomFlipX)
                                    {
                                        flipX = (float) currentRandom.NextDouble() > 0.5f;
                                    }
                                    
                                    // With rangeEnd 0 the prefab scale is used without
                                    // randomizing; a negative x scale does the mirroring.
                                    if (po_obj.scaleRandomizer.rangeEnd == 0)
                                    {
                                        newObjTr.localScale = flipX
                                            ? new Vector3(-po_obj.scale.x*globalSubPrefabScaleyMul, po_obj.scale.y*globalSubPrefabScaleyMul, po_obj.scale.z*globalSubPrefabScaleyMul)
                                            : po_obj.scale*globalSubPrefabScaleyMul;
                                    }
                                    else
                                    {
                                        newObjTr.localScale = flipX
                                            ? new Vector3(-po_obj.scale.x * randScale*globalSubPrefabScaleyMul, po_obj.scale.y * randScale*globalSubPrefabScaleyMul, po_obj.scale.z * randScale*globalSubPrefabScaleyMul)
                                            : po_obj.scale * randScale * globalSubPrefabScaleyMul;
                                    }

                                    // Mesh builder colors are tinted by _populateColor and by
                                    // Color.LerpUnclamped(friezeColor, GetColor(i), position.y),
                                    // so objects deeper in the band pick up more of the point
                                    // color; with enableColor they also take a colorRandom sample,
                                    // one draw per builder, and the control point's own color.
                                    // CompleteBuildMesh(false) is called after the color is set.
                                    var meshbuilders = newObjComp.meshbuilders;
                                    foreach (var newObjCompMeshbuilder in meshbuilders)
                                    {
                                        if (po_obj.enableColor)
                                        {
                                            newObjCompMeshbuilder.myColor =
                                                po_obj.colorRandom.Evaluate((float) currentRandom.NextDouble()) *
                                                _populateColor * (polyline2D.points[i/polyline2D.smoothingLevel].data as FriezePointData).color * Color.LerpUnclamped(friezeColor,GetColor(i),po_obj.position.y);
                                        }
                                        else
                                        {
                                            newObjCompMeshbuilder.myColor = _populateColor * newObjCompMeshbuilder.myColor * Color.LerpUnclamped(friezeColor,GetColor(i),po_obj.position.y);
                                        }
                                        
                                        newObjCompMeshbuilder.CompleteBuildMesh(false);
                                    }

                                    // Sprite renderers get only the populate tint, plus one
                                    // colorRandom sample per renderer when enableColor is set;
                                    // they take no point color.
                                    var spriteRenderer = newObjComp.spriteRenderers;
                                    foreach (var objSpriteRenderer in spriteRenderer)
                                    {
                                        if (po_obj.enableColor)
                                        {
                                            objSpriteRenderer.color =
                                                po_obj.colorRandom.Evaluate((float) currentRandom.NextDouble()) *
                                                _populateColor;
                                        }
                                        else
                                        {
                                            objSpriteRenderer.color =
                                                _populateColor * objSpriteRenderer.color;
                                        }
                                    }

                                    newObjTr.SetParent(populateTr, false);
                                    // The PopulatedObject component is removed once its builders
                                    // and sprites are set up, so the spawned copies do not carry
                                    // it.
                                    MagicGameObject.Destroy(
                                        newObj.GetComponent<PopulatedObject>()); //remove po component after init
                                }
                            }
                        }
                    }

                    populateTr.SetParent(transform, false);
                    // The whole populated set sits at z offsetFromCenterFrieze, added on top of
                    // each object's own z.
                    populateTr.localPosition = new Vector3(0, 0, offsetFromCenterFrieze);

                    // Combining is limited to build passes, and edit-time rebuilds leave the
                    // instances separate.
                    if (isBuild && isDrawCallKiller)
                    {
                        populateTr.gameObject.AddComponent<CombineMeshBuilder>();
                    }

                }
            #endregion
        #endregion

        #region functMeshFrieze
            #region SnakeFriezes
                /// <summary>
                /// Splits the closed outline into runs of equal orientation and hands each run that
                /// is long enough to CreateSnakeFrieze. The points at the end of the list that
                /// share point 0's orientation are joined to the first run, so a run crossing the
                /// wrap is built once; workingLoop marks where that wrapped tail begins, and the
                /// middle runs are scanned up to it.
                /// </summary>
                private void CreateSnakeFriezes(ref ContinousFriezeData friezeData)
                {
                    debugData = friezeData;
                    eFriezeOrientation temporaryOrientation;
                    eFriezeOrientation lastTemporaryOrientation;
                    float distanceAccu = 0;
                    Vector2[] polylinePoints = polyline2D.GetPointsLocalSpace2D();
                    distanceSegments = new float[polylinePoints.Length];

                    distanceSegments[0] = Vector2.Distance(polylinePoints[0], polylinePoints[polylinePoints.Length - 1]);

                    for (int i = 1; i < distanceSegments.Length; i++)
                    {
                        distanceSegments[i] = Vector2.Distance(polylinePoints[i - 1], polylinePoints[i]);
                    }

                    lastTemporaryOrientation = friezeData.pointOrientations[0];
                    int workingLoop = polylinePoints.Length;
                    // Walks back from the last point while orientations match point 0's, adding
                    // those segment lengths to the first run: with 10 points where 8 and 9 match
                    // and 7 differs, workingLoop ends at 8.
                    for (int i = polylinePoints.Length - 1; i > 0; i--)
                    {
                        temporaryOrientation = friezeData.pointOrientations[i];
                        if (lastTemporaryOrientation != temporaryOrientation)
                        {
                            break;
                        }
                        else
                        {
                            distanceAccu += distanceSegments[i];
                            workingLoop--;
                        }
                    }

                    int startId = 0;
                    lastTemporaryOrientation = friezeData.pointOrientations[0];
                    // Walks forward from 1 to the first point whose orientation differs; that
                    // point becomes startId, the end of the first run and the start of the next.
                    for (int i = 1; i < distanceSegments.Length; i++)
                    {
                        temporaryOrientation = friezeData.pointOrientations[i];
                        distanceAccu += distanceSegments[i];
                        startId++;
                        if (lastTemporaryOrientation != temporaryOrientation)
                        {
                            break;
                        }
                    }

                    // The first run goes from workingLoop through the wrap to startId: with
                    // workingLoop 8 and startId 3 it covers points 8, 9, 0, 1, 2 and 3.
                    if (distanceAccu > minSizeSnakeFrieze)
                    {
                        CreateSnakeFrieze(friezeData,polylinePoints, lastTemporaryOrientation, workingLoop, startId);
                    }

                    int lastStartId = startId;
                    distanceAccu = 0;
                    lastTemporaryOrientation = friezeData.pointOrientations[startId];
                    // Each orientation change closes the run begun at lastStartId, ending it at
                    // the changing point i, which also starts the next run; shorter runs are
                    // dropped, but the scan goes on.
                    for (int i = startId; i < workingLoop; i++)
                    {
                        temporaryOrientation = friezeData.pointOrientations[i];
                        distanceAccu += distanceSegments[i];
                        if (lastTemporaryOrientation != temporaryOrientation)
                        {
                            if (distanceAccu > minSizeSnakeFrieze)
                            {
                                CreateSnakeFrieze(friezeData,polylinePoints, lastTemporaryOrientation, lastStartId, i);
                            }

                            lastStartId = i;
                            lastTemporaryOrientation = temporaryOrientation;
                            distanceAccu = 0;
                        }
                    }

                    // The last middle run ends at workingLoop, or at 0 when no tail was joined;
                    // the closing segment's length is added before its size test.
                    distanceAccu += distanceSegments[0];
                    if (distanceAccu > minSizeSnakeFrieze)
                    {
                        CreateSnakeFrieze(friezeData,polylinePoints, lastTemporaryOrientation, lastStartId,
                            (workingLoop == polylinePoints.Length) ? 0 : workingLoop);
                    }
                }

                /// <summary>
                /// Builds one strip: a new snakeF child under SnakeFriezes with a MeshBuilderV3 and
                /// a PolyLine2D holding the run's points plus one extrapolated point at each end.
                /// The template's MeshCreator_SnakeFreize settings, color, material and smoothing
                /// are then copied onto it, and its mesh is built.
                /// </summary>
                void CreateSnakeFrieze(ContinousFriezeData frieze,Vector2[] polylinePoints, eFriezeOrientation orientation, int startId, int endId)
                {
                    MeshCreator_SnakeFreize friezeParam = GetSnakeFriezeFromOrientation(orientation);

                    if (friezeParam == null)
                        return;

                    // The first call passes workingLoop, which equals the point count when no tail
                    // was joined; that value wraps to point 0.
                    if (startId == polylinePoints.Length)
                        startId = 0;

                    if (snakeRoot == null)
                    {
                        GameObject friezeRoot = new GameObject
                        {
                            name = "SnakeFriezes",
                            hideFlags = SubObjFlags
                        };
                        
                        friezeRoot.layer = gameObject.layer;
                        
                        friezeRoot.transform.SetParent(transform, false);
                        snakeRoot = friezeRoot.transform;
                    }

                    GameObject newGo = new GameObject("snakeF", new Type[1] {typeof(MeshBuilderV3)})
                    {
	                    layer = gameObject.layer,
                        hideFlags = SubObjFlags
                    };
                    
                    Transform newGoTr = newGo.transform;
                    newGoTr.SetParent(snakeRoot, false);

                    // With the default verticalNormalOffset of −1, a verticalLeft strip moves 1
                    // unit in +x and a verticalRight strip moves 1 unit in −x.
                    float frontZ = horizontalZ;
                    Vector2 normalOffset = new Vector2(0, horizontalNormalOffset);
                    
                    switch (orientation)
                    {
                        case eFriezeOrientation.verticalLeft:
                            frontZ = verticalZ;
                            normalOffset = new Vector2(-verticalNormalOffset, 0);
                            break;
                        case eFriezeOrientation.verticalRight:
                            frontZ = verticalZ;
                            normalOffset = new Vector2(verticalNormalOffset, 0);
                            break;
                        case eFriezeOrientation.roof:
                            frontZ = roofZ;
                            normalOffset = new Vector2(0, -roofNormalOffset);
                            break;
                    }
                    
                    newGoTr.localPosition = new Vector3(normalOffset.x,normalOffset.y, frontZ);
                    
                    var newLine2D = newGo.AddComponent<PolyLine2D>();
                    Vector2[] polylineData = null;
    
                    // Counts the outline points from startId to endId inclusive, walking forward
                    // with wrap: with 10 points, 8 to 1 gives 8, 9, 0 and 1, so 4.
                    int finalCount = 1;
                    int currentIdx = startId;
                    while (currentIdx != endId)
                    {
                        finalCount++;
                        currentIdx++;
                        if (currentIdx == polylinePoints.Length)
                        {
                            currentIdx = 0;
                        }
                    }
    
                    // Room for the run plus an extrapolated point at each end; a two-point run
                    // gets one more slot for an inserted midpoint, and extandedLength shifts the
                    // end slots by that one.
                    polylineData = new Vector2[(finalCount == 2) ? finalCount + 3 : finalCount + 2];
                    
                    int extandedLength = (finalCount == 2) ? 1 : 0;

                    // The start point mirrored through the next one, that is, extended one segment
                    // backwards: start (0,0) and next (2,0) give (−2,0).
                    polylineData[0] = polylinePoints[startId] - (polylinePoints[(startId == polylinePoints.Length-1) ? 0 : startId + 1] - polylinePoints[startId]);
                    // At a corner where a horizontal run follows a verticalRight one, a roof run
                    // follows a verticalLeft one, or a verticalLeft run follows a horizontal one,
                    // the first real point is pulled toward the extrapolated one by
                    // horizontalExtension; with 0.5 in the example it sits at (−1,0).
                    if ((orientation == eFriezeOrientation.horizontal &&
                         frieze.pointOrientations[(startId == 0 ? frieze.pointOrientations.Count - 1 : startId - 1)] ==
                         eFriezeOrientation.verticalRight ||
                         orientation == eFriezeOrientation.roof &&
                         frieze.pointOrientations[(startId == 0 ? frieze.pointOrientations.Count - 1 : startId - 1)] ==
                         eFriezeOrientation.verticalLeft ||
                         orientation == eFriezeOrientation.verticalLeft &&
                         frieze.pointOrientations[
                             (startId == 0 ? frieze.pointOrientations.Count - 1 : startId - 1)] ==
                         eFriezeOrientation.horizontal))
                    {
                        polylineData[1] = Vector2.Lerp(polylinePoints[startId], polylineData[0], horizontalExtension);
                    }
                    else
                    {
                        polylineData[1] = polylinePoints[startId];
                    }
    
                    // The end gets the mirror image: the end point is extended one segment
                    // forward, and at the matching corners (horizontal into verticalLeft, roof
                    // into verticalRight, verticalRight into horizontal) the last real point is
                    // pulled toward it in the same way.
                    polylineData[finalCount + extandedLength + 1] = polylinePoints[endId] - (polylinePoints[(endId == 0 ? polylinePoints.Length-1  : endId - 1)] - polylinePoints[endId]);
                    if ((orientation == eFriezeOrientation.horizontal &&
                         frieze.pointOrientations[endId] == eFriezeOrientation.verticalLeft ||
                         orientation == eFriezeOrientation.roof &&
                         frieze.pointOrientations[endId] == eFriezeOrientation.verticalRight ||
                         orientation == eFriezeOrientation.verticalRight &&
                         frieze.pointOrientations[endId] == eFriezeOrientation.horizontal))
                    {
                        polylineData[finalCount + extandedLength] =
                            Vector2.Lerp(polylinePoints[endId], polylineData[finalCount + extandedLength + 1], horizontalExtension);
                    }
                    else
                    {
                        polylineData[finalCount + extandedLength] = polylinePoints[endId];
                    }
                    
                    // A two-point run gets its midpoint inserted so the strip has three real
                    // points; longer runs copy the points between start and end, wrapping once
                    // past the end of the array.
                    if (finalCount == 2)
                    {
                        polylineData[2] = Vector2.Lerp(polylinePoints[startId], polylinePoints[endId], 0.5f);
                    }
                    else
                    {
                        for (int i = 2; i < finalCount; i++)
                        {
                            int currentID = startId + i - 1;
                            polylineData[i] = polylinePoints[((currentID >= polylinePoints.Length)
                                ? currentID - polylinePoints.Length
                                : currentID)];
                        }
                    }
                    
                    // The points are given as local-space values, and the child's localPosition
                    // supplies the normal offset and the depth.
                    newLine2D.SetPointsLocalSpace2D(polylineData);
    
                    MeshBuilderV3 nMeshB = newGo.GetComponent<MeshBuilderV3>();
                    MeshCreator_SnakeFreize mcLine = newGo.AddComponent<MeshCreator_SnakeFreize>();
                    mcLine.endingMode = friezeParam.endingMode;
                    mcLine.width = friezeParam.width;
                    mcLine.subdivision = friezeParam.subdivision;
                    mcLine.enableProfil = friezeParam.enableProfil;
                    mcLine.profil = friezeParam.profil;
                    mcLine.enableAlpha = friezeParam.enableAlpha;
                    mcLine.alpha = friezeParam.alpha;
                    mcLine.uvScale = friezeParam.uvScale;
                    mcLine.lockUv = friezeParam.lockUv;
                    mcLine.invertV = friezeParam.invertV;
                    mcLine.uOffset = friezeParam.uOffset;
                    mcLine.colliderSize = friezeParam.colliderSize;
                    mcLine.cornerSetting = friezeParam.cornerSetting;
                    mcLine.enableOneWay = friezeParam.enableOneWay;
                    mcLine.cornerTriggerOffset = friezeParam.cornerTriggerOffset;
                    
                    
                    // The template needs MeshBuilderV3 and PolyLine2D on its own GameObject, since
                    // their color, material and smoothing level are read from there without
                    // checks.
                    MeshBuilderV3 sMeshB = friezeParam.GetComponent<MeshBuilderV3>();
                    PolyLine2D sLine = friezeParam.GetComponent<PolyLine2D>();

                    nMeshB.meshBuilderGenericParameters.color = sMeshB.meshBuilderGenericParameters.color;
                    nMeshB.meshBuilderGenericParameters.material = sMeshB.meshBuilderGenericParameters.material;
                    newLine2D.smoothingLevel = sLine.smoothingLevel;
                    nMeshB.currentMeshCreator = mcLine;
                    nMeshB.CompleteBuildMesh();
                }
            #endregion
            #region Fill
                /// <summary>
                /// Creates the groundMesh child at z centerFill from the edge rings;
                /// CreateContinuousGround always supplies three of them.
                /// </summary>
                private void CreateFill(List<Vector3>[] fillEdges)
                {
                    GameObject ground = null;
                    if (enableFill)
                    {
                        if (fillEdges.Length > 0)
                        {
                            ground = new GameObject
                            {
                                name = "groundMesh",
                                layer = gameObject.layer,
                                hideFlags = SubObjFlags
                            };
                            
                            ground.transform.SetParent(transform, false);
                            ground.transform.localPosition = new Vector3(0, 0, centerFill);
    
                            Mesh filler = GetFill(fillEdges, uvScale, 1, fillColor);
                            // offsetFromCenterFill is baked into every vertex z on top of the
                            // object's centerFill, so with 0.5 and −10 a vertex at z 0 ends at
                            // −9.5 relative to the frieze.
                            if (offsetFromCenterFill != 0)
                            {
                                Vector3[] newVertexArray = new Vector3[filler.vertices.Length];
                                for (int i = 0; i < newVertexArray.Length; i++)
                                {
                                    newVertexArray[i] = new Vector3(filler.vertices[i].x, filler.vertices[i].y,
                                        filler.vertices[i].z + offsetFromCenterFill);
                                }
    
                                Vector2[] newUV = filler.uv;
                                int[] newTriangles = filler.triangles;
                                Color[] newColors = filler.colors;
                                filler.vertices = newVertexArray;
                                filler.uv = newUV;
                                filler.triangles = newTriangles;
                                filler.colors = newColors;
                            }
    
                            MeshRenderer meshRenderer = ground.AddComponent<MeshRenderer>();
                            meshrenderers.Add(meshRenderer);
                            MeshFilter meshFilter = ground.AddComponent<MeshFilter>();
                            meshRenderer.material = fillMaterial;
                            meshFilter.sharedMesh = filler;
                        }
                    }
                }
    
                /// <summary>
                /// Builds the fill mesh from three rings: a cap triangulated from ring 0's x and y,
                /// whose indices are applied to ring 1's vertices in slots 0 to p − 1, and a strip
                /// from ring 1 to ring 2 in slots p to 2p − 1. Ring 2 uses the fill color at alpha
                /// 0, so the fill fades out toward the first profile ring. UVs are planar from x
                /// and y.
                /// </summary>
                public Mesh GetFill(List<Vector3>[] edges, float uvScale, float uvRatio,Color color)
                {
                    int p = edges[0].Count;
    
                    List<Vector3> newVertexList = new List<Vector3>(p);
                    List<Color> newColorList = new List<Color>(p);
                    uvScale *= 0.001f;
    
                    List<Vector2> v2List = new List<Vector2>();
                    for (int i = 0; i < edges[0].Count; i++)
                    {
                        // The Vector3 to Vector2 conversion drops z, so the triangulator sees only
                        // the outline's plan shape.
                        v2List.Add(edges[0][i]);
                    }
    
                    MagicTriangulator triangulator = new MagicTriangulator(v2List);
                    List<int> trisList = triangulator.Triangulate();
    
                    for (int i = 0; i < p; i++)
                    {
                        newVertexList.Add(edges[1][i]);
                        newColorList.Add(color);
                    }
                    Color colorEx = new Color(color.r,color.g,color.b,0);
    
                    for (int i = 0; i < p; i++)
                    {
                        newVertexList.Add(edges[2][i]);
                        newColorList.Add(colorEx);
                    }
                    
                    //outer edge
                    int start = 0;
                    int end = start + p;
                    int maxEnd = end - 1;
                    // Each pair of slots i and i + 1 becomes two triangles, (i, i+p, i+1) and
                    // (i+1, i+p, i+p+1); for the last i the pair wraps to slots 0 and p with the
                    // same winding, closing the loop.
                    for (int i = start; i < end; i++)
                    {
                        if (i < maxEnd)
                        {
                            trisList.Add(i);
                            trisList.Add(i + p);
                            trisList.Add(i + 1);
                            trisList.Add(i + 1);
                            trisList.Add(i + p);
                            trisList.Add(i + p + 1);
                        }
                        else
                        {
                            trisList.Add(i);
                            trisList.Add(i + p);
                            trisList.Add(start);
                            trisList.Add(end);
                            trisList.Add(start);
                            trisList.Add(p + i);
                        }
                    }
    
    
                    // With uvScale already reduced by 0.001, the default 0.005 maps x 1000 to u
                    // 0.005; uvRatio scales u only.
                    Vector2[] newUV = new Vector2[newVertexList.Count];
                    for (int i = 0; i < newUV.Length; i++)
                    {
                        newUV[i] = new Vector2(newVertexList[i].x * uvScale * uvRatio ,newVertexList[i].y * uvScale);
                    }
    
                    Mesh newMesh = new Mesh
                    {
                        vertices = newVertexList.ToArray(),
                        triangles = trisList.ToArray(),
                        colors = newColorList.ToArray(),
                        uv = newUV
                    };
                    newMesh.RecalculateBounds();
                    return newMesh;
                }
            #endregion
            #region ContinousSpine
                /// <summary>
                /// Build a ContinousMesh
                /// </summary>
                /// <param name="polylinePoints">polylinePoints to buil upon</param>
                public Mesh BuildContinousMesh(Vector2[] polylinePoints, ContinousMesh_Param param,
                    ref List<Vector3>[] pointToFill, ref ContinousFriezeData cd, bool isRealBuilding)
                {
                    //setting pointOrientations
                    List<float> lDistances = cd.pointDistances;
                    // These locals alias cd's lists, so appends and in-place edits below land in
                    // cd; later reassignments of the locals end that link, so cd keeps one entry
                    // per point while the mesh uses the expanded lists.
                    List<eFriezeOrientation> lOrientations = cd.pointOrientations;
                    List<Vector2> lv2 = cd.pointV2;
                    List<Color> lColor = cd.pointColors;
                    List<float> lSizes = cd.sizeAdjustements;
                    List<Vector2> lAngleNormals = cd.angleNormals;
                    // Mesh-only flags marking vertices whose quad to the next vertex is skipped;
                    // cd.isBroken is kept separately.
                    List<bool> isBroken = new List<bool>();

                    List<Vector3> lVertex = null;
                    List<Color> cVertex = null;
                    List<Vector2> lUV = null;
                    List<int> lTriangles = null;

                    // Without isRealBuilding no mesh lists exist and the method returns null, but
                    // cd and pointToFill are still filled.
                    if (isRealBuilding)
                    {
                        lVertex = new List<Vector3>();
                        cVertex = new List<Color>();
                        lUV = new List<Vector2>();
                        lTriangles = new List<int>();
                    }

                    // Enforces at least three profile rings and a non-negative width;
                    // backFriezeStrech is raised by 0.1 percent, so 1.5 becomes 1.5015.
                    param.profileStep = Mathf.Max(3, param.profileStep);
                    param.size.x = Mathf.Max(0,param.size.x);
                    float uvRatio = param.vRatio * 0.001f;
                    param.backFriezeStrech *= 1.001f;

                    lv2.AddRange(polylinePoints);

                    // Each normal points opposite the bisector of its corner: the previous-edge
                    // direction is rotated by half the angle to the next edge, taken as 360 −
                    // |angle| when the signed angle is negative, then negated and normalized. On a
                    // straight run the normal is perpendicular to the line.
                    for (int i = 0; i < lv2.Count; i++)
                    {
                        var vx00 = (lv2[i == 0 ? lv2.Count - 1 : i - 1] - lv2[i]);
                        var vx01 = lv2[i == lv2.Count - 1 ? 0 : i + 1] - lv2[i];
                        var signedAngle = MagicGeometry.SignedAngleBetween(vx00, vx01, Vector3.forward);
                        if (signedAngle < 0) // convex
                        {
                            signedAngle = 360 - Mathf.Abs(signedAngle);
                        }

                        signedAngle *= 0.5f;
                        var axeB = MagicGeometry.RotateWithQuat(vx00, signedAngle);
                        lAngleNormals.Add(-axeB.normalized);
                    }

                    // Applies only to open outlines, where the end points have a single neighbour;
                    // CreateContinuousGround always passes isClosed true.
                    if (param.isClosed == false)
                    {
                        lAngleNormals[0] = lAngleNormals[1];
                        lAngleNormals[lAngleNormals.Count - 1] = lAngleNormals[lAngleNormals.Count - 2];
                    }

                    // Cumulative U from point 0, scaled by uvRatio; previousLength stops at the
                    // last point, and the closing segment is added later.
                    float previousLength = 0;
                    
                    lDistances.Add(previousLength);
                    for (int i = 1; i < lv2.Count; i++)
                    {
                        previousLength += Vector2.Distance(lv2[i], lv2[i - 1]) * uvRatio;
                        lDistances.Add(previousLength);
                    }

                    // Orientations come from the raw outline, before the inset below moves the
                    // points.
                    for (int i = 0; i < lv2.Count; i++)
                    {
                        lOrientations.Add(GetOrientation(lv2, i));
                    }

                    // Moves each point back along its normal by width × groundCenter, where width
                    // is size.x times the point's color alpha; the band then reaches width along
                    // the normal. With width 8 and groundCenter 0.5 the point moves back 4, and
                    // the band spans 4 on each side of the outline; alpha 0 gives no width and no
                    // move.
                    for (int i = 0; i < lv2.Count; i++)
                    {
                        var tempSize = param.size.x * (GetColor(i).a);

                              var ga = tempSize * (param.groundCenter);
                              var gb = tempSize + ga;

                              var offset = new Vector2(-lAngleNormals[i].x * gb, -lAngleNormals[i].y * gb);
                              offset +=  lAngleNormals[i] * tempSize;

                              lv2[i] = lv2[i] + offset;
                    }

                    Vector2 intersectionPoint = Vector2.zero;
                    // normal intersection
                    {
                        Vector2 iv21;
                        Vector2 dummy = intersectionPoint;
                        float localSize;
                        float sizeStep = 1f / param.profileStep;
                        // Shortens each point's normal ray where it crosses another point's ray or
                        // an outline segment. The far end, dummy, stays fixed; on a hit closer to
                        // the far end than the current width, the start moves to the intersection
                        // and the width becomes its distance to the far end, so a hit 3 units from
                        // the far end of an 8-unit ray leaves width 3. lv2 is updated in place, so
                        // later points test against starts that have already moved.
                        for (int p = 0; p < lv2.Count; p++)
                        {
                            //current polyline point
                            iv21 = lv2[p];

                            float startSize = param.size.x * GetColor(p).a;
                            localSize = startSize;
                            dummy = lAngleNormals[p] * startSize + iv21;
                            for (int c = 1; c < lv2.Count; c++)
                            {
                                if (p == c)
                                    continue;

                                //next polyline point
                                var iv12 = lAngleNormals[c] * (param.size.x * GetColor(c).a) + lv2[c];
                                if (MagicGeometry.IsSegmentIntersect(lv2[p], dummy, lv2[c], iv12, ref intersectionPoint))
                                {
                                    float ef = Vector2.Distance(dummy, intersectionPoint);
                                    if (localSize > ef)
                                    {
                                        localSize = ef;
                                        lv2[p] = intersectionPoint;
                                    }
                                }
                            }

                            for (int c = 1; c < lv2.Count; c++)
                            {
                                // Segments that start or end at point p are not tested against its
                                // own ray.
                                if (p == c || p == c - 1)
                                    continue;

                                if (MagicGeometry.IsSegmentIntersect(lv2[p], dummy, lv2[c], lv2[c - 1], ref intersectionPoint))
                                {
                                    float ef = Vector2.Distance(dummy, intersectionPoint);
                                    if (localSize > ef)
                                    {
                                        localSize = ef;
                                        lv2[p] = intersectionPoint;
                                    }
                                }
                            }

                            // lSizes keeps one ring's step, width / profileStep, so 8 over 4 steps
                            // gives 2.
                            localSize *= sizeStep;
                            lSizes.Add(localSize);
                        }
                    }

                    float heightProfileIndex = 1 / (float) param.profileStep;

                    // Positions of the first profile ring, the start plus one step along the
                    // normal, with exact duplicates dropped; their count limits the three fill
                    // rings below.
                    List<Vector2> v2SingelFrame = new List<Vector2>();
                    List<float> fSingelFrame = new List<float>();

                    for (int i = 0; i < lv2.Count; i++)
                    {
                        var pz = lSizes[i] * 1;

                        var localV3 = new Vector3(
                            lAngleNormals[i].x * pz + lv2[i].x,
                            lAngleNormals[i].y * pz + lv2[i].y,
                            Mathf.Clamp(param.profile.Evaluate(heightProfileIndex), -1, 1) * param.size.y - 
                                param.ajustZ);
                        if (v2SingelFrame.Contains(localV3) == false)
                        {
                            v2SingelFrame.Add(localV3);
                            fSingelFrame.Add(lSizes[i]);
                        }
                    }

                    //series of 3 points
                    for (int i = 0; i < v2SingelFrame.Count; i++)
                    {
                        // Ring 0 for triangulation, nudged 0.0001 along the normal; its z, like
                        // ring 1's, is the profile at 0 clamped to [−1, 1], times size.y, minus
                        // ajustZ.
                        Vector3 v =  new Vector3(lv2[i].x + lAngleNormals[i].x * 0.0001f,
                                    lv2[i].y + lAngleNormals[i].y * 0.0001f,
                                Mathf.Clamp(param.profile.Evaluate(0), -1, 1) * param.size.y - param.ajustZ);
                        pointToFill[0].Add(v);
                    }
                    
                    for (int i = 0; i < v2SingelFrame.Count; i++)
                    {
                        Vector3 v =  new Vector3(lv2[i].x , lv2[i].y,
                                Mathf.Clamp(param.profile.Evaluate(0), -1, 1) * param.size.y - param.ajustZ);
                        pointToFill[1].Add(v);
                    }

                    for (int i = 0; i < v2SingelFrame.Count; i++)
                    {
                        // Ring 2 uses the de-duplicated first profile ring at the profile's height
                        // for 1 / profileStep.
                        Vector3 v =  new Vector3(v2SingelFrame[i].x , v2SingelFrame[i].y,
                                Mathf.Clamp(param.profile.Evaluate(heightProfileIndex), -1, 1) * param.size.y - param.ajustZ);
                        pointToFill[2].Add(v);
                    }

                    ////////////////////////////////////////////////////////////////////////////////////////
                    /////////////////////////////////// generate real
                    ////////////////////////////////////////////////////////////////////////////////////////
                    List<Vector2> nlv2 = new List<Vector2>();
                    List<Vector2> nlAngleNormals = new List<Vector2>();
                    List<float> nlSizes = new List<float>();
                    List<float> nlDistances = new List<float>();
                    List<eFriezeOrientation> nlOrientations = new List<eFriezeOrientation>();

                    // Builds the expanded mesh lists. Where a point's orientation differs from the
                    // previous point's, two extra entries follow it: the next point, flagged
                    // broken and still using the previous orientation, then the point again with
                    // its own orientation. The segment to the next point is thus drawn twice, once
                    // in the old UV band fading to alpha 0 and once in the new band fading in from
                    // alpha 0, a cross-fade over the first segment after the corner.
                    for (int i = 0; i < lv2.Count; i++)
                    {
                        nlv2.Add(lv2[i]);
                        isBroken.Add(false);
                        var cc  = GetColor(i);
                        // Vertex color is friezeColor × HDR times the point color made opaque; cc3
                        // is the same hue at alpha 0, multiplied by friezeColor.
                        var cc2 = new Color(cc.r,cc.g,cc.b,1);
                        var cc3 = new Color(cc2.r,cc2.g,cc2.b,0)*friezeColor;
                        lColor.Add((friezeColor * HDR) * cc2);
                        nlAngleNormals.Add(lAngleNormals[i]);
                        nlDistances.Add(lDistances[i]);
                        nlSizes.Add(lSizes[i]);
                        
                        var prevPIndex = i == 0 ? lv2.Count -1 : i - 1;
                        var nextPIndex = i == lv2.Count - 1 ? 0 : i + 1;
                        // cd keeps one flag per outline point, like its other lists, set where the
                        // orientation changes; the mesh's own isBroken also holds the split points.
                        cd.isBroken.Add(lOrientations[i] != lOrientations[prevPIndex]);
                        if (lOrientations[i] != lOrientations[prevPIndex])
                        {
                            nlOrientations.Add(lOrientations[prevPIndex]);
                            nlv2.Add(lv2[nextPIndex]);
                            isBroken.Add(true);
                            lColor.Add(cc3);
                            
                            nlOrientations.Add(lOrientations[prevPIndex]);
                            nlAngleNormals.Add(lAngleNormals[nextPIndex]);
                            nlSizes.Add(lSizes[nextPIndex]);
                            // At the last point the next point is point 0, so its U is the full
                            // loop length instead of 0, keeping U increasing across the wrap.
                            nlDistances.Add(i == lv2.Count - 1 ? previousLength + Vector2.Distance(lv2[0], lv2[lv2.Count - 1]) * uvRatio : lDistances[nextPIndex]);

                            nlv2.Add(lv2[i]);
                            isBroken.Add(false);
                            
                            lColor.Add(cc3);
                            nlOrientations.Add(lOrientations[i]);
                            nlAngleNormals.Add(lAngleNormals[i]);
                            nlSizes.Add(lSizes[i]);
                            nlDistances.Add(lDistances[i]);
                        }
                        else
                        {
                            nlOrientations.Add(lOrientations[i]);
                        }
                    }
                    
                    lv2 = nlv2;
                    lAngleNormals = nlAngleNormals;
                    lSizes = nlSizes;
                    lDistances = nlDistances;
                    lOrientations = nlOrientations;

                    // One extra distance entry, the full loop length, becomes the U of the closing
                    // vertex appended below, so the seam vertex sits at the end of the texture
                    // repeat instead of at 0.
                    previousLength += Vector2.Distance(lv2[lv2.Count - 1], lv2[0]) * uvRatio;
                    lDistances.Add(previousLength);
                    // Distances are rescaled so the loop's total U length becomes a whole number,
                    // which lets a tiling texture meet itself at the seam; e.g. a total of 7.4
                    // gives lrp = 7/7.4 ≈ 0.946. A total below 1 is stretched to one whole
                    // repeat.
                    float lrp = (Mathf.Max(1, Mathf.FloorToInt(previousLength)) / previousLength);
                    for (int i = 0; i < lDistances.Count; i++)
                    {
                        lDistances[i] = lDistances[i]*lrp;
                    }

                    //closing circle
                    lv2.Add(lv2[0]); //cicle spine to form a closed mesh
                    lAngleNormals.Add(lAngleNormals[0]);
                    lSizes.Add(lSizes[0]);

                    lOrientations.Add(lOrientations[0]);
                    lColor.Add(lColor[0]);
                    isBroken.Add(true);
                    
                    float pLen2 = 1 / Mathf.Max(1, (float) param.profileStep);

                    if (isRealBuilding)
                    {
                        // Ring 0 sits at the profile height for 0. The texture is read as three
                        // stacked bands, with roof V 0 to 0.333, both vertical kinds 0.333 to
                        // 0.667 and horizontal 0.667 to 1; each ring steps up within its band, and
                        // verticalLeft negates U.
                        for (int i = 0; i < lv2.Count; i++)
                        {
                            var localV3 = new Vector3(lv2[i].x, lv2[i].y,
                                Mathf.Clamp(param.profile.Evaluate(0), -1, 1) * param.size.y - param.ajustZ);
                            lVertex.Add(localV3);

                            switch (lOrientations[i])
                            {
                                case eFriezeOrientation.horizontal:
                                    lUV.Add(new Vector2(lDistances[i],0.66666f));
                                    break;
                                case eFriezeOrientation.verticalLeft:
                                    lUV.Add(new Vector2(-lDistances[i], 0.33333f));
                                    break;
                                case eFriezeOrientation.verticalRight:
                                    lUV.Add(new Vector2(lDistances[i], 0.33333f));
                                    break;
                                case eFriezeOrientation.roof:
                                    lUV.Add(new Vector2(lDistances[i],0));
                                    break;
                            }

                            cVertex.Add(lColor[i]);
                        }

                        // Ring pt = i + 1 lies pt steps out along the normal, and the last ring is
                        // also stretched by backFriezeStrech: steps of 2 over 4 rings with 1.5
                        // give 2, 4, 6 and 12.012. Its z follows the profile at pt / profileStep.
                        for (int i = 0; i < param.profileStep; i++)
                        {
                            int pt = i + 1;
                            int nextShift = lv2.Count * i;
                            float pp = Mathf.Max(0,((float) pt / (float) param.profileStep)*pointColorMul*HDR+pointColorOffset);
                            for (int j = 0; j < lAngleNormals.Count; j++)
                            {
                                
                              
                                var pz = pt * lSizes[j] *
                                         ((param.profileStep - 1 == i) ? param.backFriezeStrech : 1);
                                var localV3 = new Vector3(
                                    lAngleNormals[j].x * pz + lVertex[j].x,
                                    lAngleNormals[j].y * pz + lVertex[j].y,
                                    Mathf.Clamp(param.profile.Evaluate(heightProfileIndex * pt), -1, 1) * param.size.y - param.ajustZ);
                                lVertex.Add(localV3);
                                // Ring colors move from friezeColor toward the point color by pp
                                // while keeping the point color's alpha, so the cross-fade alpha
                                // holds across all rings; with pp 0 and a point color equal to
                                // friezeColor, the point color is taken directly.
                                if (pp > 0 || lColor[j] != friezeColor)
                                {
                                    var globalColorOp = Color.LerpUnclamped(friezeColor, lColor[j], pp);
                                    globalColorOp = new Color(globalColorOp.r,globalColorOp.g,globalColorOp.b,lColor[j].a);
                                    cVertex.Add(globalColorOp);
                                }
                                else
                                {
                                    cVertex.Add(lColor[j]);
                                }

                                switch (lOrientations[j])
                                {
                                    case eFriezeOrientation.horizontal:
                                        // V climbs within the orientation's band by pt /
                                        // profileStep, so with 3 steps the horizontal vertices get
                                        // about 0.778, 0.889 and 1.
                                        lUV.Add(new Vector2(lDistances[j],Mathf.Lerp(0.6666f,1.0f,pLen2*pt)));
                                        break;
                                    case eFriezeOrientation.verticalLeft:
                                        lUV.Add(new Vector2(-lDistances[j],Mathf.Lerp(0.3333f,0.6666f,pLen2*pt)));
                                        break;
                                    case eFriezeOrientation.verticalRight:
                                        lUV.Add(new Vector2(lDistances[j],Mathf.Lerp(0.3333f,0.6666f,pLen2*pt)));
                                        break;
                                    case eFriezeOrientation.roof:
                                        lUV.Add(new Vector2(lDistances[j],Mathf.Lerp(0,0.3333f,pLen2*pt)));
                                        break;
                                }
                            }

                            // Each ring i joins ring i + 1, one ring's vertex count further on,
                            // with two triangles per vertex pair, except after a broken entry,
                            // which leaves the gap between the cross-fade duplicates.
                            int t_end = nextShift + lv2.Count - 1;
                            for (int k = nextShift; k < t_end; k++)
                            {
                                if (!isBroken[k-nextShift])
                                {
                                    lTriangles.Add(k);
                                    lTriangles.Add(k + lv2.Count);
                                    lTriangles.Add(k + 1);
                                    lTriangles.Add(k + 1);
                                    lTriangles.Add(k + lv2.Count);
                                    lTriangles.Add(k + lv2.Count + 1);
                                }
                            }
                        }

                        Mesh newObject = new Mesh
                        {
                            vertices = lVertex.ToArray(),
                            triangles = lTriangles.ToArray(),
                            colors = cVertex.ToArray(),
                            uv = lUV.ToArray()
                        };
                        newObject.RecalculateNormals();

                        return newObject;
                    }
                    return null;
                }
            #endregion
        #endregion

        #region Util
        /// <summary>
        /// Switches the trigger roots and the polygon collider together; roots destroyed since the
        /// last build fail Unity's null check and are skipped.
        /// </summary>
        public void ColliderIs(bool isEnable)
        {
	        if (triggerGoRoots != null)
	        {
		        foreach (var trigger in triggerGoRoots)
		        {
			        if (trigger)
			        {
				        trigger.SetActive(isEnable);
			        }
		        }
	        }

	        if (pCollider2D)
	        {
		        pCollider2D.enabled = isEnable;
	        }
        }

        /// <summary>
        /// Returns the field itself, not a copy, holding the renderers of the last build.
        /// </summary>
        public List<MeshRenderer> GetMeshRenders()
        {
            return meshrenderers;
        }

        public enum LevelArtPointType
        {
            horizontal,
            vertical,
            roof
        }

        /// <summary>
        /// Classification of a segment by its direction, as made by GetOrientation: horizontal runs
        /// rightward, roof leftward, verticalLeft upward and verticalRight downward.
        /// </summary>
        public enum eFriezeOrientation
        {
            horizontal,
            verticalLeft,
            verticalRight,
            roof
        }
        
        /// <summary>
        /// Both vertical orientations share verticalSnakeFrieze, and any other value falls back to
        /// horizontalSnakeFrieze.
        /// </summary>
        private MeshCreator_SnakeFreize GetSnakeFriezeFromOrientation(eFriezeOrientation orientation)
        {
            MeshCreator_SnakeFreize whichPc = null;
            switch (orientation)
            {
                case eFriezeOrientation.horizontal:
                default:
                    whichPc = horizontalSnakeFrieze;
                    break;
                case eFriezeOrientation.verticalLeft:
                    whichPc = verticalSnakeFrieze;
                    break;
                case eFriezeOrientation.verticalRight:
                    whichPc = verticalSnakeFrieze;
                    break;
                case eFriezeOrientation.roof:
                    whichPc = roofSnakeFrieze;
                    break;
            }

            return whichPc;
        }

        /// <summary>
        /// Same classification as the two-argument overload, but both endpoints are first moved by
        /// normOffset along their normals.
        /// </summary>
        private eFriezeOrientation GetOrientation(List<Vector2> pointV2, List<Vector2> normals, int id, float normOffset)
        {
            int targetId = id == pointV2.Count - 1 ? 0 : id + 1;

            var dirWithNormal =
                new Vector2(pointV2[targetId].x + normals[targetId].x * normOffset,
                               pointV2[targetId].y + normals[targetId].y * normOffset) -
                new Vector2(pointV2[id].x + normals[id].x * normOffset,
                    pointV2[id].y + normals[id].y * normOffset);
            dirWithNormal = dirWithNormal.normalized;
            if (dirWithNormal.y > -0.75f && dirWithNormal.y < 0.75f)
            {
                if (dirWithNormal.x > 0)
                    return eFriezeOrientation.horizontal;
                else
                    return eFriezeOrientation.roof;
            }
            else
            {
                if (dirWithNormal.y > 0)
                    return eFriezeOrientation.verticalLeft;
                else
                    return eFriezeOrientation.verticalRight;
            }
        }
        
        /// <summary>
        /// Classifies the segment from id to the next point, wrapping at the end. A unit direction
        /// with |y| &lt; 0.75, within about 48.6 degrees of level, is horizontal when it points
        /// right and roof otherwise; steeper ones are verticalLeft going up and verticalRight going
        /// down. (0.707, 0.707) counts as horizontal and (0.6, 0.8) as verticalLeft, and a
        /// zero-length segment normalizes to zero and counts as roof.
        /// </summary>
        private eFriezeOrientation GetOrientation(List<Vector2> pointV2, int id)
        {
            int targetId = id == pointV2.Count - 1 ? 0 : id + 1;
            var dirWithNormal = (pointV2[targetId] - pointV2[id]);
            dirWithNormal = dirWithNormal.normalized;
            
            if (dirWithNormal.y > -0.75f && dirWithNormal.y < 0.75f)
            {
                if (dirWithNormal.x > 0)
                    return eFriezeOrientation.horizontal;
                else
                    return eFriezeOrientation.roof;
            }
            else
            {
                if (dirWithNormal.y > 0)
                    return eFriezeOrientation.verticalLeft;
                else
                    return eFriezeOrientation.verticalRight;
            }
        }
        
        #endregion
	}
}
