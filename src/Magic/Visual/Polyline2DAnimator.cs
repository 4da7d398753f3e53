/*
 * Mirrors each PolyLine2D point with a child Transform under a created root, so the points can be
 * moved as scene objects, and copies their positions back into the polyline. Each visible Update
 * first matches the child count to the point count. After a count change it places the children
 * from the polyline; otherwise the children's positions are written into it. The mesh is then
 * rebuilt when a MeshBuilderV3 is present. MinorChange notifications push the polyline's positions
 * out to the children.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Helpers;
namespace Magic.Visual
{
    [RequireComponent(typeof(PolyLine2D))]
    [ExecuteInEditMode]
    public class Polyline2DAnimator : MonoBehaviour {

        [SerializeField]
        public List<Transform> points;

        public GameObject prefabPoint;

        [SerializeField][HideInInspector]
        private Transform  root;
        private const string rootName = "Animated Points";

        private PolyLine2D polyLine2D;
        private Renderer   rend;

        // Optional
        private MeshBuilderV3 mb3;



        private void OnEnable()
        {
            // Start runs first so polyLine2D is fetched before subscribing; only MinorChange is
            // listened to.
            Start();
            if (polyLine2D)
                polyLine2D.MinorChange += OnPolylineChange;
        }

        private void OnDisable()
        {
            if (polyLine2D)
                polyLine2D.MinorChange -= OnPolylineChange;
        }

        private void Start()
        {        
            // Records whether a list was missing, so the children are rebuilt only then and not on
            // every enable.
            bool temp = points == null;
            if (!polyLine2D) polyLine2D = GetComponent<PolyLine2D>();
            if (points      == null) points      = new List<Transform>();
            if (rend        == null) rend        = GetComponent<Renderer>();
            if (mb3         == null) mb3         = GetComponent<MeshBuilderV3>();
            if (temp) ResetPoints();
        }
		
        public void ResetPoints()
        {
            if (root)
            {
                MagicGameObject.Destroy(root.gameObject);
            }
            if (points == null)
            {
                points = new List<Transform>();
            }
            else
            {
                points.Clear();
            }
            root = new GameObject(rootName).transform;        
            root.SetParent(transform,false);
            SynchronizeData();
            SetPositionFromPolyline2D();
        }
		
        private void Update()
        {
            // Nothing is synced while there is no renderer or it is not visible.
            if (!rend)          return;
            if (!rend.isVisible) return;
            // New children have no position yet, so after a count change positions come from the
            // polyline; otherwise moved children drive the polyline.
            if (SynchronizeData()) SetPositionFromPolyline2D();
            else                   SynchronizePositions();

            if (mb3) mb3.CompleteBuildMesh();

        }
        
        private void OnPolylineChange()
        {
            SetPositionFromPolyline2D();               
        }

        // Return true if we need to move all points
        private bool SynchronizeData()
        {
            if (!polyLine2D || polyLine2D.points == null) return false;
            bool pointsChanged   = false;
            while (polyLine2D.points.Count > points.Count)
            {
                AddPoint();
                pointsChanged = true;
            }
            while (polyLine2D.points.Count < points.Count)
            {
                RemovePoint();
                pointsChanged = true;
            }
            return pointsChanged;
        }

        private void SynchronizePositions()
        {
            if (!transform || !polyLine2D || polyLine2D.points == null) return;
            Vector3 translate = transform.position;
            for (int i = 0; i < polyLine2D.points.Count; i++)
            {              
                // Local position is world position minus this object's position, with no rotation
                // or scale. Indexing relies on the counts matching, which Update ensures by
                // calling SynchronizeData first.
                polyLine2D.points[i].localPosition = points[i].position - translate;
            }
        }

        private void SetPositionFromPolyline2D()
        {
            if (!transform || !polyLine2D || polyLine2D.points == null) return;
            Vector3 translate = transform.position;
            for (int i = 0; i < polyLine2D.points.Count; i++)
            {
                // translate is cast to Vector2, so only its x and y offset the point.
                points[i].position = polyLine2D.points[i].localPosition + (Vector2)translate;
            }
        }

        private void AddPoint()
        {
            Transform temp;
            if (prefabPoint)
            {
                temp = Instantiate(prefabPoint, Vector3.zero, Quaternion.identity, root).transform;
            }
            else
            {
                temp = new GameObject(points.Count.ToString()).transform;
                temp.SetParent(root,false);
            }
            points.Add(temp);
        }

        private void RemovePoint()
        {
            // Children are removed from the end, so the remaining indices still match the
            // polyline's.
            MagicGameObject.Destroy(points[points.Count - 1].gameObject);
            points.RemoveAt(points.Count - 1);
        }
    }
}
