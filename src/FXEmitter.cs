/*
 * Sits on a character and turns its FX events into spawned effects. OnEnable subscribes to the
 * controller's character and ground events, and each handler looks up a prefab name in the global
 * CharacterFXManager for this characterType (and for ground events the current ground type).
 * InstantiateFX spawns the prefab at the controller and activates any CharacterFX on it.
 */
using UnityEngine;

[RequireComponent(typeof(CustomBehavior))]
[HelpURL("http://studio-wiki.example/w/page/114830641/FX%20Workflow")]
public class FXEmitter : MonoBehaviour
{
    public string characterType;

    private CustomBehavior controller;
    private GroundCheck groundCheck;

    /// <summary>
    /// Without a ground check, ground lookups use the default ground type.
    /// </summary>
    private string groundType { get { return (groundCheck == null) ? CharacterFXManager.defaultGroundType : groundCheck.GetGroundType(); } }

    public void OnEnable()
    {
        controller = GetComponent<CustomBehavior>();

        if (controller is Custom2DController)
        {
            var c = controller as Custom2DController;
            // Only 2D controllers can supply a ground check, so other controllers always use the
            // default ground type.
            if (c.groundCheck)
                groundCheck = c.groundCheck.GetComponent<GroundCheck>();
        }

        controller.FXEvent += ActivateCharacterFX;
        controller.GroundFXEvent += ActivateGroundFX;
    }

    public void OnDisable()
    {
        controller.FXEvent -= ActivateCharacterFX;
        controller.GroundFXEvent -= ActivateGroundFX;
    }

    private GameObject ActivateCharacterFX(string characterEvent, bool pooling)
    {
        var fxName = GlobalParam.CharacterFXManager[this.characterType, characterEvent];
        // Only null stops here; an empty string from the lookup goes on to the spawner.
        if (fxName == null)
            return null;

        return InstantiateFX(fxName, controller.name + "_" + characterEvent, pooling);
    }

    private GameObject ActivateGroundFX(string groundEvent, bool pooling = true)
    {
        // The character type must be set and registered in the manager, otherwise an error is
        // logged and nothing is spawned.
        if (!string.IsNullOrEmpty(characterType) && GlobalParam.CharacterFXManager.characterTypes.ContainsKey(characterType))
        {
            var currentGroundType = this.groundType;
            var name = GlobalParam.CharacterFXManager[this.characterType, currentGroundType, groundEvent];

            if (string.IsNullOrEmpty(name))
                return null;

            // Example: controller "Hero" on ground "Grass" spawning prefab "Dust" gives the
            // instance the name "Hero_Grass_Dust".
            var instanceName = controller.name + "_" + currentGroundType + "_" + name;

            return InstantiateFX(name, instanceName, pooling);
        }
        Magic.Helpers.MagicDebug.DebugLogError("characterType does not exist");
        return null;
    }

    private GameObject InstantiateFX(string fxName, string instanceName, bool pooling = true)
    {
        // Spawned at the controller with no rotation; CharacterFX.Activate then sets the real
        // position and rotation.
        GameObject instance = FxSpawner.SpawnFx(fxName, controller.transform.position, Quaternion.identity, pooling);

        if (instance != null)
        {
            instance.name = instanceName;
            var spawner = instance.GetComponent<CharacterFX>();
            if (spawner != null)
                spawner.Activate(controller);
        }

        return instance;
    }
}
