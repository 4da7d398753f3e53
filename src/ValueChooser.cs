/*
 * Lets a menu option step through a fixed list of float values, displaying the selected value
 * either as a number or as minutes:seconds. Next and previous either wrap around or stop at the
 * ends, depending on cyclingArray. Each step plays the switch sound and the matching arrow
 * animation. SetClosestValueIndex snaps to the nearest entry without sound or animation.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class ValueChooser : MonoBehaviour, IValueChooser
{
	[Header("General")]
	public string Name;

	[Header("Values")]
	public float[] allPossibleValues;
	public int currentIndex = 0;
	public float currentValue = 0;

	[Header("Display")]
	public Text textHandler;
	public bool showAsTime = false;
	public Animator leftArrow;
	public Animator rightArrow;

	public bool cyclingArray = true;

	public void OnEnable()
	{
		ArraySizeCheck();
	}

	private void ArraySizeCheck()
	{
		// An empty or missing list is replaced by a single 0 entry, so the index math and lookups
		// below never see a zero length.
		if (allPossibleValues == null || allPossibleValues.Length <= 0)
		{
			Magic.Helpers.MagicDebug.Assert(true, "empty array in ValueChooser on " + gameObject.name);
			allPossibleValues = new float[1];
		}
	}

	public void SetNextValue()
	{
		ArraySizeCheck();

		if (this.cyclingArray)
		{
			// Wraps forward: with 3 values, index 2 becomes (2+1)%3 = 0.
			this.currentIndex = (this.currentIndex + 1) % this.allPossibleValues.Length;
		}
		else
		{
			this.currentIndex = Mathf.Clamp(this.currentIndex + 1, 0, this.allPossibleValues.Length - 1);
		}

		this.currentValue = this.allPossibleValues[this.currentIndex];
		UpdateDisplay();

		MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_switchOptionSoundEvent);

		if (rightArrow)
		{
			rightArrow.Play("ArrowMovingSelectionV2");
		}
	}

	public void SetPreviousValue()
	{
		ArraySizeCheck();

		if (this.cyclingArray)
		{
			this.currentIndex = this.currentIndex - 1;

			// Stepping back from index 0 wraps around to the last entry.
			if (this.currentIndex < 0)
			{
				this.currentIndex = this.allPossibleValues.Length - 1;
			}
		}
		else
		{
			this.currentIndex = Mathf.Clamp(this.currentIndex - 1, 0, this.allPossibleValues.Length - 1);
		}

		this.currentValue = this.allPossibleValues[this.currentIndex];
		UpdateDisplay();

		MasterAudio.FireCustomEventOnMasterAudio(GlobalGameParam.singleton.menu_switchOptionSoundEvent);
		
		if (leftArrow)
		{
			leftArrow.Play("ArrowMovingSelectionV2");
		}
	}

	public void SetClosestValueIndex(float value)
	{
		ArraySizeCheck();

		// Recherche du plus proche

		float closestValue = float.MaxValue;
		int closestIndex = 0;

		for (int i = 0; i < allPossibleValues.Length; i++)
		{
			float currentDistance = Mathf.Abs(value - allPossibleValues[i]);

			// The strict comparison keeps the earliest entry on ties: value 5 between entries 4
			// and 6 selects 4.
			if ( currentDistance < closestValue)
			{
				closestValue = currentDistance;
				closestIndex = i;
			}
		}

		this.currentIndex = closestIndex;
		this.currentValue = this.allPossibleValues[closestIndex];
		UpdateDisplay();
	}

	public float GetCurrentValue()
	{
		return this.currentValue;
	}

	public void UpdateDisplay()
	{
		if (textHandler)
		{
			if (showAsTime)
			{
				float seconds = GetCurrentValue();
				// Whole minutes and remaining seconds are both truncated and zero-padded, so 125.7
				// gives 02:05.
				string timer = ((int)(seconds / 60)).ToString("D2");
				timer += ":" + ((int)(seconds % 60)).ToString("D2");

				textHandler.text = timer;
			}
			else
			{
				textHandler.text = GetCurrentValue().ToString();
			}
		}
	}
}
