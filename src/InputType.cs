/// <summary>
/// One logical input of a player. An input with an action of its own has that action's id as its
/// value, because the code uses the two as one number: InputNeeded's masks (bit i = input i, the
/// default bit 15 being changePlayer), LaunchQTE's (InputType)i and PlayerState_ChoosePlayer's
/// (int)InputType.jump. The hold, release and press-length variants, which have no action of their
/// own, come after the last action id.
/// </summary>
public enum InputType
{
    horizontal = RewiredActions.horizontal,
    vertical = RewiredActions.vertical,
    attack = RewiredActions.attack,
    heavyAttack = RewiredActions.heavyAttack,
    grab = RewiredActions.grab,
    dash = RewiredActions.dash,
    verticalDash = RewiredActions.verticalDash,
    dashButton = RewiredActions.dashButton,
    specialAttack = RewiredActions.specialAttack,
    controlledAction = RewiredActions.controlledAction,
    powerUpDoubleInput1 = RewiredActions.powerUpDoubleInput1,
    powerUpDoubleInput2 = RewiredActions.powerUpDoubleInput2,
    jump = RewiredActions.jump,
    powerUp = RewiredActions.powerUp,
    changePlayer = RewiredActions.changePlayer,
    prototypeActionA = RewiredActions.prototypeActionA,
    prototypeActionB = RewiredActions.prototypeActionB,
    changePlayerLeft = RewiredActions.changePlayerLeft,
    select = RewiredActions.select,
    start = RewiredActions.start,

    jumpHold = RewiredActions.menuRight + 1,
    jumpRelease,
    heavyAttackHold,
    grabHold,
    specialAttackHold,
    controlledActionHold,
    powerUpHold,
    powerUpDoubleInput1Hold,
    powerUpDoubleInput2Hold,
    changePlayerShortPress,
    changePlayerLongPress,
    changePlayerLeftShortPress,
    changePlayerLeftLongPress,
    prototypeActionAHold,
    prototypeActionBHold,
}
