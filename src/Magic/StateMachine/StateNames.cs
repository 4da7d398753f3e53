/*
 * Holds the string constants used as state names, transition keys and animator tags across the
 * state machines. For example, Attack is both a child state name and the tag the special attack
 * watches. AllNames exposes every constant as one sorted array, built through reflection on first
 * access and cached after that. Any new public const string is picked up automatically.
 */
using System.Linq;

namespace Magic.StateMachine {
    public class StateNames {
        /// <summary>
        /// Registrations and lookups compare these values as plain strings, so each value must be
        /// unique and match exactly what AddChild, TransitionTo and animator tags use.
        /// </summary>
        public const string SpecialAttack = "SpecialAttack";
        public const string FlySpecialJump = "FlySpecialJump";
        public const string WaitForControl = "WaitForControl";
        public const string WaitForTrigger = "WaitForTrigger";
        public const string TransitionControlled = "TransitionControlled";
        public const string AfterAttack = "AfterAttack";
        public const string Defend = "Defend";
        public const string Grabbed = "Grabbed";
        public const string Spawning = "Spawning";
        public const string Thrown = "Thrown";
        public const string Frozen = "Frozen";
        public const string NormalMoveState = "NormalMoveState";
        public const string TargetLost = "TargetLost";
        public const string GoToTarget = "GoToTarget";
        public const string FollowAlly = "FollowAlly";
        public const string FightGeneral = "FightGeneral";
        public const string FightGoNearPlayer = "FightGoNearPlayer";
        public const string FightKeepDistanceFromOthers = "FightKeepDistanceFromOthers";
        public const string Bouncing = "Bouncing";
        public const string Stopped = "Stopped";
        public const string GroundAir_AirToTarget = "GroundAir_AirToTarget";
        public const string GroundAir_FlyAttack = "GroundAir_FlyAttack";
        public const string RunFromPlayer = "RunFromPlayer";
        public const string EnemyGroundGoToTargetAttackState = "EnemyGroundGoToTargetAttackState";
        /// <summary>
        /// Lookups use the value, not the field name; several fields here, like this one, differ in
        /// case from their value.
        /// </summary>
        public const string blockEverything = "BlockEverything";
        public const string Spawn = "Spawn";
        public const string LoopAttack = "LoopAttack";
        public const string charge = "Charge";
        public const string chargeStun = "ChargeStun";
        public const string Howl = "Howl";
        public const string BearAttack = "BearAttack";
        public const string BomberCharge = "BomberCharge";
        public const string RollingAttack = "RollingAttack";
        public const string RollingStun = "RollingStun";
        public const string Taunt = "Taunt";
        public const string TeleportRandom = "TeleportRandom";
        public const string TeleportToPlayer = "TeleportToPlayer";

        /// <summary>
        /// Grouping here has no effect on AllNames, which sorts all values together.
        /// </summary>
        public const string initialize = "Initialize";
        public const string idle = "Idle";
        public const string touched = "Touched";
        public const string hit = "Hit";
        public const string exploding = "Exploding";
        public const string MoveIn = "MoveIn";
        public const string MoveOut = "MoveOut";
        public const string WaitHot = "WaitHot";
        public const string Lava = "Lava";
        public const string Stoning = "Stoning";
        public const string Stone = "Stone";
        public const string Falling = "Falling";
        public const string SlowMoHit = "SlowMoHit";
        public const string PowerUp = "PowerUp";
        public const string Grab = "Grab";
        public const string Dash = "Dash";
        public const string Attack = "Attack";
        public const string NormalAttack = "NormalAttack";
        public const string StickOnWall = "StickOnWall";
        public const string GrabCorner = "GrabCorner";
        public const string Control = "Control";
        public const string GrabbedInputNeeded = "GrabbedInputNeeded";
        public const string ChangePlayer = "ChangePlayer";
        public const string GrabIdle = "GrabIdle";
        public const string GrabKill = "GrabKill";
        public const string GrabRun = "GrabRun";
        public const string FlyMode = "FlyMode";
        /// <summary>
        /// Name of the top child under the root, which holds spawning, movement and fighting.
        /// </summary>
        public const string Base = "Base";
        public const string Dead = "Dead";
        public const string GhostMode = "GhostMode";
        public const string DisableTemporarily = "DisableTemporarily";
        public const string GodMode = "GodMode";
        public const string Stun = "Stun";
        public const string Trapped = "Trapped";
        public const string NormalBehavior = "NormalBehavior";
        public const string Transform = "Transform";
        public const string FastRunTransition = "FastRunTransition";
        /// <summary>
        /// Separate from NormalMoveState: that is the parent state, while this is the idle child
        /// registered under it.
        /// </summary>
        public const string NormalMovement = "NormalMovement";
        public const string Slide = "Slide";
        public const string SlideDash = "SlideDash";
        public const string LD_Specific = "LD_Specific";
        public const string Hide = "Hide";
        public const string Puppet = "Puppet";

        public static string[] AllNames {
            get {
                // Built lazily on first access; every later call returns the cached array.
                if (allNames == null) {
                    // IsLiteral together with !IsInitOnly keeps only const fields and skips static
                    // readonly ones. Values are read with a null instance because constants are
                    // static, then sorted with the default string comparer.
                    allNames = typeof(StateNames).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Static)
                        .Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                        .Select(field => field.GetValue(null))
                        .Cast<string>()
                        .OrderBy(name => name)
                        .ToArray();
                }
                // The same array instance is returned to every caller, so a change to its elements
                // is seen by all later callers.
                return allNames;
            }
        }

        /// <summary>
        /// Backing cache for AllNames, null until the first access.
        /// </summary>
        static string[] allNames;
    }
}
