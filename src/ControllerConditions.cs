using Magic.Helpers;
using System;

/// <summary>
/// Which controllers may answer a WaitForInput: by kind and playable character, and optionally
/// only grounded and living ones.
/// </summary>
[Serializable]
public class ControllerConditions
{
    [BitMask]
    public CustomControllerType controllerType = (CustomControllerType)int.MaxValue;
    [BitMask]
    public PlayerPrefabType playerPrefabType = (PlayerPrefabType)int.MaxValue;
    public bool mustBeGrounded;
    public bool mustBeAlive = true;

    public bool AreConditionsRespected(Custom2DController controller)
    {
        if (!ActionCollisionOptions.CheckController(controller, controllerType, playerPrefabType))
        {
            return false;
        }
        if (mustBeGrounded && !controller.IsGrounded)
        {
            return false;
        }
        return !mustBeAlive || !controller.IsDead;
    }
}
