/*
 * Runs as a PlayMaker action that spawns one coin at the target's position and rotation, but only
 * if the adventure behaviour allows a coin of that size. The spawned coin gets an index from the
 * adventure behaviour and is initialised as a collectible. It then receives an optional impulse
 * and is stored in an FSM variable. The prefab comes from a bundle reference when one is set up,
 * otherwise from a plain FSM GameObject.
 */
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Spawning")]
    [Tooltip("Spawn a Coin")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SpawnCoin : FsmStateAction, IBundleReferences
    {
        public enum CoinType
        {
            small,
            big
        }

        [RequiredField]
        public FsmOwnerDefault target;

        public FsmGameObject toSpawn = new FsmGameObject();
        public BundleReference toSpawnBundle = new BundleReference();
        public CoinType coinType;
        public FsmVector2 forceToAddAtStart;

        [UIHint(UIHint.Variable)]
        public FsmGameObject storeSpawned;

        /// <summary>
        /// A bundle reference that is set up takes priority over toSpawn; with neither set, this
        /// returns null.
        /// </summary>
        public GameObject coinPrefab
        {
            get
            {
                if (this.toSpawnBundle.IsSetup)
                    return this.toSpawnBundle.Prefab;
                else if (!this.toSpawn.IsNone)
                    return this.toSpawn.Value;
                else
                    return null;
            }
        }

        /// <summary>
        /// Builds a new list on each read, holding only toSpawnBundle.
        /// </summary>
        public List<BundleReference> BundleReferences => new List<BundleReference>() { this.toSpawnBundle };

        public override void OnEnter()
        {
            this.SpawnAtPosition();
            this.Finish();
        }

        void SpawnAtPosition()
        {
            GameObject owner = base.Fsm.GetOwnerDefaultTarget(this.target);
            if (owner == null)
            {
                return;
            }

            // The bool passed is true only for big coins, so the spawn permission is asked
            // separately per size.
            if ( ! SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CanSpawnCoin(this.coinType == CoinType.big) )
            {
                return;
            }

            GameObject coinObj = PrefabPool.Instantiate(this.coinPrefab, owner.transform.position, owner.transform.rotation, false, false, false);
            if (coinObj)
            {
                CoinCollectible collectible = coinObj.GetComponent<CoinCollectible>();
                if (collectible)
                {
                    switch (this.coinType)
                    {
                        case CoinType.small:
                            // Small and big coins take their index from separate counters on the
                            // adventure behaviour.
                            collectible.Index = global::SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.CoinSpawned();
                            break;

                        case CoinType.big:
                            collectible.Index = global::SingletonMagic<GlobalGameplayManager>.singleton.adventureBehavior.LargeCoinSpawned();
                            break;
                    }

                    collectible.InitCollectible(null);
                }

                Rigidbody2D itemBRB = coinObj.GetComponent<Rigidbody2D>();

                if (itemBRB)
                {
                    // The impulse is applied once, right after spawning; a coin with no
                    // Rigidbody2D gets no force.
                    itemBRB.AddForce(this.forceToAddAtStart.Value, ForceMode2D.Impulse);
                }

                // Stored only when the spawn succeeded; a failed spawn leaves the previous stored
                // value in place.
                this.storeSpawned.Value = coinObj.gameObject;
            }
        }
    }
}
