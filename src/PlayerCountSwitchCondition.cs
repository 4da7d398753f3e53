/*
 * Each frame counts the players listed by the PlayersReference on the same object and reports
 * whether the count satisfies the comparison. With onlyCheckFistTime, it stops updating after the
 * first match and leaves the switch on.
 */
using Magic.Helpers;
using System.Linq;
using UnityEngine;

/// <summary>
/// Switch on when the number of referenced players respects the condition
/// </summary>
[RequireComponent(typeof(PlayersReference))]
public class PlayerCountSwitchCondition : SwitchCondition
{
  [CustomToolTip("Set PLAYER REFERENCE component values in this gameobject to check which player to check.", 20f)]
  public int valueNeeded;
  public MagicMath.FloatConditionType conditionType;
  public bool onlyCheckFistTime;

  private PlayersReference playersRef;
  private bool alreadyDone = false;

  private void Awake()
  {
    // Cached once; RequireComponent keeps the component present.
    this.playersRef = this.GetComponent<PlayersReference>();
  }

  private void Update()
  {
    if (alreadyDone)
    {
      return;
    }

    var count = this.playersRef.References.Count();
    if (MagicMath.CompareValues(count, this.valueNeeded, this.conditionType))
    {
      this.OnConditionChanged(true, false);
      if (this.onlyCheckFistTime)
      {
        this.alreadyDone = true;
      }
    }
    else
    {
      this.OnConditionChanged(false, false);
    }
  }
}
