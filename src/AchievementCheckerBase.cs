/*
 * Defines the platform contract: initialize with a success callback, unlock with a platform-state
 * callback, and send progression.
 */
using UnityEngine;

public abstract class AchievementCheckerBase : MonoBehaviour {
	public abstract void Init(System.Action<bool> initCallback);
	public abstract void Unlock(AchievementData achievement, System.Action<bool> unlockedCallback);
	public abstract void SendProgression(AchievementData _achievement);
}
