/*
 * Tracks which objects are inside the owner's 2D collider and sends PlayMaker events when they
 * enter or leave. Awake sets up a CollidingEnumerator on the owner. While the state is active,
 * that component's start and exit callbacks feed TriggerEnter2D and TriggerExit2D. Both callbacks
 * map each hit to its root controller object and keep the set of objects inside in `gameObjects`.
 * That list survives state exits and is pruned on the next OnEnter. OnUpdate drops destroyed
 * entries, treats deactivated ones as exits and, when `sendEventOnReEnter` is set, replays the
 * enter event once per state visit for objects already inside.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;
using Magic.Visual;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    [Tooltip("Check if a gameObject has a controller corresponding to some criteria")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
	public class CheckOnTrigger : FsmStateAction
	{
        /// <summary>
        /// Picks which callbacks the CollidingEnumerator reports: triggers, physical collisions, or
        /// both.
        /// </summary>
        public enum CheckType
        {
            Trigger,
            Collision,
            Both
        }
        public FsmEvent collisionEnterEvent;
        /// <summary>
        /// When true, the enter event fires only for the object that makes the tracked list go from
        /// empty to one entry.
        /// </summary>
        public bool firstColliderOnly;
        public FsmEvent collisionExitEvent;
        /// <summary>
        /// When true, the exit event fires only when the leaving object is the last one tracked.
        /// </summary>
        public bool lastColliderOnly;

        [UIHint(UIHint.Variable)]
        public FsmGameObject storeGameObject;

        /// <summary>
        /// Makes OnUpdate call CheckObject once per state visit for every tracked object, so
        /// objects already inside on entry also raise the enter event.
        /// </summary>
        public bool sendEventOnReEnter;

        public CheckType checkType;
        public ActionCollisionOptions options;

        /// <summary>
        /// When true, Awake copies `options.layers` into the enumerator's mask; otherwise the
        /// enumerator keeps its own mask.
        /// </summary>
        public bool overrideLayerOptions = true;

        /// <summary>
        /// Root objects currently considered inside; it is kept between state visits.
        /// </summary>
        readonly List<GameObject> gameObjects = new List<GameObject>();
        /// <summary>
        /// Objects already replayed by OnUpdate during this state visit; it is cleared in OnExit.
        /// </summary>
        readonly HashSet<GameObject> checkedOnEnter = new HashSet<GameObject>();

        Collider2D myCol;
        CollidingEnumerator colEn;

        public override void Awake()
        {
            // While this flag is set, nothing is configured and `colEn` stays unset, so OnEnter,
            // OnExit and both callbacks do nothing.
            if (MeshBuilderV3.buildInProcess)
                return;

            if (options == null)
                options = new ActionCollisionOptions();

            // Runs even when `options` was just created, so CheckOptions always has colliders
            // initialised for the owner.
            options.InitColliders(Fsm.GameObject);

            myCol = Fsm.GameObject.GetComponent<Collider2D>();
            if (myCol)
            {
                colEn = myCol.gameObject.GetOrAddComponent<CollidingEnumerator>();
                if (colEn)
                {
                    // Both and Collision enable collision reports, and Both and Trigger enable
                    // trigger reports, so Both turns on both flags.
                    colEn.onCollision = checkType == CheckType.Collision || checkType == CheckType.Both;
                    colEn.onTrigger = checkType == CheckType.Trigger || checkType == CheckType.Both;
                    colEn.needToBePlayerOrControlled = false;
                    colEn.testRootObject = false;
                    if (overrideLayerOptions)
                    {
                        colEn.mask.value = options.layers;
                    }
                }
            }
        }

		public override void OnEnter()
        {
            if (colEn)
            {
                // The callbacks are attached only while the state is active; OnExit removes them.
                colEn.StartCollidingEvent += TriggerEnter2D;
                colEn.ExitCollidingEvent += TriggerExit2D;

                // Entries left from an earlier visit are reconciled with what is colliding now. If
                // nothing collides, the whole list is emptied; otherwise only entries absent from
                // `ObjectsColliding` are removed.
                if (gameObjects.Count > 0)
                {
                    if (colEn.GetCollidingObjectCount() == 0)
                    {
                        gameObjects.Clear();
                    }
                    else
                    {
                        for (int i = 0; i < gameObjects.Count; i++)
                        {
                            if (!colEn.ObjectsColliding.AnyCustom((c) => c != null && c == gameObjects[i]))
                            {
                                // The index steps back after RemoveAt so the element that slides
                                // into slot i is still checked.
                                gameObjects.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }

                // Objects already inside are added straight to the list without sending the enter
                // event. Only OnUpdate's replay, when enabled, raises the event for them.
                for (int i = 0; i < colEn.ObjectsColliding.Count; i++)
                {
                    GameObject theObj = GetObject(colEn.ObjectsColliding[i]);
                    if (!gameObjects.Contains(theObj)
                    && options.CheckOptions(colEn.ObjectsColliding[i]))
                    {
                        gameObjects.AddUniqueList(theObj);
                    }
                }
            }
        }

        public override void Reset()
		{
			base.Reset();
			// The list is cleared and `overrideLayerOptions` goes back to its field default of
			// true.
			gameObjects.Clear();
            overrideLayerOptions = true;
        }

		public override void OnExit()
        {
            checkedOnEnter.Clear();
            if (colEn)
            {
                colEn.StartCollidingEvent -= TriggerEnter2D;
                colEn.ExitCollidingEvent -= TriggerExit2D;
            }
        }

        /// <summary>
        /// Handles an enter report: the object is mapped to its root controller, and
        /// already-tracked objects are ignored. Objects that pass the options filter go through
        /// CheckObject, which adds them and may fire the event.
        /// </summary>
        public void TriggerEnter2D(GameObject o = null)
        {
            if (o == null)
                return;

            GameObject theObj = GetObject(o);

            if (!gameObjects.Contains(theObj) 
             && options.CheckOptions(o))
            {
                CheckObject(theObj);
            }
        }

        /// <summary>
        /// Handles an exit report for a tracked object. The list entry is removed one frame later
        /// by WaitAndUnregister rather than here.
        /// </summary>
        public void TriggerExit2D(GameObject o = null)
        {
            if (o == null)
                return;

            GameObject theObj = GetObject(o);

            if (gameObjects.Contains(theObj))
            {
                // An inactive object counts as leaving without re-checking options; an active one
                // must still pass the options filter.
                if (!o.activeInHierarchy || options.CheckOptions(o))
                {
                    // With lastColliderOnly, two tracked objects leaving one after another give a
                    // count of 2 on the first exit and no event. On the second exit the count is 1
                    // and the event fires, once the first object's deferred removal has run.
                    if (!lastColliderOnly || gameObjects.Count == 1)
                    {
                        // Stores the nearest CustomBehavior found upward from the object, or the
                        // object itself when none exists, before firing the event.
                        CustomBehavior comp = theObj.GetComponentInParent<CustomBehavior>();
                        if (comp)
                            storeGameObject.Value = comp.gameObject;
                        else storeGameObject.Value = theObj;

                        TriggerExit();
                    }
                    StartCoroutine(WaitAndUnregister(theObj));
                }
            }
        }

		public override void OnUpdate()
		{
            if (gameObjects == null)
                return;

            for (int i = 0; i < gameObjects.Count; i++)
            {
                // The Unity null check catches destroyed objects, which are removed without an
                // exit event.
                if (!gameObjects[i])
                {
                    gameObjects.RemoveAt(i);
                    i--;
                }
                else if (!gameObjects[i].activeInHierarchy)
                {
                    // A deactivated object gets no exit report from the collider, so it is pushed
                    // through the normal exit path here.
                    TriggerExit2D(gameObjects[i]);
                }
            }

            if (!sendEventOnReEnter)
                return;

            // Each tracked object is replayed at most once per visit, because `checkedOnEnter` is
            // only cleared in OnExit.
            for (int i = 0; i < gameObjects.Count; i++)
            {
                if (!checkedOnEnter.Contains(gameObjects[i]))
                {
                    CheckObject(gameObjects[i]);
                    checkedOnEnter.Add(gameObjects[i]);
                }
            }
        }

        private void TriggerEnter()
        {
            Fsm.Event(collisionEnterEvent);
        }

        private void TriggerExit()
        {
            Fsm.Event(collisionExitEvent);
        }

        /// <summary>
        /// Adds the object and decides whether to fire the enter event. With firstColliderOnly, a
        /// list that was empty reaches a count of 1 and fires. A second object raises the count to
        /// 2 and stays silent.
        /// </summary>
        private void CheckObject(GameObject obj)
        {
            gameObjects.AddUniqueList(obj);

            if (!firstColliderOnly || gameObjects.Count == 1)
            {
                CustomBehavior comp = obj.transform.GetComponentInParent<CustomBehavior>();
                if (comp)
                    storeGameObject.Value = comp.gameObject;
                else storeGameObject.Value = obj;

                TriggerEnter();
            }
        }

        /// <summary>
        /// Returns the root object when the hierarchy root has a Custom2DController; otherwise it
        /// returns the object that was hit. Both overloads resolve to the same object for the same
        /// hit.
        /// </summary>
        private GameObject GetObject(GameObject colObj)
        {
            Custom2DController contr = colObj.transform.root.GetComponent<Custom2DController>();
            GameObject theObj = colObj;
            if (contr != null)
                theObj = contr.gameObject;
            return theObj;
        }

        private GameObject GetObject(Collider2D col)
        {
            Custom2DController contr = col.transform.root.GetComponent<Custom2DController>();
            GameObject theObj = col.gameObject;
            if (contr != null)
                theObj = col.transform.root.gameObject;
            return theObj;
        }

        private IEnumerator WaitAndUnregister(GameObject obj)
        {
            yield return null; // some scripts rely on checking who collided after the wall, we need to wait 1 frame
            gameObjects.Remove(obj);
        }
	}
}
