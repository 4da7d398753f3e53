/*
 * Keeps a respawn path whose polyline points can each own a child trigger collider, and tracks
 * which path and point respawns use. Each point carries a ColliderPointData, and
 * RefreshAllColliders keeps one trigger per point built from a shared prefab, discarding child
 * colliders that no point references. That per-point data is copied into savePointData before
 * serialization and put back by position after deserialization and on enable. The static
 * respawnPath holds the current path, set by Awake when startActive is true.
 */
using System.Collections.Generic;
using System.Linq;
using Magic;
using Magic.Helpers;
using Magic.Visual;
using UnityEngine;

[System.Serializable]
public class ColliderPointData : Polyline2DPointData {

	public BoxCollider2D col;
}

public class RespawnPath : PlayerPath, ISerializationCallbackReceiver {
    [SerializeField]
    [HideInInspector]
    List<ColliderPointData> savePointData;

    [SerializeField]
	public PolyLine2D polyline2D;
    static RespawnPath respawnPath;
    public RespawnMode respawnMode;

    /// <summary>
    /// Returns the stored path without searching, so it can be null.
    /// </summary>
    public static RespawnPath CurrentRespawnPathOnlyGet
    {
        get { return respawnPath;}
    }
    public static RespawnPath CurrentRespawnPath {
        // Falls back to the first RespawnPath the scene search finds and caches it.
        get { if(respawnPath==null) {
            respawnPath = FindObjectOfType<RespawnPath>();
        }
            return respawnPath;}
    }

    public override void Awake() {
	    base.Awake();
		if (polyline2D == null) {
			polyline2D = GetComponent<PolyLine2D> ();
			if (polyline2D && polyline2D.points == null) {
				polyline2D.points = new List<Polyline2DPoint> ();
			}
		}
        if (startActive)
        {
            // When several paths start active, the last one to run Awake becomes current.
            respawnPath = this;
        }
        CheckPointValue();
	}

    void OnEnable()
    {
        if (polyline2D == null)
        {
            polyline2D = GetComponent<PolyLine2D>();
        }
        AfterDeserialize();
    }

    public void ChangeRespawnModeToTarget(int target) {
        targetPlayerPathIndex = target;
        respawnMode = RespawnMode.Target;
    }
    public void ChangeRespawnModeToPreviousOne() {
        targetPlayerPathIndex = -1;
        respawnMode = RespawnMode.PreviousOne;
    }
    public void ChangeRespawnModeToTriggers() {
        respawnMode = RespawnMode.Triggers;
    }

    /// <summary>
    /// Changes the index without touching respawnMode, unlike ChangeRespawnModeToTarget.
    /// </summary>
    public void ChangeTriggerModeIndex(int index) {
        targetPlayerPathIndex = index;
    }

    #region custom
    public void OnBeforeSerialize() {
        BeforeSerialize();
    }

    public void OnAfterDeserialize() {
        AfterDeserialize();
    }

    public void BeforeSerialize() {
        // Skipped for prefab assets, inactive objects and a missing polyline; savePointData then
        // keeps its earlier contents.
        if (!gameObject.IsPrefab()&&gameObject.activeSelf&&polyline2D!=null && polyline2D.points!=null) {
            savePointData = new List<ColliderPointData>();
            foreach (Polyline2DPointData pData in polyline2D.points.Select(linePoint => linePoint.data)) {
                // Points with null or other data are skipped, so saved positions only match point
                // indices when every point holds a ColliderPointData.
                if (pData!=null&&pData is ColliderPointData) {
                    savePointData.Add((ColliderPointData)pData);
                }
            }
        }
    }

    public void AfterDeserialize() {

        // With nothing saved, the points keep whatever data they already hold.
        if (polyline2D == null || polyline2D.points == null || savePointData == null || savePointData.Count <= 0) {
            return;
        }
        // Clearing first leaves points past the end of savePointData with null data until
        // CheckPointValue fills them.
        foreach (var point in polyline2D.points) {
            if (point != null) {
                point.data = null;
                }
            }
        for (int i = 0; i < savePointData.Count; i++) {
            if (i<polyline2D.points.Count && i < savePointData.Count) {
                if (polyline2D.points[i]==null) {
                    polyline2D.points[i] = new Polyline2DPoint();
                }
                polyline2D.points[i].data = savePointData[i];
            }
        }
    }
   


	void RefreshAllColliders() {
        if (polyline2D==null)
        {
            polyline2D = GetComponent<PolyLine2D>();
        }
		CheckPointValue ();
		RemoveUnusedColliders ();
		for (int i = 0; i < polyline2D.points.Count; i++) {
			if (polyline2D. points [i].data is ColliderPointData) {
				ColliderPointData polyData = (polyline2D. points [i].data as ColliderPointData);
				if (polyData.col == null) {
					// A missing collider gets a new child instance of GlobalGameParam's
					// respawnPathTriggerPrefab, named after its point index and linked back
					// through ChangeRespawnPoint when the prefab has one.
					GameObject triggerObject = Instantiate (GlobalGameParam.singleton.respawnPathTriggerPrefab, transform);
					triggerObject.name = "RespawnPathTrigger_" + i;
					BoxCollider2D col = triggerObject.GetComponent<BoxCollider2D> ();
					polyData.col = col;
					ChangeRespawnPoint change = triggerObject.GetComponent<ChangeRespawnPoint> ();
					if (change) {
						change.index = i;
						change.respawnPath = this;
					}
				} else {
					// Existing triggers are renamed and reindexed on every pass, so after point 1
					// of three is deleted, the old point 2's trigger becomes RespawnPathTrigger_1
					// with index 1.
					ChangeRespawnPoint change = polyData.col.GetComponent<ChangeRespawnPoint> ();
					if (change) {
                        change.gameObject.name = "RespawnPathTrigger_" + i;
                        change.index = i;
						change.respawnPath = this;
					}
				}
			}
		}
		// Positions are set only after every point has its collider, so newly created triggers are
		// moved too.
		RefreshPositions ();
        pathPoints = polyline2D.GetPointsLocalSpace2D();
	}
	void RemoveUnusedColliders() {
		// Covers every BoxCollider2D on this object and its children; one that no point's data
		// references has its GameObject passed to MagicGameObject.Destroy.
		BoxCollider2D[] behs = GetComponentsInChildren<BoxCollider2D> ();
		for(int k = 0; k < behs.Length; k++) {
			bool foundUse = false;
			for(int i = 0; i < polyline2D.points.Count; i++) {
				if (polyline2D. points [i].data != null && polyline2D. points [i].data is ColliderPointData) {
					ColliderPointData polyData = (polyline2D. points [i].data as ColliderPointData);
					if (polyData.col == behs [k]) {
						foundUse = true;
						break;
					}
				}
			}
			if (!foundUse) {
				MagicGameObject.Destroy (behs [k].gameObject, false);
			}
		}
	}
    void RefreshPositions() {
        for (int i = 0; i < polyline2D.points.Count; i++) {
            if (polyline2D. points [i].data is ColliderPointData) {
                ColliderPointData polyData = (polyline2D. points [i].data as ColliderPointData);
                if (polyData.col!=null) {
                    polyData.col.transform.position = polyline2D.GetPointWorldSpace(i);
                }
            }
        }
    }

    /// <summary>
    /// Minor edits in Triggers mode only move triggers; full edits rebuild them in Triggers mode
    /// and strip every child collider object in other modes.
    /// </summary>
    void OnPolylineEditionMinor() {
        if (respawnMode==RespawnMode.Triggers) {
            RefreshPositions();
        }
    }
    void OnPolylineEdition() {
        if (respawnMode == RespawnMode.Triggers) {
            RefreshAllColliders ();
        } else {
            RemoveAllCol ();
        }
    }
    void RemoveAllCol() {
        BoxCollider2D[] behs = GetComponentsInChildren<BoxCollider2D> ();
        for(int k = 0; k < behs.Length; k++) {
                MagicGameObject.Destroy (behs [k].gameObject, false);
        }
    }
    void CheckPointValue() {
        if (!polyline2D || polyline2D.points == null) {
            return;
        }
		for (int i = 0; i < polyline2D.points.Count; i++) {
			Polyline2DPoint p = polyline2D.points[i];
            // The new data has no collider yet; RefreshAllColliders creates one for it.
            if (p.data==null) {
                polyline2D.points [i].data = new ColliderPointData ();
            }
        }
    }
    #endregion
}
