/*
 * Switches referenced objects on or off. Renderers and behaviours are enabled or disabled,
 * GameObjects are activated or deactivated, and a Rigidbody2D is made non-kinematic when activated
 * and kinematic when deactivated. When useStartActiveOnInit is set, matching init callbacks apply
 * startActive in the same way.
 */
using System;
using UnityEngine;

[AddComponentMenu("Activable/EnableActivable")]
public class EnableActivable : ReferenceActivable
{
	private static readonly Type[] compatibleTypes = new Type[5]
	{
		typeof(GameObject),
		typeof(Reference),
		typeof(Renderer),
		typeof(Behaviour),
		typeof(Rigidbody2D)
	};

	public bool startActive;

	public bool useStartActiveOnInit = true;

	public override Type[] CompatibleTypes => compatibleTypes;

	public override void OnEnable()
	{
		// When this is false, this class registers no init callbacks at all.
		if (useStartActiveOnInit)
		{
			initCallbacks[typeof(Renderer)] = delegate(UnityEngine.Object reference)
			{
				((Renderer)reference).enabled = startActive;
			};
			// Renderer does not derive from Behaviour, so it needs its own entry; Behaviour covers
			// scripts and other enableable components.
			initCallbacks[typeof(Behaviour)] = delegate(UnityEngine.Object reference)
			{
				((Behaviour)reference).enabled = startActive;
			};
			initCallbacks[typeof(GameObject)] = delegate(UnityEngine.Object reference)
			{
				((GameObject)reference).SetActive(startActive);
			};
			// Example: startActive true gives isKinematic false, so the body starts out physically
			// simulated.
			initCallbacks[typeof(Rigidbody2D)] = delegate(UnityEngine.Object reference)
			{
				((Rigidbody2D)reference).isKinematic = !startActive;
			};
		}
		activationCallbacks[typeof(Renderer)] = delegate(bool activated, UnityEngine.Object reference)
		{
			((Renderer)reference).enabled = activated;
		};
		activationCallbacks[typeof(Behaviour)] = delegate(bool activated, UnityEngine.Object reference)
		{
			((Behaviour)reference).enabled = activated;
		};
		activationCallbacks[typeof(GameObject)] = delegate(bool activated, UnityEngine.Object reference)
		{
			((GameObject)reference).SetActive(activated);
		};
		activationCallbacks[typeof(Rigidbody2D)] = delegate(bool activated, UnityEngine.Object reference)
		{
			((Rigidbody2D)reference).isKinematic = !activated;
		};
		base.OnEnable();
	}
}
