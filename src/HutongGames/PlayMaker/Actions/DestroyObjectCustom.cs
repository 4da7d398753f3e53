/*
 * Releases the target through PrefabPool.Release, either at once or after `delay` seconds, passing
 * `forceDestroy` so a pooled object can be destroyed instead of returned. The delayed release runs
 * as a coroutine on the GlobalGameplayManager singleton, so it keeps running after this action
 * finishes. Exceptions are logged by message, and the action finishes in every case.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Magic.Helpers;
using System.Collections;
using Magic;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/References")]
    [Tooltip("Destroy object or release it if pooled")]
    public class DestroyObjectCustom : FsmStateAction
    {
        public FsmOwnerDefault target;
        public FsmFloat delay;
        [Tooltip("Forces the object to be destroyed even if it is pooled")]
        public FsmBool forceDestroy;

        public override void OnEnter()
        {
            try
            {
                var go = Fsm.GetOwnerDefaultTarget(target);
                if (go != null)
                {
                    // Only a delay variable set to None releases at once; an assigned delay, even
                    // 0, goes through the coroutine.
                    if (delay.IsNone)
                    {
                        PrefabPool.Release(go, forceDestroy.Value);
                    }
                    else
                    {
                        SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(DelayedDestroy(delay.Value, go));
                    }
                }
            }
            catch (Exception ex)
            {
                MagicDebug.DebugLogError(ex.Message);
            }

            Finish();
        }

        IEnumerator DelayedDestroy(float time, GameObject toDestroy)
        {
            yield return new WaitForSeconds(time);
            // `forceDestroy` is read when the wait ends, so a change made during the delay still
            // takes effect.
            PrefabPool.Release(toDestroy, forceDestroy.Value);
        }
    }
}
