/*
 * Chooses a controller by its progress along a polyline path, leaving the progress comparison to
 * MagicPath.IsFartherOnPath. WhoIsFarthest compares players' graphics positions directly.
 * WhoIsFarthestAndClosest first projects each player onto the path and finds the farthest
 * projection. It then returns the controller nearest that point through
 * TordeLinGeometry.GetClosestController.
 */
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using System.Linq;

namespace VelveTec {
    
    public static class TordeLinPath {
        /// <summary>
        /// A later player replaces the current choice only when IsFartherOnPath reports it farther,
        /// so ties keep the earlier player.
        /// </summary>
        public static Custom2DController WhoIsFarthest(Vector2[] pathPoints, List<Custom2DController> playerList) {
            if (playerList.Count == 0) return null;
            if (playerList.Count == 1) return playerList.FirstCustom();

            var farthestPlayer = playerList[0];
            for (var i = 1; i < playerList.Count; i++) {
                if (MagicPath.IsFartherOnPath(pathPoints, playerList[i].graphics.transform.position,
                        farthestPlayer.graphics.transform.position)) {
                    farthestPlayer = playerList[i];
                }
            }

            return farthestPlayer;
        }
        
        public static Custom2DController WhoIsFarthestAndClosest(Vector2[] pathPoints, List<Custom2DController> playerList) {
            if (playerList.Count == 0) return null;
            if (pathPoints.Count() <= 0) return playerList.FirstOrDefault();

            List<Vector2> lstAllClosestPoints = new List<Vector2>();

            foreach (var player in playerList) {
                // A one-point path has no segments, so every player maps onto that single point.
                if (pathPoints.Length < 2) lstAllClosestPoints.Add(pathPoints[0]);
                else {
                    List<Vector2> lstclosestPoints = new List<Vector2>();
                    
                    // Projects the player onto every segment and keeps the projection nearest the
                    // player. For example, path (0,0),(10,0),(10,10) and player (12,5) give (10,0)
                    // and (10,5), and (10,5) is kept.
                    for (int i = 0; i < pathPoints.Length-1; i++) {
                        lstclosestPoints.Add(MagicGeometry.ClosestPointOnSegment(pathPoints[i], pathPoints[i+1], player.GetPosition()));
                    }
                    
                    int closestIndex = MagicGeometry.GetIndexOfClosestPoint2D(player.GetPosition(), lstclosestPoints);
                    lstAllClosestPoints.Add(lstclosestPoints[closestIndex]);
                }
            }

            var farthestPlayerPoint = lstAllClosestPoints[0];
            
            for (var i = 1; i < playerList.Count; i++) {
                if (MagicPath.IsFartherOnPath(pathPoints, lstAllClosestPoints[i],
                        farthestPlayerPoint)) {
                    farthestPlayerPoint = lstAllClosestPoints[i];
                }
            }

            // The result can differ from the player whose projection won. It can be null, since
            // GetClosestController skips Invisible and non-GenerateFightZones controllers.
            var bestChoiceController = TordeLinGeometry.GetClosestController(playerList, farthestPlayerPoint);

            return bestChoiceController;
        }
    }
}
