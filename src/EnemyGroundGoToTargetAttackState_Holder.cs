/// <summary>
/// Exposes its serialized enemy attack state through the GetState override.
/// </summary>
public class EnemyGroundGoToTargetAttackState_Holder : StateHolder
{
	public EnemyGroundGoToTargetAttackState state;

	public override Magic.StateMachine.State GetState()
	{
		return state;
	}
}
