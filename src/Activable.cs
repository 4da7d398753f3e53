/*
 * Base for switchable components: Activate is required, Deactivate and Stop default to nothing,
 * and Alias exposes alias.
 */
using UnityEngine;
using Magic.Helpers;

[System.Serializable]
public abstract class Activable : Savable, IAliasedComponent {

	public string alias;

	public abstract void Activate();

	public string Alias { get {return alias; } }

	public virtual void Deactivate(){}
	public virtual void Stop() {}
}
