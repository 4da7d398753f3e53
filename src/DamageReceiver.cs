/*
 * Lets a secondary object pass hits on to fightComp when the attacker's layer is in shouldBeHitBy,
 * and optionally spawns an fx on itself.
 */
using Magic.Helpers;
using UnityEngine;

public class DamageReceiver : MonoBehaviour
{
    public LayerMask shouldBeHitBy;
    public FightComponent fightComp;
    [FxName]
    public string additionnalFxOnMeOnHit;

    public void SpawnFxOnMe()
    {
        if(!string.IsNullOrEmpty(additionnalFxOnMeOnHit))
        {
            FxSpawner.SpawnFx(additionnalFxOnMeOnHit, transform.position, transform.rotation, true);
        }
    }
}
