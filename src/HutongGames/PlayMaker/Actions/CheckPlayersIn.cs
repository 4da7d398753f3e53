/*
 * Sends `atLeastOnePlayerEvent` or `noPlayersEvent` depending on whether a living player is inside
 * the owner's trigger collider. Awake makes the CollidingEnumerator report only player triggers
 * and moves the owner onto the "OnlyPlayerGround" layer. OnEnter tests once. If that sends nothing
 * and only one of the two events is assigned, it either waits for the first trigger start or
 * starts polling at once. Polling runs CheckPlayersInCollider every `checkEvery` seconds. OnExit
 * removes the subscription and stops the polling coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    [Tooltip("Check if there is at least one player inside")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class CheckPlayersIn : FsmStateAction
    {
        public FsmEvent atLeastOnePlayerEvent;
        public FsmEvent noPlayersEvent;

        /// <summary>
        /// Read only in Awake to build the cached WaitForSeconds, so changing it afterwards does
        /// not change the polling interval.
        /// </summary>
        public float checkEvery = 0.3f;
        /// <summary>
        /// When true, a player counts as inside if its visual centre point lies in the collider.
        /// When false, the player's first physics collider must touch it.
        /// </summary>
        public bool onlyCheckPos = true;
        /// <summary>
        /// Limits the test to the player the camera reports as its farthest target controller.
        /// </summary>
        public bool onlyMostAdvancedPlayer = true;

        Collider2D myCol;
        CollidingEnumerator colEn;
        Coroutine checkRunning;
        WaitForSeconds wait;

        /// <summary>
        /// Restores only `onlyMostAdvancedPlayer`; the other fields keep their values.
        /// </summary>
        public override void Reset()
        {
            onlyMostAdvancedPlayer = true;
        }

        public override void Awake()
        {
            wait = new WaitForSeconds(checkEvery);
            myCol = Fsm.GameObject.GetComponent<Collider2D>();
            if (myCol)
            {
                colEn = myCol.gameObject.GetOrAddComponent<CollidingEnumerator>();
                if (colEn)
                {
                    colEn.onCollision = false;
                    colEn.onTrigger = true;
                    colEn.needToBePlayerOrControlled = true;
                    colEn.testRootObject = true;
                    // Only the "Player" layer bit is set in the mask, so the enumerator reports
                    // nothing from other layers.
                    colEn.mask = 1 << LayerMask.NameToLayer("Player");
                    myCol.gameObject.layer = LayerMask.NameToLayer("OnlyPlayerGround");
                }
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (colEn)
            {
                // CheckPlayersInCollider returns true only when it sent an event. In that case no
                // subscription or coroutine is set up.
                if (!CheckPlayersInCollider())
                {
                    if(noPlayersEvent == null && atLeastOnePlayerEvent != null) // does we only need to know if at least one player entered ?
                    {
                        colEn.StartCollidingEvent += StartRoutine;
                    }
                    else if(noPlayersEvent != null && atLeastOnePlayerEvent == null) // does we only need to know when no players ?
                    {
                        checkRunning = StartCoroutine(CheckStillPlayers());
                    }
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (colEn)
                colEn.StartCollidingEvent -= StartRoutine;

            if(checkRunning != null)
                StopCoroutine(checkRunning);
        }

        /// <summary>
        /// Unsubscribes itself first, so only the first trigger start launches the polling loop;
        /// the reported object is not used.
        /// </summary>
        public void StartRoutine(GameObject o = null)
        {
            colEn.StartCollidingEvent -= StartRoutine;
            checkRunning = StartCoroutine(CheckStillPlayers());
        }

        /// <summary>
        /// Runs until OnExit stops it through `checkRunning`; each pass waits on the same cached
        /// WaitForSeconds.
        /// </summary>
        IEnumerator CheckStillPlayers()
        {
            while (true)
            {
                CheckPlayersInCollider();
                yield return wait;
            }
        }

        /// <summary>
        /// Scans all active hardware controllers for a qualifying player and stops at the first
        /// match. It returns true only when it sent an event. A match with no
        /// `atLeastOnePlayerEvent` assigned returns false, and so does a miss with no
        /// `noPlayersEvent`.
        /// </summary>
        private bool CheckPlayersInCollider()
        {
            if (myCol)
            {
                bool hasOne = false;
                List<HardwareControllerAndInfo> hardControllers = PlayerNetSpawner.ActiveHardwareController;
                for (int i = 0; i < hardControllers.Count; i++)
                {
                    // Skips entries with no spawned player and dead players. With
                    // onlyMostAdvancedPlayer set, it also skips every player except the camera's
                    // farthest target.
                    if (hardControllers[i] == null
                     || hardControllers[i].spawnedPlayer == null 
                     || hardControllers[i].spawnedPlayer.IsDead
                     || (onlyMostAdvancedPlayer && SingletonNoEdit<PlayerCamera>.singleton.farthestTargetController != hardControllers[i].spawnedPlayer))
                        continue;

                    if (onlyCheckPos)
                    {
                        // The tested point is the player position as a Vector2 plus its
                        // VisualCenterOffset.
                        if (myCol.OverlapPoint((Vector2)hardControllers[i].spawnedPlayer.GetPosition() + hardControllers[i].spawnedPlayer.VisualCenterOffset))
                        {
                            hasOne = true;
                            break;
                        }
                    }
                    else
                    {
                        // Uses the first physics collider; if the player has none, it falls back
                        // to the same centre-point test.
                        Collider2D pCol = hardControllers[i].spawnedPlayer.PhysicColComp.FirstOrDefault();
                        if (pCol != null)
                        {
                            if (myCol.IsTouching(pCol))
                            {
                                hasOne = true;
                                break;
                            }
                        }
                        else if (myCol.OverlapPoint((Vector2)hardControllers[i].spawnedPlayer.GetPosition() + hardControllers[i].spawnedPlayer.VisualCenterOffset))
                        {
                            hasOne = true;
                            break;
                        }
                    }
                }

                if (hasOne)
                {
                    if (atLeastOnePlayerEvent != null)
                    {
                        Fsm.Event(atLeastOnePlayerEvent);
                        return true;
                    }
                }
                else if (noPlayersEvent != null)
                {
                    Fsm.Event(noPlayersEvent);
                    return true;
                }
            }
            return false;
        }
    }
}
