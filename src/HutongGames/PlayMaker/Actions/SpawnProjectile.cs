/*
 * Spawns a projectile prefab from the prefab pool at a spawn point and turns it toward a point
 * that lies distance units along targetDirection. That aim is then handed to the spawned object's
 * Projectile component. The prefab comes from ProjectilePrefab, and the spawned object can be
 * stored in an FSM variable. It runs once in OnEnter and finishes in the same frame. If
 * spawnPoint, distance or targetDirection is unset, or neither prefab source is set, nothing is
 * spawned.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Magic;
using Magic.Helpers;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/LD"),
    Tooltip("Spawn a Projectile."),
    HelpUrl("http://solletia.pbworks.com/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class SpawnProjectile: FsmStateAction
    {
        public FsmGameObject projectile;
        public FsmGameObject spawnPoint;
        public FsmVector3 targetDirection;
        public FsmFloat distance;
        public bool setZToZero;
        public bool flipDependingOnDirection;
        [UIHint(UIHint.Variable)]
        public FsmGameObject storeSpawned;
        public BundleReference projectileBundle = new BundleReference();

        public GameObject ProjectilePrefab
        {
            get
            {
                // A set-up bundle reference takes priority over the projectile variable. With
                // neither set, the result is null.
                if (projectileBundle.IsSetup)
                    return projectileBundle.Prefab;
                else if (!projectile.IsNone)
                    return projectile.Value;

                return null;
            }
        }

        public SpawnProjectile()
        {
        }


        // Code that runs on entering the state.
        public override void OnEnter()
        {
            EffectiveSpawnProjectile();
            Finish();
        }

        public void EffectiveSpawnProjectile()
        {
            //If the spawned Gameobject is not null
            if (!projectile.IsNone || projectileBundle.IsSetup)
            {
                //And the other stuff are not null...
                if (!spawnPoint.IsNone && !distance.IsNone && !targetDirection.IsNone)
                {
                    //Calculating the direction...
                    Vector3 pos = spawnPoint.Value.transform.position;
                    // Converting to Vector2 drops z. Example: spawn point (2,1,0), targetDirection
                    // (-1,0,0) and distance 3 give target (-1,1).
                    Vector2 target = pos + targetDirection.Value * distance.Value;
                    float orientation = MagicGeometry.AngleFromVector2(target - (Vector2)pos, true);

                    if (flipDependingOnDirection)
                    {
                        // In that example, target.x - pos.x is -3, so 180 is added. Mathf.Sign
                        // returns 1 for zero, so a straight vertical aim is never flipped.
                        if (Mathf.Sign(target.x - pos.x) < 0)
                            orientation += 180;
                    }

                    Quaternion rotation = Quaternion.Euler(0, 0, orientation);

                    GameObject spawned = null;

                    spawned = PrefabPool.Instantiate(ProjectilePrefab, pos, rotation);

                    // The storing and the trajectory setup below run only when the pool returned
                    // an object.
                    if (spawned != null)
                    {
                        if (!storeSpawned.IsNone)
                            storeSpawned.Value = spawned;
                        
                        Projectile projectileCs = spawned.GetComponent<Projectile>();
                        if (projectileCs)
                        {
                            TrajectoryParam param = new TrajectoryParam();
                            param.target = target;
                            param.baseTrajectory = param.target - pos;
                            param.setZToZero = setZToZero;
                            param.overrideTarget = false;
                            param.initialForceFactor = 1;
                            
                            if (flipDependingOnDirection)
                            {
                                // Only NeedTarget and InitialForce projectiles are mirrored to
                                // face the target.
                                if (projectileCs.projectileType == Projectile.ProjectileMovementType.NeedTarget || projectileCs.projectileType == Projectile.ProjectileMovementType.InitialForce)
                                {
                                    // The x scale is negated only when its sign disagrees with the
                                    // side the target lies on, so an instance that already faces
                                    // the target is left as it is.
                                    if (Mathf.Sign(target.x - spawned.transform.position.x) != Mathf.Sign(spawned.transform.localScale.x))
                                    {
                                        spawned.transform.localScale = new Vector3(-1 * spawned.transform.localScale.x, spawned.transform.localScale.y, spawned.transform.localScale.z);
                                    }
                                }
                            }
                            else
                            {
                                // Without flipping, the x scale is passed through SetSign(1) in
                                // place of the mirroring branch.
                                spawned.transform.localScale = new Vector3(spawned.transform.localScale.x.SetSign(1), spawned.transform.localScale.y, spawned.transform.localScale.z);
                            }

                            projectileCs.InitTrajectoryParam(param, true, rotation);
                        }
                    }
                }
            }
        }
    }
}
