using UnityEngine;
using Magic.Helpers;

/// <summary>
/// Register the controller for the plateform
/// </summary>
public class RegisterControllers : MonoBehaviour
{
    /// <summary>
    /// IRegisterControllers components found in this object, only on this object
    /// </summary>
    public IRegisterControllers[] applySimilarForces;

    /// <summary>
    /// Add Listener
    /// </summary>
    public void OnEnable()
    {
        // Subscribed while enabled, so a disabled platform ignores control swaps and removal
        // broadcasts.
        EventManager.AddListener(CustomMessage.StartOfControlNPC, OnControlStart);
        EventManager.AddListener(CustomMessage.RemoveFromAllRegisterController, RemoveControllerOnPlatform);
    }

    /// <summary>
    /// Remove Listener
    /// </summary>
    public void OnDisable()
    {
        EventManager.RemoveListener(CustomMessage.StartOfControlNPC, OnControlStart);
        EventManager.RemoveListener(CustomMessage.RemoveFromAllRegisterController, RemoveControllerOnPlatform);
    }

    /// <summary>
    /// Initialise the applySimilarForces variables, get all components with the interface attached
    /// </summary>
    public virtual void Start()
    {
        // Only components on this GameObject are collected; until Start runs, every add and remove
        // call does nothing.
        applySimilarForces = GetComponents<IRegisterControllers>();
    }

    /// <summary>
    /// Callback, event on start control (transformation of another character)
    /// </summary>
    /// <param name="obj">GameObject</param>
    void OnControlStart(object obj)
    {
        GameObject g = obj as GameObject;

        // Anything that is not a GameObject is ignored, as are calls made before Start.
        if (g == null || applySimilarForces == null) return;
        
        Custom2DController target = g.GetComponent<Custom2DController>();

        if (target != null && target.isControllable)
        {
            // Assumes that a controllable target carries a ControllableEnemy component.
            var controllable = target.GetComponent<ControllableEnemy>().controlledGameObject;
            var final = controllable.GetComponent<Custom2DController>();
            for(int i = 0; i < applySimilarForces.Length; i++)
            {
                // Swaps the registration only on the components that were carrying the old
                // controller, so the new controller stays on the platform.
                if (applySimilarForces[i].Contains(target))
                {
                    applySimilarForces[i].RemoveController(target);
                    applySimilarForces[i].AddController(final);
                }
            }
        }
    }

    /// <summary>
    /// Add the controller to the plateform on which we want to manage the current
    /// </summary>
    /// <param name="controller">the controller to be attach to</param>
    public void AddControllerOnPlatform(Custom2DController controller)
    {
        if (applySimilarForces != null)
            for(int i = 0; i < applySimilarForces.Length; i++)
            {
                applySimilarForces[i].AddController(controller);
            }
    }

    /// <summary>
    /// Check if the current match the type custom2dcontroller and pass it as param
    /// </summary>
    /// <param name="controller"></param>
    public void RemoveControllerOnPlatform(object controller)
    {
        // Forwards only Custom2DController payloads; anything else sent with the removal broadcast
        // is ignored.
        if (controller != null && controller is Custom2DController)
            RemoveControllerOnPlatform(controller as Custom2DController);
    }

    /// <summary>
    /// Remove the controller to the plateform on which we want to manage the current
    /// </summary>
    /// <param name="controller">the controller to be attach to</param>
    public void RemoveControllerOnPlatform(Custom2DController controller)
    {
        if (applySimilarForces != null)
            for (int i = 0; i < applySimilarForces.Length; i++)
            {
                applySimilarForces[i].RemoveController(controller);
            }
    }

    /// <summary>
    /// Remove the rigidbody to the plateform on which we want to manage the current
    /// </summary>
    /// <param name="r">the rigidbody to be attach to</param>
    public void RemoveRigidbodyOnPlatform(Rigidbody2D r)
    {
        if (applySimilarForces != null)
            foreach (IRegisterControllers s in applySimilarForces)
                s.RemoveRigidbody(r);
    }

    /// <summary>
    /// Add the rigidbody to the plateform on which we want to manage the current
    /// </summary>
    /// <param name="r">the rigidbody to be attach to</param>
    public void AddRigidbodyOnPlatform(Rigidbody2D r)
    {
        if (applySimilarForces != null)
            foreach (IRegisterControllers s in applySimilarForces)
                s.AddRigidbody(r);
    }
}
