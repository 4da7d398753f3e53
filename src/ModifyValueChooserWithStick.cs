/*
 * While buttonToCheck is the EventSystem selection, any player's horizontal stick past ±0.85 steps
 * the IValueChooser on toModifyHandler to its previous or next value and raises OnValueChange. A
 * shared unscaled-time cooldown then blocks further steps, so a held stick repeats every coolDown
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;

public class ModifyValueChooserWithStick : MonoBehaviour
{
	#region vars

	[Header("Links")]
	public GameObject toModifyHandler;
	public Button buttonToCheck;

	public delegate void NoParamDelegate();

	public NoParamDelegate OnValueChange;

	public float coolDown = 0.15f;

	float currentCD;
	IValueChooser toModify;

	#endregion

	#region methods;

	void OnEnable()
	{
		// The chooser is looked up again on each enable; if toModifyHandler has none, Update does
		// nothing.
		toModify = toModifyHandler.GetComponent<IValueChooser>();
	}

	public void Update()
	{
		if (currentCD <= 0)
		{
			if (toModify != null && buttonToCheck && EventSystem.current.currentSelectedGameObject == buttonToCheck.gameObject)
			{
				foreach (Player p in ReInput.players.AllPlayers)
				{
					float axis = p.GetAxis("Move Horizontal");

					if (axis != 0)
					{
						if (axis < -0.85f)
						{
							toModify.SetPreviousValue();
							currentCD = coolDown;

							if (OnValueChange != null)
							{
								OnValueChange();
							}
						}
						else if (axis > 0.85f)
						{
							toModify.SetNextValue();
							currentCD = coolDown;
							if (OnValueChange != null)
							{
								OnValueChange();
							}
						}
					}
				}
			}
		}
		else
		{
			currentCD -= Time.unscaledDeltaTime;
		}
	}
	#endregion
}
