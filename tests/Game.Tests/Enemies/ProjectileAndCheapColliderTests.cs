using UnityEngine;
using Xunit;

namespace Enemies
{
    public class ProjectileAndCheapColliderTests : EnemyTestsBase
    {
        // A shot fired as EnemyFight fires it: taken from the pool, aimed, its hitbox linked to the
        // shooter. It flies into the target, whose life drops by the shooter's attack value, and
        // the projectile is spent (it hits nothing more) and goes back to the pool.
        [Fact]
        public void ProjectileFliesIntoAnEnemyHurtsItAndIsSpent()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController shooter = EnemyBuilder.GroundEnemy("shooter", Vector3.zero);
            shooter.isControlled = true;
            shooter.playerIdInputs = 0;
            AI2DController victim = EnemyBuilder.GroundEnemy("victim", new Vector3(6f, 0f, 0f), 10f);
            shooter.gameObject.SetActive(true);
            victim.gameObject.SetActive(true);
            EngineHost.Step(2);
            shooter.Fight.SetCurrentAttackValue(3f);

            GameObject shot = PrefabPool.Instantiate(ShotPrefab(), new Vector3(1f, 1f, 0f), Quaternion.identity);
            Projectile projectile = shot.GetComponent<Projectile>();
            TrajectoryParam aim = new TrajectoryParam();
            aim.target = victim.transform.position + Vector3.up;
            aim.baseTrajectory = aim.target - shot.transform.position;
            aim.initialForceFactor = 1f;
            projectile.InitTrajectoryParam(aim);
            projectile.ShouldNotHitRootObjects.Add(shooter.gameObject);
            projectile.owner = shooter;
            FightCollider hitbox = shot.GetComponentInChildren<FightCollider>();
            hitbox.attachedGameObject = shooter.gameObject;
            hitbox.SetFightComp(shooter.Fight);

            EngineHost.StepSeconds(1.5f);

            Assert.True(projectile.Destroyed);
            Assert.Equal(7f, victim.HealthManager.CurrentLife);
            Assert.Equal(10f, shooter.HealthManager.CurrentLife);
            EngineHost.StepSeconds(0.6f);
            Assert.False(shot.activeSelf, "released to the pool");
        }

        // A body slam's cheap hitbox hits two enemies in one swing; with damage dilution the
        // second touch of the swing takes only 3/4 of the damage. Switched off and on again, the
        // hitbox forgets who it hit and the first touch is full again.
        [Fact]
        public void CheapFightColliderDilutesDamageOverTheTouchesOfOneSwing()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            AI2DController attacker = EnemyBuilder.GroundEnemy("attacker", Vector3.zero);
            attacker.isControlled = true;
            attacker.playerIdInputs = 0;
            AI2DController near = EnemyBuilder.GroundEnemy("near", new Vector3(1.5f, 0f, 0f), 10f);
            AI2DController far = EnemyBuilder.GroundEnemy("far", new Vector3(3.5f, 0f, 0f), 10f);
            GameObject slam = new GameObject("slam");
            slam.SetActive(false);
            slam.layer = attacker.gameObject.layer;
            slam.transform.SetParent(attacker.transform, false);
            slam.transform.localPosition = new Vector3(2.5f, 1f, 0f);
            BoxCollider2D box = slam.AddComponent<BoxCollider2D>();
            box.size = new Vector2(5f, 1f);
            box.isTrigger = true;
            CheapFightCollider cheap = EnemyBuilder.Add<CheapFightCollider>(slam);
            cheap.attachedGameObject = attacker.gameObject;
            cheap.overrideDamageValue = 4f;
            cheap.damageDilution = true;
            attacker.gameObject.SetActive(true);
            near.gameObject.SetActive(true);
            far.gameObject.SetActive(true);
            EngineHost.Step(2);

            slam.SetActive(true);
            EngineHost.Step(3);
            float[] lost = { 10f - near.HealthManager.CurrentLife, 10f - far.HealthManager.CurrentLife };
            System.Array.Sort(lost);
            Assert.Equal(new[] { 3f, 4f }, lost);

            slam.SetActive(false);
            near.gameObject.SetActive(false);
            EngineHost.StepSeconds(0.6f);
            float farLife = far.HealthManager.CurrentLife;
            slam.SetActive(true);
            EngineHost.Step(3);
            Assert.Equal(farLife - 4f, far.HealthManager.CurrentLife);
        }

        // The shot as its prefab holds it: a straight, weightless flight, a trigger that finds what
        // it hits, and a child hitbox; the art is left out.
        private static GameObject ShotPrefab()
        {
            GameObject root = EngineHost.CreatePrefab("Shot");
            Rigidbody2D body = root.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            CircleCollider2D trigger = root.AddComponent<CircleCollider2D>();
            trigger.radius = 0.3f;
            trigger.isTrigger = true;
            GameObject hit = new GameObject("hitbox");
            hit.transform.SetParent(root.transform, false);
            CircleCollider2D hitCircle = hit.AddComponent<CircleCollider2D>();
            hitCircle.radius = 0.4f;
            hitCircle.isTrigger = true;
            EnemyBuilder.Add<FightCollider>(hit);
            Projectile projectile = EnemyBuilder.Add<Projectile>(root);
            projectile.projectileType = Projectile.ProjectileMovementType.Absolute;
            projectile.canHitEnemies = true;
            projectile.canHitPlayers = false;
            projectile.gravityToApply = 0f;
            projectile.movementDuration = 2f;
            projectile.speedXDuringTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            projectile.speedYDuringTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            projectile.timeToBeDestroyedOnHit = 0.5f;
            projectile.disableFightColliderOnHit = true;
            return root;
        }

        // A pooled shot is fired, spent and fired again from the pool. A straight shot that
        // slows to a stop over its movement time flies its second time as far as its first; a
        // launched shot first fired with its force taken from the aim (as the PlayMaker spawn
        // action fires it) is launched the second time with its prefab's force.
        [Fact]
        public void AShotFiredAgainFromThePoolFliesAsOnItsFirstUse()
        {
            TestWorld.Reset();
            EnemyBuilder.FightScene(1);
            Projectile slowing = ShotPrefab().GetComponent<Projectile>();
            slowing.movementDuration = 1f;
            slowing.speedXDuringTime = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            slowing.maximumAliveTime = 1.5f;
            float firstX = Fire(slowing.gameObject, false, 0.5f, body => body.position.x);
            Assert.Equal(firstX, Fire(slowing.gameObject, false, 0.5f, body => body.position.x), 2);

            Projectile launched = ShotPrefab().GetComponent<Projectile>();
            launched.gameObject.name = "LaunchedShot";   // a pool of its own
            launched.projectileType = Projectile.ProjectileMovementType.InitialForce;
            launched.maximumAliveTime = 1.5f;
            launched.freezeOnHit = true;
            Fire(launched.gameObject, true, 0.1f, body => body.velocity.x);
            Assert.Equal(launched.initialForce, Fire(launched.gameObject, false, 0.1f, body => body.velocity.x), 1);
        }

        // Fires a shot of `prefab` from the pool from x 1 toward x 5 (its force taken from the aim
        // if `aimedForce`), reads its body after `seconds`, and lets it expire back to the pool.
        private static float Fire(GameObject prefab, bool aimedForce, float seconds, System.Func<Rigidbody2D, float> read)
        {
            GameObject shot = PrefabPool.Instantiate(prefab, new Vector3(1f, 5f, 0f), Quaternion.identity);
            TrajectoryParam aim = new TrajectoryParam();
            aim.target = new Vector3(5f, 5f, 0f);
            aim.baseTrajectory = aim.target - shot.transform.position;
            aim.initialForceFactor = 1f;
            shot.GetComponent<Projectile>().InitTrajectoryParam(aim, aimedForce);
            EngineHost.StepSeconds(seconds);
            float value = read(shot.GetComponent<Rigidbody2D>());
            EngineHost.StepSeconds(2.5f);
            Assert.False(shot.activeSelf, "back in the pool");
            return value;
        }
    }
}
