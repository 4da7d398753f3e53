/// <summary>
/// Special rule whose apply, disable and update hooks all do nothing.
/// </summary>
public class UWShootDependOnSpeedSpecialRule : SpecialRules.SpecialRule
{
	public override void OnApplyRule(SpecialRules.SpecialRuleParameters parameters)
	{
	}

	public override void OnDisableRule(SpecialRules.SpecialRuleParameters parameters)
	{
	}

	public override void OnUpdate()
	{
	}
}
