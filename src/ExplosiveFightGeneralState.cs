using UnityEngine;
using Magic.StateMachine;
using VelveTec;
using Magic.Helpers;


/* At the begining of the fight, generates a random x range for enemies attack range. Also control the IA detection whith SetAlwaysFace.*/
public class ExplosiveFightGeneralState : State
{
    private AI2DController controller;
    private EnemyFight fight;

    public DestroyOnCollision exploseOnCollision { get; set; }

    #region Generic Methods

    public override void Init()
    {
        controller = StateMachine.controllerAI;
        base.Init();
    }

    public override void Enter()
    {
        // Looked up on every entry, so the enemy must sit under an EnemyFight or StartFight
        // throws.
        fight = controller.gameObject.GetComponentInParent<EnemyFight>();
        fight.StartFight();
        fight.GenerateRandomXValue();
        controller.SetAlwaysFace(true);

        base.Enter();
    }

    public override void UpdateState()
    {
        base.UpdateState();
    }

    public override void FixedUpdateState()
    {
        base.FixedUpdateState();
    }

    public override void Exit()
    {
        controller.SetAlwaysFace(false);
        fight.StopFight();
        base.Exit();
    }

    public override void ReceiveMessage(System.Enum enumValue, object value)
    {
    }
    #endregion
}
