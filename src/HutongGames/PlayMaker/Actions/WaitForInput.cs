/*
 * PlayMaker action that waits until a tracked player controller meets an input condition, then may
 * store that controller's GameObject and sends inputCatchedEvent. Controllers come either from
 * every spawned player, kept current through spawn and unspawn messages, or from objects entering
 * and leaving a trigger watched by a CollidingEnumerator. While a controller is tracked, the
 * needed input can be disabled on its input handler, and it is re-enabled when the controller
 * leaves the list. A glyph under the button holder shows the input and fades in while controllers
 * are tracked and out when none are.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;
using static InputVisual;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/WaitFor"), Tooltip("Wait for player input")]
    [HelpUrlAttribute("http://team-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class WaitForInput : FsmStateAction
    {
        public FsmEvent inputCatchedEvent;

        [UIHint(UIHint.Variable)]
        public FsmGameObject storeGameObject;

        public InputType actionNeeded;
        public bool disableNeededInput = true;
        public bool isAxis;
        public float axisValue;
        public InputBehaviorType inputBehaviorType;
        public InputVisual.GlyphEntry.GlyphType glyphType;

        [ObjectType(typeof(Transform))]
        public FsmOwnerDefault UIButtonHolder;
        public bool useCollider;
        public FsmGameObject colliderOwner;

        public ActionCollisionOptions collisionOptions = new ActionCollisionOptions();
        public ControllerConditions controllerConditions = new ControllerConditions();

        /// <summary>
        /// Each controller appears at most once, because AddController checks Contains before
        /// adding.
        /// </summary>
        readonly List<Custom2DController> controllers = new List<Custom2DController>();
        GlyphInfo glyph = new GlyphInfo();

        bool active;
        GameObject buttonDisplay;
        bool initDone;
        Collider2D myCol;
        CollidingEnumerator colEn;
        TextMesh text;
        SpriteRenderer img;
        Coroutine alphaRun;

        /// <summary>
        /// Runs its setup only once per action instance, so the glyph, collider and enumerator
        /// persist across state entries.
        /// </summary>
        private void Init()
        {
            if (!initDone)
            {
                var t = Fsm.GetOwnerDefaultTarget(UIButtonHolder);

                buttonDisplay = InitInputGlyph(t);

                if (useCollider)
                {
                    // The collider comes from colliderOwner when set, otherwise from the FSM's own
                    // GameObject. That object needs a Collider2D, because myCol is used right
                    // after.
                    if (!colliderOwner.IsNone && colliderOwner.Value)
                    {
                        myCol = colliderOwner.Value.GetComponent<Collider2D>();
                        collisionOptions.InitColliders(colliderOwner.Value);
                    }
                    else
                    {
                        myCol = Fsm.GameObject.GetComponent<Collider2D>();
                        collisionOptions.InitColliders(Fsm.GameObject);
                    }

                    // The enumerator reports trigger contacts only, on the hit object rather than
                    // its root, and the collisionOptions layers are ORed into its mask so existing
                    // bits stay.
                    colEn = myCol.gameObject.GetOrAddComponent<CollidingEnumerator>();

                    if (colEn)
                    {
                        colEn.onCollision = false;
                        colEn.onTrigger = true;
                        colEn.needToBePlayerOrControlled = false;
                        colEn.testRootObject = false;
                        colEn.mask.value |= collisionOptions.layers;
                    }
                }


                if (buttonDisplay)
                {
                    img = buttonDisplay.GetComponentInChildren<SpriteRenderer>();
                    // The glyph sprite and text start fully transparent and are shown later by
                    // UpdateInputGlyph.
                    img.color = new Color(img.color.r, img.color.g, img.color.b, 0f);

                    text = buttonDisplay.GetComponentInChildren<TextMesh>();
                    text.color = new Color(text.color.r, text.color.g, text.color.b, 0f);
                }

                initDone = true;
            }
        }

        public override void OnEnter()
        {
            Init();

            controllers.Clear();

            if (colEn)
            {
                // These subscriptions are paired with the unsubscriptions in OnExit, so handlers
                // never stack across entries.
                colEn.StartCollidingEvent += TriggerEnter2D;
                colEn.ExitCollidingEvent += TriggerExit2D;
            }

            if (!useCollider)
            {
                AddPlayers();

                EventManager.AddListener(CustomMessage.PlayerSpawned, OnPlayerSpawn);

                UpdateInputGlyph();
            }

            // The unspawn listener is registered in both modes, so a dead player is dropped even
            // in collider mode.
            EventManager.AddListener(CustomMessage.PlayerUnspawned, OnPlayerDeath);
            active = true;

            // Objects already inside the trigger when the state starts raise no enter event, so
            // they are added here.
            if (useCollider)
            {
                foreach (GameObject g in colEn.ObjectsColliding)
                {
                    Custom2DController c = g.transform.GetComponentInParent<Custom2DController>();

                    if (!controllers.Contains(c) && collisionOptions.CheckOptions(g))
                    {
                        AddController(c);
                        UpdateInputGlyph();
                    }
                }
            }

            // reset collider if already touching
            if (useCollider && myCol && myCol.enabled)
            {
                myCol.enabled = !myCol.enabled;
                myCol.enabled = !myCol.enabled;
            }

            // The coroutine loops while active is true, and OnExit clears that flag so the loop
            // stops on its next pass.
            StartCoroutine(Update());
        }

        public override void OnExit()
        {
            ClearGlyph(buttonDisplay);

            for (int i = controllers.Count - 1; i >= 0; i--)
            {
                RemoveController(controllers[i]);
            }
            EventManager.RemoveListener(CustomMessage.PlayerSpawned, OnPlayerSpawn);
            EventManager.RemoveListener(CustomMessage.PlayerUnspawned, OnPlayerDeath);

            if (colEn)
            {
                colEn.StartCollidingEvent -= TriggerEnter2D;
                colEn.ExitCollidingEvent -= TriggerExit2D;
            }
            active = false;
        }

        public IEnumerator Update()
        {
            while (active)
            {
                // With no controllers, the loop waits one extra frame and then runs checks that
                // find nothing to do.
                if (controllers.Count() == 0)
                {
                    yield return null;
                }

                int removeCpt = 0;

                //test if controllers should be removed from list
                for (int i = 0; i < controllers.Count; i++)
                {
                    // Destroyed, invisible or dead controllers are dropped. Any that still exist
                    // get their input re-enabled and reset first.
                    if (controllers[i] == null || controllers[i].Invisible || controllers[i].IsDead)
                    {
                        if (controllers[i])
                        {
                            controllers[i].inputHandler.SetDisabledInputValue(actionNeeded, DisabledType.none);
                            controllers[i].inputHandler.SetInputValue(actionNeeded, false);
                        }
                        controllers.RemoveAt(i);
                        // Stepping i back offsets the shift from RemoveAt. For example, removing
                        // index 1 of three moves the former index 2 into slot 1, which is checked
                        // next.
                        i--;
                        removeCpt++;
                    }
                }

                // update input glyph to be sure
                if (removeCpt > 0)
                {
                    UpdateInputGlyph();
                }

                // test button input
                for (int i = 0; i < controllers.Count; i++)
                {
                    // Axis mode checks against axisValue through AxisInputParameters, while button
                    // mode passes null.
                    if (controllers[i].inputHandler.IsInputConditionRespected(actionNeeded,
                        isAxis ? new AxisInputParameters(axisValue) : null, inputBehaviorType))
                    {
                        if (controllerConditions.AreConditionsRespected(controllers[i]))
                        {
                            if (!isAxis)
                            {
                                // For buttons, the consumed input is reset to false so the same
                                // press is not read again.
                                controllers[i].inputHandler.SetInputValue(actionNeeded, false);
                            }

                            if (!storeGameObject.IsNone)
                            {
                                storeGameObject.Value = controllers[i].gameObject;
                            }

                            // Only the first controller that meets both conditions triggers the
                            // event, and the break skips the rest.
                            Fsm.Event(inputCatchedEvent);
                            break;
                        }
                    }
                }

                yield return null;
            }
        }

        public void TriggerEnter2D(GameObject o = null)
        {
            if (useCollider && collisionOptions.CheckOptions(o))
            {
                // GetComponentInParent may find no controller, and AddController ignores null.
                AddController(o.transform.GetComponentInParent<Custom2DController>());
                UpdateInputGlyph();
            }
        }

        public void TriggerExit2D(GameObject o = null)
        {
            if (useCollider && collisionOptions.CheckOptions(o))
            {
                RemoveController(o.transform.GetComponentInParent<Custom2DController>());
                UpdateInputGlyph();
            }
        }

        private void OnPlayerSpawn(object obj)
        {
            AddPlayers();

            UpdateInputGlyph();
        }

        private void OnPlayerDeath(object obj)
        {
            // A sender that is not a Custom2DController gives null, which RemoveController
            // ignores.
            Custom2DController cont = obj as Custom2DController;

            RemoveController(cont);

            UpdateInputGlyph();
        }

        private void AddPlayers()
        {
            foreach (Custom2DController controller in PlayerNetSpawner.SpawnedPlayers)
            {
                AddController(controller);
            }

            UpdateInputGlyph();
        }

        private void AddController(Custom2DController controller)
        {
            if (controller != null && controller.inputHandler != null && !controllers.Contains(controller))
            {
                controllers.Add(controller);

                // The input stays disabled at DisabledType.high while the controller is tracked,
                // and RemoveController sets it back to none.
                if (disableNeededInput)
                    controller.inputHandler.SetDisabledInputValue(actionNeeded, DisabledType.high);
            }
        }

        private void RemoveController(Custom2DController controller)
        {
            // List.Remove returns false for controllers that are not tracked, so their input
            // handlers are never touched.
            if (controller != null && controllers.Remove(controller))
            {
                controller.inputHandler.SetDisabledInputValue(actionNeeded, DisabledType.none);
                if (disableNeededInput)
                    controller.inputHandler.SetInputValue(actionNeeded, false);
            }
        }

        private void UpdateInputGlyph()
        {
            if (buttonDisplay == null)
            {
                return;
            }

            // Any running fade on GlobalGameplayManager is stopped before a new one starts, so two
            // alpha coroutines never run at once.
            if (controllers.AnyCustom())
            {
                GetGlyph(glyph, controllers.FirstCustom().PlayerInput,
                    actionNeeded, isAxis, glyphType);

                ChangeSpriteAndSize(glyph, img, text);

                if (alphaRun != null)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.StopCoroutine(alphaRun);
                }
                alphaRun = ChangeImageSpriteAndTextAlpha(alphaRun, img, text, 10f, 1f, false);
            }
            else
            {
                if (alphaRun != null)
                {
                    SingletonMagic<GlobalGameplayManager>.singleton.StopCoroutine(alphaRun);
                }
                alphaRun = ChangeImageSpriteAndTextAlpha(alphaRun, img, text, 10f, 0f, true);
            }
        }
    }
}
