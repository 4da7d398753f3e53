using UnityEngine;
using Xunit;

namespace Players
{
    // Job 20: a lume released near a player is pulled to it and, on reaching it, gives its bonus.
    public class LumeTests
    {
        [Fact]
        public void PowerLumeFliesToThePlayerAndFillsItsPower()
        {
            TestWorld.Reset();
            GameObject hero = PlayerBuilder.PlayerPrefab();
            PlayerBuilder.Level(hero);
            PlayerBuilder.Ground(0f);
            PlayerControllerCustom pc = PlayerBuilder.Player(hero, new Vector2(0f, 0.05f));
            EngineHost.StepSeconds(0.5f);
            pc.FightP.powerUpRegenRessourcePerSecond = 0f;
            pc.FightP.CurrentPowerUpRessource = 0f;

            // The lume prefab: a pooled root whose body the lume pushes toward the player.
            GameObject prefab = EngineHost.CreatePrefab("Lume");
            Rigidbody2D body = prefab.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            Lume lume = prefab.AddComponent<Lume>();
            PlayerBuilder.FillSerialized(lume, 0);
            lume.root = prefab;
            lume.lumeType = LumeType.PowerUp;
            lume.value = 2f;
            lume.duration = 1f;
            lume.attractionForce = 400f;
            lume.verticalForceStart = 0f;
            lume.attractivness = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            lume.forceNear = AnimationCurve.Linear(0f, 0f, 1f, 0f);
            GameObject spawned = PrefabPool.Instantiate(prefab, new Vector3(6f, 3f, 0f), Quaternion.identity);
            EngineHost.Step(1);
            Assert.Equal(0f, pc.FightP.CurrentPowerUpRessource);

            EngineHost.StepSeconds(3f);
            // 2 power at the player's lume multiplier (10).
            Assert.Equal(2f * pc.lumePowerUpGainMultiplier, pc.FightP.CurrentPowerUpRessource, 3);
            Assert.False(spawned.activeInHierarchy, "the collected lume went back to its pool");
        }
    }
}
