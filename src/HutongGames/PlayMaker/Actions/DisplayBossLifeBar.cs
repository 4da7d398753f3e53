/*
 * Shows the boss life bar and keeps it filled from one or several targets, read either as
 * CustomBehavior controllers or as Destructible objects. OnEnter resolves the targets from a
 * single variable or an array into one of two lists. It then starts a coroutine on PlayerUI and
 * finishes immediately, so the bar keeps updating after the state has moved on. Each frame the
 * coroutine drops dead or missing targets and averages the remaining health ratios into the bar.
 * It hides the bar once no target is left, the owning FSM's GameObject is gone, or the bar is no
 * longer activated while the game is not paused.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Magic/UI")]
    [HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class DisplayBossLifeBar : FsmStateAction
    {
        public enum ControllerType
        {
            Controller,
            Destructible
        }
        
		/// <summary>
		/// Picks which component is read from the targets, and therefore which list and which
		/// coroutine are used.
		/// </summary>
		public DisplayBossLifeBar.ControllerType controllerType;
        public bool multipleTargets;

        [UIHint(UIHint.Variable)]
        public FsmGameObject controllerObject;
        [UIHint(UIHint.Variable)]
        [ArrayEditor(VariableType.GameObject, "", 0, 0, 65536)]
        public FsmArray controllerObjects;
        public BossLifeBarInfo.BossLifeBarColorType colorType;
        

        /// <summary>
        /// The coroutine is handed this list itself, so it prunes it in place; a later OnEnter
        /// clears and refills the same list.
        /// </summary>
        private readonly List<CustomBehavior> controllers = new List<CustomBehavior>();
        private readonly List<Destructible> destructibles = new List<Destructible>();


        public override void OnEnter()
        {
            controllers.Clear();
            destructibles.Clear();

            if (!multipleTargets)
            {
                GameObject go = controllerObject.Value;
                if (go != null)
                {
                    if (controllerType == ControllerType.Controller)
                    {
                        CustomBehavior cb = go.GetComponent<CustomBehavior>();
                        if (cb != null)
                        {
                            controllers.Add(cb);
                        }
                    }
                    else if (controllerType == ControllerType.Destructible)
                    {
                        Destructible destr = go.GetComponent<Destructible>();
                        if (destr != null)
                        {
                            destructibles.Add(destr);
                        }
                    }
                }
            }
            else
            {
                if (controllerType == ControllerType.Controller && controllerObjects.Length > 0)
                {
                    // Targets without the component add null entries here; the coroutine's first
                    // RemoveAll pass discards them.
                    controllers.AddRange(controllerObjects.Values.OfType<GameObject>().Where(go => go != null).Select(go => go.GetComponent<CustomBehavior>()));
                }

                if (controllerType == ControllerType.Destructible && controllerObjects.Length > 0)
                {
                    destructibles.AddRange(controllerObjects.Values.OfType<GameObject>().Where(go => go != null).Select(go => go.GetComponent<Destructible>()));
                }
            }

            if (controllerType == ControllerType.Controller && controllers.Count > 0)
            {
                // Running on PlayerUI rather than on this action lets the update outlive the
                // state, since Finish follows right after.
                PlayerUI.GetPlayerUI().StartCoroutine(UpdateLifeBar(controllers));
            }

            if (controllerType == ControllerType.Destructible && destructibles.Count > 0)
            {
                PlayerUI.GetPlayerUI().StartCoroutine(UpdateLifeBar(destructibles));
            }

            this.Finish();
        }

        private IEnumerator UpdateLifeBar(List<CustomBehavior> controllersToCheck)
        {
            PlayerUI.GetPlayerUI().ActivateBossLifeBar(true, colorType);

            // A bar that is no longer activated keeps the loop alive only while PauseManager
            // reports a pause.
            while (Fsm != null && Fsm.GameObject && controllersToCheck.Count > 0 && (PlayerUI.GetPlayerUI().bossLifeBarActivated || PauseManager.IsPaused))
            {
                controllersToCheck.RemoveAll(controller => controller == null || controller.IsDead);

                // Controllers with no HealthManager are skipped for this frame but stay in the
                // list.
                List<HealthManager> healthManagers = controllersToCheck.Select(controller => controller.HealthManager).Where(health => health != null).ToList();
                if (healthManagers.Count > 0)
                {
                    float healthRatio = 0f;
                    foreach (HealthManager health in healthManagers)
                    {
                        healthRatio += health.CurrentLifeRatio;
                    }

                    // Plain average of ratios: two bosses at 0.5 and 1.0 give 0.75, whatever their
                    // maximum health.
                    healthRatio /= healthManagers.Count;

                    PlayerUI.GetPlayerUI().UpdateBossLifeBar(healthRatio);
                }

                yield return null;
            }

            // Reached whenever the loop condition fails, so the bar is switched off once tracking
            // ends.
            PlayerUI.GetPlayerUI().ActivateBossLifeBar(false);
        }

        private IEnumerator UpdateLifeBar(List<Destructible> destructiblesToCheck)
        {
            PlayerUI.GetPlayerUI().ActivateBossLifeBar(true, colorType);

            while (Fsm != null && Fsm.GameObject && destructiblesToCheck.Count > 0 && (PlayerUI.GetPlayerUI().bossLifeBarActivated || PauseManager.IsPaused))
            {
                // Destroyed or missing destructibles are dropped from the list before averaging.
                destructiblesToCheck.RemoveAll(destructible => destructible == null || destructible.wasDestroyed);

                if (destructiblesToCheck.Count > 0)
                {
                    float healthRatio = 0f;
                    foreach (Destructible destr in destructiblesToCheck)
                    {
                        // Each destructible's share is its current over maximum health; the sum is
                        // then divided by the count, as for controllers.
                        healthRatio += destr.currentHealth / destr.maxHealth;
                    }

                    healthRatio /= destructiblesToCheck.Count;

                    PlayerUI.GetPlayerUI().UpdateBossLifeBar(healthRatio);
                }

                yield return null;
            }

            PlayerUI.GetPlayerUI().ActivateBossLifeBar(false);
        }

    }
}
