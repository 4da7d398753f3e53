/*
 * Holds a path as an array of world points and answers questions about where positions fall along
 * it. Awake takes the points from an attached EdgeCollider2D, moving them into the PolyLine2D and
 * removing the collider, or else reads them from the PolyLine2D. Every query passes pathPoints to
 * the TordeLinPath or MagicPath helpers. Those helpers therefore see the points captured at Awake
 * unless a subclass replaces them.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.Visual;
using VelveTec;
using UnityEngine;

[RequireComponent(typeof(PolyLine2D))]
[ExecuteInEditMode]
public class PlayerPath : MonoBehaviour {
    public Vector2[] pathPoints;
    [System.NonSerialized] protected int targetPlayerPathIndex;
    public bool startActive=true;

    public virtual void Awake() {
        EdgeCollider2D ed2d = GetComponent<EdgeCollider2D>();
        PolyLine2D pl2d = gameObject.GetAddComponent<PolyLine2D>();
        if(ed2d)
        {
            // The collider's points are shifted by the object's position only, and the polyline
            // then gets them shifted back, so both describe the same line.
            pathPoints = ed2d.points.Select(pt => pt + (Vector2)transform.position).ToArray();
            MagicGameObject.Destroy(ed2d);
            pl2d.SetPointsLocalSpace2D(pathPoints.Select(pt => pt - (Vector2)transform.position).ToArray());
        }
        else
        {
            pathPoints = pl2d.GetPointsWorldSpace2D();
        }
        pl2d.closed = false;
        gameObject.SetActive(startActive);
    }

    public Custom2DController WhoIsFarthest(List<Custom2DController> playerList)
    {
        return TordeLinPath.WhoIsFarthest(pathPoints, playerList);
    }

    public Custom2DController WhoIsFarthestAndClosest(List<Custom2DController> playerList)
    {
        return TordeLinPath.WhoIsFarthestAndClosest(pathPoints, playerList);
    }

    public bool IsFartherOnPath(Vector2 first, Vector2 second) {
        return MagicPath.IsFartherOnPath(pathPoints,first,second);
    }
    public Vector2 ClosestPointBehind(Vector2 pointParam)
    {
        return MagicPath.ClosestPointBehind(pathPoints,pointParam);
    }
    public int ClosestIndexBehind(Vector2 pointParam)
    {
        return MagicPath.ClosestIndexBehind(pathPoints,pointParam);
    }

    public Vector2 GetTargetPosition()
    {
        return pathPoints[targetPlayerPathIndex];
    }

    public void SortFarthest(List<Custom2DController> playerList) {
        playerList.Sort((one, two) => SortOnPath(one, two, pathPoints));
    }

    static int SortOnPath(Custom2DController o1, Custom2DController o2, Vector2[] pathPoints) {
        // Sort orders ascending, so o1 goes after o2 when IsFartherOnPath(o1, o2) holds; pairs
        // that neither call separates compare equal.
        if (MagicPath.IsFartherOnPath(pathPoints,o1.transform.position,o2.transform.position)) {
            return 1;
        }
        return MagicPath.IsFartherOnPath(pathPoints,o2.transform.position,o1.transform.position)?-1:0;
    }
}
