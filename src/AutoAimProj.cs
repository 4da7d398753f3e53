/*
 * Steers a projectile toward the nearest enemy. OnEnable resets state and defers Init by one
 * frame. Init picks the closest enemy within maxDistSqr from the EnemiesManager list, then either
 * switches the rigidbody to custom homing (homing drag, no initial force) or falls back to
 * NoTargetInit's straight launch. The Projectile component is enabled one fixed frame after Init.
 * FixedUpdate then pushes the body forward and turns it toward the target, and drops back to
 * straight flight once the target is destroyed or deactivated.
 */
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;
using Rewired;
using Magic.Helpers;

public class AutoAimProj : MonoBehaviour
{


    [Header("Links")]
    public Projectile proj;
    public Rigidbody2D rigid;
    public bool onlyLavaAndLightEnemies;

    bool customMove;
    GameObject target;
    public float moveSpeedBonus { get; set; }

    [Header("Values")]
    public float maxDistSqr = 5625;
    public float noTargetSpeed = 200;

    [Header("Move")]
    public float moveSpeed = 100;
    /// <summary>
    /// The largest rotation, in degrees, applied in one fixed step while homing.
    /// </summary>
    public float angleMove = 10;
    public float moveDrag = 20;
    public float noTargetDrag = 1;
    public bool basedOnRight = true;


    public void OnEnable()
    {
        // Cleared here and read later by NoTargetInit and FixedUpdate. Because Init runs one frame
        // later, a bonus assigned right after enabling still reaches the launch force.
        moveSpeedBonus = 0;
        target = null;
        customMove = false;
        Magic.Helpers.MagicUtility.RunAfterOneFrame(this, Init);
    }
    public void OnDisable()
    {
        // Projectile stays off until Init has chosen the drag, the rotation mode and initialForce.
        proj.enabled = false;
    }

    void Init()
    {
        List<GameObject> enemies;
        if (!onlyLavaAndLightEnemies)
        {
            enemies = SingletonMagic<EnemiesManager>.singleton.GetAllEnemies(false);
        }
        else
        {
            enemies = SingletonMagic<EnemiesManager>.singleton.GetAllLavaEnemies(false);
        }

        if (enemies.Count > 0)
        {
            target = enemies.FirstCustom();
            float closestDistSqr = (target.transform.position - transform.position).sqrMagnitude;
            for (int i = 1; i < enemies.Count; i++)
            {
                float distSqr = (enemies[i].transform.position - transform.position).sqrMagnitude;
                if (distSqr < closestDistSqr)
                {
                    closestDistSqr = distSqr;
                    target = enemies[i];
                }
            }
            if(closestDistSqr > maxDistSqr)
            {
                target = null;
            }
        }

        if (target && target.activeInHierarchy)
        {
            rigid.drag = moveDrag;
            proj.rotationFollowVelocity = false;
            proj.initialForce = 0;
            customMove = true;
        }
        else
        {
            NoTargetInit();
        }

        // The extra fixed frame lets the drag and force chosen above be in place before Projectile
        // runs.
        Magic.Helpers.MagicUtility.RunAfterOneFixedFrame(this, () => proj.enabled = true);
    }
    public void NoTargetInit()
    {
        rigid.drag = noTargetDrag;
        proj.rotationFollowVelocity = true;
        proj.initialForce = noTargetSpeed + moveSpeedBonus;
        customMove = false;
    }

    public void FixedUpdate()
    {
        if (customMove && (!target || !target.activeInHierarchy))
        {
            NoTargetInit();
        }
        if (customMove)
        {
            rigid.AddForce((moveSpeed + moveSpeedBonus) * (basedOnRight ? transform.right : transform.up));

            // The target is read every step; customMove is cleared above once the target is gone.
            Vector3 angle = target.transform.position - transform.position;
            float rightClock = Magic.Helpers.MagicGeometry.GetClockWiseAngleBetween(basedOnRight ? transform.right : transform.up, angle);
            float rightCounterClock = Magic.Helpers.MagicGeometry.GetCounterClockWiseAngleBetween(basedOnRight ? transform.right : transform.up, angle);
            float dir = 1;
            float realAngle = 0;
            if (Mathf.Abs(rightClock) < Mathf.Abs(rightCounterClock))
            {
                dir = 1;
                realAngle = rightClock;
            }
            else
            {
                realAngle = rightCounterClock;
                dir = -1;
            }

            // The turn per step is min(realAngle, angleMove) times dir. With angleMove 10 and a
            // 35-degree gap, the body turns 10 degrees this step and closes the rest over later
            // steps.
            rigid.MoveRotation(rigid.rotation + Mathf.Min(realAngle, angleMove) * dir);
        }
    }
}
