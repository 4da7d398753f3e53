/*
 * Attaches AI data to each point of the sibling Graph2D and moves points that track a Transform.
 * On enable, the graph claims the shared current-graph slot if it is empty, restores saved point
 * data, and collects the points whose data has a toFollow target. In play mode, Update repositions
 * those points in timed batches. In edit mode, Update repairs any point data that is missing or of
 * another type. Point data is saved and restored as a list in point order through Unity's
 * serialization callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Visual;
using Magic.Helpers;

[ExecuteInEditMode]
[HelpURL("http://wiki.studio.example/w/page/116864805/HOW%20TO%20-%20Player%20AI")]
[RequireComponent(typeof(Graph2D))]
public class IAGraph : MonoBehaviour, ISerializationCallbackReceiver
{
    [HideInInspector]
    public Graph2D myGraph;

    [SerializeField]
    [HideInInspector]
    private List<IAGraphPointData> saveGraphPointData;

    public float updatePointsPosEvery = .5f;
    float updatePointsIn;
    List<Graph2DPoint> pointsThatMove;

    #region AI Graph

    /// <summary>
    /// Shared by all instances. The first graph enabled claims it, and the getter falls back to a
    /// tag search while it is null.
    /// </summary>
    static private IAGraph currentAIGraph = null;

    /// <summary>
    /// Take the CurrentAIGraph or get it if it's null.
    /// </summary>
    public static IAGraph CurrentAIGraph
    {
        get
        {
            if (currentAIGraph == null)
            {
                GameObject AiGameObject = GameObject.FindGameObjectWithTag("IAGraph");
                if (AiGameObject)
                {
                    currentAIGraph = AiGameObject.GetComponent<IAGraph>();
                }
            }
            if (currentAIGraph == null)
            {
                MagicDebug.DebugLogError("Cannot find IAGraph in scene.");
            }
            return currentAIGraph;
        }
        set
        {
            currentAIGraph = value;
        }
    }

    #endregion

    #region Monobehaviours

    private void OnEnable()
    {
        if (currentAIGraph == null)
        {
            currentAIGraph = this;
        }

        if (!myGraph)
        {
            myGraph = GetComponent<Graph2D>();
        }
        // Runs before the filter below, because the list of moving points depends on each point's
        // restored toFollow.
        AfterDeserialize();
        updatePointsIn = updatePointsPosEvery;
        // Built once per enable, so a point that gains a toFollow later is only tracked after the
        // component is re-enabled.
        pointsThatMove = myGraph.points.Where(point => point.data != null && point.data is IAGraphPointData)
                                       .Where(point => (point.data as IAGraphPointData).toFollow != null)
                                       .ToList();

        // Any graph receiving AllScenesLoaded sets the static flag, and nothing in this class sets
        // it back to false.
        EventManager.AddListener(CustomMessage.AllScenesLoaded, GraphAiExist);
    }

    public static bool atLeastOneAiGraphInCurrentMap = false;

    public void GraphAiExist(object param = null)
    {
        atLeastOneAiGraphInCurrentMap = true;
    }

    private void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.AllScenesLoaded, GraphAiExist);
    }

    void Update()
    {
        if (Application.isPlaying)
        {
            if (pointsThatMove != null)
            {
                // Countdown timer: with the default 0.5 s, positions refresh about twice a second.
                // The frame that reaches zero does the refresh and reloads the timer.
                if (updatePointsIn > 0)
                {
                    updatePointsIn -= Time.deltaTime;
                }
                else
                {
                    updatePointsIn = updatePointsPosEvery;
                    foreach (Graph2DPoint point in pointsThatMove)
                    {
                        Transform toFollow = (point.data as IAGraphPointData).toFollow;
                        if (toFollow != null)
                        {
                            // Converts the target's world position into the graph transform's
                            // local space before storing it on the point.
                            point.localPosition = myGraph.transform.InverseTransformPoint(toFollow.position);
                        }
                    }
                    // Distances are recomputed once per batch, after every moved point has been
                    // placed.
                    myGraph.ComputeDistanceBetweenPoints();
                }
            }
        }
        else
        {
            CheckGoodDataType();
        }
    }

    #endregion

    public void CheckGoodDataType()
    {
        if (!myGraph)
        {
            myGraph = GetComponent<Graph2D>();
        }
        for (int i = 0; i < myGraph.points.Count; i++)
        {
            Graph2DPoint point = myGraph.points[i];
            // A point whose data is null or of another Graph2DPointData type gets a fresh
            // IAGraphPointData with no target, and its old data is discarded.
            if (point.data == null || !(point.data is IAGraphPointData))
            {
                IAGraphPointData goodData = new IAGraphPointData();
                goodData.toFollow = null;
                point.data = goodData;
            }
        }
    }

    #region Save

    public void OnBeforeSerialize()
    {
        BeforeSerialize();
    }

    public void BeforeSerialize()
    {
        // While the object is inactive, the saved list is left as it was, so the last saved data
        // is kept.
        if (gameObject.activeSelf)
        {
            // The list is created before the null check, so a graph without points serializes an
            // empty list.
            saveGraphPointData = new List<IAGraphPointData>();
            if (myGraph == null || myGraph.points == null)
            {
                return;
            }
            // Only IAGraphPointData entries are stored, in point order. AfterDeserialize hands
            // them back by index.
            foreach (Graph2DPointData data in myGraph.points.Select(point => point.data))
            {
                if (data is IAGraphPointData)
                {
                    saveGraphPointData.Add((IAGraphPointData)data);
                }
            }
        }
    }

    public void AfterDeserialize()
    {
        if (myGraph == null || myGraph.points == null || saveGraphPointData == null)
        {
            return;
        }
        // All data is cleared first, so points past the saved count end with null data until
        // CheckGoodDataType refills them in edit mode.
        foreach (Graph2DPoint point in myGraph.points)
        {
            if (point != null)
            {
                point.data = null;
            }
        }

        {//Load datas
            int i = 0;
            foreach (IAGraphPointData savedData in saveGraphPointData)
            {
                // Saved entry i goes to point i, and saved entries beyond the point count are
                // ignored.
                if (i < myGraph.points.Count && i < saveGraphPointData.Count)
                {
                    myGraph.points[i].data = saveGraphPointData[i];
                }
                i++;
            }
        }
    }

    public void OnAfterDeserialize()
    {
        AfterDeserialize();
    }
    #endregion

    #region Class

    [System.Serializable]
    public class IAGraphPointData : Graph2DPointData
    {
        /// <summary>
        /// Transform whose position the point copies at runtime. Null leaves the point where it is.
        /// </summary>
        public Transform toFollow;
        public bool needGround = false;
    }

    #endregion 
}
