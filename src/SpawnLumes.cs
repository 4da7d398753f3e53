/*
 * Runs as a PlayMaker action that spawns lume effects at a target, in a fixed or random amount,
 * then finishes. Life-and-mana lumes become power-up lumes by a per-lume random roll. Checkpoint
 * lumes get a configured value written into their component.
 */
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;
using System;
using UnityEngine;

[ActionCategory("Magic/Spawning")]
[HutongGames.PlayMaker.Tooltip("Spawn chosen Lume")]
[HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
public class SpawnLumes : FsmStateAction
{
    [RequiredField]
    public FsmOwnerDefault spawnTarget;
    [ObjectType(typeof(EnemyGroundDead.LumeSpawnType))]
    public FsmEnum lumeType;
    public FsmInt lumeCount;
    public FsmInt lumeMinCount;
    public FsmInt lumeMaxCount;
    /// <summary>
    /// When true, the count is random between lumeMinCount and lumeMaxCount; otherwise lumeCount is
    /// used as is.
    /// </summary>
    public FsmBool randomCount;

    public FsmInt checkpointLumeValue;
    /// <summary>
    /// Chance from 0 to 1 that each life-and-mana lume is a power-up lume instead of a life lume.
    /// </summary>
    public FsmFloat powerUpLumeRatio;

    public EnemyGroundDead.LumeSpawnType LumeType => (EnemyGroundDead.LumeSpawnType)this.lumeType.Value;

    public override void OnEnter()
    {
        this.SpawnLume();
        this.Finish();
    }

    void SpawnLume()
    {
        // The owner is resolved by hand: the FSM owner for UseOwner, otherwise the GameObject held
        // in the variable.
        GameObject owner = spawnTarget.OwnerOption == OwnerDefaultOption.UseOwner ? base.Owner : spawnTarget.GameObject.Value;
        if (owner == null)
        {
            return;
        }

        int realCount = 0;

        if (this.randomCount.Value)
        {
            // The integer Random.Range excludes its maximum, so the +1 makes lumeMaxCount
            // reachable. For example, min 2 and max 4 give 2, 3 or 4.
            realCount = UnityEngine.Random.Range(this.lumeMinCount.Value, this.lumeMaxCount.Value + 1);
        }
        else
        {
            realCount = this.lumeCount.Value;
        }

        // A count of zero or less spawns nothing.
        for (int i = 0; i < realCount; i++)
        {
            switch (this.LumeType)
            {
                case EnemyGroundDead.LumeSpawnType.LifeAndMana:

                    // Rolled separately for each lume. For example, a ratio of 0.25 makes about a
                    // quarter of them power-up lumes.
                    if (UnityEngine.Random.value < this.powerUpLumeRatio.Value)
                    {
                        FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumePowerup, owner.transform.position);
                    }
                    else
                    {
                        FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumeLife, owner.transform.position);
                    }

                    break;

                // Lume types other than LifeAndMana and Checkpoint match no case and spawn
                // nothing.
                case EnemyGroundDead.LumeSpawnType.Checkpoint:

                    GameObject sp = FxSpawner.SpawnFx(GlobalParam.FxList.fxReferences.lumeCheckpoint, owner.transform.position);
                    if (sp)
                    {
                        CheckPointLumeOnEnable cpl = sp.GetComponent<CheckPointLumeOnEnable>();
                        if (cpl != null)
                        {
                            // The value is written only when the spawned object has a
                            // CheckPointLumeOnEnable component.
                            cpl.value = this.checkpointLumeValue.Value;
                        }
                    }

                    break;
            }
        }
    }
}
