using Rewired;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Players
{
    public class Probe : MonoBehaviour
    {
        void OnTriggerEnter2D(Collider2D other) { Debug.Log("PROBE enter " + other.name + " layer " + other.gameObject.layer); }
    }

    // Job 12: the attack button through PlayerState_Attack and PlayerFight to the hitbox's FightCollider.
    public class CombatTests
    {
        readonly ITestOutputHelper output;
        public CombatTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void AttackButtonSwingsTheHitboxAndDamagesTheEnemyInFront()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            PlayerNetSpawner.MyInstance.firstPlayersAlreadySpawned = true;
            EngineHost.StepSeconds(0.5f);
            AI2DController enemy = PlayerBuilder.Enemy(new Vector2(2f, 0f), 10f);
            EngineHost.StepSeconds(0.5f);
            output.WriteLine("OUT life " + enemy.HealthManager.CurrentLife + " enemy " + enemy.transform.position + " box " + enemy.colliders.transform.position + " atk " + pc.Fight.attackColliders.attackCol.transform.position + " pc " + pc.transform.position);

            pc.Fight.attackColliders.attackCol.gameObject.AddComponent<Probe>();
            ReInput.HostPress(0, "Attack");
            EngineHost.Step(1);
            ReInput.HostRelease(0, "Attack");
            for (int i = 0; i < 10; i++)
            {
                EngineHost.Step(3);
                output.WriteLine("OUT attack " + pc.stateMachine.IsStateActive("Attack") + " anim " + pc.IsAnimatorStateWithNameActive("Attack") + " col " + pc.Fight.attackColliders.attackCol.enabled + " life " + enemy.HealthManager.CurrentLife + " atkval " + pc.Fight.GetCurrentAttackValue() + " canrecv " + enemy.Fight.CanReceiveDamages + " pvp " + pc.CanPVPHitThisController(enemy));
            }
            EngineHost.StepSeconds(1f);
            output.WriteLine("OUT attack " + pc.stateMachine.IsStateActive("Attack") + " normal " + pc.stateMachine.IsStateActive("NormalMovement") + " life " + enemy.HealthManager.CurrentLife);
        }
    }
}
