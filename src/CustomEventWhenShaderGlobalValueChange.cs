/*
 * Watches a global shader float each frame and fires a MasterAudio custom event on soundEvtTarget
 * when the value leaves zero or returns to zero, depending on type. Start caches the property ID
 * and the current value, so a value already nonzero at start does not count as a change.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class CustomEventWhenShaderGlobalValueChange : MonoBehaviour
{
	public enum Type
	{
		ChangeFromZero,
		ChangeToZero
	}

	public Type type;

	[Header("To Check")]
	public string shaderGlobalValueName = "FogAlphaGlobal";

	[Header("Sound")]
	public string eventToLaunch = string.Empty;

	public GameObject soundEvtTarget;

	private float lastVal;

	private int propertyID;

	private void Start()
	{
		if (soundEvtTarget == null)
		{
			soundEvtTarget = base.gameObject;
		}
		propertyID = Shader.PropertyToID(shaderGlobalValueName);
		lastVal = Shader.GetGlobalFloat(propertyID);
	}

	private void Update()
	{
		// With no event name or no target nothing runs, and lastVal is not updated either.
		if (!(eventToLaunch == string.Empty) && soundEvtTarget)
		{
			switch (type)
			{
			case Type.ChangeFromZero:
			{
				float globalFloat = Shader.GetGlobalFloat(propertyID);
				if (lastVal == 0f && globalFloat != 0f)
				{
					MasterAudio.FireCustomEvent(eventToLaunch, soundEvtTarget, "CustomEventWhenShaderGlobalValueChange ChangeFromZero");
				}
				lastVal = globalFloat;
				break;
			}
			case Type.ChangeToZero:
			{
				float globalFloat = Shader.GetGlobalFloat(propertyID);
				if (lastVal != 0f && globalFloat == 0f)
				{
					MasterAudio.FireCustomEvent(eventToLaunch, soundEvtTarget, "CustomEventWhenShaderGlobalValueChange ChangeToZero");
				}
				lastVal = globalFloat;
				break;
			}
			}
		}
	}
}
