/*
 * Screen settings page. OnEnable fills the full-screen toggle from Screen.fullScreen, fills the
 * resolution chooser with "WxH" strings, selects the one closest to the current screen and clamps
 * the saved exposure into the slider range. ApplyAllChanges parses the chosen string and passes
 * width, height and the toggle state to GameOption.SetNewResolution.
 */
using System;
using System.Linq;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class GraphicOptions : OptionMenu
{
	public StringValueChooser myResChooser;

	public Toggle fullScreenToggle;

	public Slider brighnessSlider;

	private Resolution[] allResolutions;

	private bool lastFullScreen;

	private float lastScreenH;

	private float lastScreenW;

	private Coroutine changeResRun;

	public override void OnEnable()
	{
		base.OnEnable();
		Init();
	}

	private void Win10Init()
	{
		if (fullScreenToggle)
		{
			fullScreenToggle.isOn = Screen.fullScreen;
		}
		if (myResChooser)
		{
			allResolutions = GameOption.GetAllPosibleResolutions().Distinct().ToArray();
			// Resolutions that differ only by refresh rate give the same "WxH" text, so the second
			// Distinct drops those repeats.
			myResChooser.allPossibleValues = allResolutions.Select((Resolution res) => res.width + "x" + res.height).Distinct().ToArray();
			myResChooser.SetClosestValueIndex(string.Concat(Screen.width, "x", Screen.height));
		}
		if (brighnessSlider)
		{
			brighnessSlider.value = Mathf.Clamp(SaveManager.GetSavedData().optionsGameValues.exposureLevel, brighnessSlider.minValue, brighnessSlider.maxValue);
		}
		// Keeps the screen state seen at init in the last* fields.
		lastFullScreen = Screen.fullScreen;
		lastScreenH = Screen.height;
		lastScreenW = Screen.width;
	}

	private void Init()
	{
		if (fullScreenToggle)
		{
			fullScreenToggle.isOn = Screen.fullScreen;
		}
		if (myResChooser)
		{
			allResolutions = GameOption.GetAllPosibleResolutions().Distinct().ToArray();
			myResChooser.allPossibleValues = allResolutions.Select((Resolution res) => res.width + "x" + res.height).Distinct().ToArray();
			myResChooser.SetClosestValueIndex(string.Concat(Screen.width, "x", Screen.height));
		}
		if (brighnessSlider)
		{
			brighnessSlider.value = Mathf.Clamp(SaveManager.GetSavedData().optionsGameValues.exposureLevel, brighnessSlider.minValue, brighnessSlider.maxValue);
		}
	}

	public void OnExposureValueChanged()
	{
		float new_exposure = brighnessSlider.value;
	}

	public override void ApplyAllChanges()
	{
		// With no toggle assigned, full screen is assumed.
		bool isFullScreen = (fullScreenToggle ? fullScreenToggle.isOn : true);
		if (brighnessSlider)
		{
			float exposure = brighnessSlider.value;
		}
		// The resolution is applied only while the chooser is visible in the hierarchy.
		if (myResChooser && myResChooser.gameObject.activeInHierarchy)
		{
			// A value such as "1920x1080" splits into 1920 and 1080; values come from the "WxH"
			// format built in Init.
			string[] dimensions = myResChooser.GetCurrentValue().Split('x');
			int width = int.Parse(dimensions[0]);
			int height = int.Parse(dimensions[1]);
			MagicDebug.DebugLog("w:" + width + "  h:" + height, null);
			GameOption.SetNewResolution(width, height, isFullScreen);
		}
	}
}
