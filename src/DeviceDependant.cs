/*
 * In Awake, disables, enables or destroys its GameObject when the running platform's presence in
 * platforms matches the condition. In requires the platform to be listed; Out requires it to be
 * absent.
 */
using UnityEngine;
using Magic.Helpers;

public class DeviceDependant : MonoBehaviour
{
    public enum DeviceDependantContidion { In, Out };
    public enum DeviceDependantAction { disable, enable, destroy};
    public DeviceDependantAction action;
    public DeviceDependantContidion condition;
    public RuntimePlatform[] platforms;

    void Awake()
    {
        // When the condition fails nothing is done, and the object keeps its scene state.
        if (IsConditionRespected())
        {
            switch (action)
            {
                case DeviceDependantAction.disable:
                    gameObject.SetActive(false);
                    break;
                case DeviceDependantAction.enable:
                    gameObject.SetActive(true);
                    break;
                case DeviceDependantAction.destroy:
                    // Destruction goes through MagicGameObject rather than calling Object.Destroy
                    // directly.
                    MagicGameObject.Destroy(gameObject);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// returns true if the condition is reached
    /// </summary>
    /// <returns></returns>
    public bool IsConditionRespected()
    {   
        // Example: with condition Out and platforms holding only Android, running on iOS returns
        // true. Enum values other than In and Out fall through to the final false.
        switch (condition)
        {
            case DeviceDependantContidion.In:
                return platforms.ContainsCustom<RuntimePlatform>(Application.platform);
            case DeviceDependantContidion.Out:
                return !platforms.ContainsCustom<RuntimePlatform>(Application.platform);
            default:
                break;
        }

        return false;
    }
}
