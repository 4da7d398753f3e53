/*
 * Runs as a PlayMaker action that asks the enemy manager to destroy all enemies of the configured
 * kind, when a manager instance exists, and then finishes straight away.
 */
using HutongGames.PlayMaker;
using Magic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Magic/Spawning")]
    [Tooltip("Kill All Enemies")]
    [HelpUrl("http://studio-wiki.example/w/page/115456981/HOW%20TO%20-%20Use%20PlayMaker")]
    public class DestroyAllEnemies : FsmStateAction
    {
        /// <summary>
        /// Chooses what the manager destroys; by default it is both enemies and lava monsters.
        /// </summary>
        public EnemiesManager.DestroyType type = EnemiesManager.DestroyType.EnemiesAndLavaMonsters;
        public override void OnEnter()
        {
            if (SingletonMagic<EnemiesManager>.singleton)
            {
                EnemiesManager.singleton.DestroyAllEnemies(type);
            }

            // Finish runs whether or not a manager was found, so the state never waits on this
            // action.
            Finish();
        }
    }
}
