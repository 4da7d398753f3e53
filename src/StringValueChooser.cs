/*
 * Lets the player step through a fixed list of string options, playing a sound and an arrow
 * animation on each step. The current option is shown as plain text or as a localization term.
 * Every setter updates currentIndex and currentValue together. A null or empty list is first
 * replaced by a single empty string, so indexing never sees zero length.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class StringValueChooser : MonoBehaviour, IValueChooser
{
	[Header("General")]
	public string Name;
	public bool useTerm;

	[Header("Values")]
	public string[] allPossibleValues;

	public int currentIndex;
	public string currentValue;

	[Header("Display")]
	public Text textHandler;
    public Localize localizeTextHandler;
	public Animator leftArrow;
	public Animator rightArrow;

	public bool cyclingArray = true;

	public void Awake()
	{
		if(localizeTextHandler == null)
		{
			// Falls back to a Localize on the text object when none is assigned.
			localizeTextHandler = textHandler.GetComponent<Localize>();
		}
	}

	public void OnEnable()
	{
		ArraySizeCheck();
	}

	private void ArraySizeCheck()
	{
		if(allPossibleValues == null || allPossibleValues.Length <= 0)
		{
			allPossibleValues = new string[] { string.Empty };
		}
	}

	public void SetNextValue()
	{
		ArraySizeCheck();

		// Cycling wraps past the end to 0; otherwise the index stops at the last value. Example:
		// with 3 values at index 2, it goes to 0 or stays at 2.
		if(cyclingArray)
			currentIndex = (currentIndex + 1) % allPossibleValues.Length;
		else
			currentIndex = Mathf.Clamp(currentIndex + 1, 0, allPossibleValues.Length - 1);

		currentValue = allPossibleValues[currentIndex];
		UpdateDisplay();
		DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_switchOptionSoundEvent);

		if(rightArrow)
		{
			rightArrow.Play("ArrowMovingSelectionV2");
		}
	}

	public void SetPreviousValue()
	{
		ArraySizeCheck();

		if(cyclingArray)
		{
			// Cycling wraps below 0 to the last value.
			currentIndex = currentIndex - 1;
			if(currentIndex < 0)
			{
				currentIndex = allPossibleValues.Length - 1;
			}
		}
		else
			currentIndex = Mathf.Clamp(currentIndex - 1, 0, allPossibleValues.Length);

		currentValue = allPossibleValues[currentIndex];
		UpdateDisplay();
		DarkTonic.MasterAudio.MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_switchOptionSoundEvent);

		if(leftArrow)
		{
			leftArrow.Play("ArrowMovingSelectionV2");
		}
	}

	public void SetClosestValueIndex(string value)
	{
		ArraySizeCheck();

		// The first exact match wins, and an unmatched value falls back to the last entry.
		// Example: values {"Low","High"} and "Mid" select index 1. Unlike the step methods, no
		// sound or arrow animation plays.
		int id = allPossibleValues.Length - 1;
		for(int i = 0; i < allPossibleValues.Length; ++i)
		{
			if(value == allPossibleValues[i])
			{
				id = i;
				break;
			}
		}

		currentIndex = id;

		currentValue = allPossibleValues[id];
		UpdateDisplay();
	}

	public string GetCurrentValue()
	{
		return currentValue;
	}

	/// <summary>
	/// Writes currentValue as a localization term when useTerm is set and a Localize exists,
	/// otherwise as plain text; nothing is shown without textHandler.
	/// </summary>
	public void UpdateDisplay()
	{
		// Notify value changed
		if(textHandler)
		{
			// Try to use term
			if(useTerm && localizeTextHandler)
            {
                localizeTextHandler.Term = GetCurrentValue().ToString();
            }
			else
			{
                textHandler.text = GetCurrentValue().ToString();
			}
		}
	}
}
