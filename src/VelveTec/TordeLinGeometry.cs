/*
 * Static helpers that answer spatial questions about lists of Custom2DController. They find the
 * center of the on-screen players, the controller nearest a point (optionally favouring grabbable
 * enemies or PVP targets), orderings by distance or side, and the indices of the extreme x or y
 * positions. GetCenterOfPlayers reads player lists from PlayerNetSpawner and camera state from the
 * PlayerCamera singleton, and falls back on GetClosestController when no player is on screen. The
 * nearest-controller searches switch between a controller's own transform and its graphics
 * transform depending on PlayerNetSpawner.isOnline. Most distances are squared, since they are
 * only compared.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Magic;
using Magic.Helpers;

namespace VelveTec {
    
    public static class TordeLinGeometry {
        /// <summary>
        /// Averages the positions of players inside the camera view, skipping god-mode players when
        /// alsoGodMode is false. For example, on-screen players at (0,0) and (4,2) give (2,1). With
        /// nobody on screen it returns the qualifying player nearest the camera, or the camera
        /// position.
        /// </summary>
        public static Vector3 GetCenterOfPlayers(bool alsoDeadPlayers = false, bool alsoGodMode = true) {
            // Before the first players spawn, it returns a far-away sentinel with float.MaxValue
            // in x and y; z is 0 after the Vector2 to Vector3 conversion.
            if (!PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned) return new Vector2(float.MaxValue, float.MaxValue);
            
            // alsoDeadPlayers selects the list that also contains dead players.
            var playerList = alsoDeadPlayers ? PlayerNetSpawner.SpawnedPlayersAndDeadPlayers : PlayerNetSpawner.SpawnedPlayers;
            
            var center = Vector3.zero;
            // The camera position is read once because it serves both as the reference for the
            // nearest-player fallback and as the last fallback.
            Vector2 cameraPos = SingletonNoEdit<PlayerCamera>.singleton.GetCameraCompPosition();
            int count = 0;
            
            for (int i = 0; i < playerList.Count; i++) {
                // continue if playerGodMode and not counting god
                if (!alsoGodMode && playerList[i].stateMachine.IsStateActive("GodMode")) continue;
                // continue if player not in camera
                if (!SingletonNoEdit<PlayerCamera>.singleton.IsInCamera(playerList[i].transform.position)) continue;
                // Only players passing both filters are counted, so off-screen players never weigh
                // on the average.
                count++;
                
                center += playerList[i].transform.position;
            }
            
            if (count > 0) {
                center /= count;
            }
            else {
                // GetClosestController skips destroyed, Invisible and non-GenerateFightZones
                // controllers, so it can return null even with players present; the camera
                // position is used then.
                if (playerList.Count > 0) {
                    // general center of level if all players out
                    Custom2DController centerCont = TordeLinGeometry.GetClosestController(playerList, cameraPos);
                    center = centerCont != null ? (Vector2) centerCont.transform.position : cameraPos;
                }
                else {
                    center = cameraPos; 
                }
            }
            
            return center;
        }

        /// <summary>
        /// Extension that tests whether this collider contains the current player center; god-mode
        /// players count because alsoGodMode keeps its default.
        /// </summary>
        public static bool OverlapCenterOfPlayers(this Collider2D me, bool alsoDeadPlayers = false) {
            return me.OverlapPoint(GetCenterOfPlayers(alsoDeadPlayers));
        }

        /// <summary>
        /// Sorts the list in place, nearest first, by squared distance from each root bone to
        /// position; a null or empty list is left untouched and the ref is never reassigned.
        /// </summary>
        public static void SortControllersClosest(ref List<Custom2DController> arrayToSort, Vector2 position) {
            if (arrayToSort != null && arrayToSort.Count > 0) {
                arrayToSort.Sort(delegate(Custom2DController a, Custom2DController b) {
                    return (Vector2.SqrMagnitude((Vector2) a.GetRootBonePosition() - position)).CompareTo(Vector2.SqrMagnitude((Vector2) b.GetRootBonePosition() - position));
                });
            }
        }

        /// <summary>
        /// Linear scan returning the controller whose transform is nearest position. It returns
        /// null when the list is empty or every entry is skipped. A tie keeps the earlier entry
        /// because the comparison is strict.
        /// </summary>
        public static Custom2DController GetClosestController(this List<Custom2DController> controllerList, Vector2 position) {
            float minDist = float.MaxValue;
            Custom2DController closestController = null;

            for (int i = 0; i < controllerList.Count; i++) {
                // Unity's bool conversion treats destroyed objects as false, so those entries are
                // skipped along with Invisible ones and those without fight zones.
                if (!controllerList[i] || controllerList[i].Invisible || !controllerList[i].GenerateFightZones) continue;

                float dist;
                if (PlayerNetSpawner.isOnline) {
                    // en online, les redInstance ne sont pas là donc on a besoin des transforms des vrais graphismes
                    dist = Vector2.SqrMagnitude((Vector2) controllerList[i].graphics.GetComponent<Transform>().position - position);
                }
                else {
                    dist = Vector2.SqrMagnitude((Vector2) controllerList[i].GetComponent<Transform>().position - position);
                }

                if (dist < minDist) {
                    closestController = controllerList[i];
                    minDist = dist;
                }
            }

            return closestController;
        }

        /// <summary>
        /// Picks the nearest controller within grab range of me, with one exception: a non-player
        /// candidate (GetIsPlayerOrControlled false) replaces a chosen player regardless of
        /// distance. Distance is measured from me.Transform.position, while the range test uses
        /// myPos, which adds VisualCenterOffset.
        /// </summary>
        public static Custom2DController GetClosestControllerPrioEnemy(List<Custom2DController> controllerList, PlayerControllerCustom me) {
            var myPos = me.Transform.position + (Vector3) me.VisualCenterOffset;

            float minDist = float.MaxValue;
            Custom2DController closestController = null;

            for (int i = 0; i < controllerList.Count; i++) {
                if (controllerList[i].Invisible || !controllerList[i].GenerateFightZones) continue;

                float dist;
                if (PlayerNetSpawner.isOnline) {
                    // en online, les redInstance ne sont pas là donc on a besoin des transforms des vrais graphismes
                    dist = Vector2.SqrMagnitude((Vector2) (controllerList[i].graphics.transform.position - me.Transform.position));
                }
                else {
                    dist = Vector2.SqrMagnitude((Vector2) (controllerList[i].transform.position - me.Transform.position));
                }

                // An entry is considered only if nothing is chosen yet, the current choice is a
                // player or controlled controller, or the entry itself is not one; once a
                // non-player is chosen, players are ignored.
                if (closestController == null || closestController.GetIsPlayerOrControlled() ||
                    (!controllerList[i].GetIsPlayerOrControlled())) {
                    // Accepts an entry that is closer, or one that upgrades a player choice to a
                    // non-player even when farther.
                    if (dist < minDist ||
                        (closestController != null && closestController.GetIsPlayerOrControlled() && !controllerList[i].GetIsPlayerOrControlled())) {

                        // The range test uses the first CharacterCollider if that array exists,
                        // otherwise the first PhysicColComp collider; bounds.ClosestPoint measures
                        // to the nearest point of that box, not its center.
                        Collider2D charCol =
                            controllerList[i].CharacterCollider != null ? controllerList[i].CharacterCollider.FirstOrDefault() : null;
                        if (!charCol) charCol = controllerList[i].PhysicColComp.FirstOrDefault();

                        var enemyPos = charCol.bounds.ClosestPoint(myPos) - myPos;
                        // A target on the side the sprite faces gets full range, while one behind
                        // has both limits scaled by backwardGrabDistRatio. For example,
                        // grabXMaxDistance 2, ratio 0.5 and a target 1.5 behind give a limit of 1,
                        // so it is rejected.
                        var xRatio = Mathf.Sign(enemyPos.x) == me.GetSpriteDirection() ? 1f : GlobalGameParam.singleton.backwardGrabDistRatio;

                        // minDist only drops when an entry is accepted, so a nearer out-of-range
                        // controller does not block a farther one in range.
                        if (Mathf.Abs(enemyPos.x) < me.grabXMaxDistance * xRatio && Mathf.Abs(enemyPos.y) < me.grabYMaxDistance * xRatio) {
                            closestController = controllerList[i];
                            minDist = dist;
                        }
                    }
                }
            }

            return closestController;
        }

        /// <summary>
        /// Returns the controller whose transform is nearest position, among entries other than
        /// myController that myController can PVP hit, or null if none.
        /// </summary>
        public static Custom2DController GetClosestControllerPVP(this List<Custom2DController> controllerList, Vector2 position, Custom2DController myController) {
            float minDist = float.MaxValue;
            Custom2DController closestController = null;

            foreach (var contr in controllerList) {
                if (contr != myController && myController.CanPVPHitThisController(contr)) {
                    float dist = Vector2.SqrMagnitude((Vector2) contr.transform.position - position);

                    if (dist < minDist) {
                        closestController = contr;
                        minDist = dist;
                    }
                }
            }

            return closestController;
        }

        /// <summary>
        /// Uses the same filter as GetClosestControllerPVP but returns every match, in list order,
        /// in a new list; an empty input gives an empty list.
        /// </summary>
        public static List<Custom2DController> GetAllEnemyControllersPVP(this List<Custom2DController> controllerList, Custom2DController myController) {
            List<Custom2DController> lstControl = new List<Custom2DController>();
            
            foreach (var contr in controllerList) {
                if (contr != myController && myController.CanPVPHitThisController(contr)) {
                    lstControl.Add(contr);
                }
            }

            return lstControl;
        }

        /// <summary>
        /// Builds a new list, leaving the input unchanged, of controllers whose root bone lies on
        /// the dir side of position, sorted by squared distance of GetPosition. Null or empty input
        /// gives an empty list.
        /// </summary>
        public static List<Custom2DController> SortControllersClosestAndInGoodDirection(List<Custom2DController> arrayToSort, Vector2 position, float dir) {
            List<Custom2DController> lstControl = new List<Custom2DController>();
            
            if (arrayToSort != null && arrayToSort.Count > 0) {
                
                foreach (var obj in arrayToSort) {
                    lstControl.Add(obj);
                }
                
                // Mathf.Sign returns only 1 or -1 (1 for zero), so a root bone exactly at
                // position.x counts as the +1 side and any dir other than ±1 removes every entry.
                lstControl.RemoveAll(contr => Mathf.Sign(contr.GetRootBonePosition().x - position.x) != dir);
                
                lstControl.Sort(delegate(Custom2DController a, Custom2DController b) {
                    float sqrMagnitude = Vector2.SqrMagnitude((Vector2) a.GetPosition() - position);
                    return sqrMagnitude.CompareTo(Vector2.SqrMagnitude((Vector2) b.GetPosition() - position));
                });
            }

            return lstControl;
        }

        /// <summary>
        /// Returns the index of the nearest non-null controller, by transform position, on the dir
        /// side of position, following the same Mathf.Sign rule; currentIndex always equals i.
        /// </summary>
        public static int GetControllerIndexClosestAndInGoodDirection(List<Custom2DController> arrayToSort, Vector2 position, float dir) {
            // Returns -1 when nothing matches or the list is empty.
            int indexBestChoice = -1;
            
            int currentIndex = -1;
            float minDist = float.MaxValue;
            
            for (int i = 0; i < arrayToSort.Count; i++) {
                currentIndex ++;
                
                if (!arrayToSort[i]) continue;
                
                var curpos = (Vector2) arrayToSort[i].GetTransformPosition();
                // For example, with position (0,0), dir -1 and entries at x = 3, -2, -1, entry 0
                // is skipped and index 2 wins.
                if (Mathf.Sign(curpos.x - position.x) != dir) continue;
                    
                var dist = Vector2.SqrMagnitude(curpos - position);
                
                if (dist < minDist) {
                    minDist = dist;
                    indexBestChoice = currentIndex;
                }
            }
            
            return indexBestChoice;
        }
        
        /// <summary>
        /// Sorts in place by plain absolute x distance of the root bone from positionX; the local
        /// named sqrMagnitude holds that unsquared difference.
        /// </summary>
        public static void SortControllersClosestOnlyX(ref List<Custom2DController> arrayToSort, float positionX) {
            if (arrayToSort.Count > 0) {
                arrayToSort.Sort(delegate(Custom2DController a, Custom2DController b) {
                    var vect3Pos = a.GetRootBonePosition();
                    var diff = Mathf.Abs(vect3Pos.x - positionX);
                    float sqrMagnitude = diff;
                    return sqrMagnitude.CompareTo(Mathf.Abs(b.GetRootBonePosition().x - positionX));
                });
            }
        }
        
        /// <summary>
        /// Writes the indices of the smallest and largest transform x; ties keep the first index.
        /// An empty list leaves both refs as the caller set them, and a single entry sets both to
        /// 0. For example, x = [3, -1, 5, -1] gives min 1 and max 2.
        /// </summary>
        public static void GetMinAndMaxXindex(List<Custom2DController> arrayToSort, ref int minXIndex, ref int maxXIndex) {
            int count = arrayToSort.Count;
            
            // check for empty list
            if (count <= 0) {
                return;
            }

            // handle single element list
            if (count == 1) {
                minXIndex = maxXIndex = 0;
                return;
            }

            int minIndex = 0;
            int maxIndex = 0;
            float minX = float.MaxValue;
            float maxX = float.MinValue;

            for (int i = 0; i < count; i++) {
                float x = arrayToSort[i].GetTransformPosition().x;

                if (x < minX) {
                    minX = x;
                    minIndex = i;
                }

                if (x > maxX) {
                    maxX = x;
                    maxIndex = i;
                }
            }

            minXIndex = minIndex;
            maxXIndex = maxIndex;
        }
        
        /// <summary>
        /// Works like GetMinAndMaxXindex, with the same empty, single-entry and tie rules, on
        /// transform y.
        /// </summary>
        public static void GetMinAndMaxYindex(List<Custom2DController> arrayToSort, ref int minYIndex, ref int maxYIndex) {
            int count = arrayToSort.Count;
            
            // check for empty list
            if (count <= 0) {
                return;
            }

            // handle single element list
            if (count == 1) {
                maxYIndex = minYIndex = 0;
                return;
            }

            int minIndex = 0;
            int maxIndex = 0;
            float minY = float.MaxValue;
            float maxY = float.MinValue;

            for (int i = 0; i < count; i++) {
                float y = arrayToSort[i].GetTransformPosition().y;

                if (y < minY) {
                    minY = y;
                    minIndex = i;
                }

                if (y > maxY) {
                    maxY = y;
                    maxIndex = i;
                }
            }

            minYIndex = minIndex;
            maxYIndex = maxIndex;
        }

        /// <summary>
        /// Y counterpart of SortControllersClosestOnlyX, comparing absolute y differences of root
        /// bones.
        /// </summary>
        public static void SortControllersClosestOnlyY(ref List<Custom2DController> arrayToSort, float positionY) {
            if (arrayToSort.Count > 0) {
                arrayToSort.Sort(delegate(Custom2DController a, Custom2DController b) {
                    var vect3Pos = a.GetRootBonePosition();
                    var diff = Mathf.Abs(vect3Pos.y - positionY);
                    float sqrMagnitude = diff;
                    return sqrMagnitude.CompareTo(Mathf.Abs(b.GetRootBonePosition().y - positionY));
                });
            }
        }

        /// <summary>
        /// Returns the index of the entry whose enemy is nearest position in x alone, among entries
        /// with both enemy and enemyFight set and an enemySizeType equal to size, or -1 if none
        /// qualifies.
        /// </summary>
        public static int GetClosestIndexExcludeOtherSizes(List<VisibleObjectAndEnemyFight> VisibleObjects, Vector2 position, EnemySizeType size) {
            if (VisibleObjects == null || VisibleObjects.Count < 1) return -1;
            
            int rtnIndex = -1;
            float minDist = float.MaxValue;

            for (int i = 0; i < VisibleObjects.Count; i++) {
                
                if (VisibleObjects[i].enemy && VisibleObjects[i].enemyFight) {

                    var dist = Mathf.Abs(VisibleObjects[i].enemy.transform.position.x - position.x);
                    
                    // minDist only drops for matching sizes, so a nearer enemy of another size
                    // cannot hide a farther matching one.
                    if (dist < minDist) {
                        if (VisibleObjects[i].enemyFight.enemySizeType == size) {
                            rtnIndex = i;
                            minDist = dist;
                        }
                    }
                }
            }

            return rtnIndex;
        }
    }
}
