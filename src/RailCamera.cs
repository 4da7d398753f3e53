using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Magic.Helpers;
using System;

/// <summary>
/// Camera rail driven by this object's EdgeCollider2D: while active it projects the players' center
/// onto the rail segments and hands the chosen point to PlayerCamera as its target.
/// </summary>
[AddComponentMenu("Activable/RailCamera")]
[RequireComponent (typeof (EdgeCollider2D))]
public class RailCamera : Activable
{
    
    public enum Coordinate {x, y, xy_OBSOLETE }
    //Defines the parameters to choose heigher x value or lower x value or y..
    [Tooltip("Wich coordinate to project on segment")]
    public Coordinate coordinateCheck;
    //the weight of angle in target computing
    [Tooltip("The weight of angle in target computing")]
    public float angleWeight;

    [Tooltip("if all player are dead, will be desactivated")]
    public bool desactivateWhenNoPlayerLeft;
    [Tooltip("should it works during cinematics?")]
    public bool activatedDuringCine;

    public bool keepSmoothMove;

    //Its own collider, to get the number of points, and know if activated
    private EdgeCollider2D myCol;
    private bool activated;
    //Stores the position of rail points in Unity World
    private Vector2[] pathPoints;
    //Stores the angle between segments points
    private float[] allAngles;
    //Helps to remember the last angle for next frame
    private float lastAngle;
    //To set the GetCamTarget in next update during first frame
    private bool firstTime;

    [Tooltip("How much time to go to remove normal camera movement")]
    public float toInfluenceTime = 1.0f;
    [Tooltip("How much time to go back to normal camera movement")]
    public float backToNormalTime = 1.0f;

    [Tooltip("How fast the camera will go to target on rail")]
    public float cameraSpeedfactor = 1.0f;

    [Tooltip("offset always applied to camera target")]
    public Vector2 offset = Vector2.zero;

    [Tooltip("if set to true use camerapath to add more weight to advanced players for centerOfPlayer computing")]
    public bool usePlayerWeightFromCameraPath = true;

    private bool wasActive = true;

    //Set myCol component and points
    void Start()
    {
        myCol = GetComponent<EdgeCollider2D>();
        // Only logs; the next line still reads myCol.points, so a missing collider fails here in
        // Start.
        if (!myCol) Magic.Helpers.MagicDebug.DebugLog("No EdgeCollider2D in WindCamera " + gameObject.name);
        //Casting Array<Vector2> points into Vector2[] pathPoints
        pathPoints = (from pt in myCol.points select pt + (Vector2)transform.position).ToArray();
        //Define the length for allAngles array
        allAngles = new float[pathPoints.Length - 1];
        //Setting allAngles angle
        for (int i = 0; i < pathPoints.Length - 1; ++i) {
            // allAngles[i] is the direction of segment i, from point i to point i+1, so it holds
            // one entry fewer than pathPoints.
            allAngles[i] = MagicGeometry.AngleFromVector2(pathPoints[i + 1] - pathPoints[i]);
        }
    }

    //Used to have a smooth transition of Camera movement, rather than instant
    public override void Activate()
    {
        if (!activated)
        {
            activated = true;
            //Brings lastAngle to zero at first
            lastAngle = 0;
            //Define the first pass
            firstTime = true;
            if (keepSmoothMove)
                PlayerCamera.singleton.railActive = true;
            // Eases the camera toward the rail target over toInfluenceTime using
            // cameraSpeedfactor; Deactivate restores a factor of 1 over backToNormalTime.
            PlayerCamera.ChangeAllMovementMultiplier(PlayerCamera.singleton.GetMaxAllMovementMultiplier() * .5f, cameraSpeedfactor, toInfluenceTime, PlayerCamera.AllMov.both);
        }
    }

    public override void Deactivate()
    {
        if (activated == true)
        {
            activated = false;
            if (keepSmoothMove)
                PlayerCamera.singleton.railActive = false;
            PlayerCamera.ChangeAllMovementMultiplier(PlayerCamera.singleton.GetMaxAllMovementMultiplier() * .5f, 1.0f, backToNormalTime, PlayerCamera.AllMov.both);
            // Hands target computation back to PlayerCamera, which Update switches off every
            // active frame.
            PlayerCamera.singleton.GetCamTargetInUpdate = true;
        }
    }

    /// <summary>
    /// Unlike Deactivate this stops at once and leaves the movement multipliers as they are.
    /// </summary>
    public void StopRail()
    {
        activated = false;
        PlayerCamera.singleton.GetCamTargetInUpdate = true;
        if (keepSmoothMove)
            PlayerCamera.singleton.railActive = false;
    }

    //Check if the array of points exist in componenent, and we are activated to perform calculation
    void Update()
    {
        // A rail needs at least two points, that is one segment; with fewer nothing is computed.
        if (activated && pathPoints.Length > 1)
        {
            if (!activatedDuringCine && CinematicManager.isInCinematic)
            {
                // Remembers the cinematic pause so the influence is set again when it ends.
                wasActive = false;
                return;
            }
            else if (!wasActive)
            {
                // After a cinematic the camera is brought back under rail influence over
                // toInfluenceTime.
                PlayerCamera.ChangeAllMovementMultiplier(0.0f, cameraSpeedfactor, toInfluenceTime, PlayerCamera.AllMov.both);
            }
            wasActive = true;

            //To avoid calling it in playerCamera.Update and compute this rail, PlayerCamera is still active as it will compute  the global movement and will use the calculation
            PlayerCamera.singleton.GetCamTargetInUpdate = false;

            if (desactivateWhenNoPlayerLeft)
            {
                if (PlayerNetSpawner.SpawnedPlayers.Count <= 0)
                {
                    Deactivate();
                    return;
                }
            }

			//Find the center of position of all players
            Vector2 pointToTest = PlayerCamera.FindCurrentPlayersCenterPoint(usePlayerWeightFromCameraPath);
            //The point projected on each pathSegment, depending on the chosen coordinate
            List<Vector2> projPoints = new List<Vector2>();
            //Stores the angle weight relative to each segments
            float[] angleW = new float[pathPoints.Length - 1];
            // Segments whose span on the checked axis contains the players' center; when any
            // exist, only they compete.
            List<int> indexAvailable = new List<int>();

            //Will fill the angleW array and projPoints List
            for (int i = 0; i < pathPoints.Length - 1; ++i)
            {
                switch (coordinateCheck)
                {
                    // Projects on the whole segment in both axes; this case never fills
                    // indexAvailable, so all segments always compete.
                    case Coordinate.xy_OBSOLETE:
                        projPoints.Add(MagicGeometry.ClosestPointOnSegment(pathPoints[i], pathPoints[i + 1], pointToTest));
                        break;
                    case Coordinate.x:
                        projPoints.Add(MagicGeometry.GetXProjectedOnSegment(pathPoints[i], pathPoints[i + 1], pointToTest));
                        if (MagicGeometry.PointXInsideSegment(pathPoints[i], pathPoints[i + 1], pointToTest))
                        {
                            indexAvailable.Add(i);
                        }
                        break;
                    case Coordinate.y:
                        projPoints.Add(MagicGeometry.GetYProjectedOnSegment(pathPoints[i], pathPoints[i + 1], pointToTest));
                        if (MagicGeometry.PointYInsideSegment(pathPoints[i], pathPoints[i + 1], pointToTest))
                        {
                            indexAvailable.Add(i);
                        }
                        break;
                }

                if (firstTime) //only activated for the first pass, future angle relative target should be set at 0
                {
                    // On the first frame every segment gets the same weight, since lastAngle holds
                    // no real direction yet.
                    angleW[i] = 1.0f;
                }
                else
                {
                    //want to have respectively e.g: 0°-180° & 180°-0 & 90°-(-90) result = 180 degres
                    angleW[i] = Mathf.Abs(Mathf.DeltaAngle(lastAngle, allAngles[i])) / 180.0f;
                    //Git angleW [0,1]
                    angleW[i] *= angleWeight;
                }
            }

            //Storing the index of the closest point
            int indexClosest = 0;
            // No segment covers the center, so the closest projection over all segments wins.
            if (indexAvailable.Count <= 0)
                indexClosest = MagicGeometry.GetIndexOfClosestPoint2D(pointToTest, projPoints, angleW);
            else
            {
                List<Vector2> available = new List<Vector2>();
                List<float> availableW = new List<float>();
                foreach (int ind in indexAvailable)
                {
                    available.Add(projPoints[ind]);
                    availableW.Add(angleW[ind]);
                }
                // The index found inside 'available' (weighted by its own segments' angle weights)
                // is mapped back into projPoints.
                indexClosest = projPoints.IndexOf(available[MagicGeometry.GetIndexOfClosestPoint2D(pointToTest, available, availableW.ToArray())]);
            }
            
            //Stores the target after calculation, depending on result (index) from the step before
            Vector2 target = projPoints[indexClosest] + ((PlayerNetSpawner.SpawnedPlayers.Count <= 0) ? Vector2.zero : offset);
            //Go ahead and set the result to camTarget
            PlayerCamera.singleton.SetCamTarget(target);
            //Remember the last angle for next frame
            lastAngle = allAngles[indexClosest];

            if (firstTime)
                firstTime = false;
        }
    }
}
